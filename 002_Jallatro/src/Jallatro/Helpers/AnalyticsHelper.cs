/*
 * Builds analytics payloads for errors, user properties, screen taps, ads, navigation, purchases,
 * tutorial steps, level plays, economy transactions, dust materials and resources. Most payloads
 * go to TrackPublisherEvent, which sends them to the KongregateAPI analytics object once the
 * SessionManager singleton reports Started, and queues them until then. Purchase and user-property
 * calls skip that queue and call the API directly. Level tracking is a pair: TrackPlayStartEvent
 * registers StatsMonitor balance monitors keyed by resource name plus play id, and
 * TrackPlayEndEvent reads their Delta back with the same keys. Economy tracking can be split into
 * a start call, which stores state in static fields, and an end call that reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Jallatro.Utils;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;

namespace Jallatro.Helpers
{
    public class AnalyticsHelper
    {
        /// <summary>
        /// Mode labels that SetPlayData writes to the "mode" field. PVE_MODE and GUILD_BOSS_MODE
        /// are used there as prefixes, not as the whole value.
        /// </summary>
        public const string CITY_BUILDING_MODE = "City Building";
        public const string CITY_DESIGN_MODE = "City Design";
        public const string CITY_ATTACK_MODE = "City Battle";
        public const string GUILD_BOSS_MODE = "guild_conquest";
        public const string PVP_MODE = "PVP";
        public const string PVP_ARENA_MODE = "PVP Arena";
        public const string PVE_MODE = "PVE";
        /// <summary>
        /// End types passed as the type argument of TrackPlayEndEvent and sent as end_type. Only
        /// win, lose_time, lose_defeat and surrender also produce a loadouts event.
        /// </summary>
        public const string PLAY_ENDS_WIN = "win";
        public const string PLAY_ENDS_SURRENDER = "surrender";
        public const string PLAY_ENDS_DEFEAT = "lose_defeat";
        public const string PLAY_ENDS_TIME = "lose_time";
        public const string PLAY_ENDS_CRASH = "crash";
        public const string PLAY_ENDS_APP_CLOSE = "app close";
        public const string PLAY_ENDS_TIMEOUT = "timeout";
        public const string PLAY_ENDS_DESIGN = "Entering Design";
        public const string PLAY_ENDS_DESIGN_COMPLETE = "Design Complete";
        public const string PLAY_ENDS_START_BATTLE = "Start Battle";
        public const string PLAY_ENDS_START_CITY_BATTLE = "Start City Battle";
        public const string PLAY_ENDS_START_MOCK_BATTLE = "Start Mock Battle";
        public const string PLAY_ENDS_START_GUILD_BOSS_BATTLE = "Start Guild Boss Battle";

        public const string NAV_ACTION_DISMISSED = "dismissed";
        public const string NAV_ACTION_CLICKED = "clicked";
        public const string NAV_ACTION_IMPRESSION = "impression";

        /// <summary>
        /// Economy start state, set together by TrackEconomyEventStart and read by
        /// TrackEconomyEventEnd. These fields stay set after an end call, so a later end call with
        /// no new start reuses them.
        /// </summary>
        private static string m_transactionId;
        private static string m_type;
        private static string m_offerContext;
        private static string m_summary;
        /// <summary>
        /// Extra economy fields from the last start call. While non-empty, TrackEconomyEvent merges
        /// them into every economy payload, including calls that never went through the start/end
        /// pair.
        /// </summary>
        private static Dictionary<string, object> m_optionalParams;
        /// <summary>
        /// Events raised before the session started. Each entry is a one-key dictionary from table
        /// name to payload. The next TrackPublisherEvent call made after the session starts drains
        /// the queue in arrival order.
        /// </summary>
        private static Queue<Dictionary<string, Dictionary<string, object>>> m_preInitQueue = new Queue<Dictionary<string, Dictionary<string, object>>>();

        /// <summary>
        /// Maps the short material id sent to analytics (key) to the in-game dust resource name
        /// (value). GetMaterialId searches it by value, and TrackMaterialsBalanceEvent walks it to
        /// report one balance per id.
        /// </summary>
        private static Dictionary<string, string> m_dustMapping = new Dictionary<string, string>()
        {
            { "dust_1", "DustEpicArcane" },
            { "dust_2", "DustEpicFire" },
            { "dust_3", "DustEpicIce" },
            { "dust_4", "DustEpicDark" },
            { "dust_5", "DustEpicLight" },
            { "dust_6", "DustRareArcane" },
            { "dust_7", "DustRareFire" },
            { "dust_8", "DustRareIce" },
            { "dust_9", "DustRareDark" },
            { "dust_10", "DustRareLight" },
            { "dust_11", "DustLegendaryArcane" },
            { "dust_12", "DustLegendaryFire" },
            { "dust_13", "DustLegendaryIce" },
            { "dust_14", "DustLegendaryDark" },
            { "dust_15", "DustLegendaryLight" }
        };


        /// <summary>
        /// Tags the payload with its category and sends it to the error table.
        /// </summary>
        public static void TrackError(string category, Dictionary<string, object> data)
        {
            string TableName = "error";
            // This writes into the caller's own dictionary, so the caller sees the category key
            // after the call, and any existing category value is overwritten.
            data["category"] = category;
            TrackPublisherEvent(TableName, data);
            InternalLog(TableName, data);
        }


        public static void TrackAppOpened()
        {
            InternalLog("TrackAppOpened", null);
        }

        //-- Kongregate API - User Analytics Params START

        public static void SetUserProps(Dictionary<string, object> props)
        {
            // When GetAPI returns null the update is dropped silently, not queued the way
            // TrackPublisherEvent queues events.
            KongregateAPI kongregate = KongregateAPI.GetAPI();
            if (kongregate != null)
                kongregate.Analytics.GameUserUpdate(props);
        }

        public static void SetUserProp(string propName, object propValue) {
            // Empty names and null values are ignored. The value is stored as its ToString text,
            // so an int 42 is sent as "42".
            if (!string.IsNullOrEmpty(propName) && propValue != null) {
                Dictionary<string, object> props = new Dictionary<string, object>(){{ propName, propValue.ToString() }};
                SetUserProps(props);
            }
        }

        //-- Kongregates API - CUSTOM START

        public static void TrackPublisherEvent(string tableName, Dictionary<string, object> data)
        {
            // Until the session has started, the event is parked in m_preInitQueue instead of
            // being sent.
            if (!MonoBehaviourSingleton<SessionManager>.instance.Started) {
                Dictionary<string, Dictionary<string, object>> queueData = new Dictionary<string, Dictionary<string, object>>();
                queueData.Add(tableName, data);
                m_preInitQueue.Enqueue(queueData);

            } else {
                KongregateAPI kongregate = KongregateAPI.GetAPI();
                // Queued events are flushed first, oldest first, so the publisher gets pre-session
                // events before the current one. This only happens on a call made after Started
                // becomes true.
                if (m_preInitQueue.Count > 0) {
                    while (m_preInitQueue.Count > 0) {
                        Dictionary<string, Dictionary<string, object>> queueData = m_preInitQueue.Dequeue();
                        foreach (KeyValuePair<string, Dictionary<string, object>> entry in queueData) {
                            kongregate.Analytics.AddEvent(entry.Key, entry.Value);
                        }
                    }
                }

                kongregate.Analytics.AddEvent(tableName, data);
            }
        }

        // Screen Map Event
        public static void TrackScreenMapEvent(int x, int y, int count)
        {
            // Reports how many taps landed at one screen coordinate, under the screen_map table.
            Dictionary<string, object> eventData = new Dictionary<string, object>();
                
            eventData.Add("x_coord", x);
            eventData.Add("y_coord", y);
            eventData.Add("tap_count", count);

            TrackPublisherEvent("screen_map", eventData);
            InternalLog("screenmap", eventData);
        }

        // Ad End Event
        public static void TrackAdEndedEvent(string reward, string ad_type, string context_of_offer)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("reward", reward);
            data.Add("ad_type", ad_type);
            data.Add("context_of_offer", context_of_offer);

            TrackPublisherEvent("ad_end", data);
            InternalLog("ad_end", data);
        }

        // Ad Start Event
        public static void TrackAdStartEvent(bool is_optional, string ad_type, string context_of_offer)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("is_optional", is_optional);
            data.Add("ad_type", ad_type);
            data.Add("context_of_offer", context_of_offer);

            TrackPublisherEvent("ad_start", data);
            InternalLog("ad_start", data);
        }

        //-- Nav Action

        public static void TrackNavAction(string origin, string navElementName, string subNavElementName = null, string result = "tap", string content = null)
        {
            // Null sub-element or content values are sent as null entries rather than left out.
            // Nav actions go only to the publisher, with no InternalLog call.
            Dictionary<string, object> data = new Dictionary<string, object>() {
                { "origin", origin },
                { "nav_element_name", navElementName },
                { "sub_nav_element_name", subNavElementName },
                { "result", result },
                { "nav_element_content", content }
            };

            TrackPublisherEvent("nav_actions", data);
        }

        //-- Kongregate API - IAP Analytics START

        /// <summary>
        /// This should be called whenever a player opens or pre-loads the IAP store.
        /// </summary>
        public static void TrackStartPurchase(string productId, string type, string context, float discount, int quantity)
        {
            // Purchase calls bypass TrackPublisherEvent and its pre-session queue, and call the
            // analytics purchase API directly.
            Dictionary<string, object> optData = new Dictionary<string, object>(){
                { "type", type },
                { "discount_percent", discount },
                { "context_of_offer", context }
            };

            KongregateAPI.GetAPI().Analytics.StartPurchase(productId, quantity, optData);
        }

        /// <summary>
        /// Reports a completed purchase with its currency and resource grants. The transaction id
        /// and signature pass unchanged to FinishPurchase with the SUCCESS status.
        /// </summary>
        public static void TrackSuccessfulPurchase(string transactionId, string type, int hardCurrencyAwarded, int softCurrencyAwarded, List<object> resourcesAwarded, string context, float discount, string signature)
        {
            Dictionary<string, object> optData = new Dictionary<string, object>(){
                { "type", type },
                { "discount_percent", discount },
                { "context_of_offer", context },
                { "hard_currency_change", hardCurrencyAwarded },
                { "soft_currency_change", softCurrencyAwarded },
                { "resources_change", resourcesAwarded }
            };

            KongregateAPI.GetAPI().Analytics.FinishPurchase("SUCCESS", transactionId, optData, signature);
        }
        
        public static void TrackFailedPurchase(string reason)
        {
            Dictionary<string, object> optData = new Dictionary<string, object>(){
                { "fail_reason", reason }
            };

            // A plain failure carries only the reason, with no transaction id or signature.
            KongregateAPI.GetAPI().Analytics.FinishPurchase("FAIL", null, optData);
        }

        public static void TrackReceiptFailedPurchase(string transactionId, string reason, string signature)
        {
            Dictionary<string, object> optData = new Dictionary<string, object>(){
                { "fail_reason", reason }
            };

            // Unlike TrackFailedPurchase, receipt failures keep the transaction id and signature.
            KongregateAPI.GetAPI().Analytics.FinishPurchase("RECEIPT_FAIL", transactionId, optData, signature);
        }

        //-- Kongregate API - IAP Analytics END
        
        //-- TRACKING START

        // Tutorial end step event
        public static void TrackTutorialStepEndEvent(string type, string desc, int step, bool isFinal)
        {
            Debug.Log("Tutorial event " + type + " " + step);
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("tutorial_type", type);
            data.Add("description", desc);
            data.Add("step_number", step);
            data.Add("is_final", isFinal);

            TrackPublisherEvent("tutorial_step_ends", data);
            InternalLog("tutorial", data);

            // Only the final step increments TutorialComplete, by one per call, so two calls with
            // isFinal true increment it twice.
            if (isFinal) {
                MonoBehaviourSingleton<AchievementManager>.instance.IncrementUserAchievement("TutorialComplete", 1);
            }
        }

        public static void TrackPlayStartEvent(string playId)
        {
            // Only build indexes 1 and 2 are tracked. SetPlayData treats 1 as a battle with a
            // battle manifest and 2 as the user city scene.
            if (SceneManager.GetActiveScene().buildIndex == 1 || SceneManager.GetActiveScene().buildIndex == 2) {
                // Each monitor key is the resource name, "_", then the play id, e.g. "Gold_42" for
                // play id 42. TrackPlayEndEvent looks monitors up with the same strings, so the
                // naming must stay in step between the two methods.
                MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>("Gold_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.SoftCurrencyBalance));
                MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>("Premium_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.HardCurrencyBalance));

                // Adding additional resource monitors
                MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>("Wood_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.SoftCurrencyWoodBalance));
                MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>("Stone_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.SoftCurrencyStoneBalance));
                MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>("Essence_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.SoftCurrencyEssenceBalance));
                MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>("Shards_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.SoftCurrencyShardsBalance));
                MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>("RaidTickets_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.SoftCurrencyRaidTicketsBalance));

                // Only the first active event template is monitored, and only when it names a
                // resource type. Its key is that resource type, "_", then the play id.
                if (MonoBehaviourSingleton<UserEventManager>.instance.initialized) {
                    List<UserEventTemplateConfig> templateConfigs = UserEventHelper.instance.GetActiveTemplateConfigs();
                    if (templateConfigs != null && templateConfigs.Count > 0) {
                        UserEventTemplateConfig templateConfig = templateConfigs[0];
                        if (templateConfig != null && !String.IsNullOrEmpty(templateConfig.resourceType)) {
                            MonoBehaviourSingleton<StatsMonitor>.instance.AddMonitor<int>(templateConfig.resourceType + "_" + playId, new CommonPropsMonitor<int>.CommonPropsMethod(CommonPropertiesHelper.EventCurrencyBalance));
                        }
                    }
                }

                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData.Add("play_id", playId);
                // Adds the mode, frame rate, mission, PvP and tournament fields to the payload.
                SetPlayData(SceneManager.GetActiveScene().buildIndex, ref eventData);

                TrackPublisherEvent("play_starts", eventData);
                InternalLog("play_starts", eventData);
            }
        }
        
        /// <summary>
        /// Track the end of the player's session on a level. Call this when the player exits the level for any reason.
        /// </summary>
        /// <param name="playId">The play id is a identifying number reset from each new play.</param>
        /// <param name="type">One of: "win", "lose_defeat", "lose_time", "app close", "surrender", "crash", "guild_conquest".</param>
        public static void TrackPlayEndEvent(string playId, string type)
        {
            // Filters by scene name, not build index, so only the assault and user_city scenes
            // produce play_ends or loadouts events.
            List<string> gameModes = new List<string>() { "assault", "user_city" }; //Being in other modes we don't want track our ends
            if (gameModes.Contains(SceneManager.GetActiveScene().name)) {
                Dictionary<string, object> eventData = new Dictionary<string, object>();
                eventData.Add("play_id", playId);
                SetPlayData(SceneManager.GetActiveScene().buildIndex, ref eventData);

                // Looks up the monitors that TrackPlayStartEvent registered for this play id.
                CommonPropsMonitor<int> gmgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>("Gold_" + playId);
                CommonPropsMonitor<int> pmgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>("Premium_" + playId);

                CommonPropsMonitor<int> wmgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>("Wood_" + playId);
                CommonPropsMonitor<int> smgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>("Stone_" + playId);
                CommonPropsMonitor<int> emgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>("Essence_" + playId);
                CommonPropsMonitor<int> amgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>("Shards_" + playId);
                CommonPropsMonitor<int> rmgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>("RaidTickets_" + playId);

                // A missing monitor reports a change of 0, for example when no start call was made
                // for this play id.
                int premiumAmount = pmgo != null ? pmgo.Delta : 0;
                int goldAmount = gmgo != null ? gmgo.Delta : 0;
                int woodAmount = wmgo != null ? wmgo.Delta : 0;
                int stoneAmount = smgo != null ? smgo.Delta : 0;
                int essenceAmount = emgo != null ? emgo.Delta : 0;
                int shardsAmount = amgo != null ? amgo.Delta : 0;
                int raidTicketsAmount = rmgo != null ? rmgo.Delta : 0;

                // Wood, Stone, Essence, Shards and RaidTickets fill soft_currency_2 to
                // soft_currency_6. TrackEconomyEvent uses the same mapping.
                eventData.Add("soft_currency_change", goldAmount);
                eventData.Add("hard_currency_change", premiumAmount);
                eventData.Add("soft_currency_2_change", woodAmount);
                eventData.Add("soft_currency_3_change", stoneAmount);
                eventData.Add("soft_currency_4_change", essenceAmount);
                eventData.Add("soft_currency_5_change", shardsAmount);
                eventData.Add("soft_currency_6_change", raidTicketsAmount);

                // event_currency_change is added only when the monitor for the first active
                // template's resource exists. Otherwise the key is absent, unlike the other
                // currency keys, which default to 0.
                if (MonoBehaviourSingleton<UserEventManager>.instance.initialized) {
                    List<UserEventTemplateConfig> templateConfigs = UserEventHelper.instance.GetActiveTemplateConfigs();
                    if (templateConfigs != null && templateConfigs.Count > 0) {
                        UserEventTemplateConfig templateConfig = templateConfigs[0];
                        if (templateConfig != null && !String.IsNullOrEmpty(templateConfig.resourceType)) {
                            CommonPropsMonitor<int> emmgo = MonoBehaviourSingleton<StatsMonitor>.instance.GetMonitor<int>(templateConfig.resourceType + "_" + playId);
                            if (emmgo != null) {
                                eventData.Add("event_currency_change", emmgo.Delta);
                            }
                        }
                    }
                }

                eventData.Add("end_type", type);
                // Outside arena mode, arena_wave is present with a null value. In arena mode it is
                // added only when a BattleManager with an arena exists, and is otherwise absent.
                if (ArenaHelper.instance.IsArenaMode()) {
                    if (BattleManager.instance != null && BattleManager.instance.arena != null) {
                        eventData.Add("arena_wave", BattleManager.instance.arena.currentWave);
                    }
                } else {
                    eventData.Add("arena_wave", null);
                }
                // An empty play id suppresses the play_ends event and the monitor removal, but the
                // loadouts event below can still be sent.
                if (!string.IsNullOrEmpty(playId)) {
                    TrackPublisherEvent("play_ends", eventData);
                    InternalLog("play_ends", eventData);

                    MonoBehaviourSingleton<StatsMonitor>.instance.RemoveMonitor("Gold_" + playId);
                    MonoBehaviourSingleton<StatsMonitor>.instance.RemoveMonitor("Premium_" + playId);
                }

                // Loadouts are sent for these four end types only; app close, crash, timeout and
                // the design or battle-start types skip it. mode is copied from the play data that
                // SetPlayData filled in.
                if (type.Equals(PLAY_ENDS_WIN) || type.Equals(PLAY_ENDS_TIME) || type.Equals(PLAY_ENDS_DEFEAT) || type.Equals(PLAY_ENDS_SURRENDER)) {
                    Dictionary<string, object> loadoutData = new Dictionary<string, object>();
                    loadoutData.Add("play_id", playId);
                    loadoutData.Add("mode", eventData["mode"]);
                    loadoutData.Add("end_type", type);

                    // Track Player Heroes
                    int ind = 1; //Kongregate array start from 1
                    // Heroes are numbered from 1, and the counter only advances for non-null
                    // heroes, so keys run hero_1, hero_2 with no gaps. Each hero adds a name plus
                    // _type, _rank, _level, _rarity and _equipment keys, and stat keys when stats
                    // exist.
                    if (MonoBehaviourSingleton<UserManager>.instance.battleManifest != null) {
                        List<GameObject> squads = MonoBehaviourSingleton<UserManager>.instance.battleManifest.registeredSquadMembers;
                        foreach (GameObject hero in squads) {
                            if(hero == null) {
                                Debug.LogWarning("TrackPlayEndEvent: null hero found in registration.");
                                continue;
                            }

                            // The item model is read from the hero object. Its name also drives
                            // the hero rarity lookup below.
                            UnitItemModel unitModel = ItemUtil.GetItemModel(hero, false) as UnitItemModel;
                            string prefix = "hero_" + ind.ToString();

                            loadoutData.Add(prefix, unitModel.name);

                            WeaponType weaponType = PlayMakerUtil.GetUnitWeaponType(hero);
                            loadoutData.Add(prefix + "_type", weaponType.ToString());

                            loadoutData.Add(prefix + "_rank", unitModel.rank);
                            loadoutData.Add(prefix + "_level", unitModel.level);
                            
                            ItemRarity heroRarity = ItemUtil.GetItemRarity(unitModel.name);
                            loadoutData.Add(prefix + "_rarity", heroRarity.ToString());

                            //Equipments elements
                            List<Dictionary<string, object>> equipments = new List<Dictionary<string, object>>();
                            // Adds one entry per EquipmentSlot value, in enum order, so each
                            // hero's array has exactly as many entries as there are slots.
                            foreach (EquipmentSlot slot in (EquipmentSlot[])System.Enum.GetValues(typeof(EquipmentSlot))) {
                                Dictionary<string, object> equipmentData = new Dictionary<string, object>();

                                EquipmentItemModel equip = ItemHelper.instance.GetEquipment(unitModel, slot, null);
                                ItemRarity equipRarity = ItemUtil.GetItemRarity(equip.name);

                                // Only the weapon slot is qualified with the hero's weapon type,
                                // giving "<weapon type> Weapon". Other slots use the slot name
                                // alone.
                                string equipmentType = (slot == EquipmentSlot.Weapon) ? weaponType.ToString() + " " + slot.ToString() : slot.ToString();
                                equipmentData.Add("equipment_type", equipmentType);
                                equipmentData.Add("equipment_subtype", equip.name);
                                equipmentData.Add("rarity", equipRarity.ToString());
                                equipmentData.Add("level", equip.level);
                                equipments.Add(equipmentData);
                            }
                            // Sent as an array of dictionaries under the hero prefix, e.g.
                            // hero_1_equipment.
                            loadoutData.Add(prefix + "_equipment", equipments.ToArray());

                            //Stats elements
                            UnitStats unitStats = ItemUtil.GetItemStats(hero, false) as UnitStats;
                            // Stats are added only when the hero yields UnitStats, so some heroes
                            // can lack the three stat keys.
                            if (unitStats != null && unitStats is UnitStats) {
                                loadoutData.Add(prefix + "_stats_health", unitStats.HitPoints);
                                loadoutData.Add(prefix + "_stats_attack", unitStats.AttackDamage);
                                loadoutData.Add(prefix + "_stats_defense", unitStats.Armor);
                            }

                            ind++;
                        }

                        // Sent even when no hero was registered; the event then carries only
                        // play_id, mode and end_type.
                        TrackPublisherEvent("loadouts", loadoutData);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the transaction id so callers can tag other events, such as resources or
        /// materials, with the same transaction. A null or empty id produces a new GUID.
        /// </summary>
        public static string TrackEconomyEventStart(string type, string offerContext, string summary, Dictionary<string, object> optionalParams = null, string transactionId = "")
        {
            if (string.IsNullOrEmpty(transactionId)) {
                m_transactionId = Guid.NewGuid().ToString();
            } else {
                m_transactionId = transactionId;
            }
            // Overwrites any previous start, so only one economy transaction can be open at a
            // time.
            m_type = type;
            m_offerContext = offerContext;
            m_summary = summary;
            m_optionalParams = optionalParams;

            return m_transactionId;
        }

        public static void TrackEconomyEventEnd(string resourceType, int resourceChange, bool isSpend)
        {
            // Wraps a single resource change in a one-entry dictionary.
            TrackEconomyEventEnd(new Dictionary<string, int>() { { resourceType, resourceChange } }, isSpend);
        }

        public static void TrackEconomyEventEnd(Dictionary<string, int> resourceChanges, bool isSpend)
        {
            // Without an earlier start call, type, context and summary are null, and the event is
            // dropped with a warning instead of sent.
            if (m_type != null && m_offerContext != null && m_summary != null) {
                TrackEconomyEvent(m_type, m_offerContext, m_summary, resourceChanges, isSpend, m_transactionId);
            } else {
                Debug.LogWarning("AnalyticsHelper.TrackEconomyEventEnd() - called economy end event without a matching start call");
            }
        }
        
        public static void TrackEconomyEvent(string type, string offerContext, string summary, string resourceType, int resourceChange, bool isSpend)
        {
            // Passes an empty transaction id, so TrackEconomyEvent generates a fresh GUID.
            TrackEconomyEvent(type, offerContext, summary, new Dictionary<string, int>(){{resourceType,resourceChange}}, isSpend, string.Empty);
        }


        public static void TrackEconomyEvent(string type, string offerContext, string summary, Dictionary<string, int> resourceChanges, bool isSpend, string transactionId = "")
        {
            // A null or empty id is replaced by a new GUID, so every economy event carries a
            // transaction id.
            if (string.IsNullOrEmpty(transactionId)) {
                Guid transaction = Guid.NewGuid();
                transactionId = transaction.ToString();
            }

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("type", type);
            data.Add("context_of_offer", offerContext);
            data.Add("resources_summary", summary);

            // Optional params are written with the indexer, so they overwrite type,
            // context_of_offer or resources_summary when they share a key.
            if (m_optionalParams != null && m_optionalParams.Count > 0) {
                foreach (KeyValuePair<string, object> entry in m_optionalParams) {
                    data[entry.Key] = entry.Value;
                }
            }

            // Every currency column is present and starts at 0, so resources not named in
            // resourceChanges report 0.
            List<string> keys = new List<string> { "hard_currency_change", "soft_currency_change", "soft_currency_2_change", "soft_currency_3_change", "soft_currency_4_change", "soft_currency_5_change", "soft_currency_6_change", "event_currency_change" };
            foreach (string key in keys) {
                data.Add(key, 0);
            }

            // Dust entries collected here are sent as separate materials events after the economy
            // event.
            Dictionary<string, int> dustChanges = new Dictionary<string, int>(); //Used to dispatch dust economy losses to the right data model

            foreach (KeyValuePair<string, int> resourceChange in resourceChanges) {
                string dataKey = string.Empty;
                // Maps resource names to currency columns. Any other name maps to the event
                // currency only when it equals the first active event template's resource type.
                switch (resourceChange.Key) {
                    case "Premium":
                        dataKey = "hard_currency_change";
                        break;
                    case "Gold":
                        dataKey = "soft_currency_change";
                        break;
                    case "Wood":
                        dataKey = "soft_currency_2_change";
                        break;
                    case "Stone":
                        dataKey = "soft_currency_3_change";
                        break;
                    case "Essence":
                        dataKey = "soft_currency_4_change";
                        break;
                    case "Shards":
                        dataKey = "soft_currency_5_change";
                        break;
                    case "RaidTickets":
                        dataKey = "soft_currency_6_change";
                        break;
                    default:
                        if (MonoBehaviourSingleton<UserEventManager>.instance.initialized) {
                            List<UserEventTemplateConfig> templateConfigs = UserEventHelper.instance.GetActiveTemplateConfigs();
                            if (templateConfigs != null && templateConfigs.Count > 0) {
                                UserEventTemplateConfig templateConfig = templateConfigs[0];
                                if (templateConfig != null && templateConfig.resourceType == resourceChange.Key) {
                                    dataKey = "event_currency_change";
                                }
                            }
                        }

                        //We are buying some kind of dust
                        if (ItemPromotionManager.IsDustResource(resourceChange.Key)) {
                            // Dust is recorded with its raw value here. The spend/gain sign rule
                            // is applied later, when the materials events are built.
                            dustChanges.Add(resourceChange.Key, resourceChange.Value);
                        }

                        break;
                }

                // A resource that matched no column writes nothing into data.
                if (data.ContainsKey(dataKey)) {
                    // The sign follows isSpend: a spend is always negative and a gain positive,
                    // whatever sign the caller used. Spending Gold 50 gives -50, and spending Gold
                    // -50 also gives -50. A gain of -30 gives 30. Zero stays 0.
                    if ((isSpend && resourceChange.Value > 0) || (!isSpend && resourceChange.Value < 0)) {
                        data[dataKey] = -1 * resourceChange.Value;
                    } else {
                        data[dataKey] = resourceChange.Value;
                    }
                }
            }

            // The id ties this event to the materials events sent below and to any other events
            // the caller tags with it.
            data.Add("transaction_id", transactionId);

            TrackPublisherEvent("economy_transactions", data);
            InternalLog("economy", data);

            if (dustChanges.Count > 0) {
                foreach (KeyValuePair<string, int> dustChange in dustChanges) {
                    int materialChange = dustChange.Value;
                    if ((isSpend && dustChange.Value > 0) || (!isSpend && dustChange.Value < 0)) {
                        materialChange = -1 * dustChange.Value;
                    }

                    // The balance is read from user metadata at send time, so it reflects whatever
                    // the caller has already applied.
                    int materialBalance = MonoBehaviourSingleton<UserManager>.instance.metadata.GetResourceAmount(dustChange.Key);

                    // Each dust change becomes its own materials event, sharing this transaction
                    // id.
                    TrackMaterialsEvent(transactionId, GetMaterialId(dustChange.Key), materialChange, materialBalance);
                }
            }

        }

        public static void TrackMaterialsFromResources(Dictionary<string, int> resources, string transactionId, bool isSpend)
        {
            // Uses the same sign rule as TrackEconomyEvent, but only for dust resources and
            // without an economy_transactions event. Non-dust entries are ignored.
            if (resources.Count > 0) {
                foreach (KeyValuePair<string, int> resource in resources) {

                    if (ItemPromotionManager.IsDustResource(resource.Key)) {
                        int materialChange = resource.Value;
                        if ((isSpend && resource.Value > 0) || (!isSpend && resource.Value < 0)) {
                            materialChange = -1 * resource.Value;
                        }

                        int materialBalance = MonoBehaviourSingleton<UserManager>.instance.metadata.GetResourceAmount(resource.Key);

                        TrackMaterialsEvent(transactionId, GetMaterialId(resource.Key), materialChange, materialBalance);
                    }
                }
            }
        }

        /// <summary>
        /// Reverse lookup over m_dustMapping by value, e.g. "DustEpicFire" gives "dust_2". A name
        /// not in the table gives null.
        /// </summary>
        private static string GetMaterialId(string material)
        {
            foreach (KeyValuePair<string, string> values in m_dustMapping) {
                if (material == values.Value) {
                    return values.Key;
                }
            }

            return null;
        }

        public static void TrackMaterialsBalanceEvent(Dictionary<string, int> resources)
        {
            // Always emits all fifteen material ids, with 0 for any dust type missing from
            // resources.
            Dictionary<string, object> materialData = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> data in m_dustMapping) {
                int materialBalance = 0;
                if (resources.ContainsKey(data.Value)) {
                    materialBalance = resources[data.Value];
                }
                materialData.Add(data.Key, materialBalance);
            }

            TrackPublisherEvent("materials_balance", materialData);
            InternalLog("materials_balance", materialData);
        }


        private static void TrackMaterialsEvent(string transactionId, string materialId, int materialChange, int materialBalance)
        {
            // One material movement, sharing transaction_id with the economy event or caller that
            // produced it.
            Dictionary<string, object> materialsData = new Dictionary<string, object>();
            materialsData.Add("transaction_id", transactionId);
            materialsData.Add("material_id", materialId);
            materialsData.Add("material_change", materialChange);
            materialsData.Add("material_balance", materialBalance);

            TrackPublisherEvent("materials", materialsData);
            InternalLog("materials", materialsData);
        }

        public static void TrackResourcesEvent(string sourceType, string sourceSubtype, string itemType, string itemName, string itemRarity, int itemRank, int itemLevel, int itemQuantity, string[] schools, int promotion, string transactionId = "")
        {
            Dictionary<string, object> resourceData = new Dictionary<string, object>();
            resourceData.Add("source_type", sourceType);
            resourceData.Add("source_subtype", sourceSubtype);
            resourceData.Add("resource_type", itemType);
            resourceData.Add("resource_subtype", itemName);
            resourceData.Add("resource_rarity", itemRarity);
            resourceData.Add("resource_rank", itemRank);
            resourceData.Add("resource_level", itemLevel);
            resourceData.Add("resource_quantity", itemQuantity);

            // Schools are joined with commas, so {"a","b"} gives "a,b". A null or empty array
            // gives "none".
            string affinities = "none";
            if (schools != null && schools.Length > 0) {
                affinities = String.Join(",", schools);
            }
            resourceData.Add("affinities", affinities);

            resourceData.Add("promotion", promotion);

            // The transaction id is sent as given. No GUID is generated here, unlike in
            // TrackEconomyEvent.
            resourceData.Add("transaction_id", transactionId);

            TrackPublisherEvent("resources", resourceData);
            InternalLog("resources", resourceData);
        }

        private static void SetPlayData(int loadedLevel, ref Dictionary<string, object> playData)
        {
            // Defaults are added first so every payload has these keys, and the branches below
            // only overwrite them. The exception is mastery_number, which only campaign and guild
            // boss battles add.
            playData.Add("mode", String.Empty);
            playData.Add("min_frame_rate", (float)0);
            playData.Add("avg_frame_rate", (float)0);
            playData.Add("mission_number", null);
            playData.Add("is_pvp", false);
            playData.Add("tourney_points_change", 0);

            // Index 2 takes its mode from UserCitySceneController's design flag, falling back to
            // building mode when the component is missing. Frame rates stay 0 for this scene.
            if (loadedLevel == 2) {
                UserCitySceneController userCityScene = GameHelper.GetGameManager().GetComponent<UserCitySceneController>();
                if (userCityScene != null) {
                    playData["mode"] = (userCityScene.isDesignMode) ? CITY_DESIGN_MODE : CITY_BUILDING_MODE;
                }
                else {
                    playData["mode"] = CITY_BUILDING_MODE;
                }
               
            } else if (loadedLevel == 1 && MonoBehaviourSingleton<UserManager>.instance != null && MonoBehaviourSingleton<UserManager>.instance.battleManifest != null) {
                BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;

                // The checks run in order, so a manifest flagged as PvP is reported as PvP even if
                // other flags are set. A manifest that matches none keeps an empty mode.
                if (manifest.isPVPBattle) {
                    playData["mode"] = (manifest.isArenaBattle) ? PVP_ARENA_MODE : PVP_MODE;
                    playData["is_pvp"] = true;
                    playData["tourney_points_change"] = manifest.userTournamentPointsDelta;
                } else if (manifest.isCampaignBattle) {
                    // Campaign "X" gives mode "PVE_X". The mission number is the campaign level,
                    // and mastery is the stars earned on that level.
                    playData["mode"] = PVE_MODE + "_" + manifest.campaignName;
                    playData["mission_number"] = manifest.campaignLevel;
                    playData.Add("mastery_number", CampaignHelper.instance.GetStarsEarnedOnLevel(manifest.campaignName, manifest.campaignLevel));
                } else if (manifest.isSelfAttackBattle) {
                    playData["mode"] = CITY_ATTACK_MODE;
                } else if (manifest.isGuildBossBattle && GuildBossHelper.instance.levelInProgress != null) {
                    GuildBossLevelEntry entry = GuildBossHelper.instance.levelInProgress;
                    // Packs the level name and battle id into the mode with semicolons, giving
                    // "guild_conquest;<level name>;<battle id>".
                    playData["mode"] = GUILD_BOSS_MODE + ";" + entry.levelName + ";" + entry.battleId;
                    playData["mission_number"] = entry.levelNumber;
                    playData.Add("mastery_number", entry.levelTier);
                }

                // Frame rates are read only for battles. Without an FPSStatTracker on the game
                // manager they stay at 0.
                FPSStatTracker statsTracker = GameHelper.GetGameManager().GetComponent<FPSStatTracker>();
                if (statsTracker != null) {
                    playData["avg_frame_rate"] = statsTracker.GetAverageFPS();
                    playData["min_frame_rate"] = statsTracker.GetMinFPS();
                }
            }
        }

        //-- TRACKING END


        //-- CUSTOM END

        private static void InternalLog(string type, Dictionary<string, object> data)
        {
        }
    }
}
