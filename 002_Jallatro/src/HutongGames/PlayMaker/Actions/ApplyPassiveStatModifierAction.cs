/*
 * Adds a level-scaled stat bonus to the caster as a UnitStatsModifier component when the state is
 * entered, and removes any modifier this action added on an earlier entry. Additive stats get a
 * flat bonus and the rest get a multiplier. The bonus is written into the modifier member that has
 * the stat's name.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Permanently applies a stat modifier to caster.")]
	public class ApplyPassiveStatModifierAction : FsmStateAction
	{
		public FsmOwnerDefault casterFsmGameObject;

		[RequiredField]
		[Tooltip("Stat to apply modifier for.")]
		public FsmString statName = string.Empty;

		[RequiredField]
		[Tooltip("Base bonus percentage.")]
		public FsmFloat baseBonusPercentage = 0.0f;

		private UnitStatsModifier m_modifier;
		
		public override void Reset()
		{
		}
		
		public override void OnEnter()
		{
			// Removing the previous modifier first means entering the state again replaces the
			// bonus instead of stacking a second one.
			DetachModifier();

			if(!string.IsNullOrEmpty(statName.Value))
			{
				FsmInt level = Fsm.GetFsmInt(PlayMakerVariable.LEVEL);
				// statName has to match an ItemStat name to parse, and a UnitStatsModifier field
				// or property for the reflection write below.
				ItemStat itemStat = EnumUtil.Parse<ItemStat>(statName.Value);

				float bonus = 0.0f;
				if(UnitStatsModifier.IsAdditive(itemStat))
				{
					bonus = UnitItemUtil.GetPassiveStatAbilityBonus(level.Value, baseBonusPercentage.Value);
				}
				else
				{
					bonus = UnitItemUtil.GetPassiveStatAbilityBonusMultiplier(level.Value, baseBonusPercentage.Value);
				}

				// The component is added to the FSM owner, not the caster, and kept in m_modifier
				// so the next entry can detach and destroy it.
				m_modifier = Owner.AddComponent<UnitStatsModifier>();
				m_modifier.source = Owner.name;
				ReflectionUtil.SetFieldOrPropertyValue(m_modifier, statName.Value, bonus);

				GameObject caster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
				m_modifier.Attach(caster, caster);

				// Last but not least... update the caster's values.
				if(statName.Value == "MaxHitPoints")
				{
					UnitStats casterStats = caster.GetComponent<UnitStats>();
					casterStats.ResetHitAndSpellPoints();
				}
			}
			
			Finish();
		}
		
		void DetachModifier()
		{
			if(m_modifier != null)
			{
				m_modifier.Detach();
				UnityEngine.Object.Destroy(m_modifier);
				m_modifier = null;
			}
		}
	}
}
