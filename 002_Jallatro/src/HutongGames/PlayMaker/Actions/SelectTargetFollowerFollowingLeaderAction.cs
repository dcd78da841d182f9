/*
 * While following the leader, stores the closest target within the owner's attack range on the
 * combined layer mask; finding none leaves storeResult unchanged.
 */
using Jallatro.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("See if there is an available target while following the leader.")]
	[ActionCategory("Jallatro")]
	public class SelectTargetFollowerFollowingLeaderAction : SelectTargetAction
	{
		public SelectTargetFollowerFollowingLeaderAction()
		{
		}

		protected override void DoSelectTarget()
		{
			GameObject newTarget = FindTargetUtil.FindClosestTargetWithinAttackRange(m_owner, m_targetMask);
			if(newTarget != null)
			{
				storeResult.Value = newTarget;
			}
		}
	}
}
