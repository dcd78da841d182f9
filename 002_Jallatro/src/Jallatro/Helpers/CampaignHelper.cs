/*
 * Answers campaign questions for battles and menus by reading a per-campaign config on every call
 * and combining it with stored player progress. Each getter calls GetCampaignConfig afresh and
 * falls back to a fixed or battle-wide default when the config or a field is missing. Star
 * progress has two stores. Campaigns whose config names a user event delegate to
 * CampaignUserEventHelper. Others read and write a per-level star list in the UserCampaignModel
 * from CampaignManager. Loaded level items pass through ApplyCampaignLevelUpgrades, which raises
 * buildings by ascension and units by difficulty and ascension.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class CampaignHelper
	{
		public const string DEFAULT_CAMPAIGN_NAME = "campaign_default";

		public const int DEFAULT_STARS_PER_LEVEL = 3;

		public const string TBD_LOOT_ID = "TBD";

		/// <summary>
		/// Shared instance; the class keeps no fields, so every instance behaves the same.
		/// </summary>
		private static readonly CampaignHelper m_instance = new CampaignHelper();

		public static CampaignHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		public CampaignHelper()
		{
		}

		/// <summary>
		/// Looks up the config under campaign_levels/&lt;name&gt;/&lt;name&gt;_config and writes
		/// the campaign name onto it so callers can read it back. The name "ftue" returns null at
		/// once, so every getter below takes its fallback for that campaign.
		/// </summary>
		public CampaignConfig GetCampaignConfig(string campaignName)
		{
			if (campaignName == "ftue")
			{
				return null;
			}
			string directory = "campaign_levels/" + campaignName;
			string fileName = campaignName + "_config";
			CampaignConfig gameConfig = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<CampaignConfig>(directory, fileName);
			if (gameConfig != null)
			{
				gameConfig.name = campaignName;
			}
			else
			{
				Debug.Log("Could not find campaign config with name [" + campaignName + "]");
			}
			return gameConfig;
		}

		/// <summary>
		/// Zero when no config exists, which makes HasNextLevelAvailable false and
		/// GetTotalStarsAvailable zero.
		/// </summary>
		public int GetCampaignLevelCount(string campaignName)
		{
			int result = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				result = campaignConfig.levelCount;
			}
			return result;
		}

		/// <summary>
		/// Falls back to PVEEnergy when the config is missing or its energyType is null or empty.
		/// </summary>
		public string GetEnergyType(string campaignName)
		{
			string result = "PVEEnergy";
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && !string.IsNullOrEmpty(campaignConfig.energyType))
			{
				result = campaignConfig.energyType;
			}
			return result;
		}

		/// <summary>
		/// Costs 0 only in the default campaign while FTUE battles remain unfinished; every other
		/// case costs 1, and no config is read.
		/// </summary>
		public int GetEnergyCost(string campaignName)
		{
			int result = 1;
			if (campaignName == DEFAULT_CAMPAIGN_NAME && !MonoBehaviourSingleton<FTUEManager>.instance.AreFTUEBattlesDone())
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Picks the loot-roll table (loot id to roll count) for the earned stars, clamped to the
		/// last table, and scales each count by the ad reward multiplier. Returns an empty
		/// dictionary, not null, when stars is zero or less, the config has no tables, or a replay
		/// happens without grantLootOnReplay.
		/// </summary>
		public Dictionary<string, int> GetCampaignLevelLootRolls(string campaignName, int level, int stars, bool isReplay)
		{
			Dictionary<string, int> lootRolls = null;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.lootRolls != null && campaignConfig.lootRolls.Length > 0 && stars > 0 && (!isReplay || campaignConfig.grantLootOnReplay))
			{
				// Example: with three tables, stars 2 uses index 1, while stars 5 falls through to
				// index 2, the last table.
				int starIndex = stars - 1;
				if (starIndex < campaignConfig.lootRolls.Length)
				{
					lootRolls = campaignConfig.lootRolls[starIndex];
				}
				else
				{
					lootRolls = campaignConfig.lootRolls[campaignConfig.lootRolls.Length - 1];
				}
			}
			Dictionary<string, int> lootRollsWithBonus = new Dictionary<string, int>();
			bool isAdCooldownActive = AdHelper.instance.isCooldownActive();
			// The bonus applies while the ad cooldown is active; with a multiplier of 2, {"x": 3}
			// becomes {"x": 6}.
			int rewardMultiplier = (!isAdCooldownActive) ? 1 : AdHelper.instance.getRewardVideoBonusMultiplier();
			if (lootRolls != null)
			{
				foreach (KeyValuePair<string, int> item in lootRolls)
				{
					lootRollsWithBonus.Add(item.Key, item.Value * rewardMultiplier);
				}
			}
			return lootRollsWithBonus;
		}

		/// <summary>
		/// Sums the scaled roll counts, so {"a": 2, "b": 3} gives 5.
		/// </summary>
		public int GetNumberOfCampaignLevelLootRolls(string campaignName, int level, int stars, bool isReplay)
		{
			int lootRollCount = 0;
			Dictionary<string, int> campaignLevelLootRolls = GetCampaignLevelLootRolls(campaignName, level, stars, isReplay);
			if (campaignLevelLootRolls != null)
			{
				foreach (KeyValuePair<string, int> item in campaignLevelLootRolls)
				{
					lootRollCount += item.Value;
				}
				return lootRollCount;
			}
			return lootRollCount;
		}

		/// <summary>
		/// Expands each loot id into one LootModel per roll, so {"a": 2} yields two models with id
		/// a; ids are not resolved into loot here.
		/// </summary>
		public List<LootModel> GetCampaignLevelLoots(string campaignName, int level, int stars, bool isReplay)
		{
			List<LootModel> list = new List<LootModel>();
			Dictionary<string, int> campaignLevelLootRolls = GetCampaignLevelLootRolls(campaignName, level, stars, isReplay);
			if (campaignLevelLootRolls != null)
			{
				foreach (KeyValuePair<string, int> item in campaignLevelLootRolls)
				{
					for (int i = 0; i < item.Value; i++)
					{
						list.Add(new LootModel
						{
							id = item.Key
						});
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Builds rewards per resource type by interpolating that type's star row over
		/// levelSegments at the given level. It then scales replays and applies active
		/// ResourceFromBattle bonuses. Types whose amount ends up zero or negative are left out.
		/// </summary>
		public Dictionary<string, int> GetCampaignLevelResourceRewards(string campaignName, int level, int stars, bool isReplay)
		{
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.levelSegments != null && campaignConfig.resourceRewards != null)
			{
				foreach (string resourceType in campaignConfig.resourceRewards.Keys)
				{
					int[][] rewardsByStars = campaignConfig.resourceRewards[resourceType];
					// Stars of zero or less map to row 0. Stars past the last row skip that
					// resource entirely instead of clamping, unlike loot rolls.
					int starIndex = Math.Max(stars - 1, 0);
					if (rewardsByStars.Length > 0 && starIndex < rewardsByStars.Length)
					{
						int[] yValues = rewardsByStars[starIndex];
						int rewardAmount = InterpolationUtil.InterpolateIntArrays(campaignConfig.levelSegments, yValues, level);
						// Replays round up: 7 with a multiplier of 0.5 gives CeilToInt(3.5) = 4.
						rewardAmount = ((!isReplay) ? rewardAmount : Mathf.CeilToInt((float)rewardAmount * campaignConfig.resourceRewardsReplayMultiplier));
						if (rewardAmount > 0)
						{
							dictionary[resourceType] = rewardAmount;
						}
					}
				}
				// Bonuses run only when levelSegments and resourceRewards exist, and the
				// dictionary is replaced by whatever the bonus helper returns.
				Dictionary<string, object> activeBonuses = BonusHelper.instance.GetActiveBonuses();
				if (activeBonuses != null && activeBonuses.Count > 0)
				{
					dictionary = BonusHelper.instance.ApplyPrefixedBonusToDictionary<int>(activeBonuses, "ResourceFromBattle", dictionary);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// False unless the config maps this level number to true.
		/// </summary>
		public bool HasBattleStartFTUE(string campaignName, int campaignLevel)
		{
			bool result = false;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.battleStartFTUE != null && campaignConfig.battleStartFTUE.ContainsKey(campaignLevel))
			{
				result = campaignConfig.battleStartFTUE[campaignLevel];
			}
			return result;
		}

		/// <summary>
		/// Precedence is the per-level override, then a non-empty themeDefault, then the
		/// battle-wide theme from BattleHelper.
		/// </summary>
		public string GetLevelTheme(string campaignName, int campaignLevel)
		{
			string theme = BattleHelper.instance.GetTheme();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.themeOverrides != null && campaignConfig.themeOverrides.ContainsKey(campaignLevel))
				{
					theme = campaignConfig.themeOverrides[campaignLevel];
				}
				else if (!string.IsNullOrEmpty(campaignConfig.themeDefault))
				{
					theme = campaignConfig.themeDefault;
				}
			}
			return theme;
		}

		/// <summary>
		/// Same precedence as GetLevelTheme; a negative keepBossLevelBuffDefault counts as unset
		/// and keeps the BattleHelper value.
		/// </summary>
		public int GetKeepBossLevelBuff(string campaignName, int campaignLevel)
		{
			int keepBossLevelBuff = BattleHelper.instance.GetKeepBossLevelBuff();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.keepBossLevelBuffOverrides != null && campaignConfig.keepBossLevelBuffOverrides.ContainsKey(campaignLevel))
				{
					keepBossLevelBuff = campaignConfig.keepBossLevelBuffOverrides[campaignLevel];
				}
				else if (campaignConfig.keepBossLevelBuffDefault >= 0)
				{
					keepBossLevelBuff = campaignConfig.keepBossLevelBuffDefault;
				}
			}
			return keepBossLevelBuff;
		}

		/// <summary>
		/// 50 applies only when no config exists; a loaded config's maxEnemyLevel is returned as
		/// is, even if zero.
		/// </summary>
		public int GetMaxEnemyLevel(string campaignName)
		{
			int result = 50;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				return campaignConfig.maxEnemyLevel;
			}
			return result;
		}

		/// <summary>
		/// Stars index unitLevels one-based and are clamped at both ends: with three entries, stars
		/// 5 reads index 2 and stars 0 reads index 0.
		/// </summary>
		public int GetUnitLevelAddedByDifficulty(string campaignName, int stars)
		{
			int result = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.unitLevels != null && campaignConfig.unitLevels.Length > 0)
			{
				int starIndex = Math.Min(stars, campaignConfig.unitLevels.Length) - 1;
				starIndex = Math.Max(starIndex, 0);
				result = campaignConfig.unitLevels[starIndex];
			}
			return result;
		}

		/// <summary>
		/// Indexes unitRanks the same way GetUnitLevelAddedByDifficulty indexes unitLevels.
		/// </summary>
		public int GetUnitRankAddedByDifficulty(string campaignName, int stars)
		{
			int result = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.unitRanks != null && campaignConfig.unitRanks.Length > 0)
			{
				int starIndex = Math.Min(stars, campaignConfig.unitRanks.Length) - 1;
				starIndex = Math.Max(starIndex, 0);
				result = campaignConfig.unitRanks[starIndex];
			}
			return result;
		}

		/// <summary>
		/// Precedence is the per-level override, then a non-negative default, then BattleHelper; a
		/// negative default counts as unset.
		/// </summary>
		public float GetChanceOfHealthPotion(string campaignName, int campaignLevel)
		{
			float chanceOfHealthPotion = BattleHelper.instance.GetChanceOfHealthPotion();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.chanceOfHealthPotionOverrides != null && campaignConfig.chanceOfHealthPotionOverrides.ContainsKey(campaignLevel))
				{
					chanceOfHealthPotion = campaignConfig.chanceOfHealthPotionOverrides[campaignLevel];
				}
				else if (campaignConfig.chanceOfHealthPotionDefault >= 0f)
				{
					chanceOfHealthPotion = campaignConfig.chanceOfHealthPotionDefault;
				}
			}
			return chanceOfHealthPotion;
		}

		/// <summary>
		/// Same precedence as GetChanceOfHealthPotion, applied to crit potions.
		/// </summary>
		public float GetChanceOfCritPotion(string campaignName, int campaignLevel)
		{
			float chanceOfCritPotion = BattleHelper.instance.GetChanceOfCritPotion();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.chanceOfCritPotionOverrides != null && campaignConfig.chanceOfCritPotionOverrides.ContainsKey(campaignLevel))
				{
					chanceOfCritPotion = campaignConfig.chanceOfCritPotionOverrides[campaignLevel];
				}
				else if (campaignConfig.chanceOfCritPotionDefault >= 0f)
				{
					chanceOfCritPotion = campaignConfig.chanceOfCritPotionDefault;
				}
			}
			return chanceOfCritPotion;
		}

		/// <summary>
		/// Interpolates the xpPerUnit row for the stars at this level, like resource rewards. Stars
		/// at or below 1 use row 0, and stars past the last row give 0. Replays round up after the
		/// multiplier, and non-positive results give 0.
		/// </summary>
		public int GetCampaignLevelXPPerUnit(string campaignName, int level, int stars, bool isReplay)
		{
			int xpPerUnit = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.levelSegments != null && campaignConfig.xpPerUnit != null)
			{
				int starIndex = Math.Max(stars - 1, 0);
				if (campaignConfig.xpPerUnit.Length > 0 && starIndex < campaignConfig.xpPerUnit.Length)
				{
					int[] yValues = campaignConfig.xpPerUnit[starIndex];
					int xp = InterpolationUtil.InterpolateIntArrays(campaignConfig.levelSegments, yValues, level);
					xp = ((!isReplay) ? xp : Mathf.CeilToInt((float)xp * campaignConfig.xpPerUnitReplayMultiplier));
					if (xp > 0)
					{
						xpPerUnit = xp;
					}
				}
			}
			return xpPerUnit;
		}

		/// <summary>
		/// Path of the level's item file; campaign c, level 3 gives
		/// data/campaign_levels/c/c_level_3.
		/// </summary>
		public string GetCampaignLevelConfigPath(string campaignName, int level)
		{
			return "data/campaign_levels/" + campaignName + "/" + campaignName + "_level_" + level;
		}

		/// <summary>
		/// Changes the given item in place for the campaign's stars and ascension; an empty
		/// campaign name leaves it unchanged. Buildings get only the ascension bonus. Units get
		/// difficulty level, then ascension level, then difficulty rank, in that order, so the
		/// ascension clamp sees the level already raised by difficulty.
		/// </summary>
		public void ApplyCampaignLevelUpgrades(string campaignName, int campaignStars, ItemModel itemModel)
		{
			if (string.IsNullOrEmpty(campaignName))
			{
				return;
			}
			BuildingItemModel buildingItemModel = itemModel as BuildingItemModel;
			if (buildingItemModel != null)
			{
				if (IsAscensionEnabled(campaignName))
				{
					int buildingLevelAddedByAscension = GetBuildingLevelAddedByAscension(campaignName);
					if (buildingLevelAddedByAscension > 0)
					{
						// A building's level is encoded in its name, so the name is parsed, raised
						// and rewritten: level 18 with a bonus of 4 clamps to 20.
						int itemLevelFromName = BuildingItemUtil.GetItemLevelFromName(buildingItemModel.name);
						int upgradedItemLevel = itemLevelFromName + buildingLevelAddedByAscension;
						upgradedItemLevel = Mathf.Clamp(upgradedItemLevel, 0, 20);
						// Renaming is skipped when the clamp leaves the level unchanged.
						if (upgradedItemLevel != itemLevelFromName)
						{
							buildingItemModel.name = BuildingItemUtil.GetItemNameForLevel(buildingItemModel.name, upgradedItemLevel);
						}
					}
				}
				return;
			}
			UnitItemModel unitItemModel = itemModel as UnitItemModel;
			if (unitItemModel != null)
			{
				int unitLevelAddedByDifficulty = instance.GetUnitLevelAddedByDifficulty(campaignName, campaignStars);
				if (unitLevelAddedByDifficulty > 0)
				{
					int maxEnemyLevel = GetMaxEnemyLevel(campaignName);
					unitItemModel.level += unitLevelAddedByDifficulty;
					// Example: level 48 plus 5 with maxEnemyLevel 50 ends at 50.
					unitItemModel.level = Mathf.Clamp(unitItemModel.level, 1, maxEnemyLevel);
				}
				if (IsAscensionEnabled(campaignName))
				{
					int unitLevelAddedByAscension = GetUnitLevelAddedByAscension(campaignName);
					if (unitLevelAddedByAscension > 0)
					{
						int maxUnitLevelWithAscensionBonus = GetMaxUnitLevelWithAscensionBonus(campaignName);
						// Uses its own cap, maxUnitLevelWithAscensionBonus, instead of
						// maxEnemyLevel.
						unitItemModel.level = Mathf.Clamp(unitItemModel.level + unitLevelAddedByAscension, 1, maxUnitLevelWithAscensionBonus);
					}
				}
				int unitRankAddedByDifficulty = instance.GetUnitRankAddedByDifficulty(campaignName, campaignStars);
				if (unitRankAddedByDifficulty > 0)
				{
					ItemRarity itemRarity = ItemUtil.GetItemRarity(unitItemModel.name);
					unitItemModel.rank += unitRankAddedByDifficulty;
					// Rank bounds come from the unit's rarity, which is read from its name.
					unitItemModel.rank = Mathf.Clamp(unitItemModel.rank, ExperientialItemUtil.GetMinRank(itemRarity), ExperientialItemUtil.GetMaxRank(itemRarity));
				}
			}
		}

		/// <summary>
		/// Loads and deserializes the level's items, then upgrades each one unless applyUpgrades is
		/// false. Returns null and logs an error when the file is absent.
		/// </summary>
		public ItemModelList GetCampaignLevelItems(string campaignName, int level, int stars, bool applyUpgrades = true)
		{
			ItemModelList result = null;
			string configPath = GetCampaignLevelConfigPath(campaignName, level);
			TextAsset textAsset = UltraAssetManager.LoadConfig(configPath, false);
			if (textAsset != null)
			{
				result = new ItemModelList(ItemUtil.DeserializeItemModels(textAsset.text));
				if (applyUpgrades)
				{
					foreach (ItemModel item in result)
					{
						ApplyCampaignLevelUpgrades(campaignName, stars, item);
					}
				}
			}
			else
			{
				Debug.LogError("We don't have a level called campaign_level/" + campaignName + "_level_" + level);
			}
			return result;
		}

		/// <summary>
		/// Returns null with a warning until CampaignManager is initialized, so every progress
		/// reader below sees no progress before then.
		/// </summary>
		public UserCampaignModel GetCampaign(string campaignName)
		{
			UserCampaignModel result = null;
			if (MonoBehaviourSingleton<CampaignManager>.instance.initialized)
			{
				result = MonoBehaviourSingleton<CampaignManager>.instance.GetCampaign(campaignName);
			}
			else
			{
				Debug.LogWarning("CampaignManager has not been initialized.");
			}
			return result;
		}

		/// <summary>
		/// Returns the first level not yet cleared. Once all levels are cleared, it sweeps star
		/// tiers upward and returns the first level below the current tier: three levels with stars
		/// [3, 1, 2] give level 2 at tier 2. With every level at full stars, it returns the last
		/// completed level.
		/// </summary>
		public int GetRecommendedLevelBasedOnProgress(string campaignName)
		{
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			int lastLevelCompleted = GetLastLevelCompleted(campaignName);
			if (lastLevelCompleted < campaignConfig.levelCount)
			{
				return lastLevelCompleted + 1;
			}
			int starsPerLevel = GetStarsPerLevel(campaignName);
			for (int stars = 1; stars <= starsPerLevel; stars++)
			{
				for (int i = 1; i < campaignConfig.levelCount + 1; i++)
				{
					int starsEarnedOnLevel = GetStarsEarnedOnLevel(campaignName, i);
					if (starsEarnedOnLevel < stars)
					{
						return i;
					}
				}
			}
			return lastLevelCompleted;
		}

		/// <summary>
		/// Counts entries in the progress list, where entry i holds the stars for level i + 1, so
		/// the count is the highest level with an entry.
		/// </summary>
		public int GetLastLevelCompleted(string campaignName)
		{
			int result = 0;
			UserCampaignModel campaign = GetCampaign(campaignName);
			if (campaign != null && campaign.progress != null)
			{
				result = campaign.progress.Count;
			}
			return result;
		}

		public bool HasNextLevelAvailable(string campaignName)
		{
			int lastLevelCompleted = GetLastLevelCompleted(campaignName);
			int campaignLevelCount = GetCampaignLevelCount(campaignName);
			return lastLevelCompleted < campaignLevelCount;
		}

		public int GetStarsPerLevel(string campaignName)
		{
			int result = DEFAULT_STARS_PER_LEVEL;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.starsPerLevel > 0)
			{
				result = campaignConfig.starsPerLevel;
			}
			return result;
		}

		/// <summary>
		/// Example: 10 levels at 3 stars each gives 30.
		/// </summary>
		public int GetTotalStarsAvailable(string campaignName)
		{
			int campaignLevelCount = GetCampaignLevelCount(campaignName);
			int starsPerLevel = GetStarsPerLevel(campaignName);
			return campaignLevelCount * starsPerLevel;
		}

		/// <summary>
		/// Counts full stars for every level with a progress entry, whatever stars were actually
		/// earned.
		/// </summary>
		public int GetTotalStarsUnlocked(string campaignName)
		{
			int lastLevelCompleted = GetLastLevelCompleted(campaignName);
			int starsPerLevel = GetStarsPerLevel(campaignName);
			return lastLevelCompleted * starsPerLevel;
		}

		/// <summary>
		/// Event campaigns take their total directly from event progress; other campaigns sum the
		/// progress list.
		/// </summary>
		public int GetTotalStarsEarned(string campaignName)
		{
			int totalStarsEarned = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (!string.IsNullOrEmpty(campaignConfig.userEventName))
				{
					totalStarsEarned = CampaignUserEventHelper.instance.GetTotalStarsEarned(campaignName);
				}
				else
				{
					UserCampaignModel campaign = GetCampaign(campaignName);
					if (campaign != null && campaign.progress != null)
					{
						for (int i = 0; i < campaign.progress.Count; i++)
						{
							totalStarsEarned += campaign.progress[i];
						}
					}
				}
			}
			return totalStarsEarned;
		}

		/// <summary>
		/// Suggests one more star than earned, capped at starsPerLevel: 1 earned of 3 suggests 2,
		/// and 3 earned stays at 3.
		/// </summary>
		public int GetRecommendedStarOnLevel(string campaignName, int level)
		{
			int starsEarnedOnLevel = GetStarsEarnedOnLevel(campaignName, level);
			starsEarnedOnLevel = Mathf.Min(starsEarnedOnLevel + 1, instance.GetStarsPerLevel(campaignName));
			return starsEarnedOnLevel;
		}

		/// <summary>
		/// Reads progress[level - 1] only when the list reaches that level; shorter lists give 0.
		/// </summary>
		public int GetStarsEarnedOnLevel(string campaignName, int level)
		{
			int result = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (!string.IsNullOrEmpty(campaignConfig.userEventName))
				{
					result = CampaignUserEventHelper.instance.GetStarsEarnedOnLevel(campaignName, level);
				}
				else
				{
					UserCampaignModel campaign = GetCampaign(campaignName);
					if (campaign != null && campaign.progress != null && campaign.progress.Count >= level)
					{
						result = campaign.progress[level - 1];
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Event campaigns store through event progress. Other campaigns grow the progress list
		/// with zeros up to the level and overwrite that entry. Example: a list of two entries and
		/// level 5 appends three zeros, then sets index 4. Stars are stored as given, even when
		/// lower than before.
		/// </summary>
		public void SetStarsEarnedOnLevel(string campaignName, int level, int stars)
		{
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig == null)
			{
				return;
			}
			if (!string.IsNullOrEmpty(campaignConfig.userEventName))
			{
				CampaignUserEventHelper.instance.SetStarsEarnedOnLevel(campaignName, level, stars);
			}
			else if (level > 0)
			{
				UserCampaignModel campaign = GetCampaign(campaignName);
				if (campaign.progress == null)
				{
					campaign.progress = new List<int>();
				}
				for (int i = campaign.progress.Count; i < level; i++)
				{
					campaign.progress.Add(0);
				}
				campaign.progress[level - 1] = stars;
			}
			else
			{
				Debug.LogWarning("invalid level");
			}
		}

		public bool HasCompletedLevel(string campaignName, int level, int stars)
		{
			return GetStarsEarnedOnLevel(campaignName, level) >= stars;
		}

		public bool HasMasteredLevel(string campaignName, int level)
		{
			return GetStarsEarnedOnLevel(campaignName, level) >= GetStarsPerLevel(campaignName);
		}

		/// <summary>
		/// For non-event campaigns, a level is playable at a star tier when three conditions hold.
		/// The level is at most one past the last completed level. The tier is at most one above
		/// the stars earned. The tier is within starsPerLevel. Example: with two levels completed
		/// and one star on level 2, level 3 at star 1 and level 2 at stars 1 or 2 are unlocked.
		/// </summary>
		public bool IsCampaignLevelUnlocked(string campaignName, int level, int stars)
		{
			bool result = false;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig == null)
			{
				return result;
			}
			if (!string.IsNullOrEmpty(campaignConfig.userEventName))
			{
				result = CampaignUserEventHelper.instance.IsCampaignLevelUnlocked(campaignName, level, stars);
			}
			else if (!MonoBehaviourSingleton<CampaignManager>.instance.initialized)
			{
				Debug.LogWarning("CampaignManager has not been initialized.");
			}
			else
			{
				int lastLevelCompleted = GetLastLevelCompleted(campaignName);
				if (level > 0 && level <= lastLevelCompleted + 1)
				{
					int starsEarnedOnLevel = GetStarsEarnedOnLevel(campaignName, level);
					if (stars > 0 && stars <= starsEarnedOnLevel + 1 && stars <= GetStarsPerLevel(campaignName))
					{
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Tries the localized key &lt;campaign&gt;_LevelName_&lt;n&gt;, where n is the level or,
		/// for event campaigns, the combined event progress. Without a config or a localized key,
		/// it formats a generic name using level_num.
		/// </summary>
		public string GetCampaignLevelDisplayName(string campaignName, int level, int stars)
		{
			string levelNameKey = string.Empty;
			int displayLevel = level;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (!string.IsNullOrEmpty(campaignConfig.userEventName))
				{
					displayLevel = CampaignUserEventHelper.instance.CalculateProgress(campaignName, level, stars);
				}
				levelNameKey = campaignName + "_LevelName_" + displayLevel;
			}
			string result = null;
			if (!string.IsNullOrEmpty(levelNameKey) && Localization.Exists(levelNameKey))
			{
				result = LocalizationHelper.Instance.GetText(levelNameKey);
			}
			else
			{
				Dictionary<string, string> pairs = new Dictionary<string, string>
				{
					{
						"level_num",
						displayLevel.ToString()
					}
				};
				result = LocalizationHelper.Instance.GetText("campaign_level_name_not_specified", pairs);
			}
			return result;
		}

		public bool IsAscensionEnabled(string campaignName)
		{
			bool result = false;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				result = campaignConfig.ascensionEnabled;
			}
			return result;
		}

		/// <summary>
		/// Picks the tier with the highest ascension threshold not above the given ascension,
		/// whatever the list order: tiers at 1, 3 and 5 with ascension 4 give tier 3. Returns null
		/// for ascension 0 or below, or when no tier qualifies.
		/// </summary>
		public CampaignAscensionTierConfig GetAscensionTierConfig(string campaignName, int ascension)
		{
			CampaignAscensionTierConfig campaignAscensionTierConfig = null;
			if (ascension > 0)
			{
				CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
				if (campaignConfig != null && campaignConfig.ascensionTiers != null)
				{
					List<CampaignAscensionTierConfig> ascensionTiers = campaignConfig.ascensionTiers;
					foreach (CampaignAscensionTierConfig tierConfig in ascensionTiers)
					{
						if (ascension >= tierConfig.ascension && (campaignAscensionTierConfig == null || tierConfig.ascension > campaignAscensionTierConfig.ascension))
						{
							campaignAscensionTierConfig = tierConfig;
						}
					}
				}
			}
			return campaignAscensionTierConfig;
		}

		public int GetAscension(string campaignName)
		{
			int result = 0;
			UserCampaignModel campaign = GetCampaign(campaignName);
			if (campaign != null)
			{
				result = campaign.ascension;
			}
			return result;
		}

		/// <summary>
		/// Linear bonus: 2 per ascension at ascension 3 adds 6 levels; the bonus is 0 without
		/// ascension or a config.
		/// </summary>
		public int GetBuildingLevelAddedByAscension(string campaignName)
		{
			int result = 0;
			int ascension = GetAscension(campaignName);
			if (ascension > 0)
			{
				CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
				if (campaignConfig != null)
				{
					result = campaignConfig.buildingLevelBonusPerAscension * ascension;
				}
			}
			return result;
		}

		public int GetMaxUnitLevelWithAscensionBonus(string campaignName)
		{
			int result = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				result = campaignConfig.maxUnitLevelWithAscensionBonus;
			}
			return result;
		}

		/// <summary>
		/// Same linear rule as for buildings, using unitLevelBonusPerAscension.
		/// </summary>
		public int GetUnitLevelAddedByAscension(string campaignName)
		{
			int result = 0;
			int ascension = GetAscension(campaignName);
			if (ascension > 0)
			{
				CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
				if (campaignConfig != null)
				{
					result = campaignConfig.unitLevelBonusPerAscension * ascension;
				}
			}
			return result;
		}

		public void UnlockCampaignInEditor(string campaignName)
		{
		}
	}
}
