/*
 * Keeps the client's guild boss state and makes its server calls. It polls the server for level
 * and loot battle data and keeps level entries keyed by level name and loot entries keyed by
 * battle id. It also starts a level's battle and claims loot through a reward reveal dialog. Each
 * request goes through TransactionManager with a result handler in this class. A guard field
 * (pollPending, levelKickingOff, pendingLootClaim) is set before queuing and cleared in the
 * handler, so only one request of each kind is in flight. Settings come from the boss section of
 * the guilds config, and ResetGuildBossProgress drops cached data so the next poll result rebuilds
 * the level entries.
 */
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using UnityEngine;

namespace Jallatro.Helpers
{
	/// <summary>
	/// All cached battle state lives on the single eagerly created instance below.
	/// </summary>
	public class GuildBossHelper
	{
		// **************************************************************************** 
		// *** Singleton Instance
		// **************************************************************************** 
		private static readonly GuildBossHelper m_instance = new GuildBossHelper();
		public static GuildBossHelper instance { get { return m_instance; } }
		
		// **************************************************************************** 
		// *** Member variables
		// **************************************************************************** 		
		public delegate void OnKickoffSuccess(GuildBossLevelEntry entry);

		// key = level name
		public Dictionary<string, GuildBossLevelEntry> guildBossLevels { get; private set; }
		/// <summary>
		/// Set from the start of KickoffGuildBossBattle until its result handler runs. While it is
		/// non-null, a second kickoff is refused.
		/// </summary>
		public GuildBossLevelEntry levelKickingOff { get; private set; }
		/// <summary>
		/// Stored with levelKickingOff so the result handler can report that same entry back, then
		/// cleared with it.
		/// </summary>
		public OnKickoffSuccess onKickoffSuccessCallback { get; private set; }

		// key = battle id
		public Dictionary<string, GuildBossLootEntry> guildBossLoot { get; private set; }
		/// <summary>
		/// Set from the start of ClaimGuildBossLoot until its result handler runs. While it is
		/// non-null, further claims are refused.
		/// </summary>
		public GuildBossLootEntry pendingLootClaim { get; private set; }

		/// <summary>
		/// Optional. When set, ClaimGuildBossLoot disables it and the claim result re-enables it.
		/// </summary>
		public GuildBossLootDialog activeLootDialog;
		/// <summary>
		/// Optional. When set, it is re-enabled after every poll result.
		/// </summary>
		public GuildBossMenuDialog activeMenuDialog;

		/// <summary>
		/// Holds the reveal dialog from the moment ClaimGuildBossLoot stacks it until the claim
		/// result fills it. The result handler then clears it.
		/// </summary>
		public RevealFlowStartDialog revealFlowDialog { get; private set; }

		/// <summary>
		/// Never set in this class, only cleared by ResetGuildBossProgress. IsGuildBossMode
		/// requires it to be non-null.
		/// </summary>
		public GuildBossLevelEntry levelInProgress;
		
		/// <summary>
		/// Server time of the last poll result. It is 0 before the first result and after a reset,
		/// and the poll throttle counts from it.
		/// </summary>
		public int lastPollTimestamp { get; private set; }
		public bool pollPending { get; private set; }

		// **************************************************************************** 
		// *** Private methods
		// **************************************************************************** 
		private GuildBossConfig GetConfig()
		{
			// Null when the guilds config is unavailable. Every caller treats null as missing
			// config and falls back to a default.
			GuildBossConfig config = null;
			GuildsConfig guildsConfig = GuildHelper.instance.GetConfig();
			if (guildsConfig != null)
			{
				config = guildsConfig.boss;
			}

			return config;
		}

		private GuildBossLevelConfig GetLevelConfig(string levelName)
		{
			GuildBossLevelConfig config = null;
			// Each level has its own config, looked up by level name in the "guild_boss_levels"
			// set. Callers skip levels whose config comes back null.
			config = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<GuildBossLevelConfig>("guild_boss_levels", levelName);
			return config;
		}
		
