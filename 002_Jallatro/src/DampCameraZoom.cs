/*
 * Smoothly zooms the camera toward a target distance from its ground focus point, within bounds
 * that are smaller on low-end devices. ZoomToDistance, ZoomToPercentage and ZoomBy set the target.
 * Update damps the distance each frame, may run into a small stretch margin and spring back, and
 * moves the camera. It also keeps a zoom percentage for callers and moves the fog with the
 * distance when fog is on.
 */
using UnityEngine;
using Jallatro.Utils;

public class DampCameraZoom : MonoBehaviour
{
    public float minDistance = 150f;
                public float maxDistance = 300f;
    public float lowEndMinDistance = 70f;
    public float lowEndMaxDistance = 90f;
    /// <summary>
    /// Approximately the time in seconds for the camera to position on the target.
    /// </summary>
    public float smoothTime = 0.25f;
    public bool stretchBounds = true;
    public float stretchMinDistance = 2f;
    public float stretchMaxDistance = 5f;
    /// <summary>
    /// Used when stretching the camera beyond the default bounds of the camera.
    /// </summary>
    public float stretchSmoothTime = 0.05f;

    // Zoom and stretch belong together as one smooth variable
    private bool m_zoomOnUpdate;
    private bool m_stretchOnUpdate;
    private float m_dampVelocity;
    private float m_targetDistance;
    private float m_currentDistance;
    /// <summary>
    /// Normally 0 to 1, but outside that range while stretched past the bounds; at 148 with bounds
    /// 150 to 300 it is about -0.013.
    /// </summary>
    private float m_currentZoomPercentage;

    public float currentDistance
    {
        get
        {
            return m_currentDistance;
        }
    }

    public float currentZoomPercentage
    {
        get
        {
            return m_currentZoomPercentage;
        }
    }

    void Start()
    {
        if(QualitySettingsUtil.IsLowEndDevice())
        {
            minDistance = lowEndMinDistance;
                       maxDistance = lowEndMaxDistance;
        }
        
        // Setup the camera starting distance
        CameraUtil.MoveCameraToDistanceFromFocus(GetComponent<Camera>(), (minDistance  + maxDistance) / 2);
        m_currentDistance = CameraUtil.GetCurrentDistanceFromFocus(GetComponent<Camera>());
        m_currentZoomPercentage = CalculateZoomPercentage(m_currentDistance);

        m_targetDistance = m_currentDistance;
    }

    void Update()
    {
        if (m_zoomOnUpdate || m_stretchOnUpdate)
        {
            if (stretchBounds)
            {
                // The target may sit stretchMinDistance below or stretchMaxDistance above the
                // normal bounds, which is 148 to 305 with the defaults.
                m_targetDistance = Mathf.Clamp(m_targetDistance, minDistance - stretchMinDistance, maxDistance + stretchMaxDistance);
            }
            else
            {
                m_targetDistance = Mathf.Clamp(m_targetDistance, minDistance, maxDistance);
            }

            Vector3 focusCoordinates = CameraUtil.GetCameraFocusCoordinates(GetComponent<Camera>());
            float currentDistance = Vector3.Distance(GetComponent<Camera>().transform.position, focusCoordinates);

            if (!CameraUtil.AreAlmostEqual(currentDistance, m_targetDistance))
            {
                // Outside the normal bounds the shorter stretch time is used, so a stretched
                // camera returns quickly.
                float targetDampTime = currentDistance < minDistance || currentDistance > maxDistance ? stretchSmoothTime : smoothTime;
                float nextDistance = Mathf.SmoothDamp(currentDistance, m_targetDistance, ref m_dampVelocity, targetDampTime);

                if (CameraUtil.AreAlmostEqual(nextDistance, m_targetDistance))
                {
                    nextDistance = m_targetDistance;
                    m_zoomOnUpdate = false;

                    // When we tick to a set position we may need to bounce back from being stretched
                    if (stretchBounds)
                    {
                        // Settling at a stretched distance re-targets the nearest normal bound and
                        // sets the stretch flag so the camera springs back. Only CancelZoom or
                        // ZoomToDistance clears that flag; until then Update keeps measuring each
                        // frame without moving.
                        if (nextDistance < minDistance || nextDistance > maxDistance)
                        {
                            // Restore distance to normal bounds once we update from being stretched
                            m_targetDistance = Mathf.Clamp(m_targetDistance, minDistance, maxDistance);
                            // Restore damping to continue updating
                            m_dampVelocity = 0;
                            m_stretchOnUpdate = true;
                        }
                    }
                }
                else if (stretchBounds)
                {
                    nextDistance = Mathf.Clamp(nextDistance, minDistance - stretchMinDistance, maxDistance + stretchMaxDistance);
                }
                else
                {
                    nextDistance = Mathf.Clamp(nextDistance, minDistance, maxDistance);
                }

                if (nextDistance != currentDistance)
                {
                    if (RenderSettings.fog)
                    {
                        UpdateFog(nextDistance);
                    }

                    m_currentZoomPercentage = CalculateZoomPercentage(nextDistance);

                    CameraUtil.MoveCameraToDistanceFromFocus(GetComponent<Camera>(), nextDistance);
                    m_currentDistance = nextDistance;
                }
            }
        }
    }

    private float CalculateZoomPercentage(float distance)
    {
        // Maps distance linearly onto the bounds: 187.5 with bounds 150 to 300 gives 0.25.
        // maxDistance must exceed minDistance, or the divisor is zero.
        return (distance - minDistance) / (maxDistance - minDistance);
    }

    public void CancelZoom()
    {
        m_zoomOnUpdate = false;
        m_stretchOnUpdate = false;
    }

    public void ZoomToDistance(float distance)
    {
        // An unchanged target leaves a running zoom and its velocity untouched.
        distance = Mathf.Clamp(distance, minDistance, maxDistance);
        if (m_targetDistance != distance)
        {
            m_targetDistance = distance;
            m_dampVelocity = 0;
            m_zoomOnUpdate = true;
            m_stretchOnUpdate = false;
        }
    }

    public void ZoomToPercentage(float percentage)
    {
        percentage = Mathf.Clamp(percentage, 0f, 1f);

        // Percentage 0.25 with bounds 150 to 300 gives 0.25 × 150 + 150 = 187.5.
        float distance = (percentage * (maxDistance - minDistance)) + minDistance;

        ZoomToDistance(distance);
    }

    public void ZoomBy(float delta)
    {
        if (delta != 0)
        {
            // Adds to the pending target, not to the current distance, so repeated deltas during a
            // zoom add up.
            ZoomToDistance(m_targetDistance + delta);
        }
    }

    private void UpdateFog(float distance)
    {
        float fogStart = 30f;
        float fogRange = 90f;
        // Fog starts 30 units beyond the camera distance and ends 90 units further; at distance
        // 225 it runs from 255 to 345.
        RenderSettings.fogStartDistance = fogStart + distance;
        RenderSettings.fogEndDistance = fogStart + distance + fogRange;
    }

    public void FixFog()
    {
        // Uses the target distance, so the fog matches where a running zoom will settle.
        UpdateFog(m_targetDistance);
    }
}
