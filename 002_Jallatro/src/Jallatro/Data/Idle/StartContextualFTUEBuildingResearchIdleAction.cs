/*
 * Idle action that starts the contextual building research FTUE by name and completes at once.
 */
using System;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class StartContextualFTUEBuildingResearchIdleAction : IdleAction
	{
		public override void Execute() {
			MonoBehaviourSingleton<FTUEManager>.instance.StartFTUE("ContextualFTUEBuildingResearch");
			OnActionComplete();
		}
	}
}
