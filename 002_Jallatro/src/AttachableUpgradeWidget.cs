/*
 * Places a camera-facing upgrade button at one corner of an upgradable building's footprint and
 * opens the building info dialog for that building when clicked. Initialize picks the corner from
 * the building's right-angle rotation and lifts the widget 3 units. Without a building assigned,
 * it only lifts the widget 5 units. Because Update is emptied, the camera facing is applied once,
 * during Attach.
 */
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class AttachableUpgradeWidget : BaseAttachableWidget
{
    public UpgradableObjectBehaviour upgradableObject { get; set; }

    protected override void Update()
    {
        // Do not update in the parent Update function otherwise we'll have a fight with gridification
    }
    protected override void Initialize()
    {
        if (upgradableObject)
        {
            var footPrint =
                ItemUtil.GetComponentConfig(upgradableObject.Model.name,
                    typeof(GridFootprint).Name);
            if (footPrint != null)
            {
                // Throws unless the footprint config stores its size as a boxed long.
                float size = (long)footPrint["FootprintSize"];
                float offsetY = 3.0f;
                // A size of 3 gives 15, so at rotation 90 the offset is (14, 3, -16).
                float offsetXZ = (size * 10.0f) / 2.0f;
                Vector3 offsetPos = Vector3.zero;

                // A yaw of 359.6 rounds to 360 and wraps to 0; a yaw off the four right angles
                // hits no case, so the widget is moved by zero.
                int rotationY = Mathf.RoundToInt(upgradableObject.gameObject.transform.localRotation.eulerAngles.y) % 360;
                switch (rotationY)
                {
                    case 0: // Top Corner
                        offsetPos = new Vector3(-offsetXZ - 1.0f,
                            offsetY,
                            -offsetXZ + 1.0f);
                        break;
                    case 90: // Right corner
                        offsetPos = new Vector3(offsetXZ - 1.0f,
                            offsetY,
                            -offsetXZ - 1.0f);
                        break;
                    case 180: // Bottom corner
                        offsetPos = new Vector3(offsetXZ + 1.0f,
                            offsetY,
                            offsetXZ - 1.0f);
                        break;
                    case 270: // Left corner
                        offsetPos = new Vector3(-offsetXZ + 1.0f,
                            offsetY,
                            offsetXZ + 1.0f);
                        break;
                }

                transform.Translate(offsetPos.x, offsetPos.y, offsetPos.z);
            }
        }
        else
        {
            transform.Translate(0, 5, 0);
        }
    }

    protected override void UpdateRotation()
    {
        transform.localRotation = Quaternion.identity;

        // Make upgrade widget face the camera
        transform.LookAt(transform.position + CameraUtil.GetMainCamera().transform.rotation * Vector3.back,
                         CameraUtil.GetMainCamera().transform.rotation * Vector3.up);
        // LookAt leaves forward pointing at the camera; the half-turn about local up aligns
        // forward with the camera's forward while up stays with the camera's up.
        transform.Rotate(Vector3.up, 180);
    }

    public void OnButtonClick()
    {
        // Clicks before an upgradable object is assigned do nothing.
        if (upgradableObject)
        {
            var buildingInfoDialog = DialogManager.instance.DisplayDialog<BuildingInfoDialog>();
            if (buildingInfoDialog)
            {
                buildingInfoDialog.Populate(upgradableObject.gameObject, true);
            }
        }
    }
}
