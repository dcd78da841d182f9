/*
 * Decides on entering the state whether an event-driven passive ability fires, then finishes in
 * the same step. A caster whose UnitStats reports an active ability in progress blocks the
 * passive, unless the triggering event was ACTIVE_ABILITY_TRIGGERED. Otherwise a random roll
 * against percentTrigger decides, and success sends successEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	public class ActivatePassiveAbilityAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault casterFsmGameObject;

		[RequiredField]
		[Tooltip("Event that triggered passive ability check.")]
		public FsmString lastEvent;

		[Tooltip("Event to fire if passive ability was successfully activated.")]
		[RequiredField]
		public FsmEvent successEvent;

		[RequiredField]
		[Tooltip("0 to 1, chance to trigger passive.")]
		public FsmFloat percentTrigger = 0.0f;

		public override void OnEnter()
		{
			if(ShouldActivateEventDrivenPassive())
			{
				if(successEvent != null)
				{
					Fsm.Event(successEvent);
				}
			}

			Finish();
		}

		private bool ShouldActivateEventDrivenPassive()
		{
			bool checkLastEvent = true;
			// With this event name the executing-ability check below is skipped, so only the
			// random roll decides.
			if(lastEvent.Value == "ACTIVE_ABILITY_TRIGGERED")
			{
				// Don't activate if someone is blanking out your ability.
				checkLastEvent = false;
			}

			bool isExecutingActiveAbility = true;
			GameObject caster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
			if(caster != null)
			{
				UnitStats unitStats = caster.GetComponent<UnitStats>();
				if(checkLastEvent && unitStats != null && unitStats.isExecutingActiveAbility)
				{
					return false;
				}
			}
			
			// Random.Range with floats includes both ends, so a percentTrigger of 1 always passes;
			// 0.25 passes roughly a quarter of the time.
			isExecutingActiveAbility = (UnityEngine.Random.Range(0.0f, 1.0f) <= percentTrigger.Value);
			return isExecutingActiveAbility;
		}
	}
}