		public bool IsEnabled()
		{
			bool enabled = false;
			GuildBossConfig config = GetConfig();
			if (config != null)
			{
				// The feature is on only when a boss config exists and its prerequisites pass. A
				// missing config reads as disabled.
				enabled = PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs, null);
			}
			
			return enabled;
		}

		public void ResetGuildBossProgress()
		{
			// Zeroing the timestamp lifts the poll throttle, and nulling the level map makes the
			// next poll result build entries through CreateLevelEntries instead of updating them.
			// pollPending and the kickoff and claim guards are left untouched.
			lastPollTimestamp = 0;
			guildBossLevels = null;
			levelInProgress = null;
			guildBossLoot = null;
		}

		// **************************************************************************** 
		// *** Levels Methods
		// **************************************************************************** 
		private void CreateLevelEntries(List<GuildBossBattleModel> models)
		{
			// Builds one entry per name in the configured default level list. Each entry gets the
			// polled model with the same name, or null when the server sent none, and models for
			// levels outside that list are dropped. Names in the list must be distinct, since
			// Dictionary.Add throws on a repeated key.
			guildBossLevels = new Dictionary<string, GuildBossLevelEntry>();
			List<string> defaultLevels = GetDefaultLevels();
			if (defaultLevels != null)
			{
				foreach(string levelName in defaultLevels)
				{
					GuildBossLevelConfig levelConfig = GetLevelConfig(levelName);
					// A level whose config cannot be loaded gets no entry at all.
					if (levelConfig == null)
					{
						_warn("CreateLevelEntries: unable to load config for guild boss level " + levelName);
						continue;
					}

					GuildBossBattleModel model = null;
					// Linear search, where the first model with a matching name wins.
					foreach(GuildBossBattleModel m in models)
					{
						if (m.name == levelName)
						{
							model = m;
							break;
						}
					}

					GuildBossLevelEntry entry = new GuildBossLevelEntry(levelName, levelConfig, model);
					guildBossLevels.Add(levelName, entry);
				}
			}
		}
		
		private void UpdateLevelEntries(List<GuildBossBattleModel> models)
		{
			// Only existing entries are touched. Models for unknown levels are ignored, so no
			// entries are added after the first build.
			if (guildBossLevels == null)
			{
				_warn("UpdateLevelEntries: guild boss levels is null.");
				return;
			}

			foreach(GuildBossBattleModel model in models)
			{
				GuildBossLevelEntry entry = GetLevelEntry(model.name);
				if (entry != null)
				{
					entry.UpdateModel(model);
				}
			}
		}
		
		public GuildBossLevelEntry GetLevelEntry(string levelName)
		{
			GuildBossLevelEntry entry = null;
			// Returns null for unknown names and before the first poll result.
			if (guildBossLevels != null && guildBossLevels.ContainsKey(levelName))
			{
				entry = guildBossLevels[levelName];
			}

			return entry;
		}
		
		// **************************************************************************** 
		// *** Loot Methods
		// **************************************************************************** 
		public void CreateOrUpdateLootEntries(List<GuildBossBattleModel> models)
		{
			// Unlike level entries, loot entries accumulate. Each model updates the entry found by
			// its objectId, or a new entry is created and stored under its battleId. Nothing is
			// removed except by ResetGuildBossProgress.
			if (guildBossLoot == null)
			{
				guildBossLoot = new Dictionary<string, GuildBossLootEntry>();
			}

			foreach(GuildBossBattleModel model in models)
			{
				GuildBossLootEntry entry = GetLootEntry(model.objectId);
				if (entry != null)
				{
					// Update
					entry.UpdateModel(model);
				}
				else
				{
					GuildBossLevelConfig levelConfig = GetLevelConfig(model.name);
					// A new loot model whose level has no config is logged and skipped.
					if (levelConfig == null)
					{
						_warn("CreateOrUpdateLootEntries: unable to load config guild boss level " + model.name);
						continue;
					}
					
					entry = new GuildBossLootEntry(model.name, levelConfig, model);
					guildBossLoot.Add(entry.battleId, entry);
				}
			}
		}
		
