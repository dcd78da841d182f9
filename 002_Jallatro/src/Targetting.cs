/*
 * Picks a combat target for a unit. Every 0.5 s, starting 0.1 s after Start, AcquireTargets
 * rebuilds a cache of living, targetable objects found by a sphere overlap within the targeting
 * radius. Each frame UpdateTarget prunes the cache, scores every entry by direction, distance,
 * layer and current-target status, and keeps the best one. Under mobile controls the best entry
 * replaces the target every frame; otherwise it only fills an empty target. LockTarget freezes
 * selection for one second and turns the unit toward its target.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;
using Jallatro.Utils;

public class Targetting : GameBehaviour
{

    /// <summary>
    /// The 12 here is replaced in Awake by the larger of MIN_TARGETING_RADIUS and the unit's attack
    /// range.
    /// </summary>
    float m_targetingRadius = 12f;

    const float WEIGHT_DISTANCE = 50.0f;
    const float WEIGHT_LAYER = 45f;
    const float WEIGHT_DIRECTION = 12.0f;
    const float WEIGHT_CURRENT_TARGET = 8.0f;
    const float MIN_TARGETING_RADIUS = 15.0f;
    const float UNLOCK_TARGET_DELAY = 1.0f;

    DestroyableObject m_destroyable;
    Animator m_animator;
    GameObject m_target;
    GameObject m_playerSelectedTarget;
    List<GameObject> m_targetCache = new List<GameObject>();
    /// <summary>
    /// Physics layer mask for the sweep; ScoreLayer gives its bonus to the same layer.
    /// </summary>
    int m_targetingMask;
    /// <summary>
    /// While true, UpdateTarget keeps the current target and turns the unit toward it.
    /// </summary>
    bool m_targetLocked;
    /// <summary>
    /// Animator state tag that blocks the turn toward a locked target while that state plays.
    /// </summary>
    static int rollingTagHash = Animator.StringToHash("rolling");

    void Awake()
    {
        m_destroyable = GetComponent<DestroyableObject>();
        m_animator = gameObject.GetComponent<Animator>();
        m_target = null;
        m_targetingMask = 1 << 17;
        // Default to a minimum targeting range of 15 units to ensure weapon multipliers don't over amplify.
        m_targetingRadius = MIN_TARGETING_RADIUS;
        UnitStats unitStats = gameObject.GetComponent<UnitStats>();
        if (unitStats != null)
        {
            // For example, AttackRange 10 gives 15 and AttackRange 20 gives 20.
            m_targetingRadius = Mathf.Max(unitStats.AttackRange, m_targetingRadius);
        }
        m_targetLocked = false;
    }

    void Start()
    {
        // AcquireTargets is invoked by name.
        InvokeRepeating("AcquireTargets", 0.1f, 0.5f);
        Messenger.AddListener<GameObject, GameObject>("KILLED_UNIT", OnUnitKilled);
    }

    void OnDestroy()
    {
        // Unregisters the kill listener added in Start.
        if (Messenger.HasListener("KILLED_UNIT"))
        {
            Messenger.RemoveListener<GameObject, GameObject>("KILLED_UNIT", OnUnitKilled);
        }
    }

    void OnUnitKilled(GameObject unit, GameObject attacker)
    {
        // Rebuilds the cache at once when the current target dies instead of waiting for the next
        // sweep. The target itself is replaced in the next UpdateTarget.
        if (unit == m_target)
        {
            AcquireTargets();
        }
    }

    void Update()
    {
        // Dead units, and units without a DestroyableObject, stop updating their target.
        if (m_destroyable && !m_destroyable.destroyed) {
            UpdateTarget();
        }
    }

    void UpdateTarget()
    {
        // Sweep cache for stale targets
        m_targetCache.RemoveAll(item => item == null);
        // Iterate through cache
        List<GameObject> delTargets = new List<GameObject>();
        // The best score starts at 0, so with an empty cache currentHighestTarget stays null,
        // which clears the target under mobile controls.
        GameObject currentHighestTarget = null;
        float currentHighestScore = 0f;
        foreach (GameObject targetableObj in m_targetCache)
        {
            if (targetableObj == null)
            {
                continue;
            }

            // Skip stale or dead targets
            DestroyableObject targetableDestroyable = targetableObj.GetComponent<DestroyableObject>();
            // Entries that fail SphereCheck are skipped but kept in the cache; only destroyed ones
            // are queued for removal.
            if (targetableDestroyable == null || targetableDestroyable.destroyed || !SphereCheck(targetableDestroyable.GetComponent<Collider>()))
            {
                if (targetableDestroyable != null && targetableDestroyable.destroyed)
                {
                    delTargets.Add(targetableObj);
                }
                continue;
            }

            // Skip if target has moved far away
            float distance = Vector3.Distance(transform.position, targetableObj.transform.position);
            
            // Entries beyond 1.5 times the radius are dropped, e.g. past 22.5 units with a 15 unit
            // radius.
            if (distance > m_targetingRadius * 1.5f)
            {
                delTargets.Add(targetableObj);
                continue;
            }

            // Score Target
            float score = ScoreDirection(targetableObj, distance);
            score += ScoreDistance(targetableObj, distance);
            score += ScoreLayer(targetableObj);
            score += ScoreCurrentTarget(targetableObj);
            if (score > currentHighestScore)
            {
                currentHighestTarget = targetableObj;
                currentHighestScore = score;
            }
        }

        // Remove stale targets
        foreach (GameObject delObj in delTargets)
        {
            // Removal happens after the loop because the cache can't be changed while it is being
            // enumerated.
            m_targetCache.Remove(delObj);
        }

        // Attempt to acquire new target
        if (!m_targetLocked)
        {
            // Because mobile follows the best score every frame, a PlayerSelectedTarget can be
            // replaced on the next frame unless the target is locked. Other controls keep any
            // non-null target.
            if (GameUtil.IsUsingMobileControls()) {
                if (m_target != currentHighestTarget)
                {
                    m_target = currentHighestTarget;
                }
            }
            else if (m_target == null)
            {
                m_target = currentHighestTarget;
            }
        }

        // Update animator
        if (m_animator != null) {
            // Eases toward the target by 2.5 times the frame time each frame. LookRotation uses
            // only the direction of v.
            if (m_animator.GetCurrentAnimatorStateInfo(0).tagHash != rollingTagHash &&
                m_targetLocked && m_target != null) 
            {
                float distance = Vector3.Distance(transform.position, m_target.transform.position);
                Vector3 v = (m_target.transform.position - transform.position).normalized * distance;
                Quaternion lookRotation = Quaternion.LookRotation(v);
                transform.rotation = Quaternion.Lerp(transform.rotation, lookRotation, Time.deltaTime * 2.5f);
            }
        }

    }

    /**
	 * Returns the player selected target
	 */

    public GameObject PlayerSelectedTarget
    {
        get
        {
            return m_playerSelectedTarget;
        }
        set
        {
            // A player choice also becomes the current target immediately.
            m_playerSelectedTarget = value;
            m_target = value;
        }
    }

    /**
	 * Returns the target 
	 */

    public GameObject Target
    {
        get
        {
            return m_target;
        }
        set
        {
            m_target = value;
        }
    }

    /**
	 * Force lock the target for a short time
	 */
    public void LockTarget()
    {
        // A second call within the second doesn't extend the lock, because the earlier scheduled
        // UnlockTarget still runs.
        m_targetLocked = true;
        Invoke("UnlockTarget", UNLOCK_TARGET_DELAY);
    }

    /**
     * Unlock Target
     */
    private void UnlockTarget()
    {
        m_targetLocked = false;
    }

    /**
     *  Acquires targets within range.
     */
    private void AcquireTargets()
    {
        // Prefer to target enemies.
        AcquireTargetsWithMask(m_targetingMask);
    }

    /// <summary>
    /// The cache is rebuilt from scratch on every sweep, so entries that left the radius vanish
    /// here even if UpdateTarget kept them.
    /// </summary>
    private void AcquireTargetsWithMask(int mask)
    {
        // Clear Target Cache
        m_targetCache.Clear();

        // Sweep nearby characters
        List<Collider> usersInRange = new List<Collider>(Physics.OverlapSphere(transform.position, m_targetingRadius, mask));
        foreach(Collider c in usersInRange)
        {
            DestroyableObject destroyableObject = c.gameObject.GetComponent<DestroyableObject>();
            if (destroyableObject == null)
            {
                continue;
            }

            // Disregard targets that are dead
            if (destroyableObject.destroyed || !destroyableObject.isTargetable)
            {
                continue;
            }

            // Exclude targets if out of sight
            if (this.HasRangedWeapon() == true && !GameBehaviour.SphereCheck(gameObject, c, (1 << gameObject.layer), 0.5f))
            {
                continue;
            }

            // An object with several colliders is cached only once.
            if (!m_targetCache.Contains(c.gameObject))
            {
                m_targetCache.Add(c.gameObject);
            }
        }
    }

    /* SCORING METHODS */
    float ScoreCurrentTarget(GameObject obj)
    {
        if (Target != null && Target == obj) 
        {
            return WEIGHT_CURRENT_TARGET;
        }
        return 0f;
    }

    float ScoreDistance(GameObject obj, float distance)
    {
        float score = 0f;
        // Score is 50 divided by distance, e.g. 5 at 10 units; entries past the radius but still
        // cached get 0.01.
        if (distance > m_targetingRadius)
        {
            return 0.01f;
        }
        score = (1.0f / distance) * WEIGHT_DISTANCE;
        return score;
    }

    float ScoreDirection(GameObject obj, float distance)
    {
        float score = 0f;
        // Vector3.Angle ignores length, so scaling by 20 and by distance doesn't change the
        // result. The score is 12 divided by the angle in degrees, e.g. 0.4 at 30 degrees.
        Vector3 forward = (transform.forward) * 20f;
        Vector3 toOther = ((obj.transform.position - transform.position).normalized * distance);
        float angle = Vector3.Angle(forward, toOther);
        score = (1.0f / angle) * WEIGHT_DIRECTION;
        return score;
    }

    float ScoreLayer(GameObject obj)
    {
        // Layer 17 is the same layer the sweep mask in Awake selects.
        return (obj.layer == 17) ? WEIGHT_LAYER : 0.0f;
    }
}
