/*
 * For a solo patrol, clears the stored target unless the owner is aggroed. It then takes the first
 * of three results: highest threat to itself, closest within attack range, or closest within
 * targetRadius. Finding none leaves storeResult as it was.
 */
using Jallatro.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Attempt to get a chase target for solo patrols.")]
	public class SelectTargetSoloPatrolAction : SelectTargetAction
	{
		[Tooltip("Radius to grab targets from.")]
		[RequiredField]
		public float targetRadius;

		public SelectTargetSoloPatrolAction()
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
