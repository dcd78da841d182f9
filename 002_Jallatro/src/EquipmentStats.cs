/*
 * Holds equipment stat values loaded through InitializeFromJSON and derives attack damage, armor
 * and maximum hit points from them. Each derived stat uses the same formula: the base value times
 * RankMultiplier times one plus its base multiplier, plus PerLevelMultiplier times the per-level
 * total, all scaled by PromotionMultiplier. The rank, per-level and promotion multipliers come
 * from ItemStats.
 */
using UnityEngine;

using Jallatro.Utils;
using Jallatro.Serialization;

public class EquipmentStats : ItemStats
{
    public delegate void EquipmentStatsChanged();
    public EquipmentStatsChanged EquipmentStatsChangedCallback;

    // equipment stats

    // melee - projectile speed (always set to infinity for melee)
    // range - projectile speed
    // magic - projectile speed
    [InitializeFromJSON]
    public float ProjectileSpeed;

    // fixed attack damage
    [InitializeFromJSON]
    public float BaseAttackDamage;
    [InitializeFromJSON]
    public float PerLevelAttackDamage;

    // fixed armor
    [InitializeFromJSON]
    public float BaseArmor;
    [InitializeFromJSON]
    public float PerLevelArmor;

    // fixed health
    [InitializeFromJSON]
    public float BaseHitPoints;
    [InitializeFromJSON]
    public float PerLevelHitPoints;

    // attack damage percentage multiplier applied AFTER fixed amount
    [InitializeFromJSON]
    public float BaseAttackDamageMultiplier;
    [InitializeFromJSON]
    public float PerLevelAttackDamageMultiplier;

    // armor multiplier (percentage) - applied AFTER fixed amount
    [InitializeFromJSON]
    public float BaseArmorMultiplier;
    [InitializeFromJSON]
    public float PerLevelArmorMultiplier;

    // health multiplier (percentage) - applied AFTER fixed amount
    [InitializeFromJSON]
    public float BaseHitPointsMultiplier;
    [InitializeFromJSON]
    public float PerLevelHitPointsMultiplier;

    public float AttackDamage
    {
        get
        {
            // Example: base 10, RankMultiplier 2 and multiplier 0.5 give 30; per-level total 5
            // with PerLevelMultiplier 3 adds 15; the sum of 45 times PromotionMultiplier 1.2 gives
            // 54.
            return (BaseAttackDamage * RankMultiplier * (1 + BaseAttackDamageMultiplier) +
                PerLevelMultiplier * TotalPerLevelAttackDamage) *
                PromotionMultiplier;
        }
    }

    public float TotalPerLevelAttackDamage
    {
        get
        {
            // The per-level multiplier is a fraction: PerLevelAttackDamage 4 with multiplier 0.25
            // gives 5 per level.
            return PerLevelAttackDamage * (1 + PerLevelAttackDamageMultiplier);
        }
    }

    public float Armor
    {
        get
        {
            // Same shape as AttackDamage; with every multiplier at 0 and rank and promotion at 1,
            // the result is BaseArmor plus PerLevelMultiplier times PerLevelArmor.
            return (BaseArmor * RankMultiplier * (1 + BaseArmorMultiplier) +
                PerLevelMultiplier * TotalPerLevelArmor) * PromotionMultiplier;
        }
    }

    public float TotalPerLevelArmor
    {
        get
        {
            return PerLevelArmor * (1 + PerLevelArmorMultiplier);
        }
    }

    public float MaxHitPoints
    {
        get
        {
            return (BaseHitPoints * RankMultiplier * (1 + BaseHitPointsMultiplier) +
                PerLevelMultiplier * TotalPerLevelMaxHitPoints) *
                PromotionMultiplier;
        }
    }

    public float TotalPerLevelMaxHitPoints
    {
        get
        {
            // A multiplier of 0 leaves PerLevelHitPoints unchanged, and -1 cancels per-level
            // health entirely.
            return PerLevelHitPoints * (1 + PerLevelHitPointsMultiplier);
        }
    }
}
