/*
 * Limits how many gate buildings the user may own, based on the keep's level and a per-keep-level
 * table in the "gate_limits" config. The count of owned gates is compared either with the limit
 * for the current keep level or with the limit for the highest configured level. In the edit-level
 * scene, or when the config or table is missing, the limit is Int32.MaxValue, so the Has…Limit
 * checks report false. GetLevelForNextLimitChange looks ahead in the same table for the keep level
 * at which the limit next grows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
    public class GateHelper
    {
        private GateLimitConfig m_gateLimitsConfig;

        public GateHelper()
        {
        }

        private static readonly GateHelper m_instance = new GateHelper();
        public static GateHelper instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Loaded on first access and cached; a null result is not cached, so the load is tried
        /// again on each later access.
        /// </summary>
        public GateLimitConfig gateLimitsConfig
        {
            get
            {
                if (m_gateLimitsConfig == null)
                {
                    m_gateLimitsConfig = GameConfigManager.instance.GetGameConfig<GateLimitConfig>("config", "gate_limits");
                }

                return m_gateLimitsConfig;
            }
        }

        public bool HasReachedMaxLevelLimit()
        {
            int numOwned = GetNumberOfGatesOwned();
            int maxLevelLimit = GetMaxLevelLimit();

            return numOwned >= maxLevelLimit;
        }

        public bool HasReachedLevelLimit()
        {
            int numOwned = GetNumberOfGatesOwned();
            int levelLimit = GetLevelLimit();

            return numOwned >= levelLimit;
        }

        private int GetMaxLevelLimit()
        {
            // Int32.MaxValue as the keep level makes the clamp below pick the last table entry,
            // which is the limit at the highest configured keep level.
            int max = GetLevelLimit(Int32.MaxValue);
            return max;
        }

        public int GetLevelLimit()
        {
            return GetLevelLimit(ItemHelper.instance.GetKeepLevel());
        }

        public int GetLevelLimit(int keepLevel)
        {
            int max = Int32.MaxValue;
            BaseSceneController scene = GameHelper.GetSceneController();

            if (scene is EditLevelSceneController)
            {
                return max;
            }

            if (gateLimitsConfig == null)
            {
                Debug.LogWarning("Gate config is not set.");
                return max;
            }

            int[] limits = gateLimitsConfig.levelLimits;

            if (limits == null || limits.Length == 0)
            {
                Debug.LogWarning("Level limits are not set.");
                return max;
            }

            // Keep level 1 maps to index 0, and levels beyond the table reuse its last entry.
            // Example: limits [2,3,5]: keep level 2 gives 3, and keep level 7 gives 5.
            int index = keepLevel - 1;

            if (index >= limits.Length)
            {
                index = limits.Length - 1;
            }

            max = limits[index];

            return max;
        }

        public int GetLevelForNextLimitChange()
        {
            int currentKeepLevel = ItemHelper.instance.GetKeepLevel();
            int nextLimitChange = currentKeepLevel;

            if (gateLimitsConfig == null)
            {
                Debug.LogWarning("Gate config is not set.");
                return nextLimitChange;
            }

            int[] limits = gateLimitsConfig.levelLimits;

            if (limits == null || limits.Length == 0)
            {
                Debug.LogWarning("Level limits are not set.");
                return nextLimitChange;
            }

            int currentMax = GetLevelLimit();

            // Scanning from index currentKeepLevel starts at the entry for the next keep level.
            // Example: limits [2,2,3] at keep level 1 gives current max 2; index 1 holds 2, which
            // is not greater; index 2 holds 3, so it returns keep level 3. If no later entry is
            // larger, the current keep level is returned.
            for (int i = currentKeepLevel; i < limits.Length; i++)
            {
                if (limits[i] > currentMax)
                {
                    nextLimitChange = i + 1;
                    break;
                }
            }

            return nextLimitChange;
        }

        private int GetNumberOfGatesOwned()
        {
            int gates = 0;
            // Counts the user's buildings whose hasGate flag is set, regardless of building type.
            List<BuildingItemModel> buildings = ItemUtil.FilterItemsOfType<BuildingItemModel>(UserManager.instance.items);

            foreach (BuildingItemModel building in buildings)
            {
                if (building.hasGate)
                {
                    gates++;
                }
            }

            return gates;
        }
    }
}
