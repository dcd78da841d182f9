/*
 * Resolves campaign raids, which spend raid tickets to collect a campaign level's rewards without
 * playing the battle. RaidCampaignLevel builds a battle manifest, applies its rewards locally,
 * shows the mission-complete dialog and queues a RaidCampaignLevel transaction. The transaction
 * callback then applies server metadata and loot to that same manifest. m_pendingManifest links
 * the two steps and refuses another raid until the callback clears it. MaxRaidCount and
 * ShowRaidDialog size and open the raid UI.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Transactions;
using Jallatro.Utils;


namespace Jallatro.Helpers
{
	public class RaidHelper
	{
        /// <summary>
        /// Set by RaidCampaignLevel and cleared only in OnRaidCampaignLevelResult. While it is
        /// non-null, new raids are refused and the loot callback has a manifest to update.
        /// </summary>
        BattleManifest m_pendingManifest;


        public RaidHelper() {
        }

        // MARK: Instance

        static readonly RaidHelper m_instance = new RaidHelper ();
		public static RaidHelper instance { get { return m_instance; } }


        // MARK: Public Functions

        public int MaxRaidCount(string energyType) {
            int count = 0;

            if (!string.IsNullOrEmpty(energyType)) {
                int totalEnergy = EnergyHelper.instance.GetAmount(energyType);
                int totalTickets = ResourceHelper.instance.GetAmount("RaidTickets");

                if (totalEnergy > 0) {
                    count = Mathf.Min(totalEnergy, totalTickets);
                } else {
                    int maxEnergy = EnergyHelper.instance.GetMaxAmount(energyType);
                    count = Mathf.Min(maxEnergy, totalTickets);
                }
            }

            return count;
        }
        
        /// <summary>
        /// With no tickets, the player gets the RaidHowTo alert instead of the raid dialog.
        /// </summary>
        public void ShowRaidDialog(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> campaignResourceRewards, List<LootModel> campaignLoot) {
            int ticketTotal = ResourceHelper.instance.GetAmount("RaidTickets");

            if (ticketTotal <= 0) {
                DialogHelper.DisplayAlert("RaidHowTo");
            } else {
                RaidDialog dialog = DialogManager.instance.StackDialog<RaidDialog>(true);
                if (dialog != null)
                    dialog.PopulateCampaignRaid(campaignName, campaignLevel, campaignStars, campaignResourceRewards, campaignLoot);
            }
        }

        /// <summary>
        /// Three guards run in order: a positive count, no pending raid, and enough tickets. Each
        /// guard returns after a warning, before anything is spent or created.
        /// </summary>
        public void RaidCampaignLevel(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> campaignResourceRewards, List<LootModel> campaignLoot, int raidCount) {
            if (raidCount <= 0) {
                _warn("raid count must greater than zero.");
                return;
            }

            if (m_pendingManifest != null) {
                _warn("unable to raid campaign level " + campaignName + " " + campaignLevel + ", another raid is pending.");
                return;
            }

            // subtrackt raid tickets
            if (!ResourceHelper.instance.HasAmount("RaidTickets", raidCount)) {
                _warn("not enough raid tickets, required " + raidCount);
                return;
            }

            ResourceHelper.instance.SubtractAmount("RaidTickets", raidCount, false);

            // analytics
            AnalyticsHelper.TrackEconomyEvent("PVE Raid", string.Empty, "campaign " + campaignName + ", level " + campaignLevel + ", stars " + campaignStars, "RaidTickets", raidCount, true);
            AchievementManager.instance.IncrementEconomyAchievement("Spent", "RaidTickets", raidCount);

            // create battle manifest
            m_pendingManifest = BattleManifestFactory.CreateCampaignRaid(campaignName, campaignLevel, campaignStars, campaignResourceRewards, campaignLoot, raidCount);

            // set raid as current battle manifest, force collect all, apply collected resources and end
            UserManager.instance.battleManifest = m_pendingManifest;
            m_pendingManifest.CollectAllRewards();
            m_pendingManifest.ApplyCollectedResources();
            m_pendingManifest.EndBattle(true, false, false);

            // display mission complete dialog
            MissionCompleteDialog dialog = DialogManager.instance.StackDialog<MissionCompleteDialog>(true);
            if (dialog != null)
                dialog.loadCityOnClose = false;

            // Achievements and objectives are incremented by raidCount, so one raid of 5 counts as
            // five wins.
            AchievementManager.instance.IncrementUserAchievement("WinPVE", raidCount);
            ObjectiveHelper.instance.IncrementTriggerObjectives("CampaignLevelWon_" + campaignName + "_" + campaignLevel, raidCount);
            ObjectiveHelper.instance.IncrementTriggerObjectives("CampaignBattleWon_" + campaignName, raidCount);
            SquadManager.instance.UpdateSquadBasedWinObjectives(false, raidCount);

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("campaign", campaignName);
            data.Add("level", campaignLevel);
            data.Add("stars", campaignStars);
            data.Add("count", raidCount);
            // The server answer comes back through OnRaidCampaignLevelResult, which needs
            // m_pendingManifest to still be set.
            Transaction transaction = new Transaction("RaidCampaignLevel", data, OnRaidCampaignLevelResult);
            transaction.metadataValidationType = Transaction.MetadataValidationType.AfterSuccess;
            TransactionManager.instance.AddTransaction(transaction);
        }

        /// <summary>
        /// Either key may be absent. The pending manifest is cleared only after loot has been
        /// applied, because ProcessLootsFromTransactionResult writes into it.
        /// </summary>
        void OnRaidCampaignLevelResult(TransactionResult result) {
            Dictionary<string, object> resultData = result.data as Dictionary<string, object>;
            if (resultData != null && resultData.ContainsKey("metadata"))
                ProcessUserMetadataFromTransactionResult(resultData["metadata"] as ParseObject);
            if (resultData != null && resultData.ContainsKey("loots"))
                ProcessLootsFromTransactionResult(resultData["loots"] as List<object>);

            m_pendingManifest = null;
        }

        /// <summary>
        /// Of the returned metadata, only pveConsecutiveWins is read.
        /// </summary>
        void ProcessUserMetadataFromTransactionResult(ParseObject metadataParseObject) {
            if (metadataParseObject != null && metadataParseObject.ContainsKey("pveConsecutiveWins"))
                UserHelper.instance.SetPVEConsectiveWins(metadataParseObject.Get<int>("pveConsecutiveWins"));
        }

        /// <summary>
        /// Entries that are not dictionaries, and entries that fail conversion, are skipped. The
        /// rest are consolidated, applied to the user, and then attached to the manifest. An empty
        /// list still calls ApplyLoot with no items. A null list, or a missing manifest, does
        /// nothing.
        /// </summary>
        void ProcessLootsFromTransactionResult(List<object> lootObjects) {
            if (lootObjects != null && m_pendingManifest != null) {
                List<LootModel> loots = new List<LootModel>();
                if (lootObjects.Count > 0) {
                    foreach (object lootObj in lootObjects) {
                        Dictionary<string, object> data = lootObj as Dictionary<string, object>;
                        if (data != null) {
                            LootModel model = Jallatro.Utils.LootUtil.ConvertLoot(data);
                            if (model != null)
                                loots.Add(model);
                        }
                    }

                    loots = Jallatro.Helpers.LootHelper.instance.ConsolidateLootModels(loots);
                    Jallatro.Helpers.LootHelper.instance.ApplyLoots(loots, true);
                }

                m_pendingManifest.ApplyLoot(loots);
            }
        }

        // MARK: Static Helper Functions

        static void _warn(string message) {
	        Debug.LogWarning("RaidHelper WARN: " + message);
        }
	}
}
