/*
 * Asks the owner's Locomotion whether it can path to the target's position and sends ifPathValid
 * or ifPathNotValid, once or every frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Determine if the target is on an accessible path.")]
	public class CheckTargetPathValidAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		[RequiredField]
		public FsmOwnerDefault targetObject;
		
		[Tooltip("Event to send if there is a valid path to the target.")]
		public FsmEvent ifPathValid;

		[Tooltip("Event to send if the path to the target is invalid.")]
		public FsmEvent ifPathNotValid;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			DoCheckTargetPathValid();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckTargetPathValid();
		}
		
		private void DoCheckTargetPathValid()
		{
			// Defaults to invalid. No active battle, a missing owner or target, or an owner
			// without Locomotion all send ifPathNotValid when it is set. An unset event makes its
			// outcome silent.
			bool pathValid = false;
			
			if (BattleManager.instance != null && BattleManager.instance.isBattleActive)
			{
				GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
				GameObject target = Fsm.GetOwnerDefaultTarget(targetObject);
				
				if (owner != null && target != null)
				{
					Locomotion locomotion = owner.GetComponent<Locomotion>();
					
					if (locomotion != null)
					{
						pathValid = locomotion.CanPathToPosition(target.transform.position);
					}
				}
			}
			
			if (pathValid && ifPathValid != null)
			{
				Fsm.Event(ifPathValid);
			}
			else if (!pathValid && ifPathNotValid != null)
			{
				Fsm.Event(ifPathNotValid);
			}
		}
	}
}
