/*
 * Keeps the player's guild state on the client and exchanges it with the server through queued
 * named transactions. The current guild and role live on the user metadata from UserHelper, while
 * chats, invites, chest rewards and recommended guilds are cached on this singleton. Each public
 * action sends a transaction whose handler first checks for a guild-disabled warning, then parses
 * ParseObject payloads into models. Several handlers write those models back into result.data
 * before the caller's callback runs. Joining, creating or loading a guild starts repeating chat
 * and chest polls; leaving, being removed or a disabled warning stops them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Persistent singleton; the Awake call keeps this object, and its running InvokeRepeating polls,
/// alive across scene loads.
/// </summary>
public class GuildManager : MonoBehaviourSingleton<GuildManager> 
{
	private void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
	}

	//
	// VARS
	// 
	public bool initialized { get; private set; }
	public bool disabled  { get; private set; }

	/// <summary>
	/// Reads and writes the guild on the user metadata instead of a field, so it survives Reset.
	/// With no metadata the getter returns null and the setter drops the value.
	/// </summary>
	public GuildModel guild
	{
		get
		{
			GuildModel guild = null;

			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				guild = metadata.guild;
			}

			return guild;
		}

		private set
		{
			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				metadata.guild = value;
			}
		}
	}

	/// <summary>
	/// Also stored on the metadata. It reads as None when no metadata exists, and a write with no
	/// metadata is lost.
	/// </summary>
	public GuildMemberRole guildRole
	{
		get
		{
			GuildMemberRole role = GuildMemberRole.None;

			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				role = metadata.guildRole;
			}

			return role;
		}

		private set
		{
			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			if (metadata != null)
			{
				metadata.guildRole = value;
			}
		}
	}

	/// <summary>
	/// Set only by the disabled-warning checks below; Reset leaves it and disabled as they are.
	/// </summary>
	public bool chatDisabled  { get; private set; }


	public bool isChatPollPending  { get; private set; }
	/// <summary>
	/// Server time of the last chat poll, sent as lastPollTime. StopPolling sets it to 0.
	/// </summary>
	public int lastChatPollTime  { get; private set; }
	public List<GuildChatModel> guildChats  { get; private set; }
	/// <summary>
	/// One list reused across polls: cleared and refilled on each successful chat poll, so a held
	/// reference sees its contents replaced.
	/// </summary>
	public List<GuildChatModel> polledGuildChats  { get; private set; }


	public bool isChestPollPending  { get; private set; }
	public GuildChestRewardModel lastUserChestRewardClaim  { get; private set; }
	public GuildChestRewardModel lastUserChestRewardUnlock  { get; private set; }
	public GuildChestRewardModel lastGuildChestRewardUnlock  { get; private set; }
	public List<GuildChestRewardModel> guildChestRewards  { get; private set; }


	public List<GuildInviteModel> guildInvites  { get; private set; }
	public List<GuildModel> recommendedGuilds  { get; private set; }
	bool m_GetRecommendedGuildsTransactionPending;
	/// <summary>
	/// Guards GetRecommendedGuilds against overlapping requests; cleared only in its result
	/// handler.
	/// </summary>
	public bool getRecommendedGuildsTransactionPending { get { return m_GetRecommendedGuildsTransactionPending; } private set { m_GetRecommendedGuildsTransactionPending = value; } }

	public GuildMemberInfoModel mockAttackGuildMember { get; set; }


	//
	// RESET
	// 
	public void Initialize()
	{
		// Reset must come first: it clears cached lists and stops polling before the fresh load
		// repopulates them.
		this.Reset();
        this.GetGuildData();
	}

	/// <summary>
	/// Guild and role are not touched here because they belong to the user metadata; disabled,
	/// chatDisabled and lastUserChestRewardClaim also keep their values.
	/// </summary>
	public void Reset()
	{
		this.initialized = false;

		this.guildChats = null;

		this.guildInvites = null;

		this.lastUserChestRewardUnlock = null;
		this.lastGuildChestRewardUnlock = null;
		this.guildChestRewards = null;

		this.recommendedGuilds = null;

		this.StopPolling();
	}

	/// <summary>
	/// Clears the local membership without any server call; callers send the matching transaction
	/// themselves when one is needed.
	/// </summary>
	void RemoveUserFromCurrentGuild()
	{
		if (this.guild != null)
		{
			List<GuildMemberInfoModel> guildMembers = this.guild.guildMembers;
			if (guildMembers != null)
			{
				string userId = UserHelper.instance.GetUserId();
				// The break right after Remove matters: continuing the foreach over a modified
				// List would throw InvalidOperationException on the next iteration.
				foreach (GuildMemberInfoModel guildMember in guildMembers)
				{
					if (guildMember.objectId == userId)
					{
						guildMembers.Remove(guildMember);
						break;
					}
				}
			}
		}

		this.guild = null;
		this.guildRole = GuildMemberRole.None;
		this.guildChats = null;

		// reset guild boss battle progress data
		GuildBossHelper.instance.ResetGuildBossProgress();

		this.StopPolling();
	}

	/// <summary>
	/// Does nothing while chat is disabled, so chest polling is suppressed too. Starting the chat
	/// clock at current server time means the first poll only asks for chats after this moment.
	/// </summary>
	void StartPolling()
	{
		if (!this.chatDisabled)
		{
			this.lastChatPollTime = TimeHelper.instance.serverTime;

			GuildsConfig config = GuildHelper.instance.GetConfig();
			if (config != null)
			{
				// A period of 0 or less turns that poll off. The IsInvoking check keeps a second
				// start from scheduling a duplicate timer. Periods are passed as seconds, e.g.
				// chatPollingPeriod 10 fires first after 10 s, then every 10 s.
				if (config.chatPollingPeriod > 0 && !IsInvoking("PeriodicPollGuildChats"))
				{
					InvokeRepeating("PeriodicPollGuildChats", (float)config.chatPollingPeriod, (float)config.chatPollingPeriod);
				}

				if (config.chestPollingPeriod > 0 && !IsInvoking("PeriodicPollGuildChestRewards"))
				{
					InvokeRepeating("PeriodicPollGuildChestRewards", (float)config.chestPollingPeriod, (float)config.chestPollingPeriod);
				}
			}
		}
	}

	void StopPolling()
	{
		this.lastChatPollTime = 0;

		if (IsInvoking("PeriodicPollGuildChats"))
		{
			CancelInvoke("PeriodicPollGuildChats");
		}

		if (IsInvoking("PeriodicPollGuildChestRewards"))
		{
			CancelInvoke("PeriodicPollGuildChestRewards");
		}
	}

	/// <summary>
	/// A guild-disabled warning also marks chat as disabled. This blocks chat sends, both polls and
	/// future StartPolling calls.
	/// </summary>
	void CheckTransactionResultForGuildDisabledWarning(TransactionResult result)
	{
		if (result.isWarning && result.warningType == TransactionWarning.GuildDisabled)
		{
			this.disabled = true;
			this.chatDisabled = true;
			this.StopPolling();
		}
	}

	/// <summary>
	/// Chat-only shutdown: guild actions stay available, but chat and chest polling stop.
	/// </summary>
	void CheckTransactionResultForGuildChatDisabledWarning(TransactionResult result)
	{
		if (result.isWarning && result.warningType == TransactionWarning.GuildChatDisabled)
		{
			this.chatDisabled = true;
			this.StopPolling();
		}
	}

	/// <summary>
	/// Turns the "guild" entry of a response into a GuildModel and makes it the current guild. The
	/// cached member list is carried over onto the new model so a refresh does not lose members.
	/// The entry in data is replaced as well, so later callbacks receive the model instead of the
	/// ParseObject.
	/// </summary>
	void ProcessGuild(TransactionResult result)
	{
		Dictionary<string, object> data = result.data as Dictionary<string, object>;

		if (data != null && data.ContainsKey("guild"))
		{
			ParseObject guildData = data["guild"] as ParseObject;
			if (guildData != null)
			{
				GuildModel guildModel = new GuildModel(guildData);
				if (guildModel != null)
				{
					if (this.guild != null)
					{
						guildModel.guildMembers = this.guild.guildMembers;
					}

					this.guild = guildModel;
				}

				data["guild"] = guildModel;
			}
		}
	}


	//
	// GET GUILD DATA
	// 
	void GetGuildData()
	{
		// Uses the constructor without an argument dictionary. The ignoreErrors and ignoreQueue
		// flags are read by TransactionManager.
		Transaction transaction = new Transaction("GetGuildData", this.OnGetGuildData)
		{
			ignoreErrors = true,
            ignoreQueue = true,
		};

		TransactionManager.instance.AddTransaction(transaction);
	}

	/// <summary>
	/// initialized becomes true whatever the result holds, so a failed or empty load still counts
	/// as done.
	/// </summary>
	void OnGetGuildData(TransactionResult result)
	{
		this.initialized = true;
		this.CheckTransactionResultForGuildDisabledWarning(result);

		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null)
		{
			// Members, chats, polling, chest rewards and boss battles are loaded only when the
			// metadata already names a guild. Invites below are parsed either way.
			if (this.guild != null)
			{
				// Guild Members
				List<GuildMemberInfoModel> guildMembers = new List<GuildMemberInfoModel>();
				if (data.ContainsKey("guildMembers"))
				{
					List<object> guildMembersData = data["guildMembers"] as List<object>;
					if (guildMembersData != null)
					{
						// Entries that are not dictionaries, or that Factory rejects, are skipped.
						// The guild always ends up with a non-null, possibly empty, member list.
						foreach (object guildMemberData in guildMembersData)
						{
							GuildMemberInfoModel guildMember = GuildMemberInfoModel.Factory(guildMemberData as Dictionary<string, object>);
							if (guildMember != null)
							{
								guildMembers.Add(guildMember);
							}
						}
					}
				}
				this.guild.guildMembers = guildMembers;

				// Guild chat
				this.guildChats = new List<GuildChatModel>();
				if (data.ContainsKey("guildChats"))
				{
					List<object> guildChatsData = data["guildChats"] as List<object>;
					if (guildChatsData != null)
					{
						// The foreach casts each element to ParseObject, so a non-ParseObject
						// entry throws InvalidCastException.
						foreach (ParseObject guildChatData in guildChatsData)
						{
							this.guildChats.Add(new GuildChatModel(guildChatData));
						}
					}
				}
				// Reversed to the opposite of the server order. Polled chats are reversed the same
				// way and appended at the end, so both sources share one ordering.
				this.guildChats.Reverse();

				this.StartPolling();

				this.ProcessGuildChestRewards(result);

				// Passes the same result to GuildBossHelper, which reads its own boss battle data
				// from it.
				GuildBossHelper.instance.OnPollGuildBossBattlesTransactionResult(result);
			}

			// Guild invites
			this.guildInvites = new List<GuildInviteModel>();
			if (data.ContainsKey("guildInvites"))
			{
				List<object> guildInvitesData = data["guildInvites"] as List<object>;
				if (guildInvitesData != null)
				{
					foreach (ParseObject guildInviteData in guildInvitesData)
					{
						this.guildInvites.Add(new GuildInviteModel(guildInviteData));
					}
				}
			}
			// Invites are reversed like chats. The list is left non-null here, which
			// AcceptGuildInvite and DeclineGuildInvite rely on.
			this.guildInvites.Reverse();
		}

		this.PostGetGuildData();
	}

	void PostGetGuildData()
	{
	}


	//
	// RECOMMEND GUILDS
	// 
	public void GetRecommendedGuilds(Transaction.TransactionResultDelegate callback = null)
	{
		// A call made while a request is pending is dropped entirely, and its callback never runs.
		if (!this.getRecommendedGuildsTransactionPending)
		{
			this.getRecommendedGuildsTransactionPending = true;

			Transaction.TransactionResultDelegate resultCallback =
				(TransactionResult result) =>
				{
					// The handler runs before the caller's callback, so the callback sees
					// recommendedGuilds already updated.
					this.OnGetRecommendedGuildsTransactionResult(result);

					if (callback != null)
					{
						callback(result);
					}
				};

			TransactionManager.instance.AddTransaction(new Transaction("GetRecommendedGuilds", null, resultCallback));
		}
	}

	void OnGetRecommendedGuildsTransactionResult(TransactionResult result)
	{
		this.getRecommendedGuildsTransactionPending = false;

		this.CheckTransactionResultForGuildDisabledWarning(result);

		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		// When the response has no "guilds" key, the earlier recommendedGuilds list is kept. A
		// non-list value leaves an empty list.
		if (data != null && data.ContainsKey("guilds"))
		{
			this.recommendedGuilds = new List<GuildModel>();

			List<object> guildsData = data["guilds"] as List<object>;
			if (guildsData != null)
			{
				foreach (ParseObject guildData in guildsData)
				{
					this.recommendedGuilds.Add(new GuildModel(guildData));
				}
			}
		}
	}


	//
	// SEARCH GUILDS
	// 
	public void SearchGuildsByName(string name, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
			{
				this.OnSearchGuildsByNameTransactionResult(result);

				if (callback != null)
				{
					callback(result);
				}
			};
			
		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("name", name);

		TransactionManager.instance.AddTransaction(
			new Transaction("SearchGuildsByName", args, resultCallback)
		);
	}

	void OnSearchGuildsByNameTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
		
		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null && data.ContainsKey("guilds"))
		{
			List<GuildModel> guildModels = new List<GuildModel>();

			List<object> guildsData = data["guilds"] as List<object>;
			if (guildsData != null)
			{
				foreach (ParseObject guildData in guildsData)
				{
					GuildModel guildModel = new GuildModel(guildData);
					guildModels.Add(guildModel);
				}
			}

			// Replaces the raw ParseObject list with GuildModels for the caller's callback, which
			// runs after this handler.
			data["guilds"] = guildModels;
		}
	}


	//
	// CREATE GUILD
	// 
	public void CreateGuild(string name, string message, int requiredUserLevel, bool inviteOnly, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnCreateGuildTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		Dictionary<string, object> args = new Dictionary<string, object>()
		{
			{ "name", name },
			{ "message", message },
			{ "requiredUserLevel", requiredUserLevel },
			{ "inviteOnly", inviteOnly },
		};

		// metadataValidationType is read by TransactionManager.
		Transaction transaction = new Transaction("CreateGuild", args, resultCallback){
			metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess,
		};

		TransactionManager.instance.AddTransaction(transaction);
	}

	/// <summary>
	/// Any response with a "guild" key makes the user Owner and starts polling, even if the value
	/// is not a ParseObject and the guild stays unchanged.
	/// </summary>
	void OnCreateGuildTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);

		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null && data.ContainsKey("guild"))
		{
			ParseObject guildData = data["guild"] as ParseObject;
			if (guildData != null)
			{
				this.guild = new GuildModel(guildData);
			}

			this.guildRole = GuildMemberRole.Owner;
			this.guildChats = new List<GuildChatModel>();

			this.StartPolling();
		}
	}


	//
	// MESSAGE/REQ LVL/INVITE ONLY GUILD
	// 
	public void EditGuild(string message, int requiredUserLevel, bool inviteOnly, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
				this.OnEditGuildTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("message", message);
		args.Add("requiredUserLevel", requiredUserLevel);
		args.Add("inviteOnly", inviteOnly);

		TransactionManager.instance.AddTransaction(
			new Transaction("EditGuild", args, resultCallback)
		);
	}

	void OnEditGuildTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}


	//
	// DESTROY GUILD
	// 
	public void DestroyGuild()
	{
		// With no current guild nothing is sent. Otherwise local membership is cleared before the
		// request is queued, and the handler does not restore it whatever the result.
		if (this.guild != null)
		{
			this.RemoveUserFromCurrentGuild();

			TransactionManager.instance.AddTransaction(
				new Transaction("DestroyGuild", null, this.OnDestroyGuildTransactionResult)
			);
		}
	}

	void OnDestroyGuildTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}


	//
	// JOIN
	// 
	public void JoinGuild(GuildModel guildModel, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnJoinGuildTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		TransactionManager.instance.AddTransaction(new GuildTransaction("JoinGuild", guildModel, null, resultCallback));
	}

	void OnJoinGuildTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);

		GuildTransaction guildTransaction = result.transaction as GuildTransaction;

		// On a warning nothing changes locally; without one, the model passed to JoinGuild becomes
		// the current guild with the Member role.
		if (!result.isWarning)
		{
			// Assumes result.transaction is a GuildTransaction; any other type would make this
			// cast null and throw here.
			this.guild = guildTransaction.model;
			this.guildRole = GuildMemberRole.Member;
			this.guildChats = new List<GuildChatModel>();

			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null)
			{
				// Guild Members
				List<GuildMemberInfoModel> guildMembers = new List<GuildMemberInfoModel>();
				if (data.ContainsKey("guildMembers"))
				{
					List<object> guildMembersData = data["guildMembers"] as List<object>;
					if (guildMembersData != null)
					{
						foreach (object guildMemberData in guildMembersData)
						{
							GuildMemberInfoModel guildMember = GuildMemberInfoModel.Factory(guildMemberData as Dictionary<string, object>);
							if (guildMember != null)
							{
								guildMembers.Add(guildMember);
							}
						}
					}
				}
				// An empty member list replaces the model's members when the response has none.
				this.guild.guildMembers = guildMembers;

				// Guild Chat
				if (data.ContainsKey("guildChats"))
				{
					List<object> guildChatsData = data["guildChats"] as List<object>;
					if (guildChatsData != null)
					{
						foreach (ParseObject guildChatData in guildChatsData)
						{
							this.guildChats.Add(new GuildChatModel(guildChatData));
						}
					}
				}
				this.guildChats.Reverse();
			}

			this.StartPolling();
		}
	}


	//
	// LEAVE
	// 
	public void LeaveGuild()
	{
		// Same order as DestroyGuild: local leave first, then the server request.
		if (this.guild != null)
		{
			this.RemoveUserFromCurrentGuild();

			TransactionManager.instance.AddTransaction(
				new Transaction("LeaveGuild", null, this.OnLeaveGuildTransactionResult)
			);
		}
	}

	void OnLeaveGuildTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}


	//
	// GET GUILD INFO
	// 
	public void GetGuildInfo(string guildObjectId, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnGetGuildInfoTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("objectId", guildObjectId);

		TransactionManager.instance.AddTransaction(
			new Transaction("GetGuildInfo", args, resultCallback)
		);
	}

	void OnGetGuildInfoTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);

		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null && data.ContainsKey("guild"))
		{
			GuildModel guildModel = null;

			ParseObject guildData = data["guild"] as ParseObject;
			if (guildData != null)
			{
				guildModel = new GuildModel(guildData);
				data["guild"] = guildModel;
			}

			if (guildModel != null)
			{
				List<GuildMemberInfoModel> guildMembersModel = new List<GuildMemberInfoModel>();

				if (data.ContainsKey("guildMembers"))
				{
					List<object> guildMembersData = data["guildMembers"] as List<object>;
					if (guildMembersData != null)
					{
						foreach (object guildMemberData in guildMembersData)
						{
							GuildMemberInfoModel guildMemberModel = GuildMemberInfoModel.Factory(guildMemberData as Dictionary<string, object>);
							if (guildMemberModel != null)
							{
								guildMembersModel.Add(guildMemberModel);
							}
						}
					}

					// The raw list is replaced only when the key existed. The model gets the
					// parsed members in every case, so with no "guildMembers" key memberCount
					// becomes 0.
					data["guildMembers"] = guildMembersModel;
				}

				guildModel.guildMembers = guildMembersModel;
				guildModel.memberCount = guildMembersModel.Count;
			}
		}
	}


	//
	// GET GUILD MEMBERS
	// 
	public void GetGuildMembers(GuildModel guildModel, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnGetGuildMembersTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		TransactionManager.instance.AddTransaction(new GuildTransaction("GetGuildMembers", guildModel, null, resultCallback));
	}

	public void GetGuildMembersWithAllData(GuildModel guildModel, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnGetGuildMembersTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		TransactionManager.instance.AddTransaction(new GuildTransaction("GetGuildMembersWithAllData", guildModel, null, resultCallback));
	}

	void OnGetGuildMembersTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);

		GuildTransaction guildTransaction = result.transaction as GuildTransaction;

		// Members are written onto the model that was passed in, which need not be the current
		// guild.
		GuildModel guildModel = guildTransaction.model;
		List<GuildMemberInfoModel> guildMembers = new List<GuildMemberInfoModel>();

		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null && data.ContainsKey("guildMembers"))
		{	
			List<object> guildMembersData = data["guildMembers"] as List<object>;
			if (guildMembersData != null)
			{
				foreach (object guildMemberData in guildMembersData)
				{
					GuildMemberInfoModel guildMemberModel = GuildMemberInfoModel.Factory(guildMemberData as Dictionary<string, object>);
					if (guildMemberModel != null)
					{
						guildMembers.Add(guildMemberModel);
					}
				}
			}
		}

		// memberCount follows the parsed list. A response without "guildMembers" leaves an empty
		// list and a count of 0, and entries Factory rejects are not counted.
		guildModel.guildMembers = guildMembers;
		guildModel.memberCount = guildMembers.Count;
	}


	//
	// SEND INVITE
	// 
	public Transaction SendGuildInvite(UserInfoModel userInfo, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction transaction = null;

		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnSendInviteTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("objectId", userInfo.objectId);

		transaction = new Transaction("SendGuildInvite", args, resultCallback);

		TransactionManager.instance.AddTransaction(transaction);

		return transaction;
	}

	void OnSendInviteTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}


	//
	// PROMOTE
	// 
	public void PromoteGuildMember(GuildMemberInfoModel guildMember, Transaction.TransactionResultDelegate callback = null)
	{
		// The role changes locally before the request is sent and is not rolled back if it fails.
		guildMember.guildRole = GuildMemberRole.Officer;

		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnPromoteGuildMemberTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("objectId", guildMember.objectId);

		TransactionManager.instance.AddTransaction(
			new Transaction("PromoteGuildMember", args, resultCallback)
		);
	}

	void OnPromoteGuildMemberTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}


	//
	// DEMOTE
	// 
	public void DemoteGuildMember(GuildMemberInfoModel guildMember, Transaction.TransactionResultDelegate callback = null)
	{
		// Demotes locally right away. The result goes through
		// OnPromoteGuildMemberTransactionResult, which runs the same disabled check.
		guildMember.guildRole = GuildMemberRole.Member;

		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnPromoteGuildMemberTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("objectId", guildMember.objectId);

		TransactionManager.instance.AddTransaction(
			new Transaction("DemoteGuildMember", args, resultCallback)
		);
	}

	void OnDemoteGuildMemberTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}


	//
	// KICK
	// 
	public void KickGuildMember(GuildModel guild, GuildMemberInfoModel guildMember, Transaction.TransactionResultDelegate callback = null)
	{
		// memberCount drops only if the member was really in the list, so a repeated kick does not
		// count twice. guild.guildMembers must be non-null.
		if (guild.guildMembers.Remove(guildMember))
		{
			guild.memberCount--;
		}

		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnKickGuildMemberTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		Dictionary<string, object> args = new Dictionary<string, object>();
		args.Add("objectId", guildMember.objectId);

		TransactionManager.instance.AddTransaction(
			new Transaction("KickGuildMember", args, resultCallback)
		);
	}

	void OnKickGuildMemberTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}


	//
	// SEND CHAT
	// 	
	public Transaction SendGuildChat(GuildChatType type, string message, Transaction.TransactionResultDelegate callback = null)
	{
		// Returns null without sending when the guild or chat is disabled; callers must handle a
		// null transaction.
		Transaction transaction = null;

		if (!this.disabled && !this.chatDisabled)
		{
			Transaction.TransactionResultDelegate resultCallback =
				(TransactionResult result) =>
			{
				this.OnSendGuildChatTransactionResult(result);

				if (callback != null)
				{
					callback(result);
				}
			};

			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("chatType", type.ToString());
			args.Add("message", message);

			transaction = new Transaction("SendGuildChat", args, resultCallback);

			TransactionManager.instance.AddTransaction(transaction);
		}

		return transaction;
	}

	void OnSendGuildChatTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
		this.CheckTransactionResultForGuildChatDisabledWarning(result);
		// A chat-disabled warning only clears dialogs. Any other warning, guild-disabled included,
		// also drops local membership and stops polling.
		if (result.isWarning)
		{
			if (result.warningType != TransactionWarning.GuildChatDisabled)
			{
				this.RemoveUserFromCurrentGuild();
			}

			DialogManager.instance.ClearDialogStack();
		}
		else
		{
			this.ProcessGuild(result);
		}
	}


	//
	// POLL CHAT
	// 
	void PeriodicPollGuildChats()
	{
		this.PollGuildChats();
	}

	public void PollGuildChats(Transaction.TransactionResultDelegate callback = null)
	{
		// Skips the request when disabled, guildless, or a chat poll is still in flight, so a slow
		// reply never overlaps a timer tick.
		if (!this.disabled && !this.chatDisabled && this.guild != null && !this.isChatPollPending)
		{
			this.isChatPollPending = true;

			Transaction.TransactionResultDelegate resultCallback =
				(TransactionResult result) =>
			{
				this.OnPollGuildChatsTransactionResult(result);

				if (callback != null)
				{
					callback(result);
				}
			};

			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("lastPollTime", this.lastChatPollTime);

			TransactionManager.instance.AddTransaction(new Transaction("PollGuildChats", args, resultCallback));
		}
	}

	void OnPollGuildChatsTransactionResult(TransactionResult result)
	{
		this.isChatPollPending = false;
		// The clock moves to server time when the reply arrives, not when the request was sent.
		this.lastChatPollTime = TimeHelper.instance.serverTime;

		this.CheckTransactionResultForGuildDisabledWarning(result);
		this.CheckTransactionResultForGuildChatDisabledWarning(result);
		if (result.isWarning)
		{
			if (result.warningType != TransactionWarning.GuildChatDisabled)
			{
				// Membership is cleared after the clock update, so StopPolling inside it leaves
				// lastChatPollTime at 0.
				this.RemoveUserFromCurrentGuild();
			}

			DialogManager.instance.ClearDialogStack();
		}
		else
		{
			this.ProcessGuild(result);
					
			if (this.polledGuildChats == null)
			{
				this.polledGuildChats = new List<GuildChatModel>();
			}
			else
			{
				this.polledGuildChats.Clear();
			}

			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null && data.ContainsKey("guildChats"))
			{
				List<object> guildChatsData = data["guildChats"] as List<object>;
				if (guildChatsData != null)
				{
					foreach (ParseObject guildChatData in guildChatsData)
					{
						this.polledGuildChats.Add(new GuildChatModel(guildChatData));
					}
				}
			}

			this.polledGuildChats.Reverse();

			// Each new chat is appended to guildChats only if a guild chat list exists, and is
			// scanned for boss events.
			foreach(GuildChatModel chatModel in this.polledGuildChats)
			{
				if (this.guildChats != null)
				{
					this.guildChats.Add(chatModel);
				}

				// Check guild boss messages and send out poll
				if (chatModel.senderObjectId != UserHelper.instance.GetUserId())
				{
					if (chatModel.type == GuildChatType.GuildBossKickoff || chatModel.type == GuildChatType.GuildBossComplete)
					{
						GuildBossHelper.instance.PollGuildBossBattles(true);
					}
				}
			}

			// Chest reward data in a chat poll reply updates the chest state as well.
			this.ProcessGuildChestRewards(result);
		}
	}


	//
	// ACCEPT
	// 
	public void AcceptGuildInvite(GuildInviteModel guildInviteModel, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnAcceptGuildInviteTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		TransactionManager.instance.AddTransaction(new GuildInviteTransaction("AcceptGuildInvite", guildInviteModel, null, resultCallback));
	}

	void OnAcceptGuildInviteTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);

		// A GuildIsFull warning keeps the invite so it can be accepted later. Other warnings drop
		// it. guildInvites must already exist.
		if (result.isWarning)
		{
			if (result.warningType != TransactionWarning.GuildIsFull)
			{
				this.guildInvites.Remove((result.transaction as GuildInviteTransaction).model);
			}
		}
		else
		{
			this.guildInvites.Remove((result.transaction as GuildInviteTransaction).model);

			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null && data.ContainsKey("guild"))
			{
				ParseObject guildData = data["guild"] as ParseObject;
				if (guildData != null)
				{
					// The role is set only together with a parsed guild. Chats are loaded and
					// polling started only if a guild exists afterwards, which may be one already
					// held before this reply.
					this.guild = new GuildModel(guildData);
					this.guildRole = GuildMemberRole.Member;
				}

				if (this.guild != null)
				{
					this.guildChats = new List<GuildChatModel>();
					if (data.ContainsKey("guildChats"))
					{
						List<object> guildChatsData = data["guildChats"] as List<object>;
						if (guildChatsData != null)
						{
							foreach (ParseObject guildChatData in guildChatsData)
							{
								this.guildChats.Add(new GuildChatModel(guildChatData));
							}
						}
					}

					this.guildChats.Reverse();

					this.StartPolling();
				}
			}
		}
	}


	//
	// DECLINE
	// 
	public void DeclineGuildInvite(GuildInviteModel guildInviteModel, Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnDeclineGuildInviteTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		// The invite is removed locally right after queuing, without waiting for the server. The
		// handler only checks for the disabled warning.
		TransactionManager.instance.AddTransaction(new GuildInviteTransaction("DeclineGuildInvite", guildInviteModel, null, resultCallback));

		this.guildInvites.Remove(guildInviteModel);
	}

	void OnDeclineGuildInviteTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
	}

	//
	// GUILD CHEST REWARDS
	//	
	void ProcessGuildChestRewards(TransactionResult result)
	{
		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null)
		{
			if (data.ContainsKey("guildChestRewards"))
			{
				this.guildChestRewards = new List<GuildChestRewardModel>();

				List<object> guildChestRewardsData = data["guildChestRewards"] as List<object>;
				if (guildChestRewardsData != null)
				{
					string userId = UserHelper.instance.GetUserId();

					foreach (ParseObject guildChestRewardData in guildChestRewardsData)
					{
						GuildChestRewardModel guildChestRewardModel = new GuildChestRewardModel(guildChestRewardData);
						this.guildChestRewards.Add(guildChestRewardModel);

						if (guildChestRewardModel.userObjectId == userId)
						{
							this.lastUserChestRewardClaim = guildChestRewardModel;
						}

						if (guildChestRewardModel.unlock)
						{
							this.lastGuildChestRewardUnlock = guildChestRewardModel;
						}
					}
				}
			}

			// A separate "guildChestUnlock" object sets the user's unlock record, independent of
			// the list.
			if (data.ContainsKey("guildChestUnlock"))
			{
				ParseObject guildChestUnlockData = data["guildChestUnlock"] as ParseObject;
				if (guildChestUnlockData != null)
				{
					this.lastUserChestRewardUnlock = new GuildChestRewardModel(guildChestUnlockData);
				}
			}
		}
	}

	public void ClaimGuildChestReward(Transaction.TransactionResultDelegate callback = null)
	{
		Transaction.TransactionResultDelegate resultCallback =
			(TransactionResult result) =>
		{
			this.OnClaimGuildChestRewardTransactionResult(result);

			if (callback != null)
			{
				callback(result);
			}
		};

		// Uses the two-argument constructor with no arguments dictionary; metadataValidationType
		// is read by TransactionManager.
		Transaction transaction = new Transaction("ClaimGuildChestReward", resultCallback){
			metadataValidationType = Transaction.MetadataValidationType.AfterSuccess,
		};

		TransactionManager.instance.AddTransaction(transaction);
	}

	void OnClaimGuildChestRewardTransactionResult(TransactionResult result)
	{
		this.CheckTransactionResultForGuildDisabledWarning(result);
		// Captured before parsing so the reference check below can spot a new claim.
		// ProcessGuildChestRewards builds fresh models, so any response listing an entry for this
		// user counts as changed.
		GuildChestRewardModel previousClaim = this.lastUserChestRewardClaim;
		this.ProcessGuild(result);
		this.ProcessGuildChestRewards(result);
		
		// track ANALYTICS
		if (this.lastUserChestRewardClaim != previousClaim)
		{
			// The analytics label is "charge" when the claimed entry is an unlock and "collect"
			// otherwise.
			GuildHelper.instance.TrackNavAction("guild_button_chest", this.lastUserChestRewardClaim.unlock ? "charge" : "collect");

			// Apply rewards
			if (this.lastUserChestRewardClaim.rewards != null)
			{
				RewardHelper.instance.ApplyRewards(this.lastUserChestRewardClaim.rewards, false);

				Dictionary<string, int> resourcesReward = RewardHelper.instance.GetResourcesReward(this.lastUserChestRewardClaim.rewards);
				if (resourcesReward != null)
				{
					AnalyticsHelper.TrackEconomyEvent("Guild Chest", "Guild Chat Dialog", "Rewards", resourcesReward, false);
				}
			}
		}
        
        // The reward dialog only appears when a new claim was found. A reply without the user's
        // entry shows nothing and applies no rewards.
        if (this.lastUserChestRewardClaim != previousClaim)
        {
            RewardDialog dlg = DialogManager.instance.StackDialog<RewardDialog>();
            dlg.Populate(this.lastUserChestRewardClaim.rewards);
        }
	}

	void PeriodicPollGuildChestRewards()
	{
		this.PollGuildChestRewards();
	}

	public void PollGuildChestRewards(Transaction.TransactionResultDelegate callback = null)
	{
		// Gated on chatDisabled like chat polling, and kept to one request in flight by
		// isChestPollPending.
		if (!this.disabled && !this.chatDisabled && this.guild != null && !this.isChestPollPending)
		{
			this.isChestPollPending = true;

			Transaction.TransactionResultDelegate resultCallback =
				(TransactionResult result) =>
			{
				this.OnPollGuildChestRewardsTransactionResult(result);

				if (callback != null)
				{
					callback(result);
				}
			};

			TransactionManager.instance.AddTransaction(new Transaction("PollGuildChestRewards", null, resultCallback));
		}
	}

	void OnPollGuildChestRewardsTransactionResult(TransactionResult result)
	{
		this.isChestPollPending = false;

		// Unlike the chat poll, this warning path does not set chatDisabled. A GuildChatDisabled
		// warning keeps membership; any other warning drops it.
		if (result.isWarning)
		{
			this.CheckTransactionResultForGuildDisabledWarning(result);

			if (result.warningType != TransactionWarning.GuildChatDisabled)
			{
				this.RemoveUserFromCurrentGuild();
			}

			DialogManager.instance.ClearDialogStack();
		}
		else
		{
			this.ProcessGuild(result);
			this.ProcessGuildChestRewards(result);
		}
	}

	
	//
	// RESEARCH
	//
	public void InvestGuildResearch(string bonusType, int resourceAmount, Transaction.TransactionResultDelegate callback = null)
	{
		if (!this.disabled && this.guild != null)
		{
			Transaction.TransactionResultDelegate resultCallback =
				(TransactionResult result) =>
			{
				this.OnInvestGuildResearchTransactionResult(result);

				if (callback != null)
				{
					callback(result);
				}
			};

			// The level is read before Invest applies the amount locally, so the request carries
			// the level from before the investment.
			int level = GuildResearchHelper.instance.GetLevel(this.guild, bonusType);
			GuildResearchHelper.instance.Invest(bonusType, resourceAmount);

			Dictionary<string, object> args = new Dictionary<string, object>()
			{
				{ "bonusType", bonusType },
				{ "amount", resourceAmount },
				{ "level", level },
			};

			Transaction transaction = new Transaction("InvestGuildResearch", args, resultCallback){
				metadataValidationType = Transaction.MetadataValidationType.AfterSuccess,
			};

			TransactionManager.instance.AddTransaction(transaction);
		}
	}

	void OnInvestGuildResearchTransactionResult(TransactionResult result)
	{
		// Any warning, whatever its type, drops local membership and clears dialogs. The local
		// investment made before sending is not reversed here.
		if (result.isWarning)
		{
			this.CheckTransactionResultForGuildDisabledWarning(result);
			this.RemoveUserFromCurrentGuild();
			DialogManager.instance.ClearDialogStack();
		}
		else
		{
			Dictionary<string, object> data = result.data as Dictionary<string, object>;
            if(data != null)
			{				
				this.ProcessGuild(result);
			
				if(data.ContainsKey ("loots"))
				{
					List<object> loots = data["loots"] as List<object>;

					// Replaces the raw "loots" list with converted loot objects, so the caller's
					// callback receives them in result.data.
					data["loots"] = LootUtil.ConvertLoots(loots as IList<object>);
				}
            }
        }
    }
}
