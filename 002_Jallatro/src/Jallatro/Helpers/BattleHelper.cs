/*
 * Exposes battle settings from the battle_client config and creates pooled pickup objects
 * (doobers) for potions, currencies and loot chests. Each getter reads the config on every call
 * and returns a fixed fallback when it is missing. Durations, the potion interval and the potion
 * notification fall back to int.MaxValue; warnings, counts, chances and buffs fall back to zero;
 * the speed list and the potion dictionary fall back to null; and the theme falls back to
 * city_theme. Doober resource paths prefix Loot/ to a resource name, with loot chests named after
 * the item rarity. PreWarmDooberAssets fills the object pool once per helper instance, and
 * CreateDoober takes objects from that pool and resets them for use.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
    /// <summary>
    /// Provides helper methods for dealing with batttle stuffs.
    /// </summary>
    public class BattleHelper
    {
        /// <summary>
        /// Resource names for potion doobers; GetDooberResourcePath turns each into a path under
        /// Loot/.
        /// </summary>
        public const string CRITICAL_POTION_RESOURCE_NAME = "CriticalPotion";
        public const string HEALTH_POTION_RESOURCE_NAME = "HealthPotion";
        public const string SPELL_POTION_RESOURCE_NAME = "SpellPotion";

        public const string ARMOR_UP_POTION_RESOURCE_NAME = "ArmorUpPotion";
        public const string ATTACK_DAMAGE_UP_POTION_RESOURCE_NAME = "AttackDamageUpPotion";

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        private static readonly BattleHelper m_instance = new BattleHelper();
        public static BattleHelper instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Set on the first PreWarmDooberAssets call so later calls skip pooling; since the helper
        /// is a single static instance, pooling happens once for its lifetime.
        /// </summary>
        private bool m_doobersPreWarmed = false;

        private BattleConfig GetConfig()
        {
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<BattleConfig>("config", "battle_client");
        }

        public List<int> GetAutoPilotSpeeds()
        {
            List<int> autoPilotSpeeds = null;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                autoPilotSpeeds = config.autoPilotSpeeds;
            }

            return autoPilotSpeeds;
        }

        public int GetBattleDuration()
        {
            // With no config this returns the largest int value.
            int duration = int.MaxValue;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                duration = config.battleDuration;
            }

            return duration;
        }

        public int GetBattleDurationWarning()
        {
            // With no config the warning time is 0.
            int duration = 0;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                duration = config.battleDurationWarning;
            }

            return duration;
        }

        public int GetGuildBossBattleDuration()
        {
            int duration = int.MaxValue;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                duration = config.guildBossBattleDuration;
            }

            return duration;
        }

        public int GetGuildBossBattleDurationWarning()
        {
            int duration = 0;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                duration = config.guildBossBattleDurationWarning;
            }

            return duration;
        }

        public float GetStartingInvulnerability()
        {
            float startingInvulnerability = 0;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                startingInvulnerability = config.startingInvulnerability;
            }

            return startingInvulnerability;
        }

        public string GetTheme()
        {
            // Used as-is when no config is available.
            string theme = "city_theme";

            BattleConfig config = GetConfig();
            if (config != null)
            {
                theme = config.theme;
            }

            return theme;
        }

        public int GetKeepBossLevelBuff()
        {
            int keepBossLevelBuff = 0;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                keepBossLevelBuff = config.keepBossLevelBuff;
            }

            return keepBossLevelBuff;
        }

        public float GetChanceOfHealthPotion()
        {
            float chanceOfHealthPotion = 0;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                chanceOfHealthPotion = config.chanceOfHealthPotion;
            }

            return chanceOfHealthPotion;
        }

        public float GetChanceOfCritPotion()
        {
            float chanceOfCritPotion = 0f;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                chanceOfCritPotion = config.chanceOfCritPotion;
            }

            return chanceOfCritPotion;
        }

        public int GetGuildBossPotionInterval()
        {
            // Falls back to int.MaxValue when the config is missing.
            int guildBossPotionInterval = int.MaxValue;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                guildBossPotionInterval = config.guildBossPotionInterval;
            }

            return guildBossPotionInterval;
        }

        public int GetGuildBossPotionNotification()
        {
            int guildBossPotionNotification = int.MaxValue;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                guildBossPotionNotification = config.guildBossPotionNotification;
            }

            return guildBossPotionNotification;
        }

        public int GetGuildBossPotionCount()
        {
            int guildBossPotionCount = 0;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                guildBossPotionCount = config.guildBossPotionCount;
            }

            return guildBossPotionCount;
        }

        public Dictionary<string, float> GetGuildBossPotions()
        {
            // Null when there is no config.
            Dictionary<string, float> guildBossPotions = null;

            BattleConfig config = GetConfig();
            if (config != null)
            {
                guildBossPotions = config.guildBossPotions;
            }

            return guildBossPotions;
        }

        public string GetDooberResourcePath(string dooberResourceName)
        {
            // Example: a name of Gold gives the path Loot/Gold.
            string dooberResourcePath = "Loot/" + dooberResourceName;
            return dooberResourcePath;
        }

        public string GetLootDooberResourceName(ItemRarity itemRarity)
        {
            // Uses the enum name, so ItemRarity.Rare becomes RareChest, with full path
            // Loot/RareChest.
            string lootDooberResourceName = itemRarity.ToString() + "Chest";
            return lootDooberResourceName;
        }

        public string GetLootDooberResourcePath(ItemRarity itemRarity)
        {
            string lootDooberResourcePath = GetDooberResourcePath(GetLootDooberResourceName(itemRarity));
            return lootDooberResourcePath;
        }

        public void PreWarmDooberAssets()
        {
            if (m_doobersPreWarmed == false)
            {
                // The flag is raised before pooling starts, so a call that stops partway is not
                // repeated.
                m_doobersPreWarmed = true;

                // Sixteen paths: five potions, five currency types and six chest rarities.
                string[] dooberResourceNames = new string[]
                {
                    GetDooberResourcePath(CRITICAL_POTION_RESOURCE_NAME),
                    GetDooberResourcePath(HEALTH_POTION_RESOURCE_NAME),
                    GetDooberResourcePath(SPELL_POTION_RESOURCE_NAME),
                    GetDooberResourcePath(ARMOR_UP_POTION_RESOURCE_NAME),
                    GetDooberResourcePath(ATTACK_DAMAGE_UP_POTION_RESOURCE_NAME),
                    GetDooberResourcePath(CurrencyType.Gold.ToString()),
                    GetDooberResourcePath(CurrencyType.Wood.ToString()),
                    GetDooberResourcePath(CurrencyType.Stone.ToString()),
                    GetDooberResourcePath(CurrencyType.Essence.ToString()),
                    GetDooberResourcePath(CurrencyType.Shards.ToString()),
                    GetLootDooberResourcePath(ItemRarity.Common),
                    GetLootDooberResourcePath(ItemRarity.Uncommon),
                    GetLootDooberResourcePath(ItemRarity.Rare),
                    GetLootDooberResourcePath(ItemRarity.Epic),
                    GetLootDooberResourcePath(ItemRarity.Legendary),
                    GetLootDooberResourcePath(ItemRarity.Mythic),
                };

                foreach (string resourcePath in dooberResourceNames)
                {
                    // Pre-warms one pooled instance per path.
                    MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm(resourcePath, 1);
                }
            }
        }

        public GameObject CreateDoober(string resourceName, bool pauseDoober)
        {
            GameObject doober = null;

            // A null or empty name logs a warning and returns null without touching the pool.
            if (string.IsNullOrEmpty(resourceName))
            {
                Debug.LogWarning("BattleHelper.CreateDoober: resource name is empty.");
            }
            else
            {
                string resourcePath = GetDooberResourcePath(resourceName);
                // Takes an instance from the object pool; if none comes back, a warning is logged
                // and null is returned.
                doober = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(resourcePath);
                if (doober == null)
                {
                    Debug.LogWarning("BattleHelper.CreateDoober: failed to load doober " + resourcePath);
                }
                else
                {
                    // strip the (Clone) suffix from the game object name.
                    GameObjectUtil.StripCloneFromGameObjectName(doober);

                    Doober dooberComponent = doober.GetComponent<Doober>();
                    if (dooberComponent == null)
                    {
                        Debug.LogWarning("BattleHelper.CreateDoober: " + doober.name + " does not have a doober component", doober);
                        // An object without a Doober component is returned as null, so callers
                        // only receive objects they can reset or pause.
                        return null;
                    }
                    else
                    {
                        // Reset runs on every doober handed out, before the optional pause, since
                        // pooled objects may have been used before.
                        dooberComponent.Reset();

                        if (pauseDoober)
                        {
                            dooberComponent.Pause();
                        }
                    }
                }
            }

            return doober;
        }
    }
}
