/*
 * On start, when WeaponName is not empty, loads the WeaponTrail resource, instantiates it, and
 * parents it to the character's right-hand bone at a local offset of (1,1,1).
 */
using UnityEngine;

public class UnitWeaponTrailMaker : MonoBehaviour
{
    public string WeaponName;

    // Use this for initialization
    void Start()
    {
        if (WeaponName != string.Empty)
        {
            GameObject weaponTrail = (GameObject)Instantiate(MonoBehaviourSingleton<UltraAssetManager>.instance.ResourcesLoad("WeaponTrail"));

            // The bone is located by its full hierarchy path. If any segment is missing, rightHand
            // is null and the trail ends up without a parent.
            Transform rightHand = gameObject.transform.Find("mixamorig:Hips/mixamorig:Spine/mixamorig:Spine1/mixamorig:Spine2/mixamorig:RightShoulder/mixamorig:RightArm/mixamorig:RightForeArm/mixamorig:RightHand");
            weaponTrail.transform.parent = rightHand;
            weaponTrail.transform.localPosition = new Vector3(1, 1, 1);
        }
    }
}
