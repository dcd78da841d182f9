/*
 * Attaches the effects held on modifierGameObject to the caster when the state is entered, then
 * finishes. The caster is passed to EffectUtil.AttachEffect as both the one applying and the one
 * receiving. Without a modifier object the action only finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Applies effects to caster")]
	public class ApplyEffectsToSelf : FsmStateAction
	{
		public FsmOwnerDefault casterFsmGameObject;

		[RequiredField]
		[Tooltip("Game object that has GameplayEffects components; We'll make a copy of this object for each person hit, and call Attach on any Effects on this object ")]
		public FsmGameObject modifierGameObject;
	
		public override void Reset()
		{
		}
		
		public override void OnEnter()
		{
			if(modifierGameObject.Value != null)
			{
				AddEffects();
			}
			
			Finish();
		}
		
		void AddEffects()
		{
			if(modifierGameObject.Value != null)
			{
				// The caster resolves from the owner-default setting, so it is the FSM owner
				// unless another object is assigned.
				GameObject caster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
				EffectUtil.AttachEffect(caster, caster, modifierGameObject.Value);
			}
		}
	}
}
