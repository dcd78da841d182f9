/*
 * Gathers the player's state into one flat dictionary of properties: currency balances and
 * bought/spent/earned totals, energy, match counts, PVP tier, heroes, level, account identifiers,
 * device info, and event, campaign, tournament and VIP fields. Aggregate reads live values only
 * once UserManager is initialized, then lets the Add*Properties methods write more keys into the
 * same dictionary. Before that, it falls back to the last snapshot that PersistAggregateProps
 * saved in PlayerPrefs as JSON. Counters come from GetAchievementCount, which yields 0 until
 * AchievementManager is initialized, and each Add* method skips its keys while its guarding
 * manager is uninitialized.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Newtonsoft.Json;
using Parse;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class CommonPropertiesHelper
	{
		/// <summary>
		/// Each balance getter reads the current amount of one named resource from ResourceHelper.
		/// </summary>
		public static int HardCurrencyBalance()
		{
			return ResourceHelper.instance.GetAmount("Premium");
		}

		public static int SoftCurrencyBalance()
		{
			return ResourceHelper.instance.GetAmount("Gold");
		}
		public static int SoftCurrencyWoodBalance()
		{
			return ResourceHelper.instance.GetAmount("Wood");
		}
		public static int SoftCurrencyStoneBalance()
		{
			return ResourceHelper.instance.GetAmount("Stone");
		}
		public static int SoftCurrencyEssenceBalance()
		{
			return ResourceHelper.instance.GetAmount("Essence");
		}
		public static int SoftCurrencyShardsBalance()
		{
			return ResourceHelper.instance.GetAmount("Shards");
		}
		public static int SoftCurrencyRaidTicketsBalance()
		{
			return ResourceHelper.instance.GetAmount("RaidTickets");
		}
		/// <summary>
		/// Each bought/spent/earned getter reads an achievement counter named by the action
		/// followed by the resource name, through GetAchievementCount, so all of them report 0
		/// before AchievementManager is initialized.
		/// </summary>
		public static int HardCurrencyBought()
		{
			return GetAchievementCount("BoughtPremium");
		}

		public static int HardCurrencySpent()
		{
			return GetAchievementCount("SpentPremium");
		}
		
		public static int HardCurrencyEarned()
		{
			return GetAchievementCount("EarnedPremium");
		}

		public static int SoftCurrencyBought()
		{
			return GetAchievementCount("BoughtGold");
		}

		public static int SoftCurrencySpent()
		{
			return GetAchievementCount("SpentGold");
		}
		
		public static int SoftCurrencyEarned()
		{
			return GetAchievementCount("EarnedGold");
		}

		public static int SoftCurrencyWoodBought()
		{
			return GetAchievementCount("BoughtWood");
		}
		
		public static int SoftCurrencyWoodSpent()
		{
			return GetAchievementCount("SpentWood");
		}
		
		public static int SoftCurrencyWoodEarned()
		{
			return GetAchievementCount("EarnedWood");
		}

		public static int SoftCurrencyStoneBought()
		{
			return GetAchievementCount("BoughtStone");
		}
		
		public static int SoftCurrencyStoneSpent()
		{
			return GetAchievementCount("SpentStone");
		}
		
		public static int SoftCurrencyStoneEarned()
		{
			return GetAchievementCount("EarnedStone");
		}

		public static int SoftCurrencyEssenceBought()
		{
			return GetAchievementCount("BoughtEssence");
		}
		
		public static int SoftCurrencyEssenceSpent()
		{
			return GetAchievementCount("SpentEssence");
		}
		
		public static int SoftCurrencyEssenceEarned()
		{
			return GetAchievementCount("EarnedEssence");
		}

		public static int SoftCurrencyShardsBought()
		{
			return GetAchievementCount("BoughtShards");
		}
		
		public static int SoftCurrencyShardsSpent()
		{
			return GetAchievementCount("SpentShards");
		}
		
		public static int SoftCurrencyShardsEarned()
		{
			return GetAchievementCount("EarnedShards");
		}

		/// <summary>
		/// Raid tickets have spent and earned counters but no bought counter, and Aggregate reports
		/// only those two.
		/// </summary>
		public static int SoftCurrencyRaidTicketsSpent()
		{
			return GetAchievementCount("SpentRaidTickets");
		}
		
		public static int SoftCurrencyRaidTicketsEarned()
		{
			return GetAchievementCount("EarnedRaidTickets");
		}
		
		/// <summary>
		/// Energy getters go through EnergyHelper: the balance includes recharge accrued since the
		/// stored timer, capped at the cached maximum, and the maximum reads 0 until
		/// EnergyHelper.RefreshMaxAmounts has filled its cache.
		/// </summary>
		public static int PVEEnergyBalance()
		{
			return EnergyHelper.instance.GetAmount("PVEEnergy");
		}
		
		public static int PVPEnergyBalance()
		{
			return EnergyHelper.instance.GetAmount("PVPEnergy");
		}

		public static int MaxPVEEnergy()
		{
			return EnergyHelper.instance.GetMaxAmount("PVEEnergy");
		}
		
		public static int MaxPVPEnergy()
		{
			return EnergyHelper.instance.GetMaxAmount("PVPEnergy");
		}
		
		public static int NumPvePlayed()
		{
			return GetAchievementCount("StartPVE");
		}
		
		public static int NumPvpPlayed()
		{
			return GetAchievementCount("StartPVP");
		}
		
		public static int NumPveWon()
		{
			return GetAchievementCount("WinPVE");
		}
		
		public static int NumPvpWon()
		{
			return GetAchievementCount("WinPVP");
		}
		
		public static int CurrentPVPTier()
		{
			return PVPHelper.instance.GetTier();
		}
		
		public static int MaxPVPTier()
		{
			return PVPHelper.instance.GetMinimumTier();
		}
		
		/// <summary>
		/// Counts owned inventory items of type UnitItemModel.
		/// </summary>
		public static int NumHeroes()
		{
			return InventoryHelper.instance.GetItemOwnedOfType(typeof(UnitItemModel));
		}
		
		public static int NumSlotsUnlocked()
		{
			int positionsUnlocked = UnitItemUtil.GetSquadPositionsUnlocked();

			return positionsUnlocked;
		}
		
		public static int PlayerLevel()
		{
			return UserHelper.instance.GetLevel();
		}

		public static bool TutorialCompleted()
		{
			return FTUEManager.instance.AreAllBasicFTUEsDone();
		}
		
		public static string ServerPlayerId()
		{
			// The checks cover a missing Parse user and a missing username; in either case the
			// result is null.
			return ParseUser.CurrentUser != null && ParseUser.CurrentUser.Username != null ? ParseUser.CurrentUser.Username : null;
		}
		
		public static string FilterType()
		{
			return null;
		}

		public static float TotalSpentInUsd()
		{
			return 0f;
		}
		
		public static int NumPurchases()
		{
			return 0;
		}
		
		public static string PurTier()
		{
			return null;
		}
		
		public static string GameUsername()
		{
			// Reads networkUsername only when the current Parse user has that key, and returns
			// null otherwise.
			return ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("networkUsername") ? ParseUser.CurrentUser.Get<string>("networkUsername") : null;
		}
		
		public static string GameCenterId()
		{
			return null;
		}
		
		public static string GameCenterAlias()
		{
			return null;
		}
		
		public static string IMEI()
		{
			return null;
		}
		
		public static string ServerVersion()
		{
			return null;
		}
		
		public static string FirstServerVersion()
		{
			return null;
		}
		
		public static string DeviceModel()
		{
			return SystemInfo.deviceModel;
		}
		
		public static int DeviceQualityLevel()
		{
			// Casts the quality setting that the config picks for the current device to its
			// integer value.
			int qualityLevel = (int)QualitySettingsUtil.GetQualitySettingsConfig().GetCurrentDeviceQualitySetting();

			return qualityLevel;
		}

		public static string GuildId()
		{
			return GuildHelper.instance.GetGuildObjectId();
		}
		
		/// <summary>
		/// Uses only the first active event template, and returns 0 when the event manager is
		/// uninitialized, no templates are active, or the first template has no resource type.
		/// </summary>
		public static int EventCurrencyBalance()
		{
			int balance = 0;

			if (UserEventManager.instance.initialized)
			{
				List<UserEventTemplateConfig> activeConfigs = UserEventHelper.instance.GetActiveTemplateConfigs();

				if (activeConfigs != null && activeConfigs.Count > 0)
				{
					UserEventTemplateConfig eventTemplateConfig = activeConfigs[0];

					if (eventTemplateConfig != null && !string.IsNullOrEmpty(eventTemplateConfig.resourceType))
					{
						balance = ResourceHelper.instance.GetAmount(eventTemplateConfig.resourceType);
					}
				}
			}

			return balance;
		}

		/// <summary>
		/// Writes two comma-joined strings: the distinct event types, each prefixed with event_,
		/// and every event name in order, then appends tourney and tourney_&lt;timestamp&gt; when
		/// the user has a current tournament. Example: events of types raid, raid, quest named A,
		/// B, C plus a tournament with timestamp 100 give event_raid,event_quest,tourney and
		/// A,B,C,tourney_100. Both keys are written even when nothing is active, as empty strings.
		/// </summary>
		public static void AddSpecialEventProperties(Dictionary<string, object> properties)
		{
			List<string> specialEventTypes = new List<string>();
			List<string> specialEventNames = new List<string>();

			if (UserEventManager.instance.initialized)
			{
				List<UserEventTemplateConfig> activeConfigs = UserEventHelper.instance.GetActiveTemplateConfigs();

				if (activeConfigs != null)
				{
					foreach (UserEventTemplateConfig eventTemplateConfig in activeConfigs)
					{
						string specialEventType = "event_" + eventTemplateConfig.type;

						// Types are de-duplicated but names are not, so the two lists can differ
						// in length.
						if (!specialEventTypes.Contains(specialEventType))
						{
							specialEventTypes.Add(specialEventType);
						}
						
						specialEventNames.Add(eventTemplateConfig.name);
					}
				}
			}

			if (UserTournamentManager.instance.initialized)
			{
				UserTournamentModel userTourney = UserTournamentHelper.instance.GetCurrentUserTournament();

				if (userTourney != null)
				{
					specialEventTypes.Add("tourney");
					specialEventNames.Add("tourney_" + userTourney.timestamp);
				}
			}
			
			properties["special_event_types"] = string.Join(",", specialEventTypes.ToArray());
			properties["special_event_names"] = string.Join(",", specialEventNames.ToArray());
		}

		/// <summary>
		/// Adds three keys per campaign, built from the campaign's name, so the set of keys varies
		/// with the user's campaigns; for a campaign named c1 they are c1_ascension,
		/// c1_last_level_completed and c1_total_stars.
		/// </summary>
		public static void AddUserCampaignProperties(Dictionary<string, object> properties)
		{
			if (CampaignManager.instance.initialized)
			{
				Dictionary<string, UserCampaignModel> campaigns = CampaignManager.instance.campaigns;

				if (campaigns != null)
				{
					foreach(UserCampaignModel campaign in campaigns.Values)
					{
						string campaignName = campaign.name;
						
						properties[campaignName + "_ascension"] = CampaignHelper.instance.GetAscension(campaignName);
						properties[campaignName + "_last_level_completed"] = CampaignHelper.instance.GetLastLevelCompleted(campaignName);
						properties[campaignName + "_total_stars"] = CampaignHelper.instance.GetTotalStarsEarned(campaignName);
					}
				}
			}
		}

		/// <summary>
		/// Like EventCurrencyBalance, this looks only at the first active template, and it reads
		/// the counters under achievement names made by putting Bought, Spent and Earned before
		/// that template's resource type.
		/// </summary>
		public static void AddUserEventProperties(Dictionary<string, object> properties)
		{
			if (UserEventManager.instance.initialized)
			{
				List<UserEventTemplateConfig> activeConfigs = UserEventHelper.instance.GetActiveTemplateConfigs();

				if (activeConfigs != null && activeConfigs.Count > 0)
				{
					UserEventTemplateConfig eventTemplateConfig = activeConfigs[0];

					if (eventTemplateConfig != null && !string.IsNullOrEmpty(eventTemplateConfig.resourceType))
					{
						properties["event_currency_type"] = eventTemplateConfig.resourceType;
						properties["event_currency_balance"] = ResourceHelper.instance.GetAmount(eventTemplateConfig.resourceType);
						properties["event_currency_bought"] = GetAchievementCount("Bought" + eventTemplateConfig.resourceType);
						properties["event_currency_spent"] = GetAchievementCount("Spent" + eventTemplateConfig.resourceType);
						properties["event_currency_earned"] = GetAchievementCount("Earned" + eventTemplateConfig.resourceType);
					}
				}
			}
		}

		public static void AddUserTournamentProperties(Dictionary<string, object> properties)
		{
			if (UserTournamentManager.instance.initialized)
			{
				properties["current_tourney_points"] = UserTournamentHelper.instance.GetCurrentUserTournamentPoints();
				properties["current_tourney_rank"] = UserTournamentHelper.instance.GetCurrentUserTournamentRank();
				properties["current_tourney_guild_points"] = UserTournamentHelper.instance.GetCurrentGuildTournamentPoints();
				properties["current_tourney_guild_rank"] = UserTournamentHelper.instance.GetCurrentGuildTournamentRank();
			}
		}

		/// <summary>
		/// Guarded by AchievementManager's initialization, so the VIP keys are absent until
		/// achievements are loaded.
		/// </summary>
		public static void AddVIPProperties(Dictionary<string, object> properties)
		{
			if (AchievementManager.instance.initialized)
			{
				properties["vip_tier"] = VIPHelper.instance.GetCurrentTier();
				properties["vip_active"] = VIPHelper.instance.IsActive();
			}
		}

		/// <summary>
		/// When UserManager is not initialized and nothing has been persisted, the result holds
		/// only device_quality.
		/// </summary>
		public static Dictionary<string, object> Aggregate()
		{
			Dictionary<string, object> userProperties = new Dictionary<string, object>();

			if (UserManager.instance.initialized)
			{
				// This literal replaces the empty dictionary, so the live path starts from exactly
				// these keys before the Add* methods extend it.
				userProperties = new Dictionary<string, object>
				{
					{ "hard_currency_balance", HardCurrencyBalance() },
					{ "hard_currency_bought", HardCurrencyBought() },
					{ "hard_currency_spent", HardCurrencySpent() },
					{ "hard_currency_earned", HardCurrencyEarned() },
					{ "soft_currency_balance", SoftCurrencyBalance() },
					{ "soft_currency_bought", SoftCurrencyBought() },
					{ "soft_currency_spent", SoftCurrencySpent() },
					{ "soft_currency_earned", SoftCurrencyEarned() },
					{ "soft_currency_2_balance", SoftCurrencyWoodBalance() },
					{ "soft_currency_2_bought", SoftCurrencyWoodBought() },
					{ "soft_currency_2_spent", SoftCurrencyWoodSpent() },
					{ "soft_currency_2_earned", SoftCurrencyWoodEarned() },
					{ "soft_currency_3_balance", SoftCurrencyStoneBalance() },
					{ "soft_currency_3_bought", SoftCurrencyStoneBought() },
					{ "soft_currency_3_spent", SoftCurrencyStoneSpent() },
					{ "soft_currency_3_earned", SoftCurrencyStoneEarned() },
					{ "soft_currency_4_balance", SoftCurrencyEssenceBalance() },
					{ "soft_currency_4_bought", SoftCurrencyEssenceBought() },
					{ "soft_currency_4_spent", SoftCurrencyEssenceSpent() },
					{ "soft_currency_4_earned", SoftCurrencyEssenceEarned() },
					{ "soft_currency_5_balance", SoftCurrencyShardsBalance() },
					{ "soft_currency_5_bought", SoftCurrencyShardsBought() },
					{ "soft_currency_5_spent", SoftCurrencyShardsSpent() },
					{ "soft_currency_5_earned", SoftCurrencyShardsEarned() },
					{ "soft_currency_6_balance", SoftCurrencyRaidTicketsBalance() },
					{ "soft_currency_6_spent", SoftCurrencyRaidTicketsSpent() },
					{ "soft_currency_6_earned", SoftCurrencyRaidTicketsEarned() },
					{ "current_pve_energy", PVEEnergyBalance() },
					{ "current_pvp_energy", PVPEnergyBalance() },
					{ "max_pvp_energy", MaxPVPEnergy() },
					{ "max_pve_energy", MaxPVEEnergy() },
					{ "num_pve_played", NumPvePlayed() },
					{ "num_pvp_played", NumPvpPlayed() },
					{ "num_pve_won", NumPveWon() },
					{ "num_pvp_won", NumPvpWon() },
					{ "current_pvp_tier", CurrentPVPTier() },
					{ "max_pvp_tier", MaxPVPTier() },
					{ "num_heroes", NumHeroes() },
					{ "hero_slots_unlocked", NumSlotsUnlocked() },
					{ "player_level", PlayerLevel() },
					{ "tutorial_completed", TutorialCompleted() },
					{ "server_player_id", ServerPlayerId() },
					{ "filter_type", FilterType() },
					{ "total_spent_in_usd", TotalSpentInUsd() },
					{ "num_purchases", NumPurchases() },
					{ "pur_tier", PurTier() },
					{ "game_username", GameUsername() },
					{ "gamecenter_id", GameCenterId() },
					{ "gamecenter_alias", GameCenterAlias() },
					{ "imei", IMEI() },
					{ "server_version", ServerVersion() },
					{ "first_server_version", FirstServerVersion() },
					{ "local_notifs_enabled", NotificationManager.instance.AreLocalNotificationsEnabled() },
					{ "guild_id", GuildId() }
				};

				// These run after the literal so they can add to it; keys they skip stay absent
				// and are not set to defaults.
				AddSpecialEventProperties(userProperties);
				AddUserCampaignProperties(userProperties);
				AddUserEventProperties(userProperties);
				AddUserTournamentProperties(userProperties);
				AddVIPProperties(userProperties);
			}
			else
			{
				// Restores the last persisted snapshot; values come back as Json.NET's
				// deserialized types (for example long instead of int), not the original typed
				// values.
				string jsonString = PlayerPrefs.GetString("commonProps");

				if(!string.IsNullOrEmpty(jsonString))
				{
					userProperties = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
				}
			}

			// Computed fresh on both paths, overwriting any persisted value, because it comes from
			// the device's quality configuration and not from user data.
			userProperties["device_quality"] = DeviceQualityLevel();

			return userProperties;
		}

		/// <summary>
		/// Saves whatever Aggregate returns; called while UserManager is uninitialized, it re-saves
		/// the stored snapshot with a fresh device_quality.
		/// </summary>
		public static void PersistAggregateProps()
		{
			Dictionary<string, object> aggregateProps = Aggregate();

			PlayerPrefs.SetString("commonProps", JsonConvert.SerializeObject(aggregateProps));
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Returns 0 without querying until AchievementManager is initialized, which is why every
		/// counter reads 0 early on.
		/// </summary>
		public static int GetAchievementCount(string achievement)
		{
			int achievementCount = 0;

			if (AchievementManager.instance.initialized)
			{
				achievementCount = AchievementManager.instance.GetAchievementCountByName(achievement);
			}

			return achievementCount;
		}
	}

}
