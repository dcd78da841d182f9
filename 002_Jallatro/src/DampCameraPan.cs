/*
 * Smoothly pans the camera's ground focus point toward a target. PanBy and PanTo set the target
 * and start panning. Update then damps the focus toward the target with Vector3.SmoothDamp, keeps
 * it inside the clamp bounds when they are enabled, and stops once it arrives. A locked PanTo
 * cannot be cancelled until it completes.
 */
using UnityEngine;
using Jallatro.Utils;

public class DampCameraPan : MonoBehaviour
{
    /// <summary>
    /// Approximately the time in seconds for the camera to position on the target.
    /// </summary>
    public float smoothTime = 0.05f;

    private Vector3 m_dampVelocity;
    private Vector3 m_targetFocusCoordinates;
    private bool m_panOnUpdate;
    /// <summary>
    /// True only while a locked PanTo runs, and cleared when any pan finishes.
    /// </summary>
    private bool m_isPanLocked;
    private bool m_clampEnabled;
    private Vector3 m_minClampCoordinates;
    private Vector3 m_maxClampCoordinates;

    void Update()
    {
        if (m_panOnUpdate)
        {
            Vector3 currentFocusCoordinates = CameraUtil.GetCameraFocusCoordinates(GetComponent<Camera>());
            if (currentFocusCoordinates != m_targetFocusCoordinates)
            {
                Vector3 nextFocusCoordinates = Vector3.SmoothDamp(currentFocusCoordinates, m_targetFocusCoordinates, ref m_dampVelocity, smoothTime);
                if (m_clampEnabled)
                {
                    Vector3 clampedFocusCoordinates = CameraUtil.ClampCoordinates(nextFocusCoordinates, m_minClampCoordinates, m_maxClampCoordinates);
                    if (nextFocusCoordinates != clampedFocusCoordinates)
                    {
                        // On each axis the clamp changed, the target moves to the bound; on other
                        // axes it is kept. Example: max x is 100, target x is 120 and next x is
                        // 105, so the target x becomes 100 and the pan can end at the edge instead
                        // of pushing forever.
                        float x = clampedFocusCoordinates.x != nextFocusCoordinates.x ? clampedFocusCoordinates.x : m_targetFocusCoordinates.x;
                        float z = clampedFocusCoordinates.z != nextFocusCoordinates.z ? clampedFocusCoordinates.z : m_targetFocusCoordinates.z;
                        m_targetFocusCoordinates = new Vector3(x, 0, z);

                        nextFocusCoordinates = clampedFocusCoordinates;
                    }
                }

                // SmoothDamp only approaches its target, so snapping when almost equal is what
                // ends the pan and releases the lock.
                if (CameraUtil.AreAlmostEqual(nextFocusCoordinates, m_targetFocusCoordinates))
                {
                    nextFocusCoordinates = m_targetFocusCoordinates;
                    m_panOnUpdate = false;
                    m_isPanLocked = false;
                }

                CameraUtil.FocusCameraOnCoordinates(GetComponent<Camera>(), nextFocusCoordinates);
            }
            else
            {
                m_panOnUpdate = false;
                m_isPanLocked = false;
            }
        }
    }

    public void EnableClamp(Vector3 minClampCoordinates, Vector3 maxClampCoordinates)
    {
        m_clampEnabled = true;
        m_minClampCoordinates = minClampCoordinates;
        m_maxClampCoordinates = maxClampCoordinates;
    }

    public void DisableClamp()
    {
        m_clampEnabled = false;
    }

    public void StartPan()
    {
        // Seeds the target from the camera's focus point, and later PanBy deltas accumulate from it.
        m_targetFocusCoordinates = CameraUtil.GetCameraFocusCoordinates(GetComponent<Camera>());
    }

    public void CancelPan()
    {
        if (!m_isPanLocked)
        {
            m_panOnUpdate = false;
        }
    }

    public void PanBy(Vector3 delta)
    {
        if (delta != Vector3.zero)
        {
            // Move the camera in the opposite direction
            m_targetFocusCoordinates -= new Vector3(delta.x, 0, delta.z);
            // Resetting the velocity restarts damping from rest toward the new target.
            m_dampVelocity = Vector3.zero;
            m_panOnUpdate = true;
        }
    }

    public void PanTo(Vector3 targetFocusCoordinates, bool lockPan)
    {
        if (m_targetFocusCoordinates != targetFocusCoordinates)
        {
            m_targetFocusCoordinates = new Vector3(targetFocusCoordinates.x, 0, targetFocusCoordinates.z);
            m_dampVelocity = Vector3.zero;
            m_panOnUpdate = true;
            m_isPanLocked = lockPan;
        }
    }
}
