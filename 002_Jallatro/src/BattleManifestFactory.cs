/*
 * Builds a BattleManifest that describes one battle: its type, setting flags, defender items and
 * waves, reward resources and loot, and presentation values such as tile theme, boss buff and
 * potion chances. Each public Create method returns a new instance of one of the private nested
 * subclasses, and that subclass's constructor fills the inherited protected fields directly. The
 * constructors read from singleton helpers such as CampaignHelper, ArenaHelper, BattleHelper and
 * PVPHelper, and some load level config text through UltraAssetManager, so those singletons must
 * exist before a factory call. Settings are combined with bitwise OR, so one manifest can carry
 * several flags at once, for example Mock, Arena and NoTimeLimit.
 */
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using UnityEngine;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Utils;
using System.Collections.Generic;

public static class BattleManifestFactory {
    public static BattleManifest CreateCampaign(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> availableResources, List<LootModel> availableLoots, string battleObjectId = null){
        return new BattleManifestCampaign(campaignName ,campaignLevel, campaignStars, availableResources, availableLoots, battleObjectId);
    }

    /// <summary>
    /// Unpacks a UserCampaignBattleModel into the main campaign overload's arguments; battle must
    /// not be null because its fields are read directly, and its objectId becomes the battle id.
    /// </summary>
    public static BattleManifest CreateCampaign(UserCampaignBattleModel battle, Dictionary<string, int> availableResources){
        return new BattleManifestCampaign(battle.name, battle.level, battle.stars, availableResources, battle.availableLoot, battle.objectId);
    }

    /// <summary>
    /// Raid variant: the rewards are multiplied by raidCount, and no defender level is loaded here.
    /// </summary>
    public static BattleManifest CreateCampaignRaid(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> availableResources, List<LootModel> availableLoots, int raidCount){
        return new BattleManifestCampaignRaid(campaignName, campaignLevel, campaignStars, availableResources, availableLoots, raidCount);
    }

    /// <summary>
    /// With a null battleModel the manifest gets no battle id, defenders or rewards, but theme,
    /// buff, potion chances and medal delta are still filled.
    /// </summary>
    public static BattleManifest CreatePVP(UserBattleModel battleModel = null){
        return new BattleManifestPVP(battleModel);
    }

    public static BattleManifest CreatePVPArena(UserBattleModel battleModel = null){
        return new BattleManifestPVPArena(battleModel);
    }

    public static BattleManifest CreateBattleManifestAttackSelfArena(){
        return new BattleManifestAttackSelfArena();
    }

    public static BattleManifest CreateAttackOwnCity(){
        return new BattleManifestAttackOwnCity();
    }

    /// <summary>
    /// defenderItems is assigned as given, so the default null leaves the manifest with a null
    /// defender list.
    /// </summary>
    public static BattleManifest CreateGuildMemberMockBattle(ItemModelList defenderItems = null){
        return new BattleManifestGuildMemberMockBattle(defenderItems);
    }

    /// <summary>
    /// A null entry leaves the defender items at whatever the base class starts with.
    /// </summary>
    public static BattleManifest CreateGuildBossBattle(GuildBossLevelEntry entry = null){
        return new BattleManifestGuildBossBattle(entry);
    }
    
    public static BattleManifest CreateOffline(){
        return new BattleManifestOffline();
    }

    public static BattleManifest CreateOfflineArena() {
        return new BattleManifestOfflineArena();
    }

    /// <summary>
    /// Takes serialized level text directly instead of loading a config file by path.
    /// </summary>
    public static BattleManifest CreateLevelEditor(string campaignName, int campaignLevel, string levelData){
        return new BattleManifestLevelEditor(campaignName, campaignLevel, levelData);
    }

