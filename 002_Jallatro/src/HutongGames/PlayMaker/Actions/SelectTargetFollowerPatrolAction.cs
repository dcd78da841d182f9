/*
 * For a patrolling follower, clears the stored target unless the owner is aggroed. It then tries
 * target sources in a fixed order and stops at the first that returns something. The order is:
 * highest threat to itself, closest within attack range, highest threat to the squad, a random
 * target the squad is attacking, one it is chasing, and finally the closest within targetRadius.
 * If every source comes back empty, storeResult keeps its earlier value.
 */
using Jallatro.Utils;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Attempt to get a chase target for follower patrols.")]
	[ActionCategory("Jallatro")]
	public class SelectTargetFollowerPatrolAction : SelectTargetAction
	{
		[Tooltip("Radius to grab targets from.")]
		[RequiredField]
		public float targetRadius;

		public SelectTargetFollowerPatrolAction()
		{
		}

		protected override void DoSelectTarget()
		{
			if(!m_ownerDestroyable.aggroed)
			{
				storeResult.Value = null;
				return;
			}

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
