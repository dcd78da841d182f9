/*
 * For a leader already attacking, stores whatever FindTargetUtil.FindTargetWithBiggerThreat
 * returns for the current target and biggerThreatMultiplier; when it returns null, storeResult
 * keeps its previous value.
 */
using Jallatro.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("See if there is a juicer target when a leader is already attacking a target.")]
	[ActionCategory("Jallatro")]
	public class SelectTargetLeaderAttackAction : SelectTargetAction
	{
		[RequiredField]
		public FsmFloat biggerThreatMultiplier;

		public SelectTargetLeaderAttackAction()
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
