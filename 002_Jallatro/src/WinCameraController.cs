/*
 * Each frame, eases the camera toward an offset in the hero's local space and turns it smoothly
 * toward a look-at point raised by LookAtVerticalOffset. The point is the hero, or LookAtTarget
 * when one is set. The hero comes from SwapHero, and the camera holds still and keeps asking for
 * it while none is available.
 */
using UnityEngine;

public class WinCameraController : MonoBehaviour {
    public Vector3 DesiredCameraPosition = new Vector3(0, 2f, -4f);
    public float LerpSpeed = 0.08f;

    public float LookAtVerticalOffset = 1.6f;
    public float LookAtSpeed = 14;

    public GameObject LookAtTarget;

    private GameObject m_hero;

    // Use this for initialization
    void Start()
    {
        FindHero();
    }

    // Update is called once per frame
    void Update()
    {
        if (m_hero == null)
        {
            FindHero();
            return;
        }

        // TransformPoint makes the offset rotate with the hero, so the default of (0,2,-4) keeps
        // the camera 2 units up and 4 units behind.
        Vector3 desiredWorldPosition = m_hero.transform.TransformPoint(DesiredCameraPosition);
        // A fixed fraction per frame is used: 0.08 closes 8% of the remaining gap on every frame,
        // so the approach speed depends on frame rate.
        transform.position = Vector3.Lerp(transform.position, desiredWorldPosition, LerpSpeed);

        Vector3 lookAtPoint = m_hero.transform.position;
        if (LookAtTarget)
        {
            lookAtPoint = LookAtTarget.transform.position;
        }
        lookAtPoint.y += LookAtVerticalOffset;

        Quaternion oldCameraRotation = transform.rotation;
        // LookAt is called only to compute the target rotation. The blend then restarts from the
        // old rotation, with a factor of 14 times deltaTime, about 0.23 at 60 frames per second.
        transform.LookAt(lookAtPoint);
        Quaternion desiredCameraRotation = transform.rotation;

        transform.rotation = Quaternion.Lerp(oldCameraRotation, desiredCameraRotation, LookAtSpeed * Time.deltaTime);
    }

    private void FindHero()
    {
        if (SwapHero.instance)
        {
            m_hero = SwapHero.instance.currentHero;
        }
        else
        {
            m_hero = null;
        }
    }
}
