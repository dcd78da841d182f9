using UnityEngine;
using System.Collections;

/// <summary>
/// Complex unit modifiers have lifetimes and intervals, in addition to simple properties. They
/// need to be overwrittable by default (unlike their simple version).
/// </summary>
public class ComplexUnitStatsModifier : UnitStatsModifier, IObjectPoolable
{
    private const float RELEASE_TO_POOL_DELAY = 2.0f;

    public string ID = string.Empty;
    public int MaxStack = -1;
    public float Lifetime = -1.0f;
    public float TimePerDamageTimeSlice = -1.0f;
    public float DamagePercentAppliedOnAttach;
    public float DamagePercentPerTimeSlice;

    // Lifetime tracking
    // - How long the modifier has existed for
    private float m_lifetimeTimer = -1.0f;

    // Interval tracking for DoT damage (or other things that benefit from timed API calls)
    // - Each time slice may apply damage, buff, whatever
    // - How long since the last application
    // - How much damage it does to the unit
    private float m_timeSliceTimer = -1.0f;
    private float m_timeSliceDamage;

    // Default objects to ObjectPoolInitialized = true so that ObjectPoolManager does not complain
    private bool m_ObjectPoolInitialized = true;

    public float lifeTimeTimer
    {
        get
        {
            return m_lifetimeTimer;
        }
    }

    public float timeSliceTimer
    {
        get
        {
            return m_timeSliceTimer;
        }
    }

    public float timeSliceDamage
    {
        get
        {
            return m_timeSliceDamage;
        }
    }

    IEnumerator ObjectPoolAwake()
    {
        yield return new WaitForEndOfFrame();
        m_ObjectPoolInitialized = true;
    }

    public void RequestObjectPoolInit()
    {
        m_ObjectPoolInitialized = false;
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete()
    {
        return m_ObjectPoolInitialized;
    }

    public override bool Attach(GameObject caster, GameObject target)
    {
        if (!base.Attach(caster, target))
        {
            CleanUp();
            return false;
        }
        StartCoroutine(AttachCoroutine(caster, target));
        return true;
    }

    IEnumerator AttachCoroutine(GameObject caster, GameObject target)
    {
        if (!m_ObjectPoolInitialized)
        {
            yield return new WaitForEndOfFrame();
        }

        // Set parenting, so it moves along with the unit
        transform.SetParent(target.transform);
        transform.localPosition = Vector3.zero;

        // Lifetime
        m_lifetimeTimer = Lifetime;

        // Time sliced iterations, such as DoT
        if (m_caster != null)
        {
            UnitStats casterStats = m_caster.GetComponent<UnitStats>();
            if (casterStats != null)
            {
                m_timeSliceTimer = TimePerDamageTimeSlice;
                m_timeSliceDamage = casterStats.AttackDamage * DamagePercentPerTimeSlice;

                // Apply ALL the damage immediately on attach, if we have any to apply
                DestroyableObject targetDestroyable = m_target.GetComponent<DestroyableObject>();
                if (targetDestroyable != null && !targetDestroyable.destroyed && !Mathf.Approximately(DamagePercentAppliedOnAttach, 0))
                {
                    float attachDamage = casterStats.AttackDamage * DamagePercentAppliedOnAttach;
                    targetDestroyable.Attacked(new DamageInfo(m_caster, attachDamage));
                }
            }
        }
    }

    public override bool Detach()
    {
        if (!m_isAttached)
        {
            return false;
        }

        bool result = base.Detach();

        CleanUp();

        return result;
    }

    protected void Update()
    {
        if (!m_isAttached)
        {
            return;
        }

        // Account for time sliced iterations of the modifier
        if (m_timeSliceTimer > 0.0f)
        {
            m_timeSliceTimer -= Time.deltaTime;
            if (m_timeSliceTimer <= 0.0f && m_target != null)
            {
                DestroyableObject targetDestroyable = m_target.GetComponent<DestroyableObject>();
                if (targetDestroyable != null && !targetDestroyable.destroyed && !Mathf.Approximately(m_timeSliceDamage, 0))
                {
                    targetDestroyable.Attacked(new DamageInfo(m_caster, m_timeSliceDamage));
                }
                m_timeSliceTimer = m_timeSliceTimer + TimePerDamageTimeSlice;
            }
        }

        // Manage lifetime
        if (m_lifetimeTimer > 0.0f)
        {
            m_lifetimeTimer -= Time.deltaTime;
            if (m_lifetimeTimer <= 0.0f)
            {
                Detach();
            }
        }
    }

    private void CleanUp()
    {
        StopAllCoroutines();

        // Reset state
        source = string.Empty;
        level = 0;
        m_caster = null;
        m_target = null;
        m_isAttached = false;

        // Reset object pool state
        m_lifetimeTimer = -1.0f;
        m_timeSliceTimer = -1.0f;
        m_timeSliceDamage = 0f;
        m_ObjectPoolInitialized = false;

        // Reset parenting
        transform.SetParent(null);

        // Manage particle emitters
        Jallatro.Utils.ParticleSystemUtil.StopEmitters(gameObject);

        // Release to object pool
        MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(gameObject, RELEASE_TO_POOL_DELAY);
    }
}
