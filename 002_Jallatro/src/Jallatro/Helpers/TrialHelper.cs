/*
 * Reads the trial list from the game config under "config"/"trials" and filters it by each trial's
 * prerequisites through PrerequisiteHelper. GetActiveTrials and GetTrialByName fetch the list
 * again on every call, so they reflect whatever the config manager holds at that moment. Quest
 * counts for a trial are taken from QuestManager by category name.
 */
using System.Collections.Generic;
using Jallatro.Data.Config;

namespace Jallatro.Helpers
{
	public class TrialHelper
	{
		// +++ singleton +++

		private static readonly TrialHelper m_instance = new TrialHelper();
		public static TrialHelper instance { get { return m_instance; } }

		// --- singleton ---


		// +++ public +++

		public const string TRIAL_TUTORIAL = "trial_tutorial";

		public List<TrialConfig> GetConfigs()
		{
			return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<List<TrialConfig>>("config", "trials");
		}

		public bool IsTrialActive(TrialConfig trialConfig)
		{
			bool result = false;
			if (trialConfig != null) {
				// A trial is active exactly when its prereqs pass; a null config is inactive and
				// logs a warning.
				result = PrerequisiteHelper.instance.CheckPrerequisites(trialConfig.prereqs);
			}
			else {
				UnityEngine.Debug.LogWarning("Trial item config is null.");
			}
			return result;
		}

		public List<TrialConfig> GetActiveTrials()
		{
			List<TrialConfig> results = new List<TrialConfig>();
			
			List<TrialConfig> configs = GetConfigs();
			// A missing config list yields an empty list, not null.
			if (configs != null) {
				foreach (TrialConfig config in configs) {
					if (IsTrialActive(config)) {
						results.Add(config);
					}
				}
			}
			
			return results;
		}

		public TrialConfig GetTrialByName(string name, bool checkPrereqs = false)
		{
			TrialConfig result = null;
			
			List<TrialConfig> configs = GetConfigs();
			if (configs != null) {
				foreach (TrialConfig config in configs) {
					// The loop does not stop at a match, so with duplicate names the last
					// qualifying entry wins; with checkPrereqs set, inactive matches are skipped.
					if (config.name == name) {
						if (checkPrereqs == false || IsTrialActive(config) == true) {
							result = config;
						}
					}
				}
			}
			
			return result;
		}

		public int GetNumberOfQuestsAvailable(string name)
		{
			// Subtracts one from the category's quest config count, so an empty category gives -1.
			return MonoBehaviourSingleton<QuestManager>.instance.GetNumberOfQuestItemConfigsByCategory(name) - 1;
		}

		public int GetNumberOfQuestsClaimed(string name)
		{
			return MonoBehaviourSingleton<QuestManager>.instance.GetNumberOfQuestsClaimedByCategory(name);
		}

		// --- public ---
	}
}