		public GuildBossLootEntry GetLootEntry(string battleId)
		{
			GuildBossLootEntry entry = null;
			if (guildBossLoot != null && guildBossLoot.ContainsKey(battleId))
			{
				entry = guildBossLoot[battleId];
			}

			return entry;
		}

		public bool HasUnclaimedLoot()
		{
			if (guildBossLoot != null)
			{
				foreach(GuildBossLootEntry entry in guildBossLoot.Values)
				{
					// Returns true at the first entry with positive time left. A null map, an
					// empty map or a map of entries with no time left all give false.
					if (entry.GetTimeLeftToClaimLoot() > 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool IsFirstClaim(string levelName)
		{
			// Defaults to true, so missing metadata or a missing claimed list counts as a first
			// claim.
			bool firstClaim = true;
			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null && metadata.claimedGuildBossLevels != null)
			{
				if (metadata.claimedGuildBossLevels.Contains(levelName))
				{
					firstClaim = false;
				}
			}
			
			return firstClaim;
		}
		
		private void MarkClaimed(string levelName)
		{
			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				// A null list is replaced here and written back below; without that assignment the
				// new list would be lost. Nothing changes when metadata is missing.
				List<string> claimed = metadata.claimedGuildBossLevels;
				if (claimed == null)
				{
					claimed = new List<string>();
				}
				
				if (claimed.Contains(levelName) == false)
				{
					claimed.Add(levelName);
				}
				
				metadata.claimedGuildBossLevels = claimed;
			}
		}
		
		// **************************************************************************** 
		// *** Timer Methods
		// **************************************************************************** 
		public List<string> GetDefaultLevels()
		{
			// Null when config is missing. CreateLevelEntries then leaves the level map empty.
			List<string> defaultLevels = null;
			GuildBossConfig config = GetConfig();
			if (config == null)
			{
				_warn("GetLevelCount: guild config is null.");
			}
			else
			{
				defaultLevels = config.defaultLevels;
			}
			
			return defaultLevels;
		}
		
		public int GetMaxDailyBattles()
		{
			// 0 when config is missing.
			int maxDailyBattles = 0;
			GuildBossConfig config = GetConfig();
			if (config == null)
			{
				_warn("GetMaxDailyBattles: guild config is null.");
			}
			else
			{
				maxDailyBattles = config.maxDailyBattles;
			}

			return maxDailyBattles;
		}

		public int GetDailyBattlesResetTime()
		{
			// int.MaxValue when config is missing. Otherwise TimeHelper turns the configured daily
			// reset value into a timestamp.
			int dailyBattlesResetTime = int.MaxValue;
			GuildBossConfig config = GetConfig();
			if (config == null)
			{
				_warn("GetDailyBattlesResetTime: guild config is null.");
			}
			else
			{
				dailyBattlesResetTime = TimeHelper.instance.GetDailyExpirationTime(config.dailyBattlesResetTime);
			}

			return dailyBattlesResetTime;
		}

		public int GetLootQueryExpiration()
		{
			// int.MaxValue when config is missing. Otherwise the configured value is returned
			// unchanged.
			int lootQueryExpiration = int.MaxValue;
			GuildBossConfig config = GetConfig();
			if (config == null)
			{
				_warn("GetLootQueryExpiration: guild config is null.");
			}
			else
			{
				lootQueryExpiration = config.lootQueryExpiration;
			}

			return lootQueryExpiration;
		}

		public int GetTimeLeftToNextAvailablePoll()
		{
			// With no config this returns int.MaxValue, which is positive. Non-forced polls
			// therefore always stop at the throttle check in PollGuildBossBattles.
			int timeLeftToNextAvailablePoll = int.MaxValue;
			GuildBossConfig config = GetConfig();
			if (config == null)
			{
				_warn("GetNextAvailablePollTimestamp: guild config is null.");
			}
			else
			{
				// Example: lastPollTimestamp 1000 and minPollInterval 60 give 1060 as the next
				// allowed poll time. After a reset lastPollTimestamp is 0, so the target is just
				// minPollInterval.
				int nextAvailablePollTime = lastPollTimestamp + config.minPollInterval;
				timeLeftToNextAvailablePoll = TimeHelper.instance.GetTimeRemainingUntilEvent(nextAvailablePollTime);
			}

			return timeLeftToNextAvailablePoll;
		}

		public int GetTimeLeftToDailyBattlesReset()
		{
			int dailyBattlesResetTime = GetDailyBattlesResetTime();
			return TimeHelper.instance.GetTimeRemainingUntilEvent(dailyBattlesResetTime);
		}

		public bool IsGuildBossMode()
		{
			// True only while a level is recorded as in progress and the current battle manifest
			// is flagged as a guild boss battle. Neither condition is enough alone.
			if (levelInProgress != null && MonoBehaviourSingleton<UserManager>.instance.battleManifest != null && MonoBehaviourSingleton<UserManager>.instance.battleManifest.isGuildBossBattle)
			{
				return true;
			}

			return false;
		}
		
		// **************************************************************************** 
		// *** Methods
		// **************************************************************************** 
		public void PollGuildBossBattles(bool forcePoll)
		{
			// A forced poll skips only the interval throttle. The initialization, enabled and
			// pending checks below still apply.
			if (forcePoll == false)
			{
				int timeLeft = GetTimeLeftToNextAvailablePoll();
				if (timeLeft > 0)
				{
					_debug("Please wait " + timeLeft + " seconds to trigger next poll.");
					return;
				}
			}
			
			if (MonoBehaviourSingleton<GuildManager>.instance.initialized == false)
			{
				_warn("PollGuildBossBattles: GuildManager is not initialized.");
				return;
			}

			if (IsEnabled() == false)
			{
				_warn("PollGuildBossBattles: Guild boss battles are disabled.");
				return;
			}

			if (pollPending == true)
			{
				_warn("PollGuildBossBattles: another poll is pending.");
				return;
			}
			
			// Set before queuing, so a second call made before the result arrives is refused. The
			// result handler clears it.
			pollPending = true;
			_debug("Polling guild boss battles...");
			
			Transaction t = new Jallatro.Data.Transactions.Transaction("PollGuildBossBattles", null, OnPollGuildBossBattlesTransactionResult);
			MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(t);
		}
		
		public void OnPollGuildBossBattlesTransactionResult(TransactionResult result)
		{
			// lastPollTimestamp is updated even when data is null. Any response, with or without
			// data, starts a new throttle interval.
			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null)
			{
				if (data.ContainsKey("guildBossBattles"))
				{
					List<GuildBossBattleModel> levels = new List<GuildBossBattleModel>();
					List<object> guildBossBattles = data["guildBossBattles"] as List<object>;
					if (guildBossBattles != null)
					{
						// Every element must be a ParseObject, because the foreach cast throws on
						// anything else.
						foreach(Parse.ParseObject levelModel in guildBossBattles)
						{
							GuildBossBattleModel battleModel = new GuildBossBattleModel(levelModel);
							levels.Add(battleModel);
						}
					}

					// The first result carrying a levels key builds the entries; later ones only
					// update them.
					if (guildBossLevels == null)
					{
						CreateLevelEntries(levels);
					}
					else
					{
						UpdateLevelEntries(levels);
					}
				}
				
				if (data.ContainsKey("guildBossLoot"))
				{
					List<GuildBossBattleModel> loots = new List<GuildBossBattleModel>();
					List<object> guildBossLoot = data["guildBossLoot"] as List<object>;
					if (guildBossLoot != null)
					{
						foreach (Parse.ParseObject lootModel in guildBossLoot)
						{
							GuildBossBattleModel battleModel = new GuildBossBattleModel(lootModel);
							loots.Add(battleModel);
						}
					}
					
					// Loot is merged into the existing entries rather than replacing them.
					CreateOrUpdateLootEntries(loots);
				}
				
				if (data.ContainsKey("completedGuildBossLevels"))
				{
					List<object> completedLevels = data["completedGuildBossLevels"] as List<object>;
					// GuildHelper passes these to the loaded guild model and ignores them when no
					// guild is loaded.
					GuildHelper.instance.UpdateCompletedGuildBossLevels(completedLevels);
				}
			}
			
			lastPollTimestamp = TimeHelper.instance.serverTime;
			
			// pollPending is false here when this handler runs without a preceding
			// PollGuildBossBattles call, which takes the second branch.
			if (pollPending == true)
			{
				pollPending = false;
				_debug("Poll complete.");
			}
			else
			{
				_debug("Guild boss data initialized.");
			}
			
			if (activeMenuDialog != null)
			{
				// Re-enabled after every result, whether or not data arrived.
				activeMenuDialog.ReenableDialog();
			}
		}
		
		public void KickoffGuildBossBattle(GuildBossLevelEntry entry, OnKickoffSuccess callback)
		{
			// Only one kickoff runs at a time. The entry and callback are stored so the result
			// handler can update that entry and report back.
			if(levelKickingOff != null)
			{
				_warn("KickoffGuildBossBattle: already kicking off another level.");
				return;
			}
			
			levelKickingOff = entry;
			onKickoffSuccessCallback = callback;
			
			Dictionary<string, object> parameters = new Dictionary<string, object>
			{
				{"levelName", levelKickingOff.levelName}
			};
			
			// Sent with the encrypt flag set, unlike the poll and claim requests.
			Transaction t = new Jallatro.Data.Transactions.Transaction("KickoffGuildBossBattle", parameters, OnKickoffGuildBossBattleTransactionResult) {encrypt = true};
			MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(t);
		}
		
		private void OnKickoffGuildBossBattleTransactionResult(TransactionResult result)
		{
			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			// The entry's model is updated only when the response carries guildBossBattle. The
			// callback runs whenever one was given, and then both fields are cleared so the next
			// kickoff can proceed.
			if (data != null && data.ContainsKey("guildBossBattle"))
			{
				Parse.ParseObject levelModel = data["guildBossBattle"] as Parse.ParseObject;
				GuildBossBattleModel battleModel = new GuildBossBattleModel(levelModel);
				levelKickingOff.UpdateModel(battleModel);
			}
			
			if(onKickoffSuccessCallback != null)
			{
				onKickoffSuccessCallback(levelKickingOff);
			}
			
			levelKickingOff = null;
			onKickoffSuccessCallback = null;
		}
		
		public void ClaimGuildBossLoot(GuildBossLootEntry entry)
		{
			if(pendingLootClaim != null)
			{
				_warn("ClaimGuildBossLoot: another claim is in progress.");
				return;
			}

			// Only a negative time left is rejected, so an entry at exactly 0 still proceeds.
			if (entry.GetTimeLeftToClaimLoot() < 0)
			{
				_warn("ClaimGuildBossLoot: loot is expired.");
				return;
			}

			// Set before any other step. From here until the result handler clears it, further
			// claims are refused.
			pendingLootClaim = entry;
			
			if(activeLootDialog != null)
			{
				activeLootDialog.DisableDialog();
			}
			
			GuildBossRewardsConfig rewards = null;
			// First-claim rewards apply once per level name. The level is recorded in user
			// metadata right away, so a later claim of the same level uses repeatRewards.
			if (IsFirstClaim(entry.levelName))
			{
				rewards = entry.firstRewards;
				MarkClaimed(entry.levelName);
			}
			else
			{
				rewards = entry.repeatRewards;
			}

			// The reveal dialog is stacked now and filled when the server result arrives.
			revealFlowDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);
			revealFlowDialog.RegisterTracking("Guild Conquest Reward", entry.levelName, string.Empty);

			// Resources from the chosen rewards are added on the client before the request is
			// sent. The returned amounts feed both the achievement counter and the analytics
			// event.
			Dictionary<string, int> loot = ResourceHelper.instance.AddAmounts(rewards.resources, true, true);
			MonoBehaviourSingleton<AchievementManager>.instance.IncrementEconomyAchievement("Earned", loot);
			AnalyticsHelper.TrackEconomyEvent("Guild Conquest Reward", "Guild Conquest Loot Dialog", "Claim " + entry.levelName, loot, false);

			Dictionary<string, object> parameters = new Dictionary<string, object>
			{
				{"battleId", entry.battleId}
			};
			
			Transaction t = new Jallatro.Data.Transactions.Transaction("ClaimGuildBossLoot", parameters, OnClaimGuildBossLootTransactionResult) {metadataValidationType = Jallatro.Data.Transactions.Transaction.MetadataValidationType.AfterSuccess};
			MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(t);
			
			_debug("claiming loot for battleId " + entry.battleId + "...");
		}
		
