/*
 * Tilts the camera to a point between the two rotations given to StartRotation while pivoting
 * around its ground focus point. RotateToPercentage records the focus, applies the slerped
 * rotation, and then refocuses on the recorded point. Until StartRotation supplies two different
 * rotations, RotateToPercentage does nothing.
 */
using UnityEngine;
using Jallatro.Utils;

public class SlerpCameraRotate : MonoBehaviour
{
    private Vector3 m_minRotation;
    private Vector3 m_maxRotation;

    public Vector3 CurrentRotation
    {
        get
        {
            return GetComponent<Camera>().transform.rotation.eulerAngles;
        }
    }

    public void StartRotation(Vector3 minRotation, Vector3 maxRotation)
    {
        m_minRotation = minRotation;
        m_maxRotation = maxRotation;
    }

    public void RotateToPercentage(float percentage)
    {
        if (m_minRotation != m_maxRotation)
        {
            percentage = Mathf.Clamp(percentage, 0f, 1f);
            Vector3 focusCoordinates = CameraUtil.GetCameraFocusCoordinates(GetComponent<Camera>());

            var rotation = Quaternion.Slerp(Quaternion.Euler(m_minRotation), Quaternion.Euler(m_maxRotation), percentage);
            GetComponent<Camera>().transform.rotation = rotation;

            CameraUtil.FocusCameraOnCoordinates(GetComponent<Camera>(), focusCoordinates);
        }
    }
}
