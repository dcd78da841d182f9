/*
 * Searches for a better target for a chasing leader. The closer-target search runs only when the
 * bigger-threat lookup returns nothing and a current target exists. It tries a closer target
 * within attack range, then a closer one within targetRadius. A candidate other than the current
 * target is kept only if the owner's ThreatTracker rates it at least as high. When nothing
 * survives, storeResult keeps its previous value.
 */
using Jallatro.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("See if there is a juicer target when a leader is already chasing a target.")]
	[ActionCategory("Jallatro")]
	public class SelectTargetLeaderChaseAction : SelectTargetAction
	{
		[Tooltip("Radius to grab targets from.")]
		[RequiredField]
		public float targetRadius;
		[RequiredField]
		public FsmFloat biggerThreatMultiplier;

		public SelectTargetLeaderChaseAction()
		{
		}

		protected override void DoSelectTarget()
		{
			GameObject newTarget = FindTargetUtil.FindTargetWithBiggerThreat(m_owner, m_currTarget, biggerThreatMultiplier.Value);
			
			if(newTarget == null && m_currTarget != null) 
			{
				newTarget = FindTargetUtil.FindCloserTargetWithinAttackRange(m_owner, m_currTarget, m_targetMask, 5f);
				if(newTarget == null) 
				{
					newTarget = FindTargetUtil.FindCloserTargetWithinGivenRange(m_owner, m_currTarget, targetRadius, m_targetMask, true, 5f);
				}
				// Make sure target is valid
				if(newTarget != null && newTarget != m_currTarget) 
				{
					ThreatTracker threatTracker = GameObjectUtil.GetOrCreateComponent<ThreatTracker>(m_owner);
					float threat = threatTracker.GetThreatLevel(newTarget);
					float currThreat = threatTracker.GetThreatLevel(m_currTarget);

					// if new target doesnt have bigger threat than current target - its no good
					if(currThreat > threat) 
					{
						newTarget = null;
					}
				}
			}
				
			if(newTarget != null) 
			{
				storeResult.Value = newTarget;
			}
		}
	}
}