    /// <summary>
    /// Campaign battle: derives flags from the campaign config and FTUE state, loads the level file
    /// into defender items, and reads rewards and level presentation values from CampaignHelper.
    /// </summary>
    private class BattleManifestCampaign : BattleManifest {
        public BattleManifestCampaign(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> availableResources, List<LootModel> availableLoots, string battleObjectId){
            m_battleId = battleObjectId;

            m_campaignName = campaignName;
            m_campaignLevel = campaignLevel;
            m_battleType = BattleType.Campaign;

            // The config is null for an unknown campaign name; in that case neither Arena nor
            // Brawl is set.
            CampaignConfig config = CampaignHelper.instance.GetCampaignConfig(campaignName);
            if(config != null && config.arenaMode == true){
                m_battleSettings |= BattleSettings.Arena;
            }
            if(config != null && config.brawlMode == true){
                m_battleSettings |= BattleSettings.Brawl;
            }
            // FTUE campaigns are flagged Mock, while NoTimeLimit below depends only on whether all
            // FTUE battles are done, whatever the campaign.
            if(IsFTUECampaign()){
                m_battleSettings |= BattleSettings.Mock;
            }
            if(false == FTUEManager.instance.AreFTUEBattlesDone()){
                m_battleSettings |= BattleSettings.NoTimeLimit;
            }
            
            string path = "";
            // Both a non-empty name and a level above zero are needed; level 0 or an empty name
            // falls back to the "DefaultLevel" config entry under "data/" and logs a warning.
            if(false == string.IsNullOrEmpty(campaignName) && campaignLevel > 0){
               path = CampaignHelper.instance.GetCampaignLevelConfigPath(m_campaignName, m_campaignLevel);
            }else{
               path = "data/" + (string)ConfigManager.GetInstance()["DefaultLevel"];
               Debug.LogWarning("Invalid campaign name and/or level, loading default...");
            }
            
            TextAsset campaignLevelText = UltraAssetManager.LoadConfig(path, false);
            if (campaignLevelText != null && campaignLevelText.text != null) {
                // Level items are appended one by one to the existing defender list instead of
                // replacing it.
                List<ItemModel> levelItems = ItemUtil.DeserializeItemModels(campaignLevelText.text);
                foreach (ItemModel item in levelItems) {
                    m_defenderItems.Add(item);
                }
                
                // Runs only when the level text loaded: the arena base items go after the level
                // items, and the waves come from the campaign, level and campaignStars arguments.
                if (isArenaBattle) {
                    m_defenderItems.AddItems(ArenaHelper.instance.GetArenaCampaignLevelItems("data/arena/arena_default"));
                    defenderWaves = ArenaHelper.instance.GetCampaignLevelWaves(campaignName, campaignLevel, campaignStars, false);
                }
            } else {
                // On a missing level file only an error is logged; construction continues, so
                // rewards and theme are still set, but no level defenders are added.
                Debug.LogError("Failed to find '" + path + "'. Did you forget to create that level or perhaps you misnamed the FixedLevelId in the Campaign Level Data?");
            }

            SetAvailableResources(availableResources);
            SetAvailableLoots(availableLoots);
            m_campaignStars = campaignStars;
            m_tileSetTheme = CampaignHelper.instance.GetLevelTheme(campaignName, campaignLevel);
            m_keepBossLevelBuff = CampaignHelper.instance.GetKeepBossLevelBuff(campaignName, campaignLevel);
            m_chanceOfHealthPotion = CampaignHelper.instance.GetChanceOfHealthPotion(campaignName, campaignLevel);
            m_chanceOfCritPotion = CampaignHelper.instance.GetChanceOfCritPotion(campaignName, campaignLevel);
        }
    }

