/*
 * Answers the client's guild questions from the guilds config, GuildManager's loaded guild and
 * role, and building limits. It covers member limits with research bonuses, role and membership
 * checks, member lookup, guild chest unlock and claim timing, active bonuses and member name
 * colors. Most checks build on smaller ones; for example, CanClaimChest combines IsChestLocked
 * with the guild's last unlock and the user's last claim timestamps. When GuildManager is not
 * initialized or a record is missing, the timestamp getters return 0, which the chest checks treat
 * as no unlock or claim yet. Completed guild boss levels are forwarded to the loaded guild.
 */
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using UnityEngine;

namespace Jallatro.Helpers
{
	public class GuildHelper
	{
		// **************************************************************************** 
		// *** Singleton Instance
		// **************************************************************************** 
		private static readonly GuildHelper m_instance = new GuildHelper();
		public static GuildHelper instance { get { return m_instance; } }
		
		/// <summary>
		/// Item name used for all the building limit lookups below.
		/// </summary>
		public const string GUILD_BUILDING_ITEM_NAME = "guild_hall";
		public const string GUILD_BUILDING_BUY_ITEM_NAME = "guild_hall_lv1";

		// **************************************************************************** 
		// *** Guild config methods
		// **************************************************************************** 
		public GuildsConfig GetConfig()
		{
			// Called by each method that needs config, and every caller handles a null result.
			return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<GuildsConfig>("config", "guilds");
		}

		public int GetMemberLimit(GuildModel guild)
		{
			int memberLimit = 0;
			GuildsConfig config = GetConfig();
			if (config != null)
			{
				// Example: a base limit of 30 at research level 2 passes that level's bonusValue
				// and 30 to BonusHelper, and the result is cast to int. With no config the limit
				// is 0.
				memberLimit = config.memberLimit;
				
				// The bonus applies only when the guild's research level is above 0 and a bonus
				// config exists for that level.
				int grandBazaarLevel = GuildResearchHelper.instance.GetLevel(guild, "GuildMemberLimit");
				if (grandBazaarLevel > 0)
				{
					Jallatro.Data.Config.ResearchBonusLevelConfig grandBazaarConfig = GuildResearchHelper.instance.GetBonusLevelConfig("GuildMemberLimit", grandBazaarLevel);
					if (grandBazaarConfig != null)
					{
						memberLimit = (int)BonusHelper.instance.Apply("GuildMemberLimit", grandBazaarConfig.bonusValue, memberLimit);
					}
				}
			}
			
			return memberLimit;
		}
		
		public int GetKeepLevelRequiredForGuildBuilding()
		{
			return BuildingLimitHelper.instance.GetLevelAvailable(GUILD_BUILDING_ITEM_NAME);
		}
		
		public bool IsGuildBuildingItemAvailable()
		{
			return BuildingLimitHelper.instance.GetCurrentLimit(GUILD_BUILDING_ITEM_NAME) > 0;
		}
		
		public bool HasBuiltGuildBuilding()
		{
			return BuildingLimitHelper.instance.GetNumberOwned(GUILD_BUILDING_ITEM_NAME) > 0;
		}

		// **************************************************************************** 
		// *** membership methods
		// **************************************************************************** 
		public GuildModel GetGuild()
		{
			return MonoBehaviourSingleton<GuildManager>.instance.guild;
		}
		
		public string GetGuildObjectId()
		{
			string objectId = null;
			GuildModel guild = GetGuild();
			if(guild != null)
			{
				objectId = guild.objectId;
			}

			return objectId;
		}
		
		public Jallatro.Constants.GuildMemberRole GetGuildRole()
		{
			return MonoBehaviourSingleton<GuildManager>.instance.guildRole;
		}

		public bool IsGuildMember()
		{
			// Any role other than None counts as membership.
			return !(GetGuildRole() == Jallatro.Constants.GuildMemberRole.None);
		}

		public bool IsGuildOfficer()
		{
			return GetGuildRole() == Jallatro.Constants.GuildMemberRole.Officer;
		}

		public bool IsGuildOwner()
		{
			return GetGuildRole() == Jallatro.Constants.GuildMemberRole.Owner;
		}

		public bool IsMemberOfGuild(GuildModel guild)
		{
			// guild must be non-null. With no loaded guild the left side is null, so the match
			// holds only when guild.objectId is also null.
			return GetGuildObjectId() == guild.objectId;
		}

		public bool IsOfficerOfGuild(GuildModel guild)
		{
			return IsMemberOfGuild(guild) && IsGuildOfficer();
		}

		public bool IsOwnerOfGuild(GuildModel guild)
		{
			return IsMemberOfGuild(guild) && IsGuildOwner();
		}

		public bool CanJoinGuild(GuildModel guild)
		{
			bool canJoin = false;

			// Determine if user is allowed to join guild (guild member count < guild config leaderboard ranking user guild is in)
			if (!IsGuildMember())
			{
				// Only users not already in a guild can join, and only while memberCount is below
				// the limit. A missing config gives a limit of 0, which blocks joining.
				int memberLimit = GetMemberLimit(guild);
				canJoin = (guild.memberCount < memberLimit);
			}

			return canJoin;
		}
		
