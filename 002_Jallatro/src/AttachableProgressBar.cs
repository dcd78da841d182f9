/*
 * Shows a progress bar 10 units above the attached object at one tenth scale. Whenever a bar is
 * assigned, it is turned every frame so its forward points toward the camera and its up matches
 * the camera's up.
 */
using Jallatro.Utils;
using UnityEngine;

public class AttachableProgressBar : BaseAttachableWidget
{
    public ProgressBarBehaviour progressBar;
    
    protected override void Initialize()
    {
        gameObject.transform.localPosition = new Vector3(0, 10, 0);
        gameObject.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
    }

    protected override void UpdateRotation()
    {
        if (progressBar)
        {
            // Make progress bar face the camera
            transform.LookAt(transform.position + CameraUtil.GetMainCamera().transform.rotation * Vector3.back,
                             CameraUtil.GetMainCamera().transform.rotation * Vector3.up);
        }
    }
}
