/*
 * Works out how many copies of a building the player may place and when that number changes, using
 * the "building_limits" game config, which is fetched again on every call. The config holds a list
 * of unique item names, which are always limited to one copy. It also holds an array of tier
 * dictionaries, where index i maps a level-stripped item name to its limit at keep level i + 1.
 * The limit getters walk that array in different directions from the keep level reported by
 * ItemHelper, GetNumberOwned counts placed copies, and the HasReached methods compare the two.
 * Names are compared with their level part stripped, so every level of a building shares one
 * limit.
 */
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Helpers
{
    /// <summary>
    /// Helper to encapsulate building limit related logic.
    /// </summary>
	public class BuildingLimitHelper
	{
		/// <summary>
		/// Created once when the type initialises; the class holds no other state, so every caller
		/// shares this instance.
		/// </summary>
		private static readonly BuildingLimitHelper m_instance = new BuildingLimitHelper();

		public static BuildingLimitHelper instance
		{
			get
			{
				return m_instance;
			}
		}

        /// <summary>
        /// Every method below treats a null config, or a null list inside it, as no configuration.
        /// </summary>
        public BuildingLimitConfig GetConfig()
        {
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<BuildingLimitConfig>("config", "building_limits");
        }

        /// <summary>
        /// A linear scan of the unique list against the level-stripped name; it returns false when
        /// the config or the list is missing.
        /// </summary>
        public bool IsItemUnique(string itemName)
        {
            bool unique = false;
            BuildingLimitConfig config = GetConfig();
            if ((config != null) && (config.uniqueItems != null))
            {
                string strippedName = BuildingItemUtil.StripItemLevel(itemName);
                foreach (string uniqueItemName in config.uniqueItems)
                {
                    if (uniqueItemName == strippedName)
                    {
                        unique = true;
                        break;
                    }
                }
            }
            return unique;
        }

        /// <summary>
        /// Limit at the player's current keep level. Unique items get 1. Otherwise the tiers are
        /// searched from the current keep level downward, and the first tier that names the item
        /// wins, so a limit set at a lower level carries forward until a higher tier overrides it.
        /// Example: keep level 3 starts at index 2; if index 2 lacks the item and index 1 maps it
        /// to 4, the result is 4. An item listed in no reached tier gets 0, and so does any item
        /// when the keep level is 0 or below.
        /// </summary>
        public int GetCurrentLimit(string itemName)
        {
            int limit = 0;

            // Check if it is unique
            if (IsItemUnique(itemName))
            {
                limit = 1;
            }
            else
            {
                BuildingLimitConfig config = GetConfig();
                if ((config != null) && (config.levelLimits != null))
                {
                    string strippedName = BuildingItemUtil.StripItemLevel(itemName);
                    int keepLevel = ItemHelper.instance.GetKeepLevel(null);
                    int baseIndex = keepLevel - 1;
                    for (int i = baseIndex; i >= 0; i--)
                    {
                        // Keep levels past the end of the array are allowed; indices beyond it are
                        // skipped, so the search effectively starts from the last configured tier.
                        if (i < config.levelLimits.Length)
                        {
                            Dictionary<string, int> levelLimits = config.levelLimits[i];
                            if (levelLimits != null)
                            {
                                if (levelLimits.ContainsKey(strippedName))
                                {
                                    limit = levelLimits[strippedName];
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return limit;
        }

        /// <summary>
        /// Limit at the highest configured tier. This uses the same downward search as
        /// GetCurrentLimit but starts from the last array entry, whatever the keep level. An item
        /// absent from every tier keeps int.MaxValue, which means no cap.
        /// </summary>
        public int GetMaxLimit(string itemName)
        {
            int limit = int.MaxValue;

            // Check if it is unique
            if (IsItemUnique(itemName))
            {
                limit = 1;
            }
            else
            {
                BuildingLimitConfig config = GetConfig();
                if ((config != null) && (config.levelLimits != null))
                {
                    string strippedName = BuildingItemUtil.StripItemLevel(itemName);
                    for (int i = config.levelLimits.Length - 1; i >= 0; i--)
                    {
                        Dictionary<string, int> levelLimits = config.levelLimits[i];
                        if (levelLimits != null)
                        {
                            if (levelLimits.ContainsKey(strippedName))
                            {
                                limit = levelLimits[strippedName];
                                break;
                            }
                        }
                    }
                }
            }

            return limit;
        }

        /// <summary>
        /// First keep level whose tier names the item, found by an ascending search and returned
        /// 1-based, so index 0 gives 1. Unique items report 1, and items in no tier report
        /// int.MaxValue.
        /// </summary>
        public int GetLevelAvailable(string itemName)
        {
            int keepLevel = int.MaxValue;

            // Check if it is unique
            if (IsItemUnique(itemName))
            {
                keepLevel = 1;
            }
            else
            {
                BuildingLimitConfig config = GetConfig();
                if ((config != null) && (config.levelLimits != null))
                {
                    string strippedName = BuildingItemUtil.StripItemLevel(itemName);
                    for (int i = 0; i < config.levelLimits.Length; i++)
                    {
                        Dictionary<string, int> levelLimits = config.levelLimits[i];
                        if (levelLimits != null)
                        {
                            if (levelLimits.ContainsKey(strippedName))
                            {
                                keepLevel = i + 1;
                                break;
                            }
                        }
                    }
                }
            }

            return keepLevel;
        }

        /// <summary>
        /// Next keep level above the current one at which a tier mentions the item, which is when
        /// its limit can change. The search starts at the index equal to the current keep level,
        /// which is the tier for keep level + 1. Example: at keep level 2 the search starts at
        /// index 2, and if that tier lists the item the result is 3. Returns int.MaxValue when no
        /// higher tier lists the item, and 1 for unique items.
        /// </summary>
        public int GetLevelForLimitChange(string itemName)
        {
            int keepLevel = int.MaxValue;

            // Check if it is unique
            if (IsItemUnique(itemName))
            {
                keepLevel = 1;
            }
            else
            {
                BuildingLimitConfig config = GetConfig();
                if ((config != null) && (config.levelLimits != null))
                {
                    string strippedName = BuildingItemUtil.StripItemLevel(itemName);

                    int keepLevelIndex = ItemHelper.instance.GetKeepLevel(null);
                    int nextIndex = keepLevelIndex;

                    for (int i = nextIndex; i < config.levelLimits.Length; i++)
                    {
                        Dictionary<string, int> levelLimits = config.levelLimits[i];
                        if (levelLimits != null)
                        {
                            if (levelLimits.ContainsKey(strippedName))
                            {
                                keepLevel = i + 1;
                                break;
                            }
                        }
                    }
                }
            }

            return keepLevel;
        }

        /// <summary>
        /// Counts placed copies at any level of the item, but only among the items that
        /// FilterGridItemsInWorld keeps from the user's list. Returns 0 until the user manager has
        /// initialised.
        /// </summary>
        public int GetNumberOwned(string itemName)
        {
            int count = 0;

            if (MonoBehaviourSingleton<UserManager>.instance.initialized)
            {
                string strippedName = BuildingItemUtil.StripItemLevel(itemName);
                List<GridItemModel> items = ItemUtil.FilterGridItemsInWorld(MonoBehaviourSingleton<UserManager>.instance.items);
                foreach (GridItemModel gridItemModel in items)
                {
                    if (BuildingItemUtil.StripItemLevel(gridItemModel.name) == strippedName)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// True when the owned count is at or above the current limit. An item with no limit at
        /// this keep level has limit 0, so it reports reached even when none is owned (0 &gt;= 0).
        /// </summary>
        public bool HasReachedCurrentLimit(string itemName)
        {
            bool reached = false;

            int count = GetNumberOwned(itemName);
            int limit = GetCurrentLimit(itemName);
            if (count >= limit)
            {
                reached = true;
            }

            return reached;
        }

        /// <summary>
        /// With no configured cap the limit is int.MaxValue, so this stays false.
        /// </summary>
        public bool HasReachedMaxLimit(string itemName)
        {
            bool reached = false;

            int count = GetNumberOwned(itemName);
            int limit = GetMaxLimit(itemName);
            if (count >= limit)
            {
                reached = true;
            }

            return reached;
        }

        /// <summary>
        /// Compares the level parsed from the item's own name with the keep level. For example, a
        /// level-5 item at keep level 5 counts as reached.
        /// </summary>
        public bool HasReachedKeepLevel(string itemName)
        {
            bool reached = false;

            int itemLevel = BuildingItemUtil.GetItemLevelFromName(itemName);
            int keepLevel = ItemHelper.instance.GetKeepLevel(null);
            if (itemLevel >= keepLevel)
            {
                reached = true;
            }

            return reached;
        }
    }
}
