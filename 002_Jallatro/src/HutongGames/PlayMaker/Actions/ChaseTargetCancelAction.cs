/*
 * Clears the owner's Locomotion chase target, either once or every frame when everyFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Cancel chase on the current target.")]
	public class ChaseTargetCancelAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;
		
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			ClearChaseTarget();

			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			ClearChaseTarget();
		}
		
		void ClearChaseTarget()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(ownerObject);
			if(go != null)
			{
				Locomotion l = go.GetComponent<Locomotion>();
				// The target is cleared only when one is set, and objects without a Locomotion
				// component are skipped.
				if(l != null && l.ChaseTarget != null)
				{
					l.ChaseTarget = null;
				}
			}
		}
	}
}
