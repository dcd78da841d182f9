/*
 * Answers PVP questions by reading the "pvp" config through GameConfigManager on every call and
 * the player's metadata through UserHelper. Tiers above zero are shown as numbers, while zero and
 * below use a legendary label and icon. Tier configs are sparse bands, each covering requested
 * tiers up to its own tier number. Medals, resource rewards and loot packs are all looked up
 * through that band. Most getters fall back to 0, 1 or null when the config is absent, and a
 * tier-system welcome dialog is queued until local storage records it as seen.
 */
using System.Collections.Generic;

using UnityEngine;

using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Data.Models;

namespace Jallatro.Helpers
{
	public class PVPHelper
	{
		#region Singleton
		private static readonly PVPHelper m_instance = new PVPHelper();
		public static PVPHelper instance
		{
		    get
		    {
		        return m_instance;
		    }
		}
		#endregion

		#region Config
		public PVPConfig GetConfig()
		{
			return GameConfigManager.instance.GetGameConfig<PVPConfig>("config", "pvp");
		}

		/// <summary>
		/// Returns 0 when the config is missing, which lets every level pass IsPVPUnlocked.
		/// </summary>
		public int GetMinimumLevelRequiredForPVP()
		{
			int result = 0;

			PVPConfig config = GetConfig();
			if (config != null)
			{
				result = config.minimumLevelRequiredForPVP;
			}

			return result;
		}

		/// <summary>
		/// Uses the given model's level, or the current user's level when no model is passed.
		/// </summary>
		public bool IsPVPUnlocked(UserMetadataModel model = null)
		{
			int level = 1;

			if (model != null)
			{
				level = model.level;
			}
			else
			{
				level = UserHelper.instance.GetLevel();
			}

			return level >= GetMinimumLevelRequiredForPVP();
		}

		public UnitItemModel GetDefaultBoss()
		{
			UnitItemModel item = null;

			PVPConfig config = GetConfig();
			if (config != null)
			{
				item = config.defaultBoss;
			}

			return item;
		}

		#region TierConfigs
		public List<PVPTierConfig> GetTierConfigs()
		{
			List<PVPTierConfig> configs = null;

			PVPConfig config = GetConfig();
			if (config != null)
			{
				configs = config.tiersV2;
			}

			return configs;
		}

		/// <summary>
		/// Picks the config with the smallest tier number that is still at least the requested
		/// tier, e.g. configs for tiers 5, 10 and 15 give 10 for tier 7 and 5 for tier 3; a tier
		/// above every config yields null.
		/// </summary>
		public PVPTierConfig GetTierConfig(int tier)
		{
			PVPTierConfig result = null;

			List<PVPTierConfig> configs = GetTierConfigs();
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

			return result;
		}
		#endregion

		#region Tiers
		public string GetTierText(int tier)
		{
			string result = "?";

			if (tier > 0)
			{
				result = tier.ToString();
			}
			else
			{
				// Zero and negative tiers are relabelled counting from 1: tier 0 passes 1 and tier
				// -2 passes 3 as the "tier" argument.
				result = LocalizationHelper.Instance.GetText("NegativeTierLabel", new Dictionary<string, string>() {{ "tier", (1 - tier).ToString() }});
			}

			return result;
		}

		public Sprite GetTierIcon(int tier)
		{
			Sprite sprite = null;

			if (tier > 0)
			{
				sprite = SpriteHelper.instance.LoadSprite("PVPTierIcon");
			}
			else
			{
				sprite = SpriteHelper.instance.LoadSprite("PVPLegendaryTierIcon");
			}

			return sprite;
		}

		public int GetMinimumTier()
		{
			int result = 0;

			PVPConfig config = GetConfig();
			if (config != null)
			{
				result = config.minimumTier;
			}

			return result;
		}

		public int GetMaximumTier()
		{
			int result = 0;

			PVPConfig config = GetConfig();
			if (config != null)
			{
				result = config.maximumTier;
			}

			return result;
		}

		public int GetNumberOfTiers()
		{
			// Counts both ends inclusively whichever order they are in, e.g. a minimum of 10 and a
			// maximum of -2 give 13.
			return Mathf.Abs(GetMaximumTier() - GetMinimumTier()) + 1;
		}
		#endregion

		#region Medals
		public int GetMedalsForTier(int tier)
		{
			int result = 0;

			PVPTierConfig config = GetTierConfig(tier);
			if (config != null)
			{
				result = config.medals;
			}

			return result;
		}

		public int GetTotalMedalsForTier(int tier)
		{
			int result = 0;

			int minimumTier = GetMinimumTier();
			int maximumTier = GetMaximumTier();

			int start = minimumTier;
			// Sums medals while stepping down from the minimum tier and stops before the larger of
			// the requested and maximum tiers. For example, minimum 10, maximum -2 and tier 7 add
			// the configs found for tiers 10, 9 and 8. A requested tier at or above the minimum
			// sums nothing. Each step looks up its band, so a band's medals are added once for
			// every tier it covers.
			int end = Mathf.Max(tier, maximumTier);
			for (int i = start; i > end; i--)
			{
				PVPTierConfig config = GetTierConfig(i);
				if (config != null)
				{
					result += config.medals;
				}
			}

			return result;
		}
		#endregion

