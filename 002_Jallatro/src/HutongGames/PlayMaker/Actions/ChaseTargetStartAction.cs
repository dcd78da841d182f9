/*
 * Points an owner's Locomotion at a chase target, either once when the state is entered or every
 * frame when everyFrame is set. Both objects are looked up through the FSM on each call. Nothing
 * changes if either object is missing or the owner has no Locomotion.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Start chasing a given target.")]
	public class ChaseTargetStartAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		[RequiredField]
		public FsmOwnerDefault targetObject;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;

		public override void OnEnter()
		{
			SetChaseTarget();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			SetChaseTarget();
		}
		
		private void SetChaseTarget()
		{
			GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
			GameObject target = Fsm.GetOwnerDefaultTarget(targetObject);
			
			if (owner != null && target != null)
			{
				Locomotion locomotion = owner.GetComponent<Locomotion>();
				
				// The target is assigned only when it differs from the current one and Locomotion
				// reports a path to its position. An unreachable target leaves the previous chase
				// target in place.
				if (locomotion != null && locomotion.ChaseTarget != target && locomotion.CanPathToPosition(target.transform.position))
				{
					locomotion.ChaseTarget = target;
				}
			}
		}
	}
}
