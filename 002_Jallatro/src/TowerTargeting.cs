/*
 * Every checkInterval seconds, the tower looks for the closest enemy in attack range and hands it
 * to its Attack component. Attack then calls DoAttackTarget back on each attack. That call either
 * starts the active ability tracker or deals a normal hit. Start sets up the callback and
 * OnDestroy removes it.
 */
using UnityEngine;
using Jallatro;
using Jallatro.Utils;

public class TowerTargeting : MonoBehaviour
{
    private Attack m_attack;
    private float m_intervalTimer;
    private PlayMakerFSM m_activeAbility;
    private ActiveAbilityTracker m_abilityTracker;

    public float checkInterval = 0.5f;

    private void Start()
    {
        m_attack = GetComponent<Attack>();
        if (m_attack != null)
        {
            m_attack.OnAttackCallback = DoAttackTarget;
        }
        // Starting the timer at checkInterval makes the first Update search for a target at once,
        // instead of waiting a full interval.
        m_intervalTimer = checkInterval;

        m_activeAbility = PlayMakerUtil.GetPlayMakerFSM(gameObject, PlayMakerFsmName.ACTIVE_ABILITY);
        m_abilityTracker = GameObjectUtil.GetOrCreateComponent<ActiveAbilityTracker>(gameObject);
    }

    private void OnDestroy()
    {
        if (m_attack != null)
        {
            // Clearing the callback stops Attack from calling into this component after it is
            // destroyed.
            m_attack.OnAttackCallback = null;
            m_attack = null;
        }
    }

    private void Update ()
    {
        m_intervalTimer += Time.deltaTime;

        if (m_intervalTimer >= checkInterval)
        {
            UpdateAttackTarget();
            // The timer is set back to zero, not reduced, so time past the interval is dropped:
            // with 0.5 and a 0.6 second frame, the next check comes 0.5 seconds later.
            m_intervalTimer = 0f;
        }
    }

    /// <summary>
    /// Game calls this everytime we attack. For Rhapsody, we delay
    /// until we meet certain conditions to perform our ability attack.
    /// </summary>
    /// <param name="target"></param>
    public void DoAttackTarget(GameObject target)
    {
        // All five conditions must hold. When the tracker starts, DamageEnemy is not called for
        // this attack.
        if (m_abilityTracker != null && m_activeAbility != null &&
            m_abilityTracker.CanActivate() &&
            ActiveAbilityUtil.CanActivateAbility(gameObject, m_activeAbility) &&
            ActiveAbilityUtil.ShouldActivateAbility(gameObject, m_activeAbility))
        {
            m_abilityTracker.StartTracker(m_activeAbility);
        }

        // Else, cannot use ability and just perform a standard attack.
        else if (m_attack != null)
        {
            m_attack.DamageEnemy();
        }
    }

    private void UpdateAttackTarget()
    {
        if (m_attack == null)
        {
            return;
        }

        DestroyableObject destroyable = GetComponent<DestroyableObject>();
        if (destroyable == null || destroyable.destroyed)
        {
            return;
        }

        // Picks layer 17 when this tower is on layer 16, and layer 16 for any other layer. The
        // mask has that single bit set, for example 1 << 17 = 131072.
        int targetLayer = gameObject.layer == 16 ? 17 : 16;
        LayerMask targetMask = 1 << targetLayer;

        // Find enemy target within our attacking range
        GameObject target = FindTargetUtil.FindClosestTargetWithinAttackRange(gameObject, targetMask);
        // A null result leaves the current target in place, and the same target is not set again.
        if (target != null && target != m_attack.Target)
        {
            m_attack.Target = target;
        }
    }
}
