/*
 * Computes rank bounds, level and XP conversions, fusion XP and fusion resource costs for items
 * that gain experience. All tunables come from an ExperientialItemsConfig fetched from
 * GameConfigManager on each call. Rank limits come from the item's rarity, looked up by name. XP
 * is kept as a table of cumulative totals per level, so an item's total XP is the table entry for
 * its level plus its in-level xp. Most getters fall back to defaults when config is missing, but
 * GetXPTotalForLevel throws instead.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using UnityEngine;
using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;

namespace Jallatro.Utils
{
	public class ExperientialItemUtil
	{
        /// <summary>
        /// Builds names with a rank suffix, e.g. string.Format(RANK_FORMAT, "Sword", 2) gives
        /// "Sword_rank2".
        /// </summary>
        public const string RANK_FORMAT = "{0}_rank{1}";

        public const string RANK_PATTERN = "_rank(\\d)";

        public static string StripItemRank(string itemName) 
        {
            // Regex.Replace removes every match of the suffix pattern, so "Sword_rank3" becomes
            // "Sword".
            return Regex.Replace(itemName, RANK_PATTERN, string.Empty);
        }

        public static ExperientialItemsConfig GetConfig() 
        {
            // The config is not cached here; each method below fetches it once per call.
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<ExperientialItemsConfig>("config", "experiential_items");
        }

        public static float GetRankStatBoost() 
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            // Without config the rank boost is 1, while the promotion fallback below is 0.05.
            if (config == null) return 1f;
            return config.rankStatBoost;
        }

        public static float GetPromotionStatBoost() 
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config == null) return 0.05f;
            return config.promotionStatBoost;
        }

        public static int GetMinRank(ExperientialItemModel model) 
        {
            // Rarity is derived from the model's name, not read from a field on the model.
            return ExperientialItemUtil.GetMinRank(ItemUtil.GetItemRarity(model.name));
        }

        public static int GetMinRank(ItemRarity rarity)  
        {
            // Any rarity not listed, such as Rare or Epic, starts at rank 1; Default starts at 0.
            int rank = 1;
            switch (rarity) 
            {
                case ItemRarity.Mythic:
                    rank = 3;
                    break;
                case ItemRarity.Legendary:
                    rank = 2;
                    break;
                case ItemRarity.Default:
                    rank = 0;
                    break;
            }
            return rank;
        }

        /// <summary>
        /// Returns the max rank based on the experiential item's rarity.
        /// </summary>
        public static int GetMaxRank(ExperientialItemModel model) 
        {
            return ExperientialItemUtil.GetMaxRank(ItemUtil.GetItemRarity(model.name));
        }

        /// <summary>
        /// Returns the max rank based on the experiential item's rarity.
        /// </summary>
        public static int GetMaxRank(string itemName) 
        {
            return ExperientialItemUtil.GetMaxRank(ItemUtil.GetItemRarity(itemName));
        }

        /// <summary>
        /// Returns the max rank based on the experiential item's rarity.
        /// </summary>
        public static int GetMaxRank(ItemRarity rarity) 
        {
            // Each rarity from Uncommon to Mythic raises the cap by one, 2 through 6. Unlisted
            // rarities cap at 1. Default caps at 0, the same as its minimum.
            int rank = 1;
            switch (rarity) 
            {
                case ItemRarity.Mythic:
                    rank = 6;
                    break;
                case ItemRarity.Legendary:
                    rank = 5;
                    break;
                case ItemRarity.Epic:
                    rank = 4;
                    break;
                case ItemRarity.Rare:
                    rank = 3;
                    break;
                case ItemRarity.Uncommon:
                    rank = 2;
                    break;
                case ItemRarity.Default:
                    rank = 0;
                    break;
            }
            return rank;
        }

        public static int GetAbsoluteMaxLevel() 
        {
            return UserHelper.instance.GetMaxLevel();
        }

        /// <summary>
        /// totalXPByLevel[i] is the cumulative XP for level i+1, and scanning down from the top
        /// finds the highest threshold reached. With {0,100,250} and totalXP 180, index 1 matches
        /// and level 2 is returned. Totals below every entry, or missing config, give level 1.
        /// </summary>
        public static int GetLevelForTotalXP(int totalXP) 
        {
            int level = 1;
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config != null) 
            {
                for (int e = config.totalXPByLevel.Length - 1; e >= 0; e--) 
                {
                    if (totalXP >= config.totalXPByLevel[e]) 
                    {
                        level = e+1;
                        break;
                    }
                }
            }
            return level;
        }

        public static int GetXPRequiredForCurrentLevel(int level) 
        {
            int xp = int.MaxValue;
            // prev holds the cumulative total of level + 1, so the difference below is the XP span
            // of the current level. With totals 100 for level 2 and 250 for level 3, level 2 needs
            // 150.
            int prev = ExperientialItemUtil.GetXPTotalForLevel(level + 1);
            if (prev > 0) 
            {
                int amount = ExperientialItemUtil.GetXPTotalForLevel(level);
                // At the last table level both lookups clamp to the final entry, so the totals are
                // equal and int.MaxValue is returned as an unreachable requirement. A zero next
                // total gives int.MaxValue as well.
                if (prev > amount) 
                {
                    xp = prev - amount;
                }
            }
            return xp;
        }

        public static int GetXPTotalForLevel(int level) 
        {
            int totalXP = 0;
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config != null) 
            {
                // Level 1 reads index 0.
                int index = level-1;
                if (index < config.totalXPByLevel.Length) 
                {
                    totalXP = config.totalXPByLevel[index];
                } 
                else 
                {
                    Debug.LogWarning("EXP ERROR: User is above maximum exp, this should not be possible");
                    // Levels past the table clamp to the last total, so XP math acts as if the
                    // item were at the top level.
                    totalXP = config.totalXPByLevel[config.totalXPByLevel.Length - 1];
                }
            } 
            else 
            {
                // Throwing here, rather than returning 0, keeps callers from treating the item as
                // level 1 with no XP.
                throw new UnityException("CRITICAL ERROR, unable to find XP totals. Crashing now so the user does not think their level was reset.");
            }
            return totalXP;
        }

        public static int GetXPTotal(ExperientialItemModel model) 
        {
            // For example, level 3 with a cumulative 250 and xp 40 gives 290.
            return ExperientialItemUtil.GetXPTotalForLevel(model.level) + model.xp;
        }

        public static int GetFuseBonusXP(ExperientialItemModel model) 
        {
            int bonusXP = 0;
            Dictionary<string, object> configProps = null;
            if (model is UnitItemModel) 
            {
                // The bonus comes from the item's component config, keyed by the stats type's full
                // name: UnitStats for units, EquipmentStats for equipment. Other models get 0.
                configProps = ItemUtil.GetComponentConfig(model.name, typeof(UnitStats).ToString());
            } 
            else if (model is EquipmentItemModel) 
            {
                configProps = ItemUtil.GetComponentConfig(model.name, typeof(EquipmentStats).ToString());
            }

            if (configProps != null && configProps.ContainsKey("FuseBonusXP")) 
            {
                // Convert accepts whatever numeric type or numeric string the config parser boxed.
                bonusXP = Convert.ToInt32(configProps["FuseBonusXP"]);
            }
            return bonusXP;
        }

        public static int CalculatePossibleXPFromFuse(ExperientialItemModel model) 
        {
            int xpToApply = 0;
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config != null) 
            {
                ItemRarity rarity = ItemUtil.GetItemRarity(model.name);
                int fusionBaseXP = 0;
                if (config.fusionBaseXP != null) 
                {
                    // On a missing rarity, TryGetValue leaves fusionBaseXP at 0.
                    config.fusionBaseXP.TryGetValue(rarity, out fusionBaseXP);
                }
                float xpMultipler = 1f;
                if (config.fusionXPMultiplier != null) 
                {
                    // On a missing rarity, TryGetValue writes 0 here, so the 1 default holds only
                    // when the dictionary itself is null.
                    config.fusionXPMultiplier.TryGetValue(rarity, out xpMultipler);
                }
                // Example: total 290, multiplier 1.5 and fusionPercentage 0.5 give 217.5, rounded
                // up to 218, plus base 20 for 238.
                xpToApply = Mathf.CeilToInt(ExperientialItemUtil.GetXPTotal(model) * xpMultipler * config.fusionPercentage) + fusionBaseXP;
            }
            return xpToApply;
        }

        public static Dictionary<string, int> GetResourceCostsForLevelFusion(ItemModel model, int xpApplied) 
        {
            Dictionary<string, int> costs = new Dictionary<string, int>();
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config != null) 
            {
                // Anything that is not a unit, including plain ItemModels, is costed as equipment.
                ItemType resourceType = (model.type == ItemType.UnitItem) ? ItemType.LevelFuseItem_Unit : ItemType.LevelFuseItem_Equipment;
                if (config.levelUpCostPerXP.ContainsKey(resourceType)) 
                {
                    Dictionary<string, int> resourceCosts = config.levelUpCostPerXP[resourceType];
                    foreach (KeyValuePair<string, int> entry in resourceCosts) 
                    {
                        // Each resource's per-XP rate is multiplied by the applied XP, e.g. 3 per
                        // XP times 50 XP gives 150.
                        costs[entry.Key] = xpApplied * entry.Value;
                    }
                } 
                else 
                {
                    Debug.LogWarning("No resource costs configured for item type " + resourceType);
                }
            }
            return costs;
        }

        public static Dictionary<string, int> GetResourceCostsForRankFusion(ExperientialItemModel model) 
        {
            Dictionary<string, int> costs = new Dictionary<string, int>();
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config != null) 
            {
                // Costs are keyed by the rank being reached, so a rank 2 item looks up entry 3.
                int rankForUpgrade = model.rank + 1;
                if (config.rankUpCostPerXP.ContainsKey(rankForUpgrade)) 
                {
                    ItemType resourceType = (model.type == ItemType.UnitItem) ? ItemType.LevelFuseItem_Unit : ItemType.LevelFuseItem_Equipment;
                    if (config.rankUpCostPerXP[rankForUpgrade].ContainsKey(resourceType)) 
                    {
                        // The dictionary stored in the config is returned as is, whereas the level
                        // fusion path builds a new one.
                        costs = config.rankUpCostPerXP[rankForUpgrade][resourceType];
                    } 
                    else 
                    {
                        Debug.LogWarning("No resource costs configured for item type " + resourceType);
                    }
                } 
                else 
                {
                    Debug.LogWarning("No resource costs configured for item rank " + rankForUpgrade);
                }
            }
            return costs;
        }

        public static int GetRequiredUserLevelForLevelFusion(ItemType itemType) 
        {
            int level = 0;
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config != null)
            {
                // Any type other than UnitItem uses the equipment setting; missing config gives
                // level 0.
                level = (itemType == ItemType.UnitItem) ? config.unitLevelFusionRequiredUserLevel : config.equipmentLevelFusionRequiredUserLevel;
            }
			return level;
        }

        public static int GetRequiredItemLevelForRankFusion(ExperientialItemModel model) 
        {
            // A fixed rule, not from config: rank 0 needs item level 0, rank 2 needs level 20.
            return (model.rank * 10);
        }

		public static int GetRequiredUserLevelForRankFusion(ItemType itemType)
        {
            int level = 0;
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (config != null) 
            {
                level = (itemType == ItemType.UnitItem) ? config.unitRankFusionRequiredUserLevel : config.equipmentRankFusionRequiredUserLevel;
            }
			return level;
        }
	}
}
