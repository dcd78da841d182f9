/*
 * Drives building research: each building type can have several bonus types, each raised level by
 * level by investing resources, and the reached levels become bonus values for the rest of the
 * game. Static definitions come from the "building_research" config. Its buildings map takes a
 * level-stripped building name to a list of ResearchBonusConfig, each with a bonus type,
 * prerequisites and 1-based level entries that carry a resource cost and a bonus value. Player
 * progress lives in the user metadata as two nested dictionaries keyed by stripped building name
 * and then bonus type: one holds the reached research level, the other the amount invested toward
 * the next level. Invest reads both and writes them through SetLevel and SetInvestment;
 * GetActiveBonuses and GetUnitStatMultipliers turn levels back into values, and IsEnabled gates
 * the whole feature.
 */
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Helpers
{
	public class BuildingResearchHelper
	{
		/// <summary>
		/// Created once when the type initialises; the class keeps no state of its own, because all
		/// progress lives in the user metadata.
		/// </summary>
		private static readonly BuildingResearchHelper m_instance = new BuildingResearchHelper();

		public static BuildingResearchHelper instance
		{
			get
			{
				return m_instance;
			}
		}

        public BuildingResearchConfig GetConfig()
        {
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<BuildingResearchConfig>("config", "building_research");
        }

        /// <summary>
        /// Research is on only when a config exists and its prerequisites pass; a missing config
        /// means research is disabled.
        /// </summary>
        public bool IsEnabled()
        {
            bool enabled = false;

            // Check configs
            BuildingResearchConfig config = GetConfig();
            if (config != null)
            {
                enabled = PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs, null);
            }

            return enabled;
        }

        /// <summary>
        /// Returns the config's own list for the stripped name, or null when the config, its
        /// building map or the entry is missing.
        /// </summary>
        public List<ResearchBonusConfig> GetBonusConfigs(string buildingName)
        {
            List<ResearchBonusConfig> researchBonusConfigs = null;

            BuildingResearchConfig config = GetConfig();
            if ((config != null) && (config.buildings != null))
            {
                string strippedName = BuildingItemUtil.StripItemLevel(buildingName);
                config.buildings.TryGetValue(strippedName, out researchBonusConfigs);
            }

            return researchBonusConfigs;
        }

        /// <summary>
        /// Returns the first bonus config whose type matches exactly. A warning is logged whenever
        /// nothing matches, including when the building has no research at all, so callers that
        /// probe stored bonus types can produce this log too.
        /// </summary>
        public ResearchBonusConfig GetBonusConfig(string buildingName, string bonusType)
        {
            ResearchBonusConfig researchBonusConfig = null;

            // Get building configs
            List<ResearchBonusConfig> researchBonusConfigs = GetBonusConfigs(buildingName);
            if (researchBonusConfigs != null)
            {
                // Get building config
                foreach (ResearchBonusConfig rbc in researchBonusConfigs)
                {
                    if (rbc.bonusType == bonusType)
                    {
                        researchBonusConfig = rbc;
                        break;
                    }
                }
            }

            if (researchBonusConfig == null)
            {
                Debug.LogWarning("Building does not have research type " + bonusType);
            }

            return researchBonusConfig;
        }

        /// <summary>
        /// Levels are 1-based, so level 3 reads levels[2]. Level 0, negative levels, levels past
        /// the end of the list and missing configs all return null. Callers use this null to skip
        /// unresearched bonuses and to detect research that is already maxed.
        /// </summary>
        public ResearchBonusLevelConfig GetBonusLevelConfig(string buildingName, string bonusType, int level)
        {
            ResearchBonusLevelConfig researchBonusLevelConfig = null;

            // Get building config
            ResearchBonusConfig researchBonusConfig = GetBonusConfig(buildingName, bonusType);
            if (researchBonusConfig != null)
            {
                // Get building level config
                if (researchBonusConfig.levels != null)
                {
                    int levelIndex = level - 1;
                    if ((levelIndex >= 0) && (levelIndex < researchBonusConfig.levels.Count))
                    {
                        researchBonusLevelConfig = researchBonusConfig.levels[levelIndex];
                    }
                }
            }

            return researchBonusLevelConfig;
        }

        /// <summary>
        /// The number of defined levels is the highest level that can be reached; the result is 0
        /// when the building lacks this bonus type.
        /// </summary>
        public int GetMaxBonusLevel(string buildingName, string bonusType)
        {
            int maxLevel = 0;

            // Get building config
            ResearchBonusConfig researchBonusConfig = GetBonusConfig(buildingName, bonusType);
            if (researchBonusConfig != null)
            {
                maxLevel = researchBonusConfig.levels.Count;
            }

            return maxLevel;
        }

        /// <summary>
        /// A new list copied from the config's keys, or null when there is no config.
        /// </summary>
        public List<string> GetBuildingNames()
        {
            List<string> buildingNames = null;

            BuildingResearchConfig config = GetConfig();
            if ((config != null) && (config.buildings != null))
            {
                buildingNames = new List<string>(config.buildings.Keys);
            }

            return buildingNames;
        }

        /// <summary>
        /// Returns the metadata's own dictionary rather than a copy, so a caller that changes it
        /// changes the stored progress. Returns null when there is no metadata or no research has
        /// been stored yet.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> GetBuildingsLevels()
        {
            Dictionary<string, Dictionary<string, int>> buildingsLevels = null;

            // Get metadata
            UserMetadataModel metadata = UserHelper.instance.GetMetadata();
            if (metadata != null)
            {
                buildingsLevels = metadata.buildingsResearchLevels;
            }

            return buildingsLevels;
        }

        private Dictionary<string, int> GetLevels(string buildingName)
        {
            Dictionary<string, int> levels = null;

            // Get levels
            Dictionary<string, Dictionary<string, int>> buildingsLevels = GetBuildingsLevels();
            if (buildingsLevels != null)
            {
                string strippedName = BuildingItemUtil.StripItemLevel(buildingName);
                buildingsLevels.TryGetValue(strippedName, out levels);
            }

            return levels;
        }

        /// <summary>
        /// Dictionary.TryGetValue leaves the out value at 0 when the bonus type is missing, so
        /// unresearched bonuses read as level 0.
        /// </summary>
        public int GetLevel(string buildingName, string bonusType)
        {
            int level = 0;

            // Get levels
            Dictionary<string, int> buildingLevels = GetLevels(buildingName);
            if (buildingLevels != null)
            {
                buildingLevels.TryGetValue(bonusType, out level);
            }

            return level;
        }

        /// <summary>
        /// Creates the outer and inner dictionaries on first use, then writes the level into the
        /// metadata object; does nothing when there is no metadata.
        /// </summary>
        private void SetLevel(string buildingName, string bonusType, int level)
        {
            // Get metadata
            UserMetadataModel metadata = UserHelper.instance.GetMetadata();
            if (metadata != null)
            {
                // Create building levels dictionary
                if (metadata.buildingsResearchLevels == null)
                {
                    metadata.buildingsResearchLevels = new Dictionary<string, Dictionary<string, int>>();
                }

                Dictionary<string, Dictionary<string, int>> buildingsLevels = metadata.buildingsResearchLevels;
                string strippedName = BuildingItemUtil.StripItemLevel(buildingName);
                if (!buildingsLevels.ContainsKey(strippedName))
                {
                    buildingsLevels[strippedName] = new Dictionary<string, int>();
                }

                // Get building levels
                Dictionary<string, int> thisBuildingLevels = buildingsLevels[strippedName];

                // Set level
                thisBuildingLevels[bonusType] = level;
            }
        }

        private Dictionary<string, Dictionary<string, int>> GetBuildingsInvestments()
        {
            Dictionary<string, Dictionary<string, int>> buildingsInvestments = null;

            // Get metadata
            UserMetadataModel metadata = UserHelper.instance.GetMetadata();
            if (metadata != null)
            {
                buildingsInvestments = metadata.buildingsResearchInvestments;
            }

            return buildingsInvestments;
        }

        private Dictionary<string, int> GetInvestments(string buildingName)
        {
            Dictionary<string, int> investments = null;

            // Get investments
            Dictionary<string, Dictionary<string, int>> buildingsInvestments = GetBuildingsInvestments();
            if (buildingsInvestments != null)
            {
                string strippedName = BuildingItemUtil.StripItemLevel(buildingName);
                buildingsInvestments.TryGetValue(strippedName, out investments);
            }

            return investments;
        }

        /// <summary>
        /// Amount already put toward the next level; 0 when nothing is stored, for the same
        /// TryGetValue reason as GetLevel.
        /// </summary>
        public int GetInvestment(string buildingName, string bonusType)
        {
            int investment = 0;

            // Get investments
            Dictionary<string, int> buildingInvestments = GetInvestments(buildingName);
            if (buildingInvestments != null)
            {
                buildingInvestments.TryGetValue(bonusType, out investment);
            }

            return investment;
        }

        /// <summary>
        /// Mirrors SetLevel, but writes to the investment dictionary.
        /// </summary>
        private void SetInvestment(string buildingName, string bonusType, int investment)
        {
            // Get metadata
            UserMetadataModel metadata = UserHelper.instance.GetMetadata();
            if (metadata != null)
            {
                // Create building investments dictionary
                if (metadata.buildingsResearchInvestments == null)
                {
                    metadata.buildingsResearchInvestments = new Dictionary<string, Dictionary<string, int>>();
                }

                Dictionary<string, Dictionary<string, int>> buildingsInvestments = metadata.buildingsResearchInvestments;
                string strippedName = BuildingItemUtil.StripItemLevel(buildingName);
                if (!buildingsInvestments.ContainsKey(strippedName))
                {
                    buildingsInvestments[strippedName] = new Dictionary<string, int>();
                }

                // Get building investments
                Dictionary<string, int> thisBuildingInvestments = buildingsInvestments[strippedName];

                // Set investment
                thisBuildingInvestments[bonusType] = investment;
            }
        }

        /// <summary>
        /// Applies up to amount resources to the next level of one bonus type. Each guard below
        /// stops with a warning: research is disabled, the bonus type is not in the config, the
        /// building level parses to 0 or less, the research level already equals the building
        /// level, or there is no config for the next level. A building's own level therefore caps
        /// its research, so a level-3 building can reach research level 3 at most.
        /// </summary>
        public void Invest(BuildingItemModel buildingModel, string bonusType, int amount)
        {
            if (IsEnabled())
            {
                string buildingName = buildingModel.name;

                // Get configurations
                ResearchBonusConfig researchBonusConfig = GetBonusConfig(buildingName, bonusType);
                if (researchBonusConfig != null)
                {
                    int buildingLevel = BuildingItemUtil.GetItemLevelFromName(buildingName);
                    if (buildingLevel > 0)
                    {
                        // Get level
                        int currentLevel = GetLevel(buildingName, bonusType);

                        // Get next level
                        int nextLevel = currentLevel + 1;
                        if (nextLevel <= buildingLevel)
                        {
                            ResearchBonusLevelConfig researchBonusLevelConfig = GetBonusLevelConfig(buildingName, bonusType, nextLevel);
                            if (researchBonusLevelConfig != null)
                            {
                                // Get current investment in level
                                int currentInvestment = GetInvestment(buildingName, bonusType);
                                // Remaining cost of the next level. Zero or below means the level
                                // is already paid for; the last else branch then raises the level
                                // without using amount.
                                int toUpgradeAmount = researchBonusLevelConfig.resourceAmount - currentInvestment;
                                if (toUpgradeAmount > 0)
                                {
                                    if (amount > 0)
                                    {
                                        // Get new investment
                                        int newInvestmentAmount = Mathf.Min(amount, toUpgradeAmount);

                                        // Get new total investment for level
                                        int newTotalInvestmentAmount = currentInvestment + newInvestmentAmount;

                                        // Check if leveled up
                                        if (newTotalInvestmentAmount >= researchBonusLevelConfig.resourceAmount)
                                        {
                                            // Level up
                                            SetLevel(buildingName, bonusType, nextLevel);
                                            // Investment counts toward one level only, so it
                                            // restarts at 0 for the new next level.
                                            SetInvestment(buildingName, bonusType, 0);
                                            // Storage limit bonuses change resource caps, so the
                                            // maximum amounts are recalculated right after the
                                            // level changes.
                                            if (bonusType.IndexOf("ResourceStorageLimit") == 0)
                                            {
                                                ResourceHelper.instance.RefreshMaxAmounts();
                                            }

                                            // Achievements
                                            string strippedName = BuildingItemUtil.StripItemLevel(buildingName);
                                            // The achievement key is built per building type and
                                            // is given the new research level.
                                            MonoBehaviourSingleton<AchievementManager>.instance.SetMaxUserAchievement("MaxBuildingResearchLevel_" + strippedName, nextLevel);
                                        }
                                        else
                                        {
                                            // Level still needs investment
                                            SetInvestment(buildingName, bonusType, newTotalInvestmentAmount);
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogWarning("Invalid amount.");
                                    }
                                }
                                else
                                {
                                    // Level did not need any investment...
                                    SetLevel(buildingName, bonusType, nextLevel);
                                    SetInvestment(buildingName, bonusType, 0);
                                    if (bonusType.IndexOf("ResourceStorageLimit") == 0)
                                    {
                                        ResourceHelper.instance.RefreshMaxAmounts();
                                    }
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Research is maxed.");
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Research is capped by building level.");
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Invalid building.");
                    }
                }
                else
                {
                    Debug.LogWarning("Not a research building.");
                }
            }
            else
            {
                Debug.LogWarning("Building research is disabled.");
            }
        }

        /// <summary>
        /// A null config is inactive; otherwise the bonus's own prerequisites decide.
        /// </summary>
        public bool IsBonusConfigActive(ResearchBonusConfig bonusConfig)
        {
            bool active = false;

            if (bonusConfig != null)
            {
                active = PrerequisiteHelper.instance.CheckPrerequisites(bonusConfig.prereqs, null);
            }

            return active;
        }

        /// <summary>
        /// Returns a list in every case; it is empty when the building has no research or no bonus
        /// passes its prerequisites.
        /// </summary>
        public List<ResearchBonusConfig> GetActiveBonusConfigs(string buildingName)
        {
            List<ResearchBonusConfig> active = new List<ResearchBonusConfig>();

            // Get bonus configs
            List<ResearchBonusConfig> researchBonusConfigs = GetBonusConfigs(buildingName);
            if (researchBonusConfigs != null)
            {
                // Filter active configs
                foreach (ResearchBonusConfig researchBonusConfig in researchBonusConfigs)
                {
                    if (IsBonusConfigActive(researchBonusConfig))
                    {
                        active.Add(researchBonusConfig);
                    }
                }
            }

            return active;
        }

        public bool IsBonusActive(string buildingName, string bonusType)
        {
            bool active = false;

            // Get bonus config
            ResearchBonusConfig researchBonusConfig = GetBonusConfig(buildingName, bonusType);
            if (researchBonusConfig != null)
            {
                // Check active based on bonus config
                active = IsBonusConfigActive(researchBonusConfig);
            }

            return active;
        }

        /// <summary>
        /// Maps each bonus type to the bonusValue of its current level, for every stored level
        /// whose bonus is active and has a level config; level-0 entries have no config and are
        /// left out. The result is keyed by bonus type alone, so when two buildings store the same
        /// type, the building enumerated later overwrites the earlier value. Returns an empty
        /// dictionary when research is disabled.
        /// </summary>
        public Dictionary<string, object> GetActiveBonuses()
        {
            Dictionary<string, object> activeBonuses = new Dictionary<string, object>();

            if (IsEnabled())
            {
                // Get building levels
                Dictionary<string, Dictionary<string, int>> buildingsLevels = GetBuildingsLevels();
                if (buildingsLevels != null)
                {
                    foreach (string buildingName in buildingsLevels.Keys)
                    {
                        Dictionary<string, int> buildingBonusesLevels = buildingsLevels[buildingName];
                        foreach (string bonusType in buildingBonusesLevels.Keys)
                        {
                            if (IsBonusActive(buildingName, bonusType))
                            {
                                int bonusTypeLevel = buildingBonusesLevels[bonusType];
                                ResearchBonusLevelConfig researchBonusLevelConfig = GetBonusLevelConfig(buildingName, bonusType, bonusTypeLevel);
                                if (researchBonusLevelConfig != null)
                                {
                                    activeBonuses[bonusType] = researchBonusLevelConfig.bonusValue;
                                }
                            }
                        }
                    }
                }
            }

            return activeBonuses;
        }

        /// <summary>
        /// Builds multipliers from a levels map passed in by the caller instead of the stored one,
        /// so the same calculation works for any set of research levels; prerequisites are still
        /// checked against the current config. Only bonus types that start with UnitStat count, and
        /// the text after that prefix is parsed as an ItemStat. Example: a bonusValue of 0.15 gives
        /// a multiplier of 1.15.
        /// </summary>
        public Dictionary<ItemStat, float> GetUnitStatMultipliers(Dictionary<string, Dictionary<string, int>> buildingResearchLevels)
        {
            Dictionary<ItemStat, float> statMultipliers = new Dictionary<ItemStat, float>();

            if (IsEnabled())
            {
                if (buildingResearchLevels != null)
                {
                    foreach (string buildingName in buildingResearchLevels.Keys)
                    {
                        Dictionary<string, int> buildingBonusesLevels = buildingResearchLevels[buildingName];
                        foreach (string bonusType in buildingBonusesLevels.Keys)
                        {
                            if (bonusType.IndexOf("UnitStat") == 0)
                            {
                                if (IsBonusActive(buildingName, bonusType))
                                {
                                    int bonusTypeLevel = buildingBonusesLevels[bonusType];
                                    ResearchBonusLevelConfig researchBonusLevelConfig = GetBonusLevelConfig(buildingName, bonusType, bonusTypeLevel);
                                    if (researchBonusLevelConfig != null)
                                    {
                                        ItemStat itemStat = EnumUtil.Parse<ItemStat>(bonusType.Replace("UnitStat", string.Empty));
                                        // Names that parse to ItemStat.None are skipped and
                                        // produce no multiplier.
                                        if (itemStat != ItemStat.None)
                                        {
                                            statMultipliers[itemStat] = 1.0f + researchBonusLevelConfig.bonusValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return statMultipliers;
        }
    }
}
