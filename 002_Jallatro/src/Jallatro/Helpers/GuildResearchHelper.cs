/*
 * Reads the guild research section of the guild config and moves the player's guild research
 * forward as resources are invested. Progress is not stored here. Each bonus type has a level and
 * a running investment on the guild model, under member names built from the bonus type and read
 * or written by reflection. Invest is the only caller of the private setters. It checks that
 * research is enabled, finds the guild and the next level's config, then adds to the investment
 * or, once the level's resource amount is reached, raises the level and zeroes the investment.
 * GetActiveBonuses reports the current level's value for each bonus whose prerequisites pass.
 */
using System;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Utils;
using UnityEngine;

namespace Jallatro.Helpers
{

    public class GuildResearchHelper
    {

        public GuildResearchHelper() {}

        

        #region --- SINGLETON ---

        /// <summary>
        /// Built once, when the class is first used. The instance property always returns this
        /// object, although the public constructor still lets other code create separate instances.
        /// </summary>
        private static readonly GuildResearchHelper m_instance = new GuildResearchHelper();

        public static GuildResearchHelper instance
        {

            get 
            {

                return m_instance;

            }

        }

        #endregion

        
        #region --- CONFIGS ---

        /// <summary>
        /// Returns null when the guild config is unavailable. Every lookup below treats that null
        /// as having no research.
        /// </summary>
        public GuildResearchConfig GetConfig() 
        {

            GuildResearchConfig config = null;
        
            GuildsConfig guildsConfig = GuildHelper.instance.GetConfig();

            if (guildsConfig != null) 
            {

                config = guildsConfig.research;

            }
            
            return config;

        }

        /// <summary>
        /// Research counts as enabled only when a research section exists and its prerequisites
        /// pass. A missing section gives false.
        /// </summary>
        public bool IsEnabled() 
        {

            bool enabled = false;

            GuildResearchConfig config = GetConfig();

            if (config != null) 
            {

                enabled = PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs);

            }

            return enabled;

        }

        public List<ResearchBonusConfig> GetBonusConfigs() 
        {

            List<ResearchBonusConfig> bonuses = null;

            GuildResearchConfig config = GetConfig();

            if (config != null) 
            {

                bonuses = config.bonuses;
                
            }

            return bonuses;

        }

        /// <summary>
        /// Linear search that returns the first config whose bonusType is an exact string match, so
        /// any later duplicate is never reached. A miss, including a missing list, logs a warning
        /// and returns null. Because of this, IsBonusActive and Invest also log when given an
        /// unknown type.
        /// </summary>
        public ResearchBonusConfig GetBonusConfig(string bonusType) 
        {

            ResearchBonusConfig config = null;

            List<ResearchBonusConfig> configs = GetBonusConfigs();

            if (configs != null) 
            {

                foreach(ResearchBonusConfig c in configs) 
                {

                    if (c.bonusType == bonusType) 
                    {

                        config = c;

                        break;

                    }

                }

            }

            if (config == null) 
            {

                Debug.LogWarning("Guild does not have research type " + bonusType);

            }

            return config;

        }

        /// <summary>
        /// Levels are 1-based: level 1 maps to levels[0]. Level 0, or any level above levels.Count,
        /// gives null. For example, with 3 levels, GetBonusLevelConfig(type, 4) is null, which
        /// Invest reports as research maxed, and a bonus still at level 0 has no config at all.
        /// </summary>
        public ResearchBonusLevelConfig GetBonusLevelConfig(string bonusType, int level) 
        {

            ResearchBonusLevelConfig config = null;

            ResearchBonusConfig bonusConfig = GetBonusConfig(bonusType);

            if (bonusConfig != null && bonusConfig.levels != null) 
            {

                int index = level - 1;

                if (index >= 0 && index < bonusConfig.levels.Count) 
                {

                    config = bonusConfig.levels[index];

                }

            }

            return config;

        }

        /// <summary>
        /// The number of configured levels is also the highest level Invest can reach. An unknown
        /// type gives 0.
        /// </summary>
        public int GetMaxBonusLevel(string bonusType) 
        {

            int maxLevel = 0;

            ResearchBonusConfig config = GetBonusConfig(bonusType);

            if (config != null) 
            {

                maxLevel = config.levels.Count;

            }

            return maxLevel;

        }

