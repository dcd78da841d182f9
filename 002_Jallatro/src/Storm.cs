using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Utils;

/// <summary>
/// "Storm" is how Rhapsody's ultimate ability works -
/// it spawns an area where units or towers can be damaged over time.
/// </summary>
public class Storm : MonoBehaviour, IObjectPoolable
{
    // The tick interval for damaging targets within an area.
    private const float NORMAL_STORM_TICK_INTERVAL = 1.0f;
    // Delay before freeing the storm back in the object pool.
    // In the event of Tower Rush, storms can go off long after the ability charge is ended -
    // waiting a short delay will prevent a new storm from destroying an existing one.
    private const float RELEASE_TO_POOL_DELAY = 2.0f;

    public StormType stormType;

    public CapsuleCollider stormCollider;
    public GameObject stormVisualizer;
    public GameObject gameplayEffect;

    public float stormRadius = 5.0f;
    public float stormDuration = 5.0f;

    // Private variables
    private DamageInfo m_damageInfo;
    private int m_abilityLevel = 0;

    private float m_originalColliderRadius;
    private Vector3 m_originalVisualizerScale;
    private float m_colliderRadius;
    private bool m_updateColliderRadius = false;

    private float m_stormTimer = 0.0f;
    private bool m_stormStarted = false;
    private bool m_allowStormEffects = false;

    // List of targets (units or towers) are that are hit by the storm
    private List<StormEntry> m_targetsInStorm = new List<StormEntry>();
    // List of targets are going to be removed from target list at end of storm update
    private List<StormEntry> m_targetsToRemove = new List<StormEntry>();

    bool m_ObjectPoolInitialized = false;

    private void Awake()
    {
        gameObject.tag = "Storm";

        if (stormCollider != null)
        {
            m_originalColliderRadius = stormCollider.radius;
        }
        else
        {
            Debug.LogWarning(gameObject.name + ": storm has no collider.");
        }

        if (stormVisualizer != null)
        {
            m_originalVisualizerScale = stormVisualizer.transform.localScale;
        }
    }

    private IEnumerator ObjectPoolAwake()
    {
        yield return new WaitForEndOfFrame();
        m_ObjectPoolInitialized = true;
    }

    public void RequestObjectPoolInit()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete()
    {
        return m_ObjectPoolInitialized;
    }

    /// <summary>
    /// This must be called immediately after being
    /// instantiated to initialize storm-related data.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="abilityLevel"></param>
    public void InitStorm(DamageInfo info, int abilityLevel)
    {
        m_damageInfo = info;
        m_abilityLevel = abilityLevel;

        // The designer-specified storm damage is a total,
        // but for implementation purposes we need to divide it
        // so it can be applied in intervals.
        // Thus if it's a ranged storm, it will deal the same
        // rawDamage, regardless of how long the duration is.
        m_damageInfo.rawDamage = m_damageInfo.rawDamage / stormDuration;
        m_damageInfo.isRanged = true;
    }

    /// <summary>
    /// Start storm.
    /// </summary>
    public void StartStorm()
    {
        StartCoroutine(StartStormCoroutine());
    }

    public IEnumerator StartStormCoroutine()
    {
        // Wait for Awake/Start to be called
        if (!m_ObjectPoolInitialized)
        {
            yield return new WaitForEndOfFrame();
        }

        if (m_damageInfo == null)
        {
            Debug.LogWarning (gameObject.name + ": storm damage info is null.");
        }

        if (stormCollider != null)
        {
            SetColliderRadius(stormRadius);
            stormCollider.enabled = true;
        }

        if (stormVisualizer != null)
        {
            SetVisualizerScale(stormRadius);
            stormVisualizer.SetActive(true);
        }

        m_stormStarted = true;
    }

    private void Update()
    {
        if (!m_stormStarted)
            return;

        UpdateStorm(Time.deltaTime);

        m_stormTimer += Time.deltaTime;
        // Storm lifetime is over; clean up.
        if (m_stormTimer >= stormDuration)
        {
            EndStorm();
        }
    }

    private void FixedUpdate ()
    {
        if (!m_stormStarted)
            return;

        if (m_updateColliderRadius && stormCollider != null)
        {
            stormCollider.radius = m_colliderRadius;
            m_updateColliderRadius = false;
        }

        m_allowStormEffects = true;
    }

    /// <summary>
    /// Change storm radius at any time (before storm begins or during its effect)
    /// </summary>
    /// <param name="radius"></param>
    private void SetColliderRadius(float radius)
    {
        if (stormCollider != null)
        {
            m_colliderRadius = radius;
            m_updateColliderRadius = true;
        }
    }

    private void SetVisualizerScale(float radius)
    {
        if (stormVisualizer != null)
        {
            float newScaleX = radius * m_originalVisualizerScale.x;
            float newScaleZ = radius * m_originalVisualizerScale.z;
            stormVisualizer.transform.localScale = new Vector3 (newScaleX, m_originalVisualizerScale.y, newScaleZ);
        }
    }

