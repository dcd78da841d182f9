using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Checks the distance between two entities.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Checks the distance between the owner and a target.")]
	public class MaintainLeaderDistanceAction : FsmStateAction
	{
		/// <summary>
		/// The game object.
		/// </summary>
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		/// <summary>
		/// The leader game object.
		/// </summary>
		[RequiredField]
		public FsmOwnerDefault leaderObject;

		/// <summary>
		/// Distance to maintain from the leader.
		/// </summary>
		[RequiredField]
		[Tooltip("Minimum distance to maintain from leader.")]
		public float minDistance;

		/// <summary>
		/// Distance to maintain from the leader.
		/// </summary>
		[RequiredField]
		[Tooltip("Maximum distance to maintain from leader.")]
		public float maxDistance;
		
		/// <summary>
		/// Event to send if the leader is within distance.
		/// </summary>
		[Tooltip("Event to send if the leader is within distance.")]
		public FsmEvent ifWithinRange;

		/// <summary>
		/// Event to send if the leader is outside of distance.
		/// </summary>
		[Tooltip("Event to send if the leader is outside of distance.")]
		public FsmEvent ifOutOfRange;

		/// <summary>
		/// Event to send if the leader is invalid.
		/// </summary>
		[Tooltip("Event to send if leader is invalid.")]
		public FsmEvent ifInvalidLeader;

		/// <summary>
		/// Repeats the action every frame.
		/// </summary>
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;

		/// <summary>
		/// Called when the action state is entered.
		/// </summary>
		public override void OnEnter()
		{
			DoCheckChaseLeader();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		/// <summary>
		/// Called for each update while in a state.
		/// </summary>
		public override void OnUpdate()
		{
			DoCheckChaseLeader();
		}

		/// <summary>
		/// Check whether to chase the leader or not.
		/// </summary>
		private void DoCheckChaseLeader()
		{
			GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
			GameObject leader = Fsm.GetOwnerDefaultTarget(leaderObject);

			// check for a valid leader
			if(leader == null && ifInvalidLeader != null)
			{
				Fsm.Event(ifInvalidLeader);
				return;
			}

			// check if the leader is within distance, or if it is outside
			if (owner != null && leader != null)
			{				
				// calculate the distance
				float distance = 0;
				DistanceUtil.CalculateDistance(owner, leader, false, out distance);

				// clamp our min distance and our max distance based on the leader's chase state
				float percent = 0.5f;
				Locomotion locomotion = leader.GetComponent<Locomotion>();
				Attack attack = leader.GetComponent<Attack>();
				if(locomotion != null && attack != null)
				{
					bool chasing = locomotion.ChaseTarget != null || attack.Target != null;
					bool moving = locomotion.IsMoving();
					bool attacking = attack.IsAttacking();

					if(chasing)
					{
						if(attacking)
						{
							percent = 1f;
						}
						else if(moving)
						{
							percent = 0.8f;
						}
					}
					else
					{
						if(moving)
						{
							percent = 0f;
						}
						else if(!attacking && !moving)
						{
							percent = 0.2f;
						}
					}
				}

				percent = Mathf.Clamp(percent, 0f, 1f);

				float distanceLimit = minDistance + (maxDistance - minDistance) * percent;

				if (distance <= distanceLimit && ifWithinRange != null)
				{
					Fsm.Event(ifWithinRange);
				}
				else if (distance > distanceLimit && ifOutOfRange != null)
				{
					Fsm.Event(ifOutOfRange);
				}
			}
		}	
	}
}