    /// <summary>
    /// Raid manifest: scales the per-battle rewards by raidCount and sets the unit XP multiplier to
    /// the same count. It loads no defenders and sets no theme.
    /// </summary>
    private class BattleManifestCampaignRaid : BattleManifest {
        public BattleManifestCampaignRaid(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> availableResources, List<LootModel> availableLoots, int raidCount){
            m_campaignName = campaignName;
            m_campaignLevel = campaignLevel;
            m_campaignStars = campaignStars;
            m_battleType = BattleType.Campaign;
        
            // Each resource count is multiplied by raidCount, e.g. {"gold": 50} with raidCount 3
            // gives {"gold": 150}; raidCount 0 gives zero counts.
            Dictionary<string, int> resourceDictionary = new Dictionary<string, int>();
            foreach (string key in availableResources.Keys) {
                int count = availableResources[key];
                resourceDictionary.Add(key, count * raidCount);
            }

            // Each loot is cloned raidCount times, so every entry is a separate object; loots A
            // and B with raidCount 3 give A, A, A, B, B, B.
            List<LootModel> loots = new List<LootModel>();
            foreach (LootModel loot in availableLoots) {
                for (int x = 0; x < raidCount; x++) {
                    loots.Add(loot.Clone() as LootModel);
                }
            }
            SetAvailableResources(resourceDictionary);
            SetAvailableLoots(loots);

            m_unitXPMultiplier = raidCount;
        }
    }

    /// <summary>
    /// PVP battle against another player's base, taken from a UserBattleModel; theme and potion
    /// values come from BattleHelper.
    /// </summary>
    private class BattleManifestPVP : BattleManifest {
        public BattleManifestPVP(UserBattleModel battleModel){
            m_battleType = BattleType.PVP;

            if (battleModel != null) {
                m_battleId = battleModel.objectId;
                m_defenderItems = battleModel.defenderItems;
                defenderResearchLevels = battleModel.defenderInfo.buildingsResearchLevels;

                // Base rewards depend on the defender's tier; an active PVP user event can add
                // more to them through its template.
                Dictionary<string, int> resourceRewards = PVPHelper.instance.GetResourceRewards(battleModel.defenderInfo.tier);
                UserEventScheduleConfig scheduleConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.PVP);
                if (scheduleConfig != null) {
                    resourceRewards = PVPUserEventHelper.instance.AddAdditionalResourceRewards(scheduleConfig.templateName, battleModel.defenderInfo.tier, resourceRewards);
                }
                SetAvailableResources(resourceRewards);
                SetAvailableLoots(battleModel.lootItems);
            }
            m_tileSetTheme = BattleHelper.instance.GetTheme();
            m_keepBossLevelBuff = BattleHelper.instance.GetKeepBossLevelBuff();
            m_chanceOfHealthPotion = BattleHelper.instance.GetChanceOfHealthPotion();
            m_chanceOfCritPotion = BattleHelper.instance.GetChanceOfCritPotion();