		public bool CanLeaveGuild(GuildModel guild)
		{
			// Owners cannot leave their own guild, while officers and regular members of it can.
			return IsMemberOfGuild(guild) && !IsOwnerOfGuild(guild);
		}

		public GuildMemberInfoModel GetGuildMember(string userObjectId)
		{
			GuildMemberInfoModel memberInfo = null;
			// Linear search of the loaded guild's members. Returns null for an empty id, a missing
			// guild or member list, or no match, and warns in the first two cases.
			if(!string.IsNullOrEmpty(userObjectId))
			{
				GuildModel guild = GetGuild();

				if(guild != null && guild.guildMembers != null)
				{
					foreach(GuildMemberInfoModel info in guild.guildMembers)
					{
						if(info.objectId == userObjectId)
						{
							memberInfo = info;
							break;
						}
					}
				}
				else
				{
					Debug.LogWarning("Current user is not a member of a guild.");
				}
			}
			else
			{
				Debug.LogWarning("userObjectId is not set.");
			}

			return memberInfo;
		}

		public GuildMemberInfoModel GetGuildMember(GuildChatModel guildChatModel)
		{
			GuildMemberInfoModel memberInfo = null;

			if(guildChatModel != null)
			{
				// Resolves the sender through the id-based overload.
				memberInfo = GetGuildMember(guildChatModel.senderObjectId);
			}
			else
			{
				Debug.LogWarning("guildChatModel is not set.");
			}

			return memberInfo;
		}
		
		// **************************************************************************** 
		// *** chest helper methods
		// **************************************************************************** 
		
		// Gets the chest unlock period (in seconds)
		public int GetChestUnlockPeriod()
		{
			int chestUnlockPeriod = 0;
			GuildsConfig config = GetConfig();
			if(config != null)
			{
				chestUnlockPeriod = config.chestUnlockPeriod;
			}
			
			return chestUnlockPeriod;
		}
		
		// Gets the chest loot period (in seconds)
		public int GetChestLootPeriod()
		{
			int chestLootPeriod = 0;
			GuildsConfig config = GetConfig();
			if(config != null)
			{
				chestLootPeriod = config.chestLootPeriod;
			}
			
			return chestLootPeriod;
		}
		
		// Gets the time (in seconds) that the user last claimed their guild chest reward
		public int GetTimeThatUserLastClaimedChest()
		{
			int time = 0;
			// 0 when GuildManager is not initialized or no claim is recorded.
			if (MonoBehaviourSingleton<GuildManager>.instance.initialized)
			{
				if (MonoBehaviourSingleton<GuildManager>.instance.lastUserChestRewardClaim != null)
				{
					time = MonoBehaviourSingleton<GuildManager>.instance.lastUserChestRewardClaim.timestamp;
				}
			}
			else
			{
				Debug.LogWarning("GuildManager has not been initialized.");
			}
			
			return time;
		}
		
		// Gets the time (in seconds) that the user last unlocked a guild chest
		public int GetTimeThatUserLastUnlockedChest()
		{
			int time = 0;
			if (MonoBehaviourSingleton<GuildManager>.instance.initialized)
			{
				if (MonoBehaviourSingleton<GuildManager>.instance.lastUserChestRewardUnlock != null)
				{
					time = MonoBehaviourSingleton<GuildManager>.instance.lastUserChestRewardUnlock.timestamp;
				}
			}
			else
			{
				Debug.LogWarning("GuildManager has not been initialized.");
			}
			
			return time;
		}

		public int GetTimeRemainingUntilUserCanUnlockChest()
		{
			int timeRemaining = 0;
			
			// Get last unlock time
			int lastUnlockTime = GetTimeThatUserLastUnlockedChest();
			// No recorded unlock means no cooldown, so 0 is returned. Example: a last unlock at
			// 5000 and an unlock period of 3600 give 8600 as the time the user may unlock again. A
			// non-positive remainder also yields 0.
			if (lastUnlockTime > 0)
			{
				// Add period
				int unlockAvailableTime = lastUnlockTime + GetChestUnlockPeriod();
				
				// Check remaining time
				int time = TimeHelper.instance.GetTimeRemainingUntilEvent(unlockAvailableTime);
				if (time > 0)
				{
					timeRemaining = time;
				}
			}
			
			return timeRemaining;
		}
		
		// Gets the time (in seconds) that the guild last unlocked their chest (indicating a new chest bonus reward cycle has begun)
		public int GetTimeThatGuildLastUnlockedChest()
		{
			int time = 0;
			if (MonoBehaviourSingleton<GuildManager>.instance.initialized)
			{
				if (MonoBehaviourSingleton<GuildManager>.instance.lastGuildChestRewardUnlock != null)
				{
					time = MonoBehaviourSingleton<GuildManager>.instance.lastGuildChestRewardUnlock.timestamp;
				}
			}
			else
			{
				Debug.LogWarning("GuildManager has not been initialized.");
			}
			
			return time;
		}
		
