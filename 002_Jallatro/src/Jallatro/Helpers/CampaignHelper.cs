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

		public int GetEnergyCost(string campaignName)
		{
			int result = 1;
			if (campaignName == "campaign_default" && !MonoBehaviourSingleton<FTUEManager>.instance.AreFTUEBattlesDone())
			{
				result = 0;
			}
			return result;
		}

		public Dictionary<string, int> GetCampaignLevelLootRolls(string campaignName, int level, int stars, bool isReplay)
		{
			Dictionary<string, int> dictionary = null;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.lootRolls != null && campaignConfig.lootRolls.Length > 0 && stars > 0 && (!isReplay || campaignConfig.grantLootOnReplay))
			{
				int num = stars - 1;
				if (num < campaignConfig.lootRolls.Length)
				{
					dictionary = campaignConfig.lootRolls[num];
				}
				else
				{
					dictionary = campaignConfig.lootRolls[campaignConfig.lootRolls.Length - 1];
				}
			}
			Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
			bool flag = AdHelper.instance.isCooldownActive();
			int num2 = (!flag) ? 1 : AdHelper.instance.getRewardVideoBonusMultiplier();
			if (dictionary != null)
			{
				foreach (KeyValuePair<string, int> item in dictionary)
				{
					dictionary2.Add(item.Key, item.Value * num2);
				}
			}
			return dictionary2;
		}

		public int GetNumberOfCampaignLevelLootRolls(string campaignName, int level, int stars, bool isReplay)
		{
			int num = 0;
			Dictionary<string, int> campaignLevelLootRolls = GetCampaignLevelLootRolls(campaignName, level, stars, isReplay);
			if (campaignLevelLootRolls != null)
			{
				foreach (KeyValuePair<string, int> item in campaignLevelLootRolls)
				{
					num += item.Value;
				}
				return num;
			}
			return num;
		}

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

		public Dictionary<string, int> GetCampaignLevelResourceRewards(string campaignName, int level, int stars, bool isReplay)
		{
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.levelSegments != null && campaignConfig.resourceRewards != null)
			{
				foreach (string item in campaignConfig.resourceRewards.Keys)
				{
					int[][] array = campaignConfig.resourceRewards[item];
					int num = Math.Max(stars - 1, 0);
					if (array.Length > 0 && num < array.Length)
					{
						int[] yValues = array[num];
						int num2 = InterpolationUtil.InterpolateIntArrays(campaignConfig.levelSegments, yValues, level);
						num2 = ((!isReplay) ? num2 : Mathf.CeilToInt((float)num2 * campaignConfig.resourceRewardsReplayMultiplier));
						if (num2 > 0)
						{
							dictionary[item] = num2;
						}
					}
				}
				Dictionary<string, object> activeBonuses = BonusHelper.instance.GetActiveBonuses();
				if (activeBonuses != null && activeBonuses.Count > 0)
				{
					dictionary = BonusHelper.instance.ApplyPrefixedBonusToDictionary<int>(activeBonuses, "ResourceFromBattle", dictionary);
				}
			}
			return dictionary;
		}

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

		public string GetLevelTheme(string campaignName, int campaignLevel)
		{
			string text = BattleHelper.instance.GetTheme();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.themeOverrides != null && campaignConfig.themeOverrides.ContainsKey(campaignLevel))
				{
					text = campaignConfig.themeOverrides[campaignLevel];
				}
				else if (!string.IsNullOrEmpty(campaignConfig.themeDefault))
				{
					text = campaignConfig.themeDefault;
				}
			}
			return text;
		}

		public int GetKeepBossLevelBuff(string campaignName, int campaignLevel)
		{
			int num = BattleHelper.instance.GetKeepBossLevelBuff();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.keepBossLevelBuffOverrides != null && campaignConfig.keepBossLevelBuffOverrides.ContainsKey(campaignLevel))
				{
					num = campaignConfig.keepBossLevelBuffOverrides[campaignLevel];
				}
				else if (campaignConfig.keepBossLevelBuffDefault >= 0)
				{
					num = campaignConfig.keepBossLevelBuffDefault;
				}
			}
			return num;
		}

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

		public int GetUnitLevelAddedByDifficulty(string campaignName, int stars)
		{
			int result = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.unitLevels != null && campaignConfig.unitLevels.Length > 0)
			{
				int num = Math.Min(stars, campaignConfig.unitLevels.Length) - 1;
				num = Math.Max(num, 0);
				result = campaignConfig.unitLevels[num];
			}
			return result;
		}

		public int GetUnitRankAddedByDifficulty(string campaignName, int stars)
		{
			int result = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.unitRanks != null && campaignConfig.unitRanks.Length > 0)
			{
				int num = Math.Min(stars, campaignConfig.unitRanks.Length) - 1;
				num = Math.Max(num, 0);
				result = campaignConfig.unitRanks[num];
			}
			return result;
		}

		public float GetChanceOfHealthPotion(string campaignName, int campaignLevel)
		{
			float num = BattleHelper.instance.GetChanceOfHealthPotion();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.chanceOfHealthPotionOverrides != null && campaignConfig.chanceOfHealthPotionOverrides.ContainsKey(campaignLevel))
				{
					num = campaignConfig.chanceOfHealthPotionOverrides[campaignLevel];
				}
				else if (campaignConfig.chanceOfHealthPotionDefault >= 0f)
				{
					num = campaignConfig.chanceOfHealthPotionDefault;
				}
			}
			return num;
		}

		public float GetChanceOfCritPotion(string campaignName, int campaignLevel)
		{
			float num = BattleHelper.instance.GetChanceOfCritPotion();
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (campaignConfig.chanceOfCritPotionOverrides != null && campaignConfig.chanceOfCritPotionOverrides.ContainsKey(campaignLevel))
				{
					num = campaignConfig.chanceOfCritPotionOverrides[campaignLevel];
				}
				else if (campaignConfig.chanceOfCritPotionDefault >= 0f)
				{
					num = campaignConfig.chanceOfCritPotionDefault;
				}
			}
			return num;
		}

		public int GetCampaignLevelXPPerUnit(string campaignName, int level, int stars, bool isReplay)
		{
			int num = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.levelSegments != null && campaignConfig.xpPerUnit != null)
			{
				int num2 = Math.Max(stars - 1, 0);
				if (campaignConfig.xpPerUnit.Length > 0 && num2 < campaignConfig.xpPerUnit.Length)
				{
					int[] yValues = campaignConfig.xpPerUnit[num2];
					int num3 = InterpolationUtil.InterpolateIntArrays(campaignConfig.levelSegments, yValues, level);
					num3 = ((!isReplay) ? num3 : Mathf.CeilToInt((float)num3 * campaignConfig.xpPerUnitReplayMultiplier));
					if (num3 > 0)
					{
						num = num3;
					}
				}
			}
			return num;
		}

		public string GetCampaignLevelConfigPath(string campaignName, int level)
		{
			return "data/campaign_levels/" + campaignName + "/" + campaignName + "_level_" + level;
		}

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
						int itemLevelFromName = BuildingItemUtil.GetItemLevelFromName(buildingItemModel.name);
						int num = itemLevelFromName + buildingLevelAddedByAscension;
						num = Mathf.Clamp(num, 0, 20);
						if (num != itemLevelFromName)
						{
							buildingItemModel.name = BuildingItemUtil.GetItemNameForLevel(buildingItemModel.name, num);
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
					unitItemModel.level = Mathf.Clamp(unitItemModel.level, 1, maxEnemyLevel);
				}
				if (IsAscensionEnabled(campaignName))
				{
					int unitLevelAddedByAscension = GetUnitLevelAddedByAscension(campaignName);
					if (unitLevelAddedByAscension > 0)
					{
						int maxUnitLevelWithAscensionBonus = GetMaxUnitLevelWithAscensionBonus(campaignName);
						unitItemModel.level = Mathf.Clamp(unitItemModel.level + unitLevelAddedByAscension, 1, maxUnitLevelWithAscensionBonus);
					}
				}
				int unitRankAddedByDifficulty = instance.GetUnitRankAddedByDifficulty(campaignName, campaignStars);
				if (unitRankAddedByDifficulty > 0)
				{
					ItemRarity itemRarity = ItemUtil.GetItemRarity(unitItemModel.name);
					unitItemModel.rank += unitRankAddedByDifficulty;
					unitItemModel.rank = Mathf.Clamp(unitItemModel.rank, ExperientialItemUtil.GetMinRank(itemRarity), ExperientialItemUtil.GetMaxRank(itemRarity));
				}
			}
		}

		public ItemModelList GetCampaignLevelItems(string campaignName, int level, int stars, bool applyUpgrades = true)
		{
			ItemModelList result = null;
			string text = GetCampaignLevelConfigPath(campaignName, level);
			TextAsset textAsset = UltraAssetManager.LoadConfig(text, false);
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

		public int GetRecommendedLevelBasedOnProgress(string campaignName)
		{
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			int num = GetLastLevelCompleted(campaignName);
			if (num < campaignConfig.levelCount)
			{
				return num + 1;
			}
			int starsPerLevel = GetStarsPerLevel(campaignName);
			for (int num2 = 1; num2 <= starsPerLevel; num2++)
			{
				for (int i = 1; i < campaignConfig.levelCount + 1; i++)
				{
					int starsEarnedOnLevel = GetStarsEarnedOnLevel(campaignName, i);
					if (starsEarnedOnLevel < num2)
					{
						return i;
					}
				}
			}
			return num;
		}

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
			int result = 3;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.starsPerLevel > 0)
			{
				result = campaignConfig.starsPerLevel;
			}
			return result;
		}

		public int GetTotalStarsAvailable(string campaignName)
		{
			int campaignLevelCount = GetCampaignLevelCount(campaignName);
			int starsPerLevel = GetStarsPerLevel(campaignName);
			return campaignLevelCount * starsPerLevel;
		}

		public int GetTotalStarsUnlocked(string campaignName)
		{
			int lastLevelCompleted = GetLastLevelCompleted(campaignName);
			int starsPerLevel = GetStarsPerLevel(campaignName);
			return lastLevelCompleted * starsPerLevel;
		}

		public int GetTotalStarsEarned(string campaignName)
		{
			int num = 0;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (!string.IsNullOrEmpty(campaignConfig.userEventName))
				{
					num = CampaignUserEventHelper.instance.GetTotalStarsEarned(campaignName);
				}
				else
				{
					UserCampaignModel campaign = GetCampaign(campaignName);
					if (campaign != null && campaign.progress != null)
					{
						for (int i = 0; i < campaign.progress.Count; i++)
						{
							num += campaign.progress[i];
						}
					}
				}
			}
			return num;
		}

		public int GetRecommendedStarOnLevel(string campaignName, int level)
		{
			int starsEarnedOnLevel = GetStarsEarnedOnLevel(campaignName, level);
			starsEarnedOnLevel = Mathf.Min(starsEarnedOnLevel + 1, instance.GetStarsPerLevel(campaignName));
			return starsEarnedOnLevel;
		}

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

		public string GetCampaignLevelDisplayName(string campaignName, int level, int stars)
		{
			string text = string.Empty;
			int level2 = level;
			CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
			if (campaignConfig != null)
			{
				if (!string.IsNullOrEmpty(campaignConfig.userEventName))
				{
					level2 = CampaignUserEventHelper.instance.CalculateProgress(campaignName, level, stars);
				}
				text = campaignName + "_LevelName_" + level2;
			}
			string result = null;
			if (!string.IsNullOrEmpty(text) && Localization.Exists(text))
			{
				result = LocalizationHelper.Instance.GetText(text);
			}
			else
			{
				Dictionary<string, string> pairs = new Dictionary<string, string>
				{
					{
						"level_num",
						level2.ToString()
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

		public CampaignAscensionTierConfig GetAscensionTierConfig(string campaignName, int ascension)
		{
			CampaignAscensionTierConfig campaignAscensionTierConfig = null;
			if (ascension > 0)
			{
				CampaignConfig campaignConfig = GetCampaignConfig(campaignName);
				if (campaignConfig != null && campaignConfig.ascensionTiers != null)
				{
					List<CampaignAscensionTierConfig> array = campaignConfig.ascensionTiers;
					foreach (CampaignAscensionTierConfig campaignAscensionTierConfig2 in array)
					{
						if (ascension >= campaignAscensionTierConfig2.ascension && (campaignAscensionTierConfig == null || campaignAscensionTierConfig2.ascension > campaignAscensionTierConfig.ascension))
						{
							campaignAscensionTierConfig = campaignAscensionTierConfig2;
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