            // The medal delta is set even when battleModel is null, as long as a PVPHelper
            // instance exists.
            if (PVPHelper.instance != null) {
                pvpMedalDelta = PVPHelper.instance.GetMedalsForNextWin();
            }
        }
    }

    /// <summary>
    /// Same as PVP but flagged Arena: the arena base items are appended to the model's defenders,
    /// the waves come from the model, the event type checked is PVPArena, the theme is fixed to
    /// rock_theme, and no medal delta is set.
    /// </summary>
    private class BattleManifestPVPArena : BattleManifest {
        public BattleManifestPVPArena(UserBattleModel battleModel){
            m_battleType = BattleType.PVP;
            m_battleSettings |= BattleSettings.Arena;

            if (battleModel != null) {
                m_battleId = battleModel.objectId;
                m_defenderItems = battleModel.defenderItems;
                m_defenderItems.AddItems(ArenaHelper.instance.GetArenaCampaignLevelItems("data/arena/arena_default"));
                defenderWaves = battleModel.defenderWaves;
                defenderResearchLevels = battleModel.defenderInfo.buildingsResearchLevels;

                Dictionary<string, int> resourceRewards = PVPHelper.instance.GetResourceRewards(battleModel.defenderInfo.tier);
                UserEventScheduleConfig scheduleConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.PVPArena);
                if (scheduleConfig != null) {
                    resourceRewards = PVPUserEventHelper.instance.AddAdditionalResourceRewards(scheduleConfig.templateName, battleModel.defenderInfo.tier, resourceRewards);
                }
                SetAvailableResources(resourceRewards);
                SetAvailableLoots(battleModel.lootItems);
            }
            m_tileSetTheme = "rock_theme";
            m_keepBossLevelBuff = BattleHelper.instance.GetKeepBossLevelBuff();
            m_chanceOfHealthPotion = BattleHelper.instance.GetChanceOfHealthPotion();
            m_chanceOfCritPotion = BattleHelper.instance.GetChanceOfCritPotion();
        }
    }

    /// <summary>
    /// Mock arena battle of type Campaign, built from the arena base items plus units from the
    /// default arena level.
    /// </summary>
    private class BattleManifestAttackSelfArena : BattleManifest {
        public BattleManifestAttackSelfArena(){
            m_battleType = BattleType.Campaign;
            m_battleSettings |= BattleSettings.Mock;
            m_battleSettings |= BattleSettings.Arena;

            m_defenderItems = ArenaHelper.instance.GetArenaCampaignLevelItems("data/arena/arena_default");

            string path = "data/default_arena_level";
            TextAsset campaignLevelText = UltraAssetManager.LoadConfig(path, false);
            if (campaignLevelText != null && campaignLevelText.text != null) {
                List<ItemModel> levelItems = ItemUtil.DeserializeItemModels(campaignLevelText.text);
                // Only UnitItemModel entries with a non-null arenaSlot are added; every other item
                // in the level file is skipped.
                foreach (ItemModel item in levelItems) {
                    if (item is UnitItemModel) {
                        UnitItemModel unit = (UnitItemModel)item;
                        if(unit.arenaSlot != null){
                            m_defenderItems.Add(item);
                        }
                    }
                }
            } else {
                Debug.LogError("failed to load default level.");
            }

            m_tileSetTheme = "rock_theme";
            // Boss buff and both potion chances are zeroed instead of being read from a helper.
            m_keepBossLevelBuff = 0;
            m_chanceOfHealthPotion = 0f;
            m_chanceOfCritPotion = 0f;
        }
    }

    /// <summary>
    /// Mock battle against the player's own items and building research levels.
    /// </summary>
    private class BattleManifestAttackOwnCity : BattleManifest {
        public BattleManifestAttackOwnCity() {
            m_battleType = BattleType.SelfAttack;
            m_battleSettings |= BattleSettings.Mock;

            m_defenderItems = ItemHelper.instance.GetItems();
            defenderResearchLevels = BuildingResearchHelper.instance.GetBuildingsLevels();
            m_tileSetTheme = BattleHelper.instance.GetTheme();
            m_keepBossLevelBuff = BattleHelper.instance.GetKeepBossLevelBuff();
            m_chanceOfHealthPotion = BattleHelper.instance.GetChanceOfHealthPotion();
            m_chanceOfCritPotion = BattleHelper.instance.GetChanceOfCritPotion();
        }
    }

    /// <summary>
    /// Mock battle against a defender list supplied by the caller; theme and potion values come
    /// from BattleHelper.
    /// </summary>
    private class BattleManifestGuildMemberMockBattle : BattleManifest {
        public BattleManifestGuildMemberMockBattle(ItemModelList defenderItems){
            m_battleType = BattleType.GuildMemberMockAttack;
            m_battleSettings |= BattleSettings.Mock;

            m_defenderItems = defenderItems;
            m_tileSetTheme = BattleHelper.instance.GetTheme();
            m_keepBossLevelBuff = BattleHelper.instance.GetKeepBossLevelBuff();
            m_chanceOfHealthPotion = BattleHelper.instance.GetChanceOfHealthPotion();
            m_chanceOfCritPotion = BattleHelper.instance.GetChanceOfCritPotion();
        }
    }

    /// <summary>
    /// Guild boss battle: defenders are the guild boss arena base plus the entry's level items,
    /// with a fixed dungeon theme and no potions. It carries no Mock flag.
    /// </summary>
    private class BattleManifestGuildBossBattle : BattleManifest {
        public BattleManifestGuildBossBattle(GuildBossLevelEntry entry){
            m_battleType = BattleType.GuildBoss;

            if (entry != null) {
                m_defenderItems = ArenaHelper.instance.GetArenaCampaignLevelItems("data/arena/arena_guild_boss");
                m_defenderItems.AddItems(entry.GetLevelItems());
            }

            m_tileSetTheme = "dungeon_theme";
            m_keepBossLevelBuff = 0;
            m_chanceOfHealthPotion = 0f;
            m_chanceOfCritPotion = 0f;
        }
    }

    /// <summary>
    /// Offline mock battle with no time limit; it loads the same "DefaultLevel" config entry that
    /// campaign battles fall back to.
    /// </summary>
    private class BattleManifestOffline : BattleManifest {
        public BattleManifestOffline(){
            m_battleType = BattleType.Offline;
            m_battleSettings |= BattleSettings.Mock;
            m_battleSettings |= BattleSettings.NoTimeLimit;
            
            string path = "data/" + (string)ConfigManager.GetInstance()["DefaultLevel"];
            TextAsset campaignLevelText = UltraAssetManager.LoadConfig(path, false);
            if (campaignLevelText != null && campaignLevelText.text != null) {
                List<ItemModel> levelItems = ItemUtil.DeserializeItemModels(campaignLevelText.text);
                foreach (ItemModel item in levelItems) {
                    m_defenderItems.Add(item);
                }
            } else {
                Debug.LogError("failed to load default level.");
            }

            m_tileSetTheme = "city_theme";
            m_keepBossLevelBuff = BattleHelper.instance.GetKeepBossLevelBuff();
            m_chanceOfHealthPotion = BattleHelper.instance.GetChanceOfHealthPotion();
            m_chanceOfCritPotion = BattleHelper.instance.GetChanceOfCritPotion();
        }
    }

    /// <summary>
    /// Offline arena battle: arena base items plus OfflineHelper's defenders, offline waves, rock
    /// theme, and no boss buff or potions.
    /// </summary>
    private class BattleManifestOfflineArena : BattleManifest {
        public BattleManifestOfflineArena() {
            m_battleType = BattleType.Offline;
            m_battleSettings |= BattleSettings.Mock;
            m_battleSettings |= BattleSettings.NoTimeLimit;
            m_battleSettings |= BattleSettings.Arena;

            m_defenderItems = ArenaHelper.instance.GetArenaCampaignLevelItems("data/arena/arena_default");
            m_defenderItems.AddItems(OfflineHelper.instance.GetDefenderItems());
            defenderWaves = ArenaHelper.instance.GetOfflineLevelWaves();

            m_tileSetTheme = "rock_theme";
            m_keepBossLevelBuff = 0;
            m_chanceOfHealthPotion = 0f;
            m_chanceOfCritPotion = 0f;
        }
    }

    /// <summary>
    /// Mock self-attack on a level being edited; campaignName and campaignLevel are used only to
    /// look up the theme, boss buff and potion chances.
    /// </summary>
    private class BattleManifestLevelEditor : BattleManifest {
        public BattleManifestLevelEditor(string campaignName, int campaignLevel, string levelData){
            m_battleType = BattleType.SelfAttack;
            m_battleSettings |= BattleSettings.Mock;
            
            List<ItemModel> levelItems = ItemUtil.DeserializeItemModels(levelData);
            foreach (ItemModel item in levelItems) {
                m_defenderItems.Add(item);
            }
            m_tileSetTheme = CampaignHelper.instance.GetLevelTheme(campaignName, campaignLevel);
            m_keepBossLevelBuff = CampaignHelper.instance.GetKeepBossLevelBuff(campaignName, campaignLevel);
            m_chanceOfHealthPotion = CampaignHelper.instance.GetChanceOfHealthPotion(campaignName, campaignLevel);
            m_chanceOfCritPotion = CampaignHelper.instance.GetChanceOfCritPotion(campaignName, campaignLevel);
        }
    }
}
