/*
 * Zooms a camera toward a target distance from the point where its screen centre meets the ground
 * plane y = 0, tilting it between MinRotation and MaxRotation as it goes. Pinches step the target
 * by ZoomIncrement. ZoomToPercentage sets the target directly and remembers the previous
 * percentage for RestoreZoomPercentage. Each Update step damps the distance, allows a small
 * stretch past the bounds before springing back, sets the rotation from the zoom percentage, and
 * slides the camera to keep the same focus point.
 */
using UnityEngine;
using Jallatro.Utils;

public class RotatingCameraZoom : MonoBehaviour
{
    public Camera CameraToZoom;

    public float ZoomIncrement = 25f;
    public float MinDistance = 50;
    public float MaxDistance = 150f;
    /// <summary>
    /// Approximately the time in seconds for the camera to position on the target.
    /// </summary>
    public float DampTime = .3f;
    public Vector3 MinRotation = new Vector3(45, 45, 0);
    public Vector3 MaxRotation = new Vector3(75, 90, 0);
    public bool StretchBounds = true;
    public float StretchMinDistance = 2f;
    public float StretchMaxDistance = 5f;
	/// <summary>
	/// Used when stretching the camera beyond the default bounds of the camera.
	/// </summary>
	public float StretchDampTime = 0.05f;
    public float OutlineSize = 0.0008f;
    public float OutlineScaleFactor;

    // Zoom and stretch belong together as one smooth variable
    private bool m_isZooming;
    private bool m_isStretching;
    private float m_dampVelocity;
    private float m_currentZoomPercentage;
    /// <summary>
    /// Percentage at the last ZoomToPercentage call; only one level is kept for
    /// RestoreZoomPercentage.
    /// </summary>
    private float m_previousZoomPercentage;
    private float m_targetDistance;

    public float CurrentZoomPercentage
    {
        get
        {
            return m_currentZoomPercentage;
        }
    }
    
    void Awake()
    {
        var detector = GameObjectUtil.GetComponent<PinchDetector>(gameObject);
        if (detector != null)
        {
            // Plain assignment replaces any callback the detector already had.
            detector.PinchEventCallback = OnZoomChange;
        }

        if (CameraToZoom == null)
        {
            CameraToZoom = CameraUtil.GetMainCamera();
        }
    }

    void Start()
    {
        Vector3 focusPosition = GetCameraFocusPosition();
        // Distance is measured from CameraToZoom, the same camera that rotation and
        // movement apply to.
        float currentDistance = Vector3.Distance(CameraToZoom.transform.position, focusPosition);
        m_currentZoomPercentage = GetZoomPercentage(currentDistance);

        float percentage = Mathf.Clamp(m_currentZoomPercentage, 0f, 1f);
        // With bounds 50 to 150, a camera at 100 gets the spherical midpoint of the two rotations.
        var rotation = Quaternion.Slerp(Quaternion.Euler(MinRotation), Quaternion.Euler(MaxRotation), percentage);
        CameraToZoom.transform.rotation = rotation;

        FocusCameraOnPosition(focusPosition, currentDistance);

        m_targetDistance = currentDistance;
    }

