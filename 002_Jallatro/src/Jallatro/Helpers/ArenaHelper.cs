/*
 * Builds and edits arena wave line-ups of three waves with up to four units each. Slot-tagged unit
 * models from a campaign level or from the offline defender list are placed into a fixed
 * wave-by-position grid and then compacted into lists. Separately, each context keeps a list of
 * object ids per wave in the user metadata, and MapWaves resolves those ids against the player's
 * items. GetWaveObjectIds is the entry point for the id lists: when the metadata has none for a
 * context, it generates a default round-robin split, stores it back and, outside offline mode,
 * asks the arena manager to save it. The query and edit methods below go through GetWaveObjectIds
 * or GetWaves, so each call rereads metadata and items.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Utils;
using Jallatro.Data.Models;
using Jallatro.Constants;

namespace Jallatro.Helpers
{
    /// <summary>
    /// Provides helper methods for dealing with arenas and units.
    /// </summary>
    public class ArenaHelper
    {
        /// <summary>
        /// Number of waves; with MAX_MEMBERS_PER_WAVE this sizes the slot grids and caps generated
        /// line-ups at 3 x 4 = 12 units.
        /// </summary>
        public const int MAX_WAVES = 3;

        /// <summary>
        /// Slots per wave; GetNumEmptySlots subtracts a wave's unit count from this.
        /// </summary>
        public const int MAX_MEMBERS_PER_WAVE = 4;

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        private static readonly ArenaHelper m_instance = new ArenaHelper();
        public static ArenaHelper instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Whether we are currently in an arena battle or not.
        /// </summary>
        public bool IsArenaMode()
        {
            // True only when a battle manifest exists and marks itself as an arena battle; with no
            // manifest the answer is false.
            return (MonoBehaviourSingleton<UserManager>.instance.battleManifest != null && MonoBehaviourSingleton<UserManager>.instance.battleManifest.isArenaBattle);
        }

        /// <summary>
        /// Retrieves items in a arena campaign level.
        /// </summary>
        public ItemModelList GetArenaCampaignLevelItems(string configPath)
        {
            ItemModelList waves = null;

            // A missing config asset gives null with an error log rather than an empty list.
            TextAsset campaignConfig = UltraAssetManager.LoadConfig(configPath, false);
            if (campaignConfig != null)
            {
                waves = new ItemModelList(ItemUtil.DeserializeItemModels(campaignConfig.text));
            }
            else
            {
                Debug.LogError("Arena not found " + configPath);
            }

            return waves;
        }

        /// <summary>
        /// Gets the waves of units available in a campaign level.
        /// </summary>
        public List<List<UnitItemModel>> GetCampaignLevelWaves(string campaignName, int campaignLevel, int campaignStars, bool applyStars = false)
        {
            List<List<UnitItemModel>> waves = null;

            // If the campaign helper yields null, the method returns null; otherwise the result
            // always holds exactly MAX_WAVES lists.
            ItemModelList campaignItems = CampaignHelper.instance.GetCampaignLevelItems(campaignName, campaignLevel, campaignStars, true);
            if (campaignItems != null)
            {
                // Grid indexed [wave, position]. Placing units by slot means input order does not
                // matter, and a later unit with the same slot replaces an earlier one.
                UnitItemModel[,] items = new UnitItemModel[MAX_WAVES, MAX_MEMBERS_PER_WAVE];

                foreach (ItemModel itemModel in campaignItems)
                {
                    UnitItemModel unitItemModel = itemModel as UnitItemModel;

                    if (unitItemModel != null)
                    {
                        ArenaSlotModel arenaSlot = unitItemModel.arenaSlot;
                        // Units without a slot, or whose slot fails its own validity check, are
                        // left out of every wave.
                        if (arenaSlot != null && arenaSlot.isSlotValid())
                        {
                            items[arenaSlot.wave, arenaSlot.position] = unitItemModel;
                        }
                    }
                }

                waves = new List<List<UnitItemModel>>();

                // Compacts each grid row into a list in position order, skipping empty slots. A
                // wave with units only at positions 0 and 3 becomes a two-element list, so list
                // indices no longer match slot positions.
                for (int waveIndex = 0; waveIndex < MAX_WAVES; waveIndex++)
                {
                    waves.Add(new List<UnitItemModel>());

                    for (int position = 0; position < MAX_MEMBERS_PER_WAVE; position++)
                    {
                        UnitItemModel unitItem = items[waveIndex, position];
                        if (unitItem != null)
                        {
                            waves[waveIndex].Add(unitItem);
                        }
                    }
                }
            }

            return waves;
        }

        /// <summary>
        /// Gets the player's arena defense for offline mode.
        /// </summary>
        public List<List<UnitItemModel>> GetOfflineLevelWaves()
        {
            List<List<UnitItemModel>> waves = null;

            // Same grid-and-compact procedure as GetCampaignLevelWaves, but fed by the offline
            // helper's defender items; a null item list gives null.
            List<ItemModel> itemList = MonoBehaviourSingleton<OfflineHelper>.instance.GetDefenderItems();
            if (itemList != null)
            {
                UnitItemModel[,] unitItemArray = new UnitItemModel[MAX_WAVES, MAX_MEMBERS_PER_WAVE];

                for (int i = 0; i < itemList.Count; i++)
                {
                    ItemModel itemModel = itemList[i];
                    UnitItemModel unitItemModel = itemModel as UnitItemModel;

                    if (unitItemModel != null)
                    {
                        ArenaSlotModel arenaSlot = unitItemModel.arenaSlot;
                        if (arenaSlot != null && arenaSlot.isSlotValid())
                        {
                            unitItemArray[arenaSlot.wave, arenaSlot.position] = unitItemModel;
                        }
                    }
                }

                waves = new List<List<UnitItemModel>>();

                for (int waveIndex = 0; waveIndex < MAX_WAVES; waveIndex++)
                {
                    waves.Add(new List<UnitItemModel>());

                    for (int position = 0; position < MAX_MEMBERS_PER_WAVE; position++)
                    {
                        UnitItemModel unitItem = unitItemArray[waveIndex, position];
                        if (unitItem != null)
                        {
                            waves[waveIndex].Add(unitItem);
                        }
                    }
                }
            }

            return waves;
        }

        /// <summary>
        /// Generates default waves from the available units.
        /// </summary>
        private List<List<string>> GenerateWaves()
        {
            List<List<string>> waves = new List<List<string>>();
            for (int i = 0; i < MAX_WAVES; i++)
            {
                waves.Add(new List<string>());
            }

            // Takes the player's unit items in the order the filter returns them.
            List<UnitItemModel> unitItems = ItemUtil.FilterItemsOfType<UnitItemModel>(ItemHelper.instance.GetItems());
            if (unitItems != null)
            {
                // Caps the count at 12 so no wave gets more than four members.
                int unitItemCount = Mathf.Min(unitItems.Count, (MAX_WAVES * MAX_MEMBERS_PER_WAVE));
                for (int i = 0; i < unitItemCount; i++)
                {
                    UnitItemModel unitItem = unitItems[i];

                    // Deals units round-robin: with 5 units, indices 0 and 3 go to wave 0, 1 and 4
                    // to wave 1, and 2 to wave 2. With no units the result is still three empty
                    // lists.
                    int waveIndex = i % MAX_WAVES;
                    waves[waveIndex].Add(unitItem.objectId);
                }
            }

            return waves;
        }

        /// <summary>
        /// Gets the wave objectIds from the UserMetadata.
        /// objectIds are in a specific order that tells us what wave and which position.
        /// </summary>
        public List<List<string>> GetWaveObjectIds(ArenaContext context)
        {
            List<List<string>> waveObjectIds = null;

            // Without user metadata there is nothing to read or store, so the method returns null.
            UserMetadataModel userMetadata = UserHelper.instance.GetMetadata();
            if (userMetadata != null)
            {
                switch (context)
                {
                    case ArenaContext.Attacker: waveObjectIds = userMetadata.arenaAttackers; break;
                    case ArenaContext.Defender: waveObjectIds = userMetadata.arenaDefenders; break;
                    default: Debug.LogWarning("invalid context"); break;
                }

                // A context with no stored ids gets a generated default line-up, which is written
                // to the matching metadata field so later calls read it from there.
                if (waveObjectIds == null)
                {
                    Debug.LogWarning("Generating waves for " + context);

                    waveObjectIds = GenerateWaves();

                    switch (context)
                    {
                        case ArenaContext.Attacker: userMetadata.arenaAttackers = waveObjectIds; break;
                        case ArenaContext.Defender: userMetadata.arenaDefenders = waveObjectIds; break;
                        default: Debug.LogWarning("invalid context"); break;
                    }

                    // In offline mode the generated waves are only stored in metadata and no save
                    // request is made.
                    if (!MonoBehaviourSingleton<TransactionManager>.instance.offlineMode)
                    {
                        MonoBehaviourSingleton<ArenaManager>.instance.SaveArenaWaves(context);
                    }
                }
            }

            return waveObjectIds;
        }

        /// <summary>
        /// Resolves id lists into unit models from itemList. The result is null when waveObjectIds
        /// is null; otherwise it always has MAX_WAVES entries, with missing or unresolved waves as
        /// empty lists. When populateEmptyWaves is set, each empty wave instead gets one new
        /// placeholder unit named CityGuard.
        /// </summary>
        public List<List<UnitItemModel>> MapWaves(List<List<string>> waveObjectIds, ItemModelList itemList, bool populateEmptyWaves = false)
        {
            List<List<UnitItemModel>> waves = null;

            if (waveObjectIds != null)
            {
                waves = new List<List<UnitItemModel>>();

                for (int i = 0; i < MAX_WAVES; i++)
                {
                    List<UnitItemModel> waveItemList = null;

                    // Id lists beyond MAX_WAVES are ignored, and waves past the end of the id list
                    // become empty.
                    if (i < waveObjectIds.Count)
                    {
                        waveItemList = itemList.FindItemsByObjectIds<UnitItemModel>(waveObjectIds[i]);
                    }

                    if (waveItemList == null)
                    {
                        waveItemList = new List<UnitItemModel>();
                    }

                    if (waveItemList.Count == 0 && populateEmptyWaves)
                    {
                        waveItemList.Add(new UnitItemModel() { name = "CityGuard" });
                    }

                    waves.Add(waveItemList);
                }
            }

            return waves;
        }

        public List<List<UnitItemModel>> GetWaves(ArenaContext context)
        {
            // Resolves the context's ids against the player's items, without placeholders; if no
            // ids were stored yet, this call generates them as a side effect.
            return MapWaves(GetWaveObjectIds(context), ItemHelper.instance.GetItems(), false);
        }

        public List<UnitItemModel> GetWave(ArenaContext context, int waveIndex)
        {
            List<UnitItemModel> unitItemModels = null;

            List<List<UnitItemModel>> waves = GetWaves(context);
            // Returns null when there are no waves or waveIndex is at or past the wave count.
            if (waves != null && waveIndex < waves.Count)
            {
                unitItemModels = waves[waveIndex];
            }

            return unitItemModels;
        }

        public int GetNumEmptySlots(ArenaContext context, int waveIndex)
        {
            int numEmptySlots = 0;

            List<UnitItemModel> waveUnits = GetWave(context, waveIndex);
            if (waveUnits != null)
            {
                // Example: three units in the wave gives 4 - 3 = 1. A missing wave reports 0 empty
                // slots rather than 4.
                numEmptySlots = MAX_MEMBERS_PER_WAVE - waveUnits.Count;
            }

            return numEmptySlots;
        }

        public int GetWaveIndexByUnit(ArenaContext context, UnitItemModel unitModel)
        {
            // -1 means the unit is null or not found in any wave of this context; matching is by
            // objectId.
            int waveIndex = -1;

            if (unitModel != null)
            {
                List<List<UnitItemModel>> waves = GetWaves(context);
                if (waves != null)
                {
                    for (int i = 0; i < waves.Count; i++)
                    {
                        List<UnitItemModel> wave = waves[i];
                        if (wave != null)
                        {
                            foreach (UnitItemModel waveUnitModel in wave)
                            {
                                if (waveUnitModel.objectId == unitModel.objectId)
                                {
                                    waveIndex = i;
                                    // This break leaves only the inner loop, so scanning continues
                                    // through later waves and a unit listed in more than one wave
                                    // reports the last such wave.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return waveIndex;
        }

        public List<UnitItemModel> GetUnitsInAllWaves(ArenaContext context, bool clone = true)
        {
            // Flattens all waves in wave order; the result is an empty list, never null, when
            // there are no waves.
            List<UnitItemModel> units = new List<UnitItemModel>();

            List<List<UnitItemModel>> waves = GetWaves(context);
            if (waves != null)
            {
                foreach (List<UnitItemModel> wave in waves)
                {
                    units.AddRange(wave);
                }
            }

            return units;
        }

        public void AddUnitToWave(ArenaContext context, int waveIndex, string unitObjectId)
        {
            List<List<string>> waveObjectIds = GetWaveObjectIds(context);
            if (waveObjectIds != null)
            {                
                // Valid indices are 0 to MAX_WAVES - 1; anything else only logs a warning and
                // changes nothing.
                if (waveIndex >= 0 && waveIndex < MAX_WAVES)
                {
                    // Appends the id to the list returned by GetWaveObjectIds; this method issues
                    // no save request itself.
                    waveObjectIds[waveIndex].Add(unitObjectId);
                }
                else
                {
                    Debug.LogWarning("wave exceeds the limit");
                }
            }
        }

        /// <summary>
        /// Forwards the unit's objectId to the string overload.
        /// </summary>
        public void AddUnitToWave(ArenaContext context, int waveIndex, UnitItemModel unitModel)
        {
            AddUnitToWave(context, waveIndex, unitModel.objectId);
        }

        public void RemoveUnitFromWave(ArenaContext context, int waveIndex, string unitObjectId)
        {
            List<List<string>> waveObjectIds = GetWaveObjectIds(context);
            if (waveObjectIds != null)
            {
                if (waveIndex >= 0 && waveIndex < MAX_WAVES)
                {
                    // List.Remove drops only the first matching id and does nothing when the id is
                    // absent.
                    waveObjectIds[waveIndex].Remove(unitObjectId);
                }
                else
                {
                    Debug.LogWarning("wave exceeds the limit");
                }
            }
        }

        /// <summary>
        /// Forwards the unit's objectId to the string overload.
        /// </summary>
        public void RemoveUnitFromWave(ArenaContext context, int waveIndex, UnitItemModel unitModel)
        {
            RemoveUnitFromWave(context, waveIndex, unitModel.objectId);
        }
    }
}