		// Gets the amount of time (in seconds) remaining until the guild chest is locked
		public int GetTimeRemainingUntilChestIsLocked()
		{
			int timeRemaining = 0;

			// Get the time the guild unlocked the chest
			int lastUnlockTime = GetTimeThatGuildLastUnlockedChest();
			// With no recorded guild unlock the remaining time is 0, so the chest counts as
			// locked. Example: a guild unlock at 9000 and a loot period of 600 put the lock time
			// at 9600.
			if (lastUnlockTime > 0)
			{
				// Add loot period
				int lockTime = lastUnlockTime + GetChestLootPeriod();
				
				// Check remaining time
				int timeUntilLock = TimeHelper.instance.GetTimeRemainingUntilEvent(lockTime);
				if (timeUntilLock > 0)
				{
					timeRemaining = timeUntilLock;
				}
			}
			
			return timeRemaining;
		}
		
		public bool IsChestLocked()
		{
			return GetTimeRemainingUntilChestIsLocked() <= 0;
		}
		
		// Determines whether or not the user can unlock the chest
		public bool CanUnlockChest()
		{
			// Unlocking needs the chest to be locked and the user's own unlock cooldown to be
			// over.
			return IsChestLocked() && !(GetTimeRemainingUntilUserCanUnlockChest() > 0);
		}
		
		// Determines whether or not a claim is available
		// User has not claimed chest for past chest loot cycle
		public bool CanClaimChest()
		{
			bool canClaim = false;
			if (MonoBehaviourSingleton<GuildManager>.instance.initialized)
			{
				// Example: a guild unlock at 9000 and a user claim at 8000 allow a claim, but a
				// user claim at 9500, after that unlock, does not. A missing claim reads as 0, so
				// any recorded guild unlock qualifies.
				if (IsChestLocked() == false)
				{
					// Claim is available if guild has unlocked chest (for new cycle) after last time user claimed
					canClaim = (GetTimeThatGuildLastUnlockedChest() > GetTimeThatUserLastClaimedChest());
				}
			}
			else
			{
				Debug.LogWarning("GuildManager has not been initialized.");
			}
			
			return canClaim;
		}
		
		// **************************************************************************** 
		// *** Bonus methods
		// **************************************************************************** 
		public System.Collections.Generic.Dictionary<string, object> GetActiveBonuses()
		{
			System.Collections.Generic.Dictionary<string, object> bonuses = null;
			
			// Non-members get null rather than an empty dictionary.
			if(IsGuildMember())
			{
				GuildsConfig config = GetConfig();
				if(config != null)
				{
					bonuses = config.bonuses;
				}
			}

			return bonuses;
		}

		// **************************************************************************** 
		// *** Guild Boss Methods
		// **************************************************************************** 		
		public void UpdateCompletedGuildBossLevels(System.Collections.Generic.List<object> completedLevels)
		{
			// Ignored when GuildManager is not initialized or no guild is loaded.
			if(MonoBehaviourSingleton<GuildManager>.instance.initialized && MonoBehaviourSingleton<GuildManager>.instance.guild != null)
			{
				MonoBehaviourSingleton<GuildManager>.instance.guild.UpdateCompletedGuildBossLevels(completedLevels);
			}
		}
		
		// **************************************************************************** 
		// *** Util Methods
		// **************************************************************************** 
		
		public Color GetGuildMemberNameColor(GuildMemberInfoModel guildMember)
		{
			Color color = GuildColors.USERNAME_DEFAULT;

			if (guildMember != null)
			{
				// The self check runs first, so the user's own name uses USERNAME_SELF even for an
				// owner or officer. A null member gives the default color.
				bool isSelf = UserHelper.instance.GetUserId() == guildMember.objectId;
				
				if (isSelf)
				{
					color = GuildColors.USERNAME_SELF;
				}
				else
				{
					switch (guildMember.guildRole)
					{
						case Jallatro.Constants.GuildMemberRole.Owner:
							color = GuildColors.USERNAME_OWNER;
							break;
						case Jallatro.Constants.GuildMemberRole.Officer:
							color = GuildColors.USERNAME_OFFICER;
							break;
						default:
							// No special coloring for default members
							break;
					}
				}
			}

			return color;
		}

		public bool ShouldShowGuildOwnerYellowDot()
		{
			// Shown only to the owner, and only while the owner intro FTUE flag is not yet done.
			return MonoBehaviourSingleton<GuildManager>.instance.initialized && IsGuildOwner() && !MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("ContextualFTUEGuildOwnerIntroDone");
		}

		public void TrackNavAction(string subNavElementName, string result)
		{
			// Category and screen are fixed, so only the sub-element and result vary.
			AnalyticsHelper.TrackNavAction("city", "guild_ui", subNavElementName, result);
		}
	}
}