		#region Resources
		public Dictionary<string, int> GetResourceRewards(int tier)
		{
			Dictionary<string, int> dictionary = null;

			PVPTierConfig config = GetTierConfig(tier);
			if (config != null)
			{
				// Without active bonuses the config's own dictionary is returned directly; with
				// them, the "ResourceFromBattle" bonuses are applied through BonusHelper.
				dictionary = config.resourceRewards;

				Dictionary<string, object> bonuses = BonusHelper.instance.GetActiveBonuses();
				if (bonuses != null && bonuses.Count > 0)
				{
					dictionary = BonusHelper.instance.ApplyPrefixedBonusToDictionary<int>(bonuses, "ResourceFromBattle", dictionary);
				}
			}

			return dictionary;
		}
		#endregion

		#region LootPack
		public string GetLootItemPackName(int tier)
		{
			string name = null;

			PVPTierConfig config = GetTierConfig(tier);
			if (config != null)
			{
				name = config.lootItemPackName;
			}

			return name;
		}

		public string GetLootItemPackLabel(int tier)
		{
			string label = null;

			string name = GetLootItemPackName(tier);
			if (!string.IsNullOrEmpty(name))
			{
				label = LocalizationHelper.Instance.GetItemName(name);
			}

			return label;
		}
		#endregion

		#region User Properties
		public int GetTier()
		{
			int tier = 0;

			// Returns 0 when no metadata is loaded.
			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				tier = metadata.tier;
				if (tier < GetMaximumTier())
				{
					tier = GetMinimumTier();
				}
			}

			return tier;
		}

		public int GetConsecutiveWins()
		{
			int count = 0;

			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				count = metadata.consecutiveWins;
			}

			return count;
		}

		/// <summary>
		/// Tiers numbered above unprotectedTier count as protected; without a config, no tier does.
		/// </summary>
		public bool IsProtectedTier(int otherTier)
		{
			PVPConfig config = GetConfig();
			if (config != null && otherTier > config.unprotectedTier)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// A defeat costs one medal by default and none while the player's tier is above
		/// unprotectedTier, matching IsProtectedTier.
		/// </summary>
		public int GetMedalsLostForNextDefeat()
		{
			int result = 1;

			PVPConfig config = GetConfig();
			if (config != null)
			{
				int tier = GetTier();
				if (tier > config.unprotectedTier)
				{
					result = 0;
				}
			}

			return result;
		}
		
		public int GetMedalsForNextWin()
		{
			int result = 1;

			PVPConfig config = GetConfig();
			if (config != null && config.medalsPerConsecutiveWin != null && config.medalsPerConsecutiveWin.Count > 0)
			{
				int consecutiveWins = GetConsecutiveWins();
				// The win streak indexes the list and is clamped to its last entry, e.g. with
				// three entries a streak of 5 reads index 2; an empty or missing list gives 1.
				int index = Mathf.Clamp(consecutiveWins, 0, config.medalsPerConsecutiveWin.Count - 1);
				result = config.medalsPerConsecutiveWin[index];
			}

			return result;
		}

		public int GetMedals()
		{
			int medals = 0;

			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				medals = metadata.medals;
				// Negative stored medals are reported as 0.
				if (medals < 0)
				{
					medals = 0;
				}
			}

			return medals;
		}
		#endregion

		#region Misc
		private string GetHasSeenKey()
		{
			return "PVPTiersV2";
		}

		public void QueueTiersV2DisplayWelcomeDialogIdleAction()
		{
			PVPConfig config = GetConfig();
			// The dialog is queued only when the config enables it and the seen flag is not yet
			// stored.
			if (config != null && config.tiersV2WelcomeDialogEnabled)
			{
				bool hasSeen = LocalStorage.Get<bool>(GetHasSeenKey(), false);
				if (!hasSeen)
				{
					int priority = IdleActionManager.instance.GetActionPriority<DisplayGenericWelcomeDialogIdleAction>();
					IdleAction action = new DisplayGenericWelcomeDialogIdleAction()
					{
						populateCallback = PopulateWelcomeDialog,
						acceptCallback = OnWelcomeDialogAccept,
						cancelCallback = OnWelcomeDialogCancel,
						priority = priority
					};

					IdleActionManager.instance.QueueAction(action);
				}
			}
		}

		private void PopulateWelcomeDialog(GenericWelcomeDialog welcomeDialog)
		{
			welcomeDialog.Populate(LocalizationHelper.Instance.GetText("DialogTitle_GenericWelcomeDialog_PVPTiersV2"), "PVPTiersV2PromoScreen", LocalizationHelper.Instance.GetText("GenericWelcomeDialog_Message_PVPTiersV2"), LocalizationHelper.Instance.GetText("AlertDialog_Container_AcceptButton_Label"), "PVPTiersV2");
		}

		/// <summary>
		/// Accepting and cancelling both mark the dialog as seen, so after either response it is
		/// not queued again.
		/// </summary>
		private void OnWelcomeDialogAccept(GenericWelcomeDialog welcomeDialog)
		{
			SetWelcomeDialogSeen();
		}

		private void OnWelcomeDialogCancel(GenericWelcomeDialog welcomeDialog)
		{
			SetWelcomeDialogSeen();
		}

		private void SetWelcomeDialogSeen()
		{
			LocalStorage.Set(GetHasSeenKey(), true, true);
		}
		#endregion
		#endregion
	}
}
