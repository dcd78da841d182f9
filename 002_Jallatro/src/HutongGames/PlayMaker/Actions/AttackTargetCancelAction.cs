/*
 * Clears the owner's Attack target and cancels the attack, either once or every frame when
 * everyFrame is set. If the Attack component still reports attacking after the cancel, the
 * Animator is jumped to its Idle state.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Cancel attack on the current target.")]
	public class AttackTargetCancelAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;
		
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			ClearAttackTarget();

			// If everyFrame is set, the action keeps running so that OnUpdate clears the target on
			// each frame.
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			ClearAttackTarget();
		}
		
		void ClearAttackTarget()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(ownerObject);
			if(go != null)
			{
				Attack a = go.GetComponent<Attack>();
				// Nothing happens when no target is set, so repeating every frame does not cancel
				// again and again.
				if(a != null && a.Target != null)
				{
					a.Target = null;
					a.Cancel();

					if(a.IsAttacking())
					{
						Animator animator = go.GetComponent<Animator>();
						if(animator != null)
						{
							animator.Play("Idle");
						}
					}
				}
			}
		}
	}
}
