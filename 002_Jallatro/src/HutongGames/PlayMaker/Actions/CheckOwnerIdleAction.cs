/*
 * After a delay measured in real time since the state was entered, sends ownerIdle or
 * ownerNotIdle. The choice depends on whether the owner's Animator base layer is in a state tagged
 * idle. No event is sent before the delay passes. Once it passes, an event is sent on every check,
 * and with everyFrame off the action finishes in that same frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Determine if an owner is idle.")]
	public class CheckOwnerIdleAction : FsmStateAction
	{
		public FsmOwnerDefault fsmOwnerObject;

		[Tooltip("Event to send if the owner is idle.")]
		public FsmEvent ownerIdle;

		[Tooltip("Event to send if the owner is not idle.")]
		public FsmEvent ownerNotIdle;

		[HasFloatSlider(0, 10)]
		[Tooltip("Delay to send event.")]
		[RequiredField]
		public FsmFloat time;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		/// <summary>
		/// startTime is stamped in OnEnter, and currentTime is the elapsed real time recomputed by
		/// each check. For example, with time set to 2, a check at 2.1 seconds sends an event.
		/// </summary>
		private float startTime;
		private float currentTime;
		
		public override void OnEnter()
		{
			startTime = FsmTime.RealtimeSinceStartup;
			
			DoCheckForIdle();
			
			if (!everyFrame && currentTime > time.Value)
			{
				Finish();
			}
		}
		
	 	public override void OnUpdate()
		{
			DoCheckForIdle();
			
			if (!everyFrame && currentTime > time.Value)
			{
				Finish();
			}
		}
		
		private void DoCheckForIdle()
		{
			currentTime = FsmTime.RealtimeSinceStartup - startTime;
			bool animationIdle = false;
			GameObject owner = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);
			Animator animator = owner.GetComponent<Animator>();
			
			if (animator != null)
			{
				// Only animator layer 0 is checked. Without an Animator the owner counts as not
				// idle.
				animationIdle = animator.GetCurrentAnimatorStateInfo(0).IsTag("idle");
			}
			
			if (currentTime > time.Value)
			{
				if (animationIdle)
				{
					Fsm.Event(ownerIdle);
				}
				else
				{
					Fsm.Event(ownerNotIdle);
				}
			}
		}
	}
}