    void Update()
    {
        if (m_isZooming || m_isStretching)
        {
            if (StretchBounds)
            {
                // With the defaults the target is held to 48 to 155, so a pinch past a bound
                // stretches the view a little.
                m_targetDistance = Mathf.Clamp(m_targetDistance, MinDistance - StretchMinDistance, MaxDistance + StretchMaxDistance);
            }
            else
            {
                m_targetDistance = Mathf.Clamp(m_targetDistance, MinDistance, MaxDistance);
            }
            
            Vector3 focusPosition = GetCameraFocusPosition();
            float currentDistance = Vector3.Distance(CameraToZoom.transform.position, focusPosition);

            if (!AreAlmostEqual(currentDistance, m_targetDistance))
            {
                float targetDampTime = currentDistance < MinDistance || currentDistance > MaxDistance ? StretchDampTime : DampTime;
                float nextDistance = Mathf.SmoothDamp(currentDistance, m_targetDistance, ref m_dampVelocity, targetDampTime);

                if (AreAlmostEqual(nextDistance, m_targetDistance))
                {
                    nextDistance = m_targetDistance;
                    m_isZooming = false;

                    // When we tick to a set position we may need to bounce back from being stretched
                    if (StretchBounds)
                    {
                        // Example: after a pinch out, a target of 155 settles, then the camera
                        // springs back to 150 using StretchDampTime.
                        if (nextDistance < MinDistance || nextDistance > MaxDistance)
                        {
                            // Restore distance to normal bounds once we update from being stretched
                            m_targetDistance = Mathf.Clamp(m_targetDistance, MinDistance, MaxDistance);
                            // Restore damping to continue updating
                            m_dampVelocity = 0;
                            m_isStretching = true;
                        }
                    }
                }
                else if (StretchBounds)
                {
                    nextDistance = Mathf.Clamp(nextDistance, MinDistance - StretchMinDistance, MaxDistance + StretchMaxDistance);
                }
                else
                {
                    nextDistance = Mathf.Clamp(nextDistance, MinDistance, MaxDistance);
                }

                if (nextDistance != currentDistance)
                {
                    float zoomPercentage = GetZoomPercentage(nextDistance);
                    // Tilt stops at the end rotations while stretched: the percentage is clamped
                    // here, but the stored zoom percentage is not.
                    float percentage = Mathf.Clamp(zoomPercentage, 0f, 1f);
                    var rotation = Quaternion.Slerp(Quaternion.Euler(MinRotation), Quaternion.Euler(MaxRotation), percentage);
                    CameraToZoom.transform.rotation = rotation;

                    FocusCameraOnPosition(focusPosition, nextDistance);

                    m_currentZoomPercentage = zoomPercentage;
                }
            }
        }
    }

    private void OnZoomChange(bool zoomIn)
    {
        // Zooming in shortens the distance; the target is not clamped here but by the next Update.
        m_targetDistance += zoomIn ? -ZoomIncrement : ZoomIncrement;
        
        m_dampVelocity = 0;
        m_isZooming = true;
        m_isStretching = false;
    }

    public void ZoomToPercentage(float percentage)
    {
        m_previousZoomPercentage = m_currentZoomPercentage;

        percentage = Mathf.Clamp(percentage, 0f, 1f);
        // Percentage 0.5 with bounds 50 to 150 gives 100.
        m_targetDistance = (percentage * (MaxDistance - MinDistance)) + MinDistance;

        m_dampVelocity = 0;
        m_isZooming = true;
        m_isStretching = false;
    }

    public void RestoreZoomPercentage()
    {
        ZoomToPercentage(m_previousZoomPercentage);
    }

    private bool AreAlmostEqual(float a, float b)
    {
        // Distances within 0.2 units count as arrived.
        return Mathf.Abs(a - b) < .2;
    }

    private float GetZoomPercentage(float distance)
    {
        return (distance - MinDistance) / (MaxDistance - MinDistance);
    }

    public Vector3 GetCameraFocusPosition()
    {
        Vector3 focusCoordinates = Vector3.zero;

        // Integer halves of the pixel size give the screen centre. A ray that misses the plane,
        // such as one parallel to it or pointing away, leaves the result at Vector3.zero.
        Ray ray = CameraToZoom.ScreenPointToRay(new Vector2(CameraToZoom.pixelWidth / 2, CameraToZoom.pixelHeight / 2));
        Plane plane = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));

        float hitDist = 0f;
        if(plane.Raycast(ray, out hitDist))
        {
            focusCoordinates = ray.GetPoint(hitDist);
        }

        return focusCoordinates;
    }
    
    public void FocusCameraOnPosition(Vector3 targetPosition, float distanceToTarget)
    {
        // Shifts the camera so the point distanceToTarget ahead of it lands on the target.
        // Example: a camera at (0,100,0) looking straight down, distance 80, target at the origin
        // gives an offset of (0,-20,0), so the camera moves to (0,80,0).
        Vector3 currentfocusPosition = CameraToZoom.transform.position + CameraToZoom.transform.forward * distanceToTarget;

        Vector3 delta = targetPosition - currentfocusPosition;
        if (delta != Vector3.zero)
        {
            CameraToZoom.transform.position += delta;
        }
    }
}
