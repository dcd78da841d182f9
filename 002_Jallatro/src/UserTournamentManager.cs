/*
 * Tracks the player's current tournament and its leaderboards through server transactions and
 * shows it to the player through idle-action dialogs. Initialize fetches the current tournament
 * when PVP is unlocked. Update then watches its expiry and queues an expired-tournament action
 * once, and ClaimUserTournamentRewards applies the rewards and reloads the next tournament from
 * the same response. Rank and leaderboard requests share one pattern: a pending flag merges
 * concurrent calls, a timestamp throttles refreshes, and results are cached in properties that
 * callers read once their callback is invoked with null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Jallatro;
using Jallatro.Data;
using Jallatro.Data.Idle;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;

public class UserTournamentManager : MonoBehaviourSingleton<UserTournamentManager>
{
	/// <summary>
	/// Set true once the first tournament fetch has answered, or straight away when PVP is locked;
	/// until then rank and leaderboard requests only log a warning.
	/// </summary>
	public bool initialized { get; private set; }
	/// <summary>
	/// Only this class can set it and nothing sets it back to false, so once a response carries the
	/// disabled warning, every later response is skipped for the life of the object.
	/// </summary>
	public bool disabled { get; private set; }
	public UserTournamentModel currentTournament { get; private set; }
	/// <summary>
	/// Server time of the current tournament's end, read from the "expires" field; 0 when a
	/// response lacks that field.
	/// </summary>
	public int expires { get; private set; }

	public UserTournamentModel expiredTournament { get; private set; }
	public List<LootModel> expiredTournamentLoots { get; private set; }
	/// <summary>
	/// Keeps Update from queuing the expired-tournament idle action every frame; only
	/// ClaimUserTournamentRewards clears it.
	/// </summary>
	public bool isExpiredIdleActionQueued { get; private set; }
	public bool isClaimPending { get; private set; }

	public bool getRankPending { get; private set; }
	/// <summary>
	/// Server time of the last rank response, passed to CanRefresh to throttle new requests.
	/// </summary>
	public int getRankTimestamp { get; private set; }
	public Transaction.TransactionResultDelegate getRankCallback { get; private set; }
	public int userRank { get; private set; }
	public int guildPoints { get; private set; }
	public int guildRank { get; private set; }

	public bool getUserLeaderboardPending { get; private set; }
	public int getUserLeaderboardTimestamp { get; private set; }
	public Transaction.TransactionResultDelegate getUserLeaderboardCallback { get; private set; }
	public List<LeaderboardInfoModel> userLeaderboard { get; private set; }
	public LeaderboardInfoModel userLeaderboardModel { get; private set; }

	public bool getGuildLeaderboardPending { get; private set; }
	public int getGuildLeaderboardTimestamp { get; private set; }
	public Transaction.TransactionResultDelegate getGuildLeaderboardCallback { get; private set; }
	public List<LeaderboardInfoModel> guildLeaderboard { get; private set; }
	public LeaderboardInfoModel guildLeaderboardModel { get; private set; }

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		// The expiry check runs every frame but stops once the action is queued or a claim is
		// running, so the action is queued once per tournament end.
		if (initialized && currentTournament != null && !isExpiredIdleActionQueued && !isClaimPending)
		{
			int timeRemaining = TimeHelper.instance.GetTimeRemainingUntilEvent(expires);
			if (timeRemaining <= 0)
			{
				QueueUserTournamentExpiredIdleAction();
			}
		}
	}

	public void Initialize(bool ignoreQueue = false)
	{
		// Reset clears initialized first, so rank and leaderboard calls made while the new fetch
		// is in flight are refused.
		Reset();
		
		if (PVPHelper.instance.IsPVPUnlocked())
		{
			GetUserTournamentData(ignoreQueue);
		}
		else
		{
			// With PVP locked no request is sent and currentTournament stays null, so the manager
			// counts as initialized but has no active tournament.
			initialized = true;
		}
	}

	public void Reset()
	{
		initialized = false;
		currentTournament = null;
	}

	void CheckTransactionResultForDisabledWarning(TransactionResult result)
	{
		if (result.isWarning && result.warningType == TransactionWarning.UserTournamentDisabled)
		{
			disabled = true;
		}
	}

	void QueueUserTournamentExpiredIdleAction()
	{
		if (!isExpiredIdleActionQueued)
		{
			isExpiredIdleActionQueued = true;

			IdleAction action = new DisplayUserTournamentExpiredIdleAction();
			action.priority = IdleActionManager.instance.GetActionPriority<DisplayUserTournamentExpiredIdleAction>();
			IdleActionManager.instance.QueueAction(action, false);
		}
	}

	void ProcessCurrentTournamentData(TransactionResult result)
	{
		// When the data is a dictionary, both fields are reset before reading, so a response
		// without "currentTournament" clears the tournament and one without "expires" leaves
		// expires at 0. Data of any other shape changes nothing.
		Dictionary<string, object> returnModel = result.data as Dictionary<string, object>;
		if (returnModel != null)
		{
			currentTournament = null;
			if (returnModel.ContainsKey("currentTournament"))
			{
				ParseObject tournamentModel = returnModel["currentTournament"] as ParseObject;
				if (tournamentModel != null)
				{
					currentTournament = new UserTournamentModel(tournamentModel);
				}
			}

			expires = 0;
			if (returnModel.ContainsKey("expires"))
			{
				expires = System.Convert.ToInt32(returnModel["expires"]);
			}

			// Runs after the fields are set, because the welcome check needs the new
			// currentTournament and expires.
			QueueDisplayWelcomeDialogIdleAction();
			if (HUDManager.instance != null && HUDManager.instance.featureButtonsPanel != null)
			{
				HUDManager.instance.featureButtonsPanel.RefreshUserTournamentButton();
			}
		}
	}

	void GetUserTournamentData(bool ignoreQueue = false)
	{
		Transaction transaction = new Transaction("GetUserTournamentData", OnGetUserTournamentData);
		// This fetch is marked to ignore errors, and ignoreQueue comes straight from Initialize.
		transaction.ignoreErrors = true;
		transaction.ignoreQueue = ignoreQueue;
		TransactionManager.instance.AddTransaction(transaction);
	}

	void OnGetUserTournamentData(TransactionResult result)
	{
		// Set before processing because QueueDisplayWelcomeDialogIdleAction, reached through
		// ProcessCurrentTournamentData, requires initialized to be true.
		initialized = true;

		CheckTransactionResultForDisabledWarning(result);

		if (!disabled)
		{
			ProcessCurrentTournamentData(result);
		}
	}

	/// <summary>
	/// If a request is already pending, only the callback is replaced, so just the latest caller is
	/// notified. If CanRefresh rejects the last timestamp, the callback runs at once with null and
	/// the cached userRank, guildPoints and guildRank stay as they are.
	/// </summary>
	public void GetUserTournamentRank(Transaction.TransactionResultDelegate callback = null)
	{
		if (initialized && currentTournament != null)
		{
			if (getRankPending)
			{
				getRankCallback = callback;
			}
			else if (UserTournamentHelper.instance.CanRefresh(getRankTimestamp))
			{
				getRankPending = true;
				getRankCallback = callback;
				Dictionary<string, object> data = new Dictionary<string, object>()
				{
					{ "timestamp", currentTournament.timestamp },
				};
				TransactionManager.instance.AddTransaction(new Transaction("GetUserTournamentRank", data, OnGetUserTournamentRank));
			}
			else if (callback != null)
			{
				callback(null);
			}
		}
		else
		{
			Debug.LogWarning("UserTournament is not active.");
		}
	}

	void OnGetUserTournamentRank(TransactionResult result)
	{
		getRankPending = false;
		// The timestamp is recorded before the disabled check, so the throttle also applies after
		// a disabled response.
		getRankTimestamp = TimeHelper.instance.serverTime;

		CheckTransactionResultForDisabledWarning(result);

		if (!disabled)
		{
			Dictionary<string, object> returnModel = result.data as Dictionary<string, object>;
			if (returnModel != null)
			{
				// A tournament object in the response replaces currentTournament; rank fields
				// missing from the response keep their previous values.
				if (returnModel.ContainsKey("currentTournament"))
				{
					ParseObject tournamentModel = returnModel["currentTournament"] as ParseObject;
					if (tournamentModel != null)
					{
						currentTournament = new UserTournamentModel(tournamentModel);
					}
				}

				if (returnModel.ContainsKey("userRank"))
				{
					userRank = System.Convert.ToInt32(returnModel["userRank"]);
				}
				if (returnModel.ContainsKey("guildPoints"))
				{
					guildPoints = System.Convert.ToInt32(returnModel["guildPoints"]);
				}
				if (returnModel.ContainsKey("guildRank"))
				{
					guildRank = System.Convert.ToInt32(returnModel["guildRank"]);
				}
			}

			if (getRankCallback != null)
			{
				// The callback gets null rather than the result; callers read the updated
				// properties instead.
				getRankCallback(null);
			}
		}
	}
	
	/// <summary>
	/// The expired flag is cleared even when a claim is already pending, but a second call while
	/// pending sends no new request.
	/// </summary>
	public void ClaimUserTournamentRewards(Transaction.TransactionResultDelegate callback = null)
	{
		isExpiredIdleActionQueued = false;

		if (!isClaimPending)
		{
			isClaimPending = true;

			// The previous claim's results are cleared up front, so readers see null instead of
			// old data while the request runs.
			expiredTournament = null;
			expiredTournamentLoots = null;
			
			// The wrapper runs the internal handler first, so the caller's callback sees the
			// updated expiredTournament, loots and current tournament; unlike the rank and
			// leaderboard calls, it receives the real result.
			Transaction.TransactionResultDelegate cb = (TransactionResult result) =>
			{
				OnClaimUserTournamentRewards(result);
				if (callback != null)
				{
					callback(result);
				}
			};

			Transaction transaction = new Transaction("ClaimUserTournamentRewards", cb);
			TransactionManager.instance.AddTransaction(transaction);
		}
	}
	
	void OnClaimUserTournamentRewards(TransactionResult result)
	{
		// Cleared first so the guards in QueueDisplayWelcomeDialogIdleAction, reached through
		// ProcessCurrentTournamentData below, pass again.
		isClaimPending = false;

		CheckTransactionResultForDisabledWarning(result);

		if (!disabled)
		{
			Dictionary<string, object> returnModel = result.data as Dictionary<string, object>;
			if (returnModel != null && returnModel.ContainsKey("expiredTournament"))
			{
				ParseObject expiredTournamentModel = returnModel["expiredTournament"] as ParseObject;
				if (expiredTournamentModel != null)
				{
					expiredTournament = new UserTournamentModel(expiredTournamentModel);
				}

				// Starts as an empty list, so readers get an empty list rather than null when the
				// response has no "items".
				expiredTournamentLoots = new List<LootModel>();
				List<string> excitementNames = new List<string>();
				if (returnModel.ContainsKey("items"))
				{
					expiredTournamentLoots = LootHelper.instance.ProcessParseLootItems(returnModel["items"] as List<object>);
					if (expiredTournamentLoots.Count > 0)
					{
						// Each loot is read as an ItemLootModel to build labels such as "+1 pull
						// Sword", which are joined with commas for the analytics event.
						foreach (ItemLootModel item in expiredTournamentLoots)
						{
							excitementNames.Add("+1 pull " + item.item.name);
						}
					}
				}
				
				Dictionary<string, int> resources = new Dictionary<string, int>();
				if (returnModel.ContainsKey("rewards"))
				{
					IDictionary<string, object> rewards = returnModel["rewards"] as IDictionary<string, object>;
					// The rewards are both counted as resources for analytics and applied to the
					// player as loot.
					resources = RewardHelper.instance.GetResourcesReward(rewards);
					LootHelper.instance.ApplyLoots(Jallatro.Utils.LootUtil.ConvertRewardsToLoot(rewards), true);
				}

				if (expiredTournament != null)
				{
					// The rank values come from earlier rank or leaderboard responses cached in
					// userRank, guildPoints and guildRank, not from this response.
					Dictionary<string, object> parameters = new Dictionary<string, object>()
					{
						{ "tourney_points", expiredTournament.points },
						{ "tourney_rank", userRank },
						{ "tourney_tier", UserTournamentHelper.instance.GetUserTournamentTier(userRank) },
						{ "guild_tourney_points", guildPoints },
						{ "guild_tourney_rank", guildRank },
						{ "guild_tourney_tier", UserTournamentHelper.instance.GetGuildTournamentTier(guildRank) },
					};
					AnalyticsHelper.TrackEconomyEventStart("Tournament Reward", "tourney_" + expiredTournament.timestamp, string.Join(",", excitementNames.ToArray()), parameters, string.Empty);
					AnalyticsHelper.TrackEconomyEventEnd(resources, false);
				}
			}
			
			// The claim response also carries the next tournament, so the current tournament is
			// refreshed from the same result, outside the "expiredTournament" check.
			ProcessCurrentTournamentData(result);
		}
	}

	/// <summary>
	/// Same pending-and-throttle pattern as GetUserTournamentRank, applied to the player
	/// leaderboard.
	/// </summary>
	public void GetUserTournamentLeaderboard(Transaction.TransactionResultDelegate callback = null)
	{
		if (initialized && currentTournament != null)
		{
			if (getUserLeaderboardPending)
			{
				getUserLeaderboardCallback = callback;
			}
			else if (UserTournamentHelper.instance.CanRefresh(getUserLeaderboardTimestamp))
			{
				getUserLeaderboardPending = true;
				getUserLeaderboardCallback = callback;
				Dictionary<string, object> data = new Dictionary<string, object>()
				{
					{ "timestamp", currentTournament.timestamp },
				};
				TransactionManager.instance.AddTransaction(new Transaction("GetUserTournamentLeaderboard", data, OnGetUserTournamentLeaderboard));
			}
			else if (callback != null)
			{
				callback(null);
			}
		}
		else
		{
			Debug.LogWarning("UserTournament is not active.");
		}
	}

	void OnGetUserTournamentLeaderboard(TransactionResult result)
	{
		getUserLeaderboardPending = false;
		getUserLeaderboardTimestamp = TimeHelper.instance.serverTime;

		CheckTransactionResultForDisabledWarning(result);

		if (!disabled)
		{
			Dictionary<string, object> returnModel = result.data as Dictionary<string, object>;
			if (returnModel != null)
			{
				// Rebuilt on every response, so an answer without "users" leaves an empty
				// leaderboard.
				userLeaderboard = new List<LeaderboardInfoModel>();
				if (returnModel.ContainsKey("users"))
				{
					List<object> users = returnModel["users"] as List<object>;
					if (users != null)
					{
						int lastPoints = 0;
						int lastRank = 0;
						string userId = UserManager.instance.currentUser.objectId;
						// Ranks follow competition ranking with ties. For points 500, 500, 300,
						// the first entry gets rank 1; the second reuses lastRank 1 because its
						// points match; the third gets rank 3, since the counter kept advancing.
						int rank = 1;

						foreach (Dictionary<string, object> user in users)
						{
							// Each entry dictionary becomes a UserLeaderboardInfoModel by
							// serializing it to JSON and deserializing it with Json.NET.
							UserLeaderboardInfoModel userModel = (UserLeaderboardInfoModel)Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(user), typeof(UserLeaderboardInfoModel));
							int points = userModel.points;
							// The lastRank > 0 check stops the first entry from matching the
							// initial lastPoints of 0 and taking rank 0.
							int usedRank = (lastRank > 0 && lastPoints == points) ? lastRank : rank;
							bool isUser = userId == userModel.objectId;
							LeaderboardInfoModel userInfo = new LeaderboardInfoModel(usedRank, points, userModel.username, isUser);
							userLeaderboard.Add(userInfo);
							
							if (isUser)
							{
								userRank = usedRank;
							}

							lastPoints = points;
							lastRank = usedRank;
							rank++;
						}
					}
				}

				userLeaderboardModel = null;
				if (returnModel.ContainsKey("userTournament"))
				{
					Dictionary<string, object> user = returnModel["userTournament"] as Dictionary<string, object>;
					if (user != null)
					{
						// When the player's own entry comes back separately, the server's
						// "userRank" overrides the rank found while walking the list.
						userRank = System.Convert.ToInt32(returnModel["userRank"]);

						UserLeaderboardInfoModel userModel = (UserLeaderboardInfoModel)Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(user), typeof(UserLeaderboardInfoModel));
						userLeaderboardModel = new LeaderboardInfoModel(userRank, userModel.points, userModel.username, true);
					}
				}
			}

			if (getUserLeaderboardCallback != null)
			{
				getUserLeaderboardCallback(null);
			}
		}
	}

	/// <summary>
	/// Same pattern again for the guild leaderboard, with guildRank as the rank that gets updated.
	/// </summary>
	public void GetGuildTournamentLeaderboard(Transaction.TransactionResultDelegate callback = null)
	{
		if (initialized && currentTournament != null)
		{
			if (getGuildLeaderboardPending)
			{
				getGuildLeaderboardCallback = callback;
			}
			else if (UserTournamentHelper.instance.CanRefresh(getGuildLeaderboardTimestamp))
			{
				getGuildLeaderboardPending = true;
				getGuildLeaderboardCallback = callback;
				Dictionary<string, object> data = new Dictionary<string, object>()
				{
					{ "timestamp", currentTournament.timestamp },
				};
				TransactionManager.instance.AddTransaction(new Transaction("GetGuildTournamentLeaderboard", data, OnGetGuildTournamentLeaderboard));
			}
			else if (callback != null)
			{
				callback(null);
			}
		}
		else
		{
			Debug.LogWarning("UserTournament is not active.");
		}
	}

	void OnGetGuildTournamentLeaderboard(TransactionResult result)
	{
		getGuildLeaderboardPending = false;
		getGuildLeaderboardTimestamp = TimeHelper.instance.serverTime;

		CheckTransactionResultForDisabledWarning(result);

		if (!disabled)
		{
			Dictionary<string, object> returnModel = result.data as Dictionary<string, object>;
			if (returnModel != null)
			{
				guildLeaderboard = new List<LeaderboardInfoModel>();
				if (returnModel.ContainsKey("guildTournaments"))
				{
					List<object> guilds = returnModel["guildTournaments"] as List<object>;
					if (guilds != null)
					{
						int lastPoints = 0;
						int lastRank = 0;
						string guildId = GuildHelper.instance.GetGuildObjectId();
						int rank = 1;

						foreach (ParseObject guildModel in guilds)
						{
							GuildTournamentModel guildInfo = new GuildTournamentModel(guildModel);
							int points = guildInfo.points;
							int usedRank = (lastRank > 0 && lastPoints == points) ? lastRank : rank;
							string guildName = guildInfo.guild != null ? guildInfo.guild.name : string.Empty;
							// A row only matches when it has a guild object and the player has a
							// guild id, so a player without a guild never marks a row.
							bool isGuild = (guildInfo.guild != null && !string.IsNullOrEmpty(guildId)) ? (guildId == guildInfo.guild.objectId) : false;
							LeaderboardInfoModel userInfo = new LeaderboardInfoModel(usedRank, guildInfo.points, guildName, isGuild);
							guildLeaderboard.Add(userInfo);
							
							if (isGuild)
							{
								guildRank = usedRank;
							}

							lastPoints = points;
							lastRank = usedRank;
							rank++;
						}
					}
				}

				guildLeaderboardModel = null;
				if (returnModel.ContainsKey("memberTournament"))
				{
					ParseObject guildModel = returnModel["memberTournament"] as ParseObject;
					if (guildModel != null)
					{
						// The server's "memberTournamentRank" overrides any rank found in the
						// list.
						guildRank = System.Convert.ToInt32(returnModel["memberTournamentRank"]);

						GuildTournamentModel guildInfo = new GuildTournamentModel(guildModel);
						string guildName = guildInfo.guild != null ? guildInfo.guild.name : string.Empty;
						guildLeaderboardModel = new LeaderboardInfoModel(guildRank, guildInfo.points, guildName, true);
					}
				}
			}

			if (getGuildLeaderboardCallback != null)
			{
				getGuildLeaderboardCallback(null);
			}
		}
	}

	/// <summary>
	/// The key holds the tournament timestamp, so each new tournament has its own seen flag and its
	/// welcome dialog can show again.
	/// </summary>
	string GetHasSeenKey(int timestamp)
	{
		return "tourney_" + timestamp;
	}

	void QueueDisplayWelcomeDialogIdleAction()
	{
		// Same guards as Update, plus the check below that time remains, so an expired tournament
		// never queues a welcome dialog.
		if (initialized && currentTournament != null && !isExpiredIdleActionQueued && !isClaimPending)
		{
			int timeRemaining = TimeHelper.instance.GetTimeRemainingUntilEvent(expires);
			if (timeRemaining > 0)
			{
				string key = GetHasSeenKey(currentTournament.timestamp);
				// Defaults to false when nothing is stored, which means the dialog has not been
				// seen.
				bool hasSeen = LocalStorage.Get(key, false);
				if (!hasSeen)
				{
					int priority = IdleActionManager.instance.GetActionPriority<DisplayGenericWelcomeDialogIdleAction>();
				
					DisplayGenericWelcomeDialogIdleAction action = new DisplayGenericWelcomeDialogIdleAction();
					action.config = currentTournament;
					// The dialog is filled, timed and answered through this manager's callbacks,
					// which read currentTournament when they run rather than when the action is
					// queued.
					action.populateCallback = PopulateWelcomeDialog;
					action.timeRemainingCallback = GetTimeRemaining;
					action.acceptCallback = OnWelcomeDialogAccept;
					action.cancelCallback = OnWelcomeDialogCancel;
					action.priority = priority;

					IdleActionManager.instance.QueueAction(action, false);
				}
			}
		}
	}

	void PopulateWelcomeDialog(GenericWelcomeDialog welcomeDialog)
	{
		if (currentTournament != null)
		{
			welcomeDialog.Populate(
				LocalizationHelper.Instance.GetText("DialogTitle_UserTournamentWelcomeDialog"),
				UserTournamentHelper.instance.GetUserTournamentWelcomeScreen(),
				LocalizationHelper.Instance.GetText("UserTournamentWelcomeDialog_Message"),
				LocalizationHelper.Instance.GetText("View"),
				"tourney_" + currentTournament.timestamp,
				null
				);
		}
	}

	int GetTimeRemaining(GenericWelcomeDialog welcomeDialog)
	{
		// Int32.MaxValue is returned when there is no current tournament.
		int timeRemaining = System.Int32.MaxValue;
		if (currentTournament != null)
		{
			timeRemaining = TimeHelper.instance.GetTimeRemainingUntilEvent(expires);
		}
		return timeRemaining;
	}

	void OnWelcomeDialogAccept(GenericWelcomeDialog welcomeDialog)
	{
		if (currentTournament != null)
		{
			DialogManager.instance.DisplayDialog<UserTournamentMenuDialog>();
			// Both accepting and cancelling mark the dialog as seen, so the queued welcome is
			// offered once per tournament.
			SetWelcomeDialogSeen(currentTournament.timestamp);
		}
	}

	void OnWelcomeDialogCancel(GenericWelcomeDialog welcomeDialog)
	{
		if (currentTournament != null)
		{
			SetWelcomeDialogSeen(currentTournament.timestamp);
		}
	}

	void SetWelcomeDialogSeen(int timestamp)
	{
		string key = GetHasSeenKey(timestamp);
		LocalStorage.Set(key, true, true);
	}

	/// <summary>
	/// Opens the welcome dialog straight away, bypassing the idle queue and the has-seen check.
	/// </summary>
	public void DisplayWelcomeDialog()
	{
		GenericWelcomeDialog welcomeDialog = DialogManager.instance.DisplayDialog<GenericWelcomeDialog>();
		if (welcomeDialog)
		{
			welcomeDialog.Populate(
				currentTournament,
				PopulateWelcomeDialog,
				GetTimeRemaining,
				OnWelcomeDialogAccept,
				OnWelcomeDialogCancel
				);
		}
	}
}
