/*
 * For a follower already attacking, stores whatever FindTargetUtil.FindTargetWithBiggerThreat
 * returns for the current target and biggerThreatMultiplier; when it returns null, storeResult
 * keeps its previous value.
 */
using Jallatro.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("See if there is a juicer target when a follower is already attacking a target.")]
	[ActionCategory("Jallatro")]
	public class SelectTargetFollowerAttackAction : SelectTargetAction
	{
		[RequiredField]
		public FsmFloat biggerThreatMultiplier;

		public SelectTargetFollowerAttackAction()
		{
		}

		protected override void DoSelectTarget()
		{
			GameObject newTarget = FindTargetUtil.FindTargetWithBiggerThreat(m_owner, m_currTarget, biggerThreatMultiplier.Value);
			if(newTarget != null)
			{
				storeResult.Value = newTarget;
			}
		}
	}
}
