/*
 * Adds event-specific PVP rewards on top of the base ones. A user event template named by the
 * caller carries its own list of tier configs. The entry is chosen with the same
 * smallest-qualifying-tier rule as the regular PVP tiers. Its resource rewards are scaled by any
 * active "ResourceFromBattle" bonuses before being merged into the caller's resources.
 */
using System.Collections.Generic;

using Jallatro.Data.Config;

namespace Jallatro.Helpers
{
	public class PVPUserEventHelper
	{
		#region Singleton
		private static readonly PVPUserEventHelper m_instance = new PVPUserEventHelper();
		public static PVPUserEventHelper instance
		{
		    get
		    {
		        return m_instance;
		    }
		}
		#endregion
		

		#region Helpers
		/// <summary>
		/// Returns the config with the smallest tier number not below the requested tier, e.g.
		/// template tiers 3 and 8 give 8 for tier 5. It returns null when the template, its list or
		/// any qualifying entry is missing.
		/// </summary>
		public PVPTierConfig GetTierConfig(string templateName, int tier)
		{
			PVPTierConfig result = null;

			UserEventTemplateConfig template = UserEventHelper.instance.GetTemplateConfig(templateName);
			if (template != null)
			{
				List<PVPTierConfig> configs = template.additionalPVPTierRewardsV2;
				if (configs != null)
				{
					foreach (PVPTierConfig config in configs)
					{
						if (tier <= config.tier)
						{
							if (result == null || config.tier < result.tier)
							{
								result = config;
							}
						}
					}
				}
			}
			
			return result;
		}

		public Dictionary<string, int> GetAdditionalResourceRewards(string templateName, int tier)
		{
			Dictionary<string, int> dictionary = null;

			PVPTierConfig config = GetTierConfig(templateName, tier);
			if (config != null && config.resourceRewards != null)
			{
				dictionary = config.resourceRewards;

				Dictionary<string, object> bonuses = BonusHelper.instance.GetActiveBonuses();
				if (bonuses != null && bonuses.Count > 0)
				{
					dictionary = BonusHelper.instance.ApplyPrefixedBonusToDictionary<int>(bonuses, "ResourceFromBattle", dictionary);
				}
			}
			
			return dictionary;
		}

		public Dictionary<string, int> AddAdditionalResourceRewards(string templateName, int tier, Dictionary<string, int> resources)
		{
			// Builds a new dictionary, so the caller's dictionary is left unchanged; a null input
			// is treated as empty.
			Dictionary<string, int> finalResources = new Dictionary<string, int>();
			if (resources != null)
			{
				foreach (KeyValuePair<string, int> kvp in resources)
				{
					finalResources.Add(kvp.Key, kvp.Value);
				}
			}
			Dictionary<string, int> additionalResources = GetAdditionalResourceRewards(templateName, tier);
			if (additionalResources != null)
			{
				foreach (KeyValuePair<string, int> kvp in additionalResources)
				{
					string key = kvp.Key;
					int val = kvp.Value;
					// Shared keys are summed, e.g. base gold 100 plus event gold 20 and gems 1
					// give gold 120 and gems 1; only the event part has bonuses applied here.
					if (finalResources.ContainsKey(key))
					{
						finalResources[key] += val;
					}
					else
					{
						finalResources.Add(key, val);	
					}
				}
			}

			return finalResources;
		}
		#endregion
	}
}
