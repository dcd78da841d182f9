/*
 * For a solo unit already attacking, stores whatever FindTargetUtil.FindTargetWithBiggerThreat
 * returns for the current target and biggerThreatMultiplier; when it returns null, storeResult
 * keeps its previous value.
 */
using Jallatro.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("See if there is a juicer target when a solo unit is already attacking a target.")]
	public class SelectTargetSoloAttackAction : SelectTargetAction
	{
		[RequiredField]
		public FsmFloat biggerThreatMultiplier;

		public SelectTargetSoloAttackAction()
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