    /// <summary>
    /// Update for the damage/effect "storm" type.
    /// </summary>
    /// <param name="deltaTime"></param>
    private void UpdateStorm (float deltaTime)
    {
        foreach (StormEntry storm in m_targetsInStorm)
        {
            if (!IsTargetValid (storm.target))
            {
                m_targetsToRemove.Add(storm);
                continue;
            }

            // DONT DO damage & effects immediately after StartStorm is called or target’s collider leaves the storm area.
            if (m_allowStormEffects && storm.stayCounter == 0)
            {
                m_targetsToRemove.Add (storm);
                continue;
            }

            storm.intervalTimer += deltaTime;

            // Apply damage when needed
            // Never DO damage when storm time is out
            if ((storm.intervalTimer - NORMAL_STORM_TICK_INTERVAL >= 0.0f) &&
                storm.damageTimer < stormDuration)
            {
                // Deal damage.
                ApplyDamage(storm.target);

                // Apply effects, if applicable.
                ApplyEffects(storm.target);

                // Reset
                storm.stayCounter = 0;
                storm.intervalTimer -= NORMAL_STORM_TICK_INTERVAL;
                storm.damageTimer += 1;
            }
        }

        foreach (StormEntry storm in m_targetsToRemove)
        {
            m_targetsInStorm.Remove(storm);
        }
        m_targetsToRemove.Clear();

        m_allowStormEffects = false;
    }

    private void EndStorm ()
    {
        // Reset storm state
        if (stormCollider != null)
        {
            SetColliderRadius(m_originalColliderRadius);
            stormCollider.enabled = false;
        }

        if (stormVisualizer != null)
        {
            stormVisualizer.transform.localScale = m_originalVisualizerScale;
            stormVisualizer.SetActive(false);
        }

        m_damageInfo = null;
        m_abilityLevel = 0;
        m_stormTimer = 0.0f;
        m_allowStormEffects = false;
        m_stormStarted = false;
        m_ObjectPoolInitialized = false;

        m_targetsInStorm.Clear();
        m_targetsToRemove.Clear();

        ParticleSystemUtil.StopEmitters(gameObject);

        // We're done. Return to pool.
        ObjectPoolManager.instance.Release(gameObject, RELEASE_TO_POOL_DELAY);
    }

    /// <summary>
    /// Damages a specific target.
    /// </summary>
    /// <param name="target"></param>
    private void ApplyDamage (GameObject target)
    {
        DestroyableObject destroyable = target.GetComponent<DestroyableObject>();
        if (m_damageInfo != null && destroyable != null)
        {
            destroyable.Attacked(m_damageInfo);
        }
    }

    /// <summary>
    /// Applies effects on a target.
    /// </summary>
    /// <param name="target"></param>
    private void ApplyEffects (GameObject target)
    {
        if (gameplayEffect != null && m_damageInfo != null)
        {
            UnitStats stats = target.GetComponent<UnitStats>();
            ComplexUnitStatsModifier modifier = gameplayEffect.GetComponent<ComplexUnitStatsModifier>();
            if (stats != null && modifier != null && stats.CanAcceptModifier(modifier))
            {
                string reason = "[" + m_damageInfo.attacker.name + "] " + gameObject.name;
                EffectUtil.AttachEffect(m_damageInfo.attacker, target, gameplayEffect, reason, m_abilityLevel);
            }
        }
    }

    /// <summary>
    /// Called by StormReceiver if a new target has entered the storm.
    /// </summary>
    /// <param name="target"></param>
    public void TargetEnteredStorm(GameObject target, bool applyDamageImmediately)
    {
        StormEntry storm = GetTargetInStorm(target);
        if (storm == null && IsTargetValid (target))
        {
            storm = new StormEntry();
            storm.target = target;
            storm.stayCounter = 1;
            storm.intervalTimer = applyDamageImmediately ? NORMAL_STORM_TICK_INTERVAL : 0.0f;
            m_targetsInStorm.Add(storm);
        }
    }

    /// <summary>
    /// Called by StormReceiver while a new target 
    /// continues to be inside the storm area.
    /// </summary>
    /// <param name="target"></param>
    public void TargetStayedInStorm(GameObject target)
    {
        // Target has stayed in the storm. 
        StormEntry storm = GetTargetInStorm(target);
        if (storm != null)
        {
            ++storm.stayCounter;
        }
    }

    /// <summary>
    /// Return the storm for target that are currently in storm.
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    private StormEntry GetTargetInStorm(GameObject target)
    {
        foreach (StormEntry storm in m_targetsInStorm)
        {
            if (storm.target != null && storm.target == target)
            {
                return storm;
            }
        }
        return null;
    }

    /// <summary>
    /// An entry representing a target in the storm's area of effect.
    /// </summary>
    private class StormEntry
    {
        public GameObject target;       	// The GameObject serving as the target; usually a unit.
        // Handle target duplicated in m_TargetsInStorm. A target just can be on one storm.
        public int stayCounter;       	// The number of times the target has remained in storm's radius. 
        public float intervalTimer;			// A timer for periodic damage
        public float damageTimer;			// A timer for total damage
    }

    /// <summary>
    /// Returns true if target is a valid target for storm.
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    private bool IsTargetValid (GameObject target)
    {
        if (target == null || m_damageInfo == null)
        {
            return false;
        }

        if (!LayerUtil.IsInLayerMask(target, m_damageInfo.attackerTargetMask))
        {
            return false;
        }

        DestroyableObject destroyable = target.GetComponent<DestroyableObject>();
        if (destroyable == null || destroyable.destroyed)
        {
            return false;
        }

        return true;
    }
}
