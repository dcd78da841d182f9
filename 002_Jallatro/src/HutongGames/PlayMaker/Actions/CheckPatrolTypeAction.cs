/*
 * Picks a patrol role event for the owner. Arena and guild boss modes, and owners on layer 17, get
 * noLeader. An owner on layer 16 is the leader only when SwapHero's autopilot is on and it is the
 * current hero; otherwise it is a follower. Any other layer, or a missing owner, gets no event.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Jallatro.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Checks the state of the owner to see what patrol behaviour it should adopt.")]
	public class CheckPatrolTypeAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		[RequiredField]
		[Tooltip("Event to send if the owner has no leader.")]
		public FsmEvent noLeader;

		[RequiredField]
		[Tooltip("Event to send if the owner is the leader.")]
		public FsmEvent isLeader;

		[RequiredField]
		[Tooltip("Event to send if the owner is a follower.")]
		public FsmEvent isFollower;

		/// <summary>
		/// There is no OnEnter override, so the check first runs on the state's first update.
		/// Finish is called before the event is sent.
		/// </summary>
		public override void OnUpdate()
		{
			Finish();
			DoCheckPatrolType();
		}

		private void DoCheckPatrolType()
		{
			GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);

			if (owner == null)
			{
				return;
			}

			if (ArenaHelper.instance.IsArenaMode() || GuildBossHelper.instance.IsGuildBossMode())
			{
				Fsm.Event(noLeader);
			}
			else if (owner.layer == 17)
			{
				Fsm.Event(noLeader);
			}
			else if (owner.layer == 16)
			{
				if (SwapHero.instance != null && SwapHero.instance.isAutoPilotEnabled && SwapHero.instance.currentHero == owner)
				{
					Fsm.Event(isLeader);
				}
				else
				{
					Fsm.Event(isFollower);
				}
			}
		}
	}
}
