/*
 * Keeps a health bar and a team badge on an attached unit, placed slightly above the unit's origin
 * and turned every frame to follow the camera's yaw.
 */
using Jallatro.Constants;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class AttachableHealthBar : BaseAttachableWidget
{
    public HealthBarBehaviour healthBar;
    public Image teamBadge;
    
    protected override void Initialize()
    {
        // move to top of attachable
        transform.localPosition = new Vector3(0.0f, 0.2f, 0.0f);   
    }

    protected override void UpdateRotation()
    {
        transform.LookAt(CameraUtil.GetMainCamera().transform.position);
        // Only the yaw from LookAt survives, flipped half a turn; pitch is fixed at 90 degrees and
        // roll at 0.
        transform.rotation = Quaternion.Euler(90, gameObject.transform.eulerAngles.y-180, 0);
    }
    
    public void EnableTeamBadge(bool enable)
    {
        teamBadge.gameObject.SetActive(enable);

        // The colour depends only on the target's layer, red for layer 17 and green for any other,
        // and it is set even when the badge is being hidden; Attach must already have set the
        // target.
        if (target.layer == 17)
        {
            teamBadge.color = Color.red;
        }
        else
        {
            teamBadge.color = Color.green;
        }
    }
}
