/*
 * Brings a unit to a rally point once, then removes itself. Initialize picks the mode from the
 * distance. At 25 or more, it stops the unit, which Update then teleports to the point's position
 * and rotation after one second, playing SwapIn if an Animator exists. Anything closer walks there
 * with the animation speed set to 2 and the previous speed cached. Update ends the rally on
 * arrival, on teleport or after 1.5 seconds, and OnDestroy announces UNIT_RALLIED to match the
 * RALLYING_UNIT event that Initialize sends.
 */
using UnityEngine;
using Jallatro.Utils;

public class Rally : MonoBehaviour
{
    private const float MIN_DISTANCE_TO_TELEPORT = 25f;
    private const float TELEPORT_DELAY = 1f;
    private const float RALLY_ANIMATION_SPEED = 2.0f;
    private const float AUTO_DESTROY_DELAY = 1.5f;

    private GameObject m_rallyPoint;
    private Locomotion m_locomotion;
    private float m_timeElapsed;
    private bool m_markForTeleport;
    private float m_cachedAnimationSpeed;
    private bool m_markForDestruction;

    private bool m_initialized;

    public void Initialize(GameObject rallyPoint)
    {
        m_rallyPoint = rallyPoint;

        m_locomotion = gameObject.GetComponent<Locomotion>(false);
        if (m_locomotion == null)
        {
            // Without a Locomotion there is nothing to move, so the component removes itself and
            // leaves m_initialized false.
            Destroy(this);
            return;
        }

        // For example, a unit 30 away is teleported, while one 10 away walks.
        float distance = m_locomotion.DistanceToPosition(m_rallyPoint.transform.position);
        if (distance >= MIN_DISTANCE_TO_TELEPORT)
        {
            m_locomotion.Stop();
            m_markForTeleport = true;
        }
        else
        {
            m_cachedAnimationSpeed = m_locomotion.GetAnimationSpeed();
            m_locomotion.ChangeAnimationSpeed(RALLY_ANIMATION_SPEED);
            m_locomotion.MoveTo(m_rallyPoint.transform.position);
            m_markForTeleport = false;
        }

        GameEventData rallyingEvent = new GameEventData();
        rallyingEvent.sender = gameObject;
        rallyingEvent.receiver = gameObject;
        rallyingEvent.eventName = "RALLYING_UNIT";
        GameEventUtil.SendGameObjectEvent(rallyingEvent);

        m_initialized = true;
    }

    private void Update()
    {
        if (!m_initialized || m_markForDestruction)
        {
            return;
        }

        m_timeElapsed += Time.deltaTime;
        if (m_timeElapsed >= AUTO_DESTROY_DELAY)
        {
            m_markForDestruction = true;
            // The cached speed is restored only if the speed is still the rally value, so a speed
            // changed meanwhile by something else is left alone; the teleport path never changed
            // it.
            if (!m_markForTeleport && m_locomotion.GetAnimationSpeed() == RALLY_ANIMATION_SPEED)
            {
                m_locomotion.ChangeAnimationSpeed(m_cachedAnimationSpeed);
            }
        }

        if (m_markForTeleport)
        {
            // Because TELEPORT_DELAY is below AUTO_DESTROY_DELAY, the teleport normally happens
            // before the timeout ends the rally.
            if (m_timeElapsed >= TELEPORT_DELAY)
            {
                // Play swap in animation if it exists
                Animator animator = gameObject.GetComponent<Animator>(false);
                if (animator != null)
                {
                    animator.Play("SwapIn");
                }

                transform.position = m_rallyPoint.transform.position;
                transform.rotation = m_rallyPoint.transform.rotation;
                m_markForDestruction = true;
            }
        }
        else
        {
            // Arrival is a straight-line distance under 0.25, after which movement stops and the
            // unit takes the point's rotation.
            float distance = Vector3.Distance(transform.position, m_rallyPoint.transform.position);
            // 0.36 is the default distance to hit a target in behaviors like Seek
            // Based on that, differs between each unit
            // Sub to racer/car/mech is 0.25 which is smaller than 0.36
            // Scaled .36 to 0.25, running speed to 9/10, and used racer's 0.25 seek distance
            if (distance < 0.25f)
            {
                if (m_locomotion.GetAnimationSpeed() == RALLY_ANIMATION_SPEED)
                {
                    m_locomotion.ChangeAnimationSpeed(m_cachedAnimationSpeed);
                }
                m_locomotion.Stop();
                transform.rotation = m_rallyPoint.transform.rotation;
                m_markForDestruction = true;
            }
        }

        // Wait until the end of this update to delete this instance
        if (m_markForDestruction)
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        m_locomotion = null;
        m_rallyPoint = null;

        // Trigger tutorial Rally events
        GameEventData ralliedEvent = new GameEventData();
        ralliedEvent.sender = gameObject;
        ralliedEvent.receiver = gameObject;
        ralliedEvent.eventName = "UNIT_RALLIED";
        GameEventUtil.SendGameObjectEvent(ralliedEvent);
    }
}