		private void OnClaimGuildBossLootTransactionResult(TransactionResult result)
		{
			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null)
			{
				// The returned loot battle is merged back into its loot entry.
				if (data.ContainsKey("guildBossLoot"))
				{
					Parse.ParseObject lootModel = data["guildBossLoot"] as Parse.ParseObject;
					GuildBossBattleModel battleModel = new GuildBossBattleModel(lootModel);
					CreateOrUpdateLootEntries(new List<GuildBossBattleModel>() {battleModel});
				}
				
				List<LootModel> allLoots = new List<LootModel>();
				
				// Entries under items are only collected for display here. Entries under loot are
				// both applied through LootHelper.ApplyLoots and displayed.
				if (data.ContainsKey("items"))
				{
					List<LootModel> loots = LootHelper.instance.ProcessParseLootItems(data["items"] as List<object>);
					if (loots != null && loots.Count > 0)
					{
						allLoots.AddRange(loots);
					}
				}

				if (data.ContainsKey("loot"))
				{
					List<object> loot = data["loot"] as List<object>;
					List<LootModel> itemLoots = new List<LootModel>();
					// The loot key must hold a list. Non-dictionary elements and entries that fail
					// conversion are skipped.
					foreach (object obj in loot)
					{
						if (obj is Dictionary<string, object>)
						{
							LootModel model = Jallatro.Utils.LootUtil.ConvertLoot(obj as Dictionary<string, object>);
							if (model != null)
							{
								itemLoots.Add(model);
							}
						}
					}
					
					if (itemLoots.Count > 0)
					{
						LootHelper.instance.ApplyLoots(itemLoots, true);
						allLoots.AddRange(itemLoots);
					}
				}
				
				// Populated only when data is present. In both cases the dialog reference is
				// released below.
				revealFlowDialog.Populate(allLoots);
			}

			if(activeLootDialog != null)
			{
				activeLootDialog.ReenableDialog();
			}
			
			// Clearing the guard last means the next claim can start only after the loot dialog
			// has been re-enabled.
			pendingLootClaim = null;
			revealFlowDialog = null;
			
			_debug("loot claimed.");
		}

		public bool ShouldShowYellowDot()
		{
			// The yellow dot needs guild data loaded, the feature enabled and the guild boss
			// contextual FTUE not yet done.
			return MonoBehaviourSingleton<GuildManager>.instance.initialized && IsEnabled() && !MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("ContextualFTUEGuildBossDone");
		}

		public bool ShouldShowRedDot()
		{
			// The red dot needs guild data loaded, the feature enabled and at least one loot entry
			// with time left to claim.
			return MonoBehaviourSingleton<GuildManager>.instance.initialized && IsEnabled() && HasUnclaimedLoot();
		}
		
		// **************************************************************************** 
		// *** Logging Methods
		// **************************************************************************** 
		private static void _debug(string message)
		{
		}

		private static void _warn(string message)
		{
			// Warnings go to the Unity console with a class prefix.
			Debug.LogWarning("GuildBossHelper WARN: " + message);
		}
	}
}
