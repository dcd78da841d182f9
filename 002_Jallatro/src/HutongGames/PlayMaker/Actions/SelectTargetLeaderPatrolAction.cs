/*
 * For a patrolling leader, tries target sources in a fixed order and stops at the first that
 * returns something. The order is: highest threat to itself, closest within attack range, highest
 * threat to the squad, a random squad attack target, a random squad chase target, then the closest
 * within targetRadius. Unlike the follower and solo patrols, there is no aggro check, so a leader
 * searches even when not aggroed. If nothing is found, storeResult is left as it was.
 */
using Jallatro.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Attempt to get a chase target for leader patrols.")]
	[ActionCategory("Jallatro")]
	public class SelectTargetLeaderPatrolAction : SelectTargetAction
	{
		[Tooltip("Radius to grab targets from.")]
		[RequiredField]
		public float targetRadius;

		public SelectTargetLeaderPatrolAction()
		{
		}

		protected override void DoSelectTarget()
		{
			// Check for high threat first.
			GameObject newTarget = FindTargetUtil.FindTargetWithHighestThreat(m_owner);
			
			// Check for nearby.
			if(newTarget == null) 
			{
				newTarget = FindTargetUtil.FindClosestTargetWithinAttackRange(m_owner, m_targetMask);
			}

			// Check for highest threat to squad.
			if(newTarget == null) 
			{
				newTarget = FindTargetUtil.FindTargetWithHighestThreatToSquad(m_owner);
			}

			// Check for squad attacks.
			if(newTarget == null) 
			{
				newTarget = FindTargetUtil.FindRandomTargetSquadIsAttacking(m_owner);
			}

			// Check for squad chases.
			if(newTarget == null) 
			{
				newTarget = FindTargetUtil.FindRandomTargetSquadIsChasing(m_owner);
			}

			// Check for closest target.
			if(newTarget == null) 
			{
				newTarget = FindTargetUtil.FindClosestTargetWithinGivenRange(m_owner, targetRadius, m_targetMask, true);
			}

			if(newTarget != null) 
			{
				storeResult.Value = newTarget;
			}
		}
	}
}
