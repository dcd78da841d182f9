/*
 * Sets the owner's Attack target to the resolved target object, either once or every frame when
 * everyFrame is set. Both objects must resolve and the owner must carry an Attack component.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Start attacking a given target.")]
	public class AttackTargetStartAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		[RequiredField]
		public FsmOwnerDefault targetObject;
		
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{			
			SetAttackTarget();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			SetAttackTarget();
		}

		void SetAttackTarget()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(ownerObject);
			GameObject target = Fsm.GetOwnerDefaultTarget(targetObject);
			if(go != null && target != null)
			{
				Attack a = go.GetComponent<Attack>();
				// The target is assigned only when it differs, so running every frame does not
				// reassign the same target on each frame.
				if(a != null && a.Target != target)
				{
					a.Target = target;
				}
			}
		}
	}
}
