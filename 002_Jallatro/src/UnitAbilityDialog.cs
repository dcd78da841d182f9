/*
 * Builds the stat line shown for a unit's ability at the current level, the next level and the
 * absolute maximum level. GetAbilityStatInfo picks a helper by the PlayMaker FSM template name.
 * Each helper reads tuning values from the FSM variables, scales them with UnitItemUtil level
 * multipliers at currLevel, currLevel + 1 and the max, and formats them through AbilityStatInfo.
 * The event-driven case recurses into the template it references. A null template or an unknown
 * name yields null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using Jallatro.Helpers;
using Jallatro.Utils;

public class UnitAbilityDialog : BaseDialog
{
    #region Type Helpers

    /// <summary>
    /// Holds ready-to-show strings. Prefix, suffix and format are baked in when a Set method runs,
    /// so they must be set before those calls. The default "0.##%" multiplies by 100 and keeps at
    /// most two decimals, so 0.255 becomes "25.5%". The invariant culture keeps "." as the decimal
    /// mark on every device.
    /// </summary>
    protected class AbilityStatInfo
    {
        public string statName = string.Empty;
        public string prefix = string.Empty;
        public string suffix = string.Empty;
        public string format = "0.##%";

        public string currLevelStat = string.Empty;
        public string nextLevelStat = string.Empty;
        public string maxLevelStat = string.Empty;

        public void SetCurrLevelStat(float value)
        {
            // The current value is stored bare. The next and max values are inserted as the
            // "bonus" token of their own localized templates.
            currLevelStat = prefix + value.ToString(format, CultureInfo.InvariantCulture) + suffix;
        }

        public void SetNextLevelStat(float value)
        {
            string nextStatString = prefix + value.ToString(format, CultureInfo.InvariantCulture) + suffix;

            Dictionary<string, string> locDict = new Dictionary<string, string>() { { "bonus", nextStatString } };
            nextLevelStat = LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_NextAbilityLevelBonus", locDict);
        }

        public void SetMaxLevelStat(float value)
        {
            string maxStatString = prefix + value.ToString(format, CultureInfo.InvariantCulture) + suffix;

            Dictionary<string, string> locDict = new Dictionary<string, string>() { { "bonus", maxStatString } };
            maxLevelStat = LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_MaxAbilityLevelBonus", locDict);
        }
    }

    #endregion

    /// <summary>
    /// Returns null, after a warning, when the component or its template is missing, or when the
    /// template name matches no case below.
    /// </summary>
    protected AbilityStatInfo GetAbilityStatInfo(PlayMakerFSM abilityTemplate, int currLevel)
    {
        if (abilityTemplate == null || abilityTemplate.FsmTemplate == null)
        {
            Debug.LogWarning("GetAbilityStatInfo: ability template is null.");
            return null;
        }

        // The same absolute maximum is used for every ability, whatever level the unit has
        // reached.
        int absMaxLevel = UnitItemUtil.GetAbsoluteMaxAbilityLevel();

        // Dispatch is by exact, case-sensitive template name.
        switch (abilityTemplate.FsmTemplate.name)
        {
            case "MeleeComboAbility":
                return GetMeleeComboInfo(abilityTemplate, currLevel, absMaxLevel);
            case "MeleeAOEAbility":
                return GetMeleeAOEInfo(abilityTemplate, currLevel, absMaxLevel);
            case "ProjectileAOEAbility":
                return GetProjectileAOEInfo(abilityTemplate, currLevel, absMaxLevel);
            case "AOESpellAbility":
                return GetAOESpellInfo(abilityTemplate, currLevel, absMaxLevel);
            case "AOEStormAbility":
                return GetAOEStormInfo(abilityTemplate, currLevel, absMaxLevel);
			case "SummonAbility":
				return GetSummonInfo(abilityTemplate, currLevel, absMaxLevel);
			case "PassiveStatModifierAbility":
				return GetStatModifierInfo(abilityTemplate, currLevel, absMaxLevel);
            case "EventDrivenPassiveAbility":
                return GetEventDrivenInfo(abilityTemplate, currLevel, absMaxLevel);
			case "PassiveAuraAbility":
				return GetAuraInfo(abilityTemplate, currLevel, absMaxLevel);
            default:
                Debug.LogWarning("GetAbilityStatInfo: unsupported ability " + abilityTemplate.FsmTemplate.name);
                break;
        }

        return null;
    }

    #region Private Utility

    /// <summary>
    /// The damage multiplier is scaled per level. For example, a DamageMultiplier of 1.5 with a
    /// level multiplier of 1.2 gives 1.8, shown as "180%".
    /// </summary>
    private AbilityStatInfo GetMeleeComboInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = new AbilityStatInfo();

        float baseDmgMultiplier = abilityTemplate.FsmVariables.GetFsmFloat("DamageMultiplier").Value;

        abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeNameShort_AttackDamage");
        abilityInfo.SetCurrLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel));
        abilityInfo.SetNextLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel + 1));
        abilityInfo.SetMaxLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(maxLevel));

        return abilityInfo;
    }

    /// <summary>
    /// Same scaling as the melee combo, but the value is read from the ExplosionDamageMultiplier
    /// variable.
    /// </summary>
    private AbilityStatInfo GetMeleeAOEInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = new AbilityStatInfo();

        float baseDmgMultiplier = abilityTemplate.FsmVariables.GetFsmFloat("ExplosionDamageMultiplier").Value;
        
        abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeNameShort_AttackDamage");
        abilityInfo.SetCurrLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel));
        abilityInfo.SetNextLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel + 1));
        abilityInfo.SetMaxLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(maxLevel));

        return abilityInfo;
    }

    private AbilityStatInfo GetProjectileAOEInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = new AbilityStatInfo();

        // A count above one adds a suffix after the percentage, for example "150% x 3". A single
        // projectile gets no suffix.
        int projectileCount = abilityTemplate.FsmVariables.GetFsmInt("projectileCount").Value;
        if (projectileCount > 1)
        {
            abilityInfo.suffix = " x " + projectileCount;
        }

        float baseDmgMultiplier = abilityTemplate.FsmVariables.GetFsmFloat("DamageMultiplier").Value;

        abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeNameShort_AttackDamage");
        abilityInfo.SetCurrLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel));
        abilityInfo.SetNextLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel + 1));
        abilityInfo.SetMaxLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(maxLevel));

        return abilityInfo;
    }

    private AbilityStatInfo GetAOESpellInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = new AbilityStatInfo();

        float baseDmgMultiplier = abilityTemplate.FsmVariables.GetFsmFloat("ExplosionDamageMultiplier").Value;
        float currLvlValue = 0;
        float nextLvlValue = 0;
        float maxLvlValue = 0;

        // A zero explosion multiplier means the ability is described by the effect on its
        // Explosion object rather than by damage. If no effect is found there, the stat name stays
        // empty and all three values stay 0, shown as "0%".
        if (Mathf.Approximately(baseDmgMultiplier, 0))
        {
            GameObject desiredExplosion = abilityTemplate.FsmVariables.GetFsmGameObject("Explosion").Value;
            ComplexUnitStatsModifier explosiveEffect = EffectUtil.GetExplosiveEffect(desiredExplosion);

            if (explosiveEffect != null)
            {
                // Effects not named below keep AttackDamage as the stat they display.
                ItemStat displayStat = ItemStat.AttackDamage;

                abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeEffect_" + explosiveEffect.name);

                if (explosiveEffect.name == "EnrageEffect" ||
                    explosiveEffect.name == "EnfeebleEffect")
                {
                    displayStat = ItemStat.AttackDamage;
                }
                else if (explosiveEffect.name == "HolyArmorEffect")
                {
                    displayStat = ItemStat.Armor;
                }
                else if (explosiveEffect.name == "SwiftEffect" ||
                    explosiveEffect.name == "SlowEffect")
                {
                    displayStat = ItemStat.Speed;
                }

                currLvlValue = explosiveEffect.GetValueForDisplay(displayStat, currLevel);
                nextLvlValue = explosiveEffect.GetValueForDisplay(displayStat, currLevel + 1);
                maxLvlValue = explosiveEffect.GetValueForDisplay(displayStat, maxLevel);
            }
        }
        else
        {
            abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeNameShort_AttackDamage");
            currLvlValue = (baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel));
            nextLvlValue = (baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel + 1));
            maxLvlValue = (baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(maxLevel));

            // Reverse sign for healing
            if (abilityTemplate.name.Contains("Heal"))
            {
                // Applies when the FSM's GameObject name contains "Heal", case-sensitive. The stat
                // name is replaced and all three values have their sign flipped.
                abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeName_HealPower");
                currLvlValue *= -1;
                nextLvlValue *= -1;
                maxLvlValue *= -1;
            }
        }

        abilityInfo.SetCurrLevelStat(currLvlValue);
        abilityInfo.SetNextLevelStat(nextLvlValue);
        abilityInfo.SetMaxLevelStat(maxLvlValue);

        return abilityInfo;
    }

    private AbilityStatInfo GetAOEStormInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = new AbilityStatInfo();

        // Storm damage follows the same scaling, read from StormDamageMultiplier.
        float baseDmgMultiplier = abilityTemplate.FsmVariables.GetFsmFloat("StormDamageMultiplier").Value;

        abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeNameShort_AttackDamage");
        abilityInfo.SetCurrLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel));
        abilityInfo.SetNextLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(currLevel + 1));
        abilityInfo.SetMaxLevelStat(baseDmgMultiplier * UnitItemUtil.GetAbilityBonusMultiplier(maxLevel));

        return abilityInfo;
    }

    private AbilityStatInfo GetSummonInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = new AbilityStatInfo();

        // More than one summon adds a " x N" suffix, as with projectiles.
        int summonAmount = abilityTemplate.FsmVariables.GetFsmInt("SummonAmount").Value;
        if (summonAmount > 1)
        {
            abilityInfo.suffix = " x " + summonAmount;
        }

        // PercentOfUnit is scaled per level and shown as a percentage under the summon-power name.
        float baseSummonPowerPercent = abilityTemplate.FsmVariables.GetFsmFloat("PercentOfUnit").Value;

        abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeName_SummonPower");
        abilityInfo.SetCurrLevelStat(baseSummonPowerPercent * UnitItemUtil.GetAbilityBonusMultiplier(currLevel));
        abilityInfo.SetNextLevelStat(baseSummonPowerPercent * UnitItemUtil.GetAbilityBonusMultiplier(currLevel + 1));
        abilityInfo.SetMaxLevelStat(baseSummonPowerPercent * UnitItemUtil.GetAbilityBonusMultiplier(maxLevel));

        return abilityInfo;
    }

	private AbilityStatInfo GetStatModifierInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
	{
		AbilityStatInfo abilityInfo = new AbilityStatInfo();

		// When StatName is null or empty, a non-null info is returned with empty strings, not
		// null.
		string statName = abilityTemplate.FsmVariables.GetFsmString("StatName").Value;
		float baseBonusPercent = abilityTemplate.FsmVariables.GetFsmFloat("BaseBonusPercentage").Value;

		// Ignore if no modified stat is assigned
		if(!string.IsNullOrEmpty(statName))
		{
			abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeName_" + statName);

			float calcBaseBonusPercent = 0f;
			float calcNextBonusPercent = 0f;
			float calcMaxBonusPercent = 0f;
			
			ItemStat validStat = EnumUtil.Parse<ItemStat>(statName);
			// Additive stats get a "+" prefix and the additive bonus. Other stats use the
			// multiplier form with no prefix. Both keep the default percent format.
			if(UnitStatsModifier.IsAdditive(validStat))
			{
				// example: +20 Health
				abilityInfo.prefix = "+";

				calcBaseBonusPercent = UnitItemUtil.GetPassiveStatAbilityBonus(currLevel, baseBonusPercent);
				calcNextBonusPercent = UnitItemUtil.GetPassiveStatAbilityBonus(currLevel + 1, baseBonusPercent);
				calcMaxBonusPercent = UnitItemUtil.GetPassiveStatAbilityBonus(maxLevel, baseBonusPercent);
			}
			else
			{
				// example: +25% Armor
				calcBaseBonusPercent = UnitItemUtil.GetPassiveStatAbilityBonusMultiplier(currLevel, baseBonusPercent);
				calcNextBonusPercent = UnitItemUtil.GetPassiveStatAbilityBonusMultiplier(currLevel + 1, baseBonusPercent);
				calcMaxBonusPercent = UnitItemUtil.GetPassiveStatAbilityBonusMultiplier(maxLevel, baseBonusPercent);
			}

			abilityInfo.SetCurrLevelStat(calcBaseBonusPercent);
			abilityInfo.SetNextLevelStat(calcNextBonusPercent);
			abilityInfo.SetMaxLevelStat(calcMaxBonusPercent);
		}

		return abilityInfo;
	}

	/// <summary>
	/// This ability has no stats of its own. It returns whatever GetAbilityStatInfo gives for the
	/// FSM on the GameObject referenced by the ability-template variable, and the max level is
	/// looked up again inside that call. The result is null if there is no such object, no FSM on
	/// it, or the referenced template is unsupported.
	/// </summary>
	private AbilityStatInfo GetEventDrivenInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = null;

        GameObject prefabAbilityTemplate = abilityTemplate.FsmVariables.GetFsmGameObject(PlayMakerVariable.ABILITY_TEMPLATE).Value;
        if(prefabAbilityTemplate != null)
        {
            PlayMakerFSM templateFSM = prefabAbilityTemplate.GetComponent<PlayMakerFSM>();
            if(templateFSM != null)
            {
                abilityInfo = GetAbilityStatInfo(templateFSM, currLevel);
            }
        }

        return abilityInfo;
    }

    /// <summary>
    /// The radius is scaled like damage but shown without the percent sign. For example, a radius
    /// of 3 with a level multiplier of 1.1 shows "3.3".
    /// </summary>
    private AbilityStatInfo GetAuraInfo(PlayMakerFSM abilityTemplate, int currLevel, int maxLevel)
    {
        AbilityStatInfo abilityInfo = new AbilityStatInfo();

        float auraRadius = abilityTemplate.FsmVariables.GetFsmFloat("AuraRadius").Value;

        abilityInfo.statName = LocalizationHelper.Instance.GetText("AttributeNameShort_AttackRange");
        // Must come before the Set calls, which bake the format into their strings.
        abilityInfo.format = "0.##";
        abilityInfo.SetCurrLevelStat(auraRadius * UnitItemUtil.GetAbilityBonusMultiplier(currLevel));
        abilityInfo.SetNextLevelStat(auraRadius * UnitItemUtil.GetAbilityBonusMultiplier(currLevel + 1));
        abilityInfo.SetMaxLevelStat(auraRadius * UnitItemUtil.GetAbilityBonusMultiplier(maxLevel));

        return abilityInfo;
    }

    #endregion
}
