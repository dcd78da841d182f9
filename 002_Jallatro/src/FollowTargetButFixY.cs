/*
 * Shifts this object each frame by the target's movement since it last moved, so the object
 * follows the target horizontally. The target must be set before Start runs.
 */
using UnityEngine;

public class FollowTargetButFixY : MonoBehaviour {
    public GameObject target;

    private Vector3 m_lastTargetPosition;

    void Start () {
        m_lastTargetPosition = target.transform.position;
    }

    void Update () {
        Vector3 currTargetPosition = target.transform.position;

        Vector3 positionDiff = m_lastTargetPosition - currTargetPosition;

        // Target didn't move.
        if (positionDiff.sqrMagnitude < Mathf.Epsilon) {
            return;  
        }
        
        m_lastTargetPosition = currTargetPosition;

        // Skip the y movements.
        if (Mathf.Abs(positionDiff.y) > 0.01f) {
            positionDiff.y = 0f;
        }

        this.transform.position -= positionDiff;
    }
}
