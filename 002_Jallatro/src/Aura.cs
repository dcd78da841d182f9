/*
 * Applies a gameplay effect to targets near a caster at a fixed interval, with a cooldown per
 * target. After Activate, Update ages the cooldown entries every frame, and every 0.5 seconds it
 * gathers colliders in a sphere around the caster. Each valid target that accepts the
 * ComplexUnitStatsModifier cached from the effect in Awake, and is not already cooling down,
 * receives the effect with probability applyEffectChance and then waits 30 seconds before it can
 * receive it again. Without that modifier, no target passes CanApplyEffect.
 */
using System.Collections.Generic;
using UnityEngine;

using Jallatro.Utils;
using Random = UnityEngine.Random;

public class Aura : MonoBehaviour
{
    private const float AURA_CHECK_INTERVAL = 0.5f;
    private const float AURA_COOLDOWN_INTERVAL = 30;

    private class AuraEntry
    {
        public GameObject target;
        public float cooldownTimer;
    }
    
    public GameObject gameplayEffect;
    /// <summary>
    /// Compared against Random.value on each check: 0.5 passes about half of the eligible targets,
    /// and 1 passes all of them.
    /// </summary>
    public float applyEffectChance = 0.5f;

    private GameObject m_caster;
    private float m_radius;
    private LayerMask m_targetMask;

    private ComplexUnitStatsModifier m_modifier;
    private bool m_auraActivated;

    private float m_intervalTimer;
    /// <summary>
    /// A target appears here after receiving the effect and stays until 30 seconds pass or it
    /// becomes invalid.
    /// </summary>
    private List<AuraEntry> m_targetsInCooldown = new List<AuraEntry>();
    private List<AuraEntry> m_targetsToRemove = new List<AuraEntry>();

    void Awake()
    {
        if (gameplayEffect == null)
        {
            Debug.LogWarning(name + ": aura has no gameplay effect.");
        }
        else
        {
            m_modifier = gameplayEffect.GetComponent<ComplexUnitStatsModifier>();
            if (m_modifier == null)
            {
                Debug.LogWarning(name + ": gameplay effect has no ComplexUnitStatsModifier component.");
            }
        }
    }
    
    void Update()
    {
        if (!m_auraActivated)
        {
            return;
        }

        // Update does nothing until Activate has been called, and it has no way to turn the aura
        // off again.
        UpdateAura(Time.deltaTime);

        m_intervalTimer += Time.deltaTime;
        if (m_intervalTimer >= AURA_CHECK_INTERVAL)
        {
            ApplyAuraEffect();
            // Subtracting instead of resetting keeps the overshoot: a timer of 0.52 runs the check
            // and carries 0.02 into the next interval.
            m_intervalTimer -= AURA_CHECK_INTERVAL;
        }
    }
    
    public void Activate(GameObject caster, float radius, LayerMask targetMask)
    {
        m_caster = caster;
        m_radius = radius;
        m_targetMask = targetMask;

        m_auraActivated = true;
    }

    private void UpdateAura(float deltaTime)
    {
        // Entries are collected first and removed afterwards, because the list cannot be changed
        // while foreach is iterating over it.
        foreach (AuraEntry entry in m_targetsInCooldown)
        {
            if (!IsTargetValid(entry.target))
            {
                m_targetsToRemove.Add(entry);
                continue;
            }

            entry.cooldownTimer += deltaTime;
            if (entry.cooldownTimer >= AURA_COOLDOWN_INTERVAL)
            {
                m_targetsToRemove.Add(entry);
            }
        }

        foreach (AuraEntry t in m_targetsToRemove)
        {
            m_targetsInCooldown.Remove(t);
        }

        m_targetsToRemove.Clear();
    }

    private void ApplyAuraEffect()
    {
        if (m_caster == null)
        {
            return;
        }

        // The sphere is centred on the caster, not on this object, so the aura follows the
        // caster's position.
        Collider[] colliders = Physics.OverlapSphere(m_caster.transform.position, m_radius, m_targetMask);
        if (colliders == null)
        {
            return;
        }

        for (int i = 0; i < colliders.Length; i++)
        {
            GameObject target = colliders[i].gameObject;
            if (IsTargetValid(target) && CanApplyEffect(target))
            {
                EffectUtil.AttachEffect(m_caster, target, gameplayEffect);
                AuraEntry newEntry = new AuraEntry();
                newEntry.target = target;
                newEntry.cooldownTimer = 0;
                // The cooldown entry is added right after the effect is attached, so later
                // colliders of the same object in this pass are rejected.
                m_targetsInCooldown.Add(newEntry);
            }
        }
    }

    private bool IsTargetValid(GameObject target)
    {
        if (target == null)
        {
            return false;
        }

        // It is possible for the mask to contain many items at once, so we should check as well.
        if (!LayerUtil.IsInLayerMask(target, m_targetMask))
        {
            return false;
        }

        DestroyableObject destroyable = target.GetComponent<DestroyableObject>();
        // Targets without a DestroyableObject, or already destroyed ones, never receive the
        // effect.
        if (destroyable == null || destroyable.destroyed)
        {
            return false;
        }

        return true;
    }

    private bool CanApplyEffect(GameObject target)
    {
        if (target == null)
        {
            return false;
        }

        // Check that the target can accept the modifier
        UnitStats targetStats = target.GetComponent<UnitStats>();
        if (targetStats == null || m_modifier == null || !targetStats.CanAcceptModifier(m_modifier))
        {
            return false;
        }

        // In case the target is already in the cooldown status
        foreach (AuraEntry entry in m_targetsInCooldown)
        {
            if (entry.target == target)
            {
                return false;
            }
        }

        // Check for the chance to apply the effect
        // The last thing we do, so that the lucky ones do not get abused.
        if (Random.value > applyEffectChance)
        {
            return false;
        }

        return true;
    }
}
