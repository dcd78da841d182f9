/*
 * Compares the distance from owner to target against distanceToCheck and sends a range event, once
 * or every frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Checks the distance between the owner and a target.")]
	public class CheckTargetDistanceAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		[RequiredField]
		public FsmOwnerDefault targetObject;
		
		[Tooltip("Distance to check.")]
		[RequiredField]
		public FsmFloat distanceToCheck; 

		[Tooltip("Event to send if the target is within distance.")]
		public FsmEvent ifWithinRange;

		[Tooltip("Event to send if the target is outside of distance.")]
		public FsmEvent ifOutOfRange;

		[Tooltip("Event to send if the target is invalid.")]
		public FsmEvent ifInvalidTarget;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			DoCheckTargetDistance();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckTargetDistance();
		}
		
		private void DoCheckTargetDistance()
		{
			GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
			GameObject target = Fsm.GetOwnerDefaultTarget(targetObject);
			
			// A missing target sends ifInvalidTarget and stops. If that event is unset, the null
			// target falls through the guard below and no event is sent. A missing owner also
			// sends nothing.
			if (target == null && ifInvalidTarget != null)
			{
				Fsm.Event(ifInvalidTarget);
				return;
			}
			
			if (owner != null && target != null)
			{
				// This holds the plain Euclidean distance, not its square, so distanceToCheck is
				// in world units. For example, offsets of 3 and 4 on two axes give 5, which counts
				// as within range for a threshold of 5 because the test is inclusive.
				float distanceSq = Vector3.Distance(owner.transform.position, target.transform.position);
				
				if (distanceSq <= distanceToCheck.Value)
				{
					if (ifWithinRange != null)
					{
						Fsm.Event(ifWithinRange);
					}
				}
				else if (distanceSq > distanceToCheck.Value)
				{
					if (ifOutOfRange != null) 
					{
						Fsm.Event(ifOutOfRange);
					}
				}
			}
		}
	} 
}