        #endregion


        #region --- RESEARCH LEVELS AND INVESTMENTS ---

        /// <summary>
        /// Builds the reflected member name, so bonus type "X" becomes "researchXLevel". GuildModel
        /// needs an int member with exactly that name for the level to be read or stored.
        /// </summary>
        private string GetLevelFieldName(string bonusType) 
        {

            return "research" + bonusType + "Level";

        }

        public int GetLevel(GuildModel guild, string bonusType) 
        {

            int level = 0;

            if (guild != null) 
            {

                string field = GetLevelFieldName(bonusType);

                try 
                {

                    // The cast needs the member to hold an int. Any exception, from the lookup or
                    // the cast, is swallowed and leaves 0, so an unreadable type reads the same as
                    // an unresearched one.
                    level = (int)ReflectionUtil.GetFieldOrPropertyValue(guild, field);

                }
                catch (Exception) {}

            }
            else
            {

                Debug.LogWarning("guild is null");

            }

            return level;

        }

        private void SetLevel(GuildModel guild, string bonusType, int level) 
        {

            if (guild != null) 
            {

                string field = GetLevelFieldName(bonusType);

                try
                {

                    // Any exception here is swallowed, so the level may not change and the caller
                    // gets no signal.
                    ReflectionUtil.SetFieldOrPropertyValue(guild, field, level);

                }
                catch (Exception) { }

            }
            else
            {

                Debug.LogWarning("guild is null");

            }

        }

        private string GetInvestmentFieldName(string bonusType) 
        {

            return "research" + bonusType + "Investment";

        }

        /// <summary>
        /// Mirrors GetLevel but reads the partial progress toward the next level. The local named
        /// level holds that investment, and any failure gives 0.
        /// </summary>
        public int GetInvestment(GuildModel guild, string bonusType) 
        {

            int level = 0;

            if (guild != null) 
            {

                string field = GetInvestmentFieldName(bonusType);

                try 
                {

                    level = (int)ReflectionUtil.GetFieldOrPropertyValue(guild, field);

                }
                catch (Exception) {}

            }
            else
            {

                Debug.LogWarning("guild is null");

            }

            return level;

        }

        private void SetInvestment(GuildModel guild, string bonusType, int investment) 
        {

            if (guild != null) 
            {

                string field = GetInvestmentFieldName(bonusType);

                try
                {

                    // As in SetLevel, a failed write is swallowed without notice.
                    ReflectionUtil.SetFieldOrPropertyValue(guild, field, investment);

                }
                catch (Exception) { }

            }
            else
            {

                Debug.LogWarning("guild is null");

            }

        }

