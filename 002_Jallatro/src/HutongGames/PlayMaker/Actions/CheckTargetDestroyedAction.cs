/*
 * Sends ifDestroyed or ifNotDestroyed for a target, once or every frame. The target counts as
 * alive only when all of these hold: a battle is active, both owner and target resolve, and the
 * target has a DestroyableObject whose destroyed flag is false.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Determine if a target has been destroyed, but not yet removed from heirarchy.")]
	public class CheckTargetDestroyedAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;
		
		[RequiredField]
		public FsmOwnerDefault targetObject;
		
		[Tooltip("Event to send if the target is still alive.")]
		public FsmEvent ifNotDestroyed;
		
		[Tooltip("Event to send if the target is destroyed.")]
		public FsmEvent ifDestroyed;
		
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			DoCheckDestroyed();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckDestroyed();
		}
		
		private void DoCheckDestroyed()
		{
			// Starts as destroyed, so every failed precondition falls through to ifDestroyed.
			// Examples are no active battle or a target without a DestroyableObject. Either event
			// may be left unset, in which case that outcome sends nothing.
			bool foundDestroyed = true;
			
			if (BattleManager.instance != null && BattleManager.instance.isBattleActive)
			{
				GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
				GameObject target = Fsm.GetOwnerDefaultTarget(targetObject);
				
				if (owner != null && target != null)
				{
					DestroyableObject targetDestroyable = target.GetComponent<DestroyableObject>();
					
					if (targetDestroyable != null && !targetDestroyable.destroyed)
					{
						foundDestroyed = false;
					}
				}
			}
			
			if (foundDestroyed && ifDestroyed != null)
			{
				Fsm.Event(ifDestroyed);
			}
			else if (!foundDestroyed && ifNotDestroyed != null)
			{
				Fsm.Event(ifNotDestroyed);
			}
		}
	}
}