        /// <summary>
        /// Invest always aims at level + 1, so the guild's investment always counts toward the next
        /// level. Each failed check logs its own warning and changes nothing.
        /// </summary>
        public void Invest(string bonusType, int amount) 
        {

            if (IsEnabled()) 
            {

                GuildModel guild = GuildHelper.instance.GetGuild();

                if (guild != null) 
                {

                    ResearchBonusConfig bonusConfig = GetBonusConfig(bonusType);

                    if (bonusConfig != null) 
                    {

                        int level = GetLevel(guild, bonusType);

                        int targetLevel = level + 1;

                        ResearchBonusLevelConfig bonusLevelConfig = GetBonusLevelConfig(bonusType, targetLevel);

                        if (bonusLevelConfig != null) 
                        {

                            int investment = GetInvestment(guild, bonusType);

                            // Example: the guild is at level 2, so levels[2] applies, with
                            // resourceAmount 100 and an investment of 60. Remaining is 40.
                            // Investing 50 clamps to 40, the new total of 100 meets the amount,
                            // and the guild moves to level 3 with its investment reset to 0.
                            int remaining = bonusLevelConfig.resourceAmount - investment;

                            if (remaining > 0)
                            {

                                if (amount > 0)
                                {

                                    // The clamp means the surplus (10 in the example above) is not
                                    // carried into the next level or handed back by this method.
                                    int amountToInvest = Mathf.Min(amount, remaining);

                                    int newInvestment = investment + amountToInvest;

                                    if (newInvestment >= bonusLevelConfig.resourceAmount) 
                                    {

                                        SetLevel(guild, bonusType, targetLevel);

                                        SetInvestment(guild, bonusType, 0);

                                        // IndexOf == 0 means the bonus type starts with
                                        // "ResourceStorageLimit". Right after such a level change,
                                        // ResourceHelper recomputes maximum resource amounts.
                                        if (bonusType.IndexOf("ResourceStorageLimit") == 0)
                                        {

                                            ResourceHelper.instance.RefreshMaxAmounts();

                                        }

                                    }
                                    else
                                    {

                                        SetInvestment(guild, bonusType, newInvestment);

                                    }

                                }
                                else
                                {

                                    Debug.LogWarning("Invalid amount.");

                                }

                            }
                            else
                            {

                                // Reached when the stored investment already covers the level
                                // cost, for example when resourceAmount is 0. The level completes
                                // without using amount, even if amount is zero or negative.
                                SetLevel(guild, bonusType, targetLevel);

                                SetInvestment(guild, bonusType, 0);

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

                        Debug.LogWarning("Invalid research type.");

                    }

                }
                else
                {

                    Debug.LogWarning("User is not in a guild.");

                }

            }
            else
            {

                Debug.LogWarning("Guild research is disabled.");

            }

        }

        #endregion

        
        #region --- ACTIVE BONUSES ---

        /// <summary>
        /// A bonus config is active when its own prerequisites pass. This is separate from the
        /// research-wide prerequisites checked by IsEnabled. A null config gives false.
        /// </summary>
        public bool IsBonusConfigActive(ResearchBonusConfig bonusConfig) 
        {

            bool active = false;

            if (bonusConfig != null) 
            {

                active = PrerequisiteHelper.instance.CheckPrerequisites(bonusConfig.prereqs);

            }

            return active;

        }

        /// <summary>
        /// Always returns a new list, which is empty when there are no configs.
        /// </summary>
        public List<ResearchBonusConfig> GetActiveBonusConfigs() 
        {

            List<ResearchBonusConfig> active = new List<ResearchBonusConfig>();

            List<ResearchBonusConfig> researchBonuses = GetBonusConfigs();

            if (researchBonuses != null) 
            {

                foreach (ResearchBonusConfig bonusConfig in researchBonuses) 
                {

                    if (IsBonusConfigActive(bonusConfig))
                        active.Add(bonusConfig);

                }

            }

            return active;

        }

        public bool IsBonusActive(string bonusType) 
        {

            bool active = false;

            ResearchBonusConfig bonusConfig = GetBonusConfig(bonusType);

            if (bonusConfig != null) 
            {

                active = IsBonusConfigActive(bonusConfig);

            }

            return active;

        }

        /// <summary>
        /// Maps bonusType to the bonusValue of the guild's current level. Bonuses still at level 0
        /// have no level config and are left out. The result is empty when research is disabled or
        /// there is no guild. If two configs share a bonusType, the later one overwrites the
        /// earlier key.
        /// </summary>
        public Dictionary<string, object> GetActiveBonuses() 
        {

            Dictionary<string, object> active = new Dictionary<string, object>();

            if (IsEnabled()) 
            {

                GuildModel guild = GuildHelper.instance.GetGuild();

                if (guild != null) 
                {

                    List<ResearchBonusConfig> activeBonusConfigs = GetActiveBonusConfigs();

                    if (activeBonusConfigs != null) 
                    {

                        foreach (ResearchBonusConfig bonusConfig in activeBonusConfigs) 
                        {

                            int level = GetLevel(guild, bonusConfig.bonusType);

                            ResearchBonusLevelConfig bonusLevelConfig = GetBonusLevelConfig(bonusConfig.bonusType, level);

                            if (bonusLevelConfig != null) 
                            {

                                active[bonusConfig.bonusType] = bonusLevelConfig.bonusValue;

                            }

                        }

                    }

                }

            }

            return active;

        }

        #endregion


        #region --- FTUE ---

        public bool ShouldShowYellowDot() 
        {
        
            // The && order means IsEnabled and the FTUE check run only after GuildManager reports
            // it is initialized. The dot shows only while the guild research intro FTUE is not
            // done.
            return MonoBehaviourSingleton<GuildManager>.instance.initialized && IsEnabled() && !MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("ContextualFTUEGuildResearchIntroDone");

        }

        #endregion

    }

}
