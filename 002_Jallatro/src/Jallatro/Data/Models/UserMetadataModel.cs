/*
 * Holds a player's progress state (level, xp, tier, medals, win streaks, VIP values, keyed
 * resources, flags, timers, counters, research per building, arena lineups, guild) and builds it
 * from a Parse object sent by the server. The ParseObject constructor reads each known key only
 * when present and leaves field defaults otherwise. It routes the keyed maps through the same Set*
 * methods that callers use, so empty flag, timer and counter keys are dropped the same way on both
 * paths. Get* methods read missing keys as 0 or false instead of throwing. Transaction clones it
 * as a snapshot and builds one from a result's metadata so the two can be compared.
 */
using Newtonsoft.Json;
using Parse;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserMetadataModel : ICloneable
	{
		/// <summary>
		/// Starts at 1; the ParseObject constructor replaces it only with a positive server value,
		/// so a missing, zero or negative level leaves 1.
		/// </summary>
		public int level = 1;
		public int xp;
		public int tier;
		public int medals;
		public int consecutiveWins;
		public int pveConsecutiveWins;
		public int vipPoints;
		public int vipTimestamp;
		/// <summary>
		/// The keyed maps start empty rather than null, so the Get* and Set* methods and the
		/// constructor's loops use them without null checks.
		/// </summary>
		public Dictionary<string, int> resources = new Dictionary<string, int>();
		public Dictionary<string, int> resourceTimers = new Dictionary<string, int>();
		public Dictionary<string, bool> flags = new Dictionary<string, bool>();
		public Dictionary<string, int> timers = new Dictionary<string, int>();
		public Dictionary<string, int> counters = new Dictionary<string, int>();
		public Dictionary<string, Dictionary<string, int>> buildingsResearchLevels = new Dictionary<string, Dictionary<string, int>>();
		public Dictionary<string, Dictionary<string, int>> buildingsResearchInvestments = new Dictionary<string, Dictionary<string, int>>();
		public DateTime updatedAt;
		public int lastLoginBonusAt;
		/// <summary>
		/// These start null and are allocated only when the server object carries the matching key,
		/// so readers must allow null.
		/// </summary>
		public List<List<string>> arenaAttackers;
		public List<List<string>> arenaDefenders;
		public List<string> claimedGuildBossLevels;
		/// <summary>
		/// Excluded from JSON, so Clone's serialize-deserialize pass drops it and Clone assigns it
		/// again afterwards; the same holds for guildRole.
		/// </summary>
		[JsonIgnore]
		public GuildModel guild;
		[JsonIgnore]
		public GuildMemberRole guildRole;

		/// <summary>
		/// Json.NET uses this parameterless constructor when Clone deserializes a copy; only the
		/// field initialisers run.
		/// </summary>
		public UserMetadataModel()
		{
		}

		/// <summary>
		/// Intiaize instance from the parse object
		/// </summary>
		/// <param name="parseObject"></param>
		public UserMetadataModel(ParseObject parseObject)
		{
			// UpdatedAt is nullable on a ParseObject; when it is unset, the local DateTime.Now is
			// used instead.
			updatedAt = parseObject.UpdatedAt.HasValue ? parseObject.UpdatedAt.Value : DateTime.Now;

			// level
			if (parseObject.ContainsKey("level"))
			{
				int newLevel = parseObject.Get<int>("level");
				if (newLevel > 0)
				{
					level = newLevel;
				}
			}

			// xp
			if (parseObject.ContainsKey("xp"))
			{
				xp = parseObject.Get<int>("xp");
			}

			// tier
			if (parseObject.ContainsKey("tier"))
			{
				tier = parseObject.Get<int>("tier");
			}

			// medals
			if (parseObject.ContainsKey("medals"))
			{
				medals = parseObject.Get<int>("medals");
			}

			// consecutiveWins
			if (parseObject.ContainsKey("consecutiveWins"))
			{
				consecutiveWins = parseObject.Get<int>("consecutiveWins");
			}

			// pveConsecutiveWins
			if (parseObject.ContainsKey("pveConsecutiveWins"))
			{
				pveConsecutiveWins = parseObject.Get<int>("pveConsecutiveWins");
			}

			// vipPoints
			if (parseObject.ContainsKey("vipPoints"))
			{
				vipPoints = parseObject.Get<int>("vipPoints");
			}

			// vipTimestamp
			if (parseObject.ContainsKey("vipTimestamp"))
			{
				vipTimestamp = parseObject.Get<int>("vipTimestamp");
			}

			// lastLoginBonusAt
			if (parseObject.ContainsKey("lastLoginBonusAt"))
			{
				lastLoginBonusAt = parseObject.Get<int>("lastLoginBonusAt");
			}

			// resources
			if (parseObject.ContainsKey("resources"))
			{
				// Each server entry goes through SetResourceAmount, which overwrites by key; the
				// map is empty at this point, so the result is a plain copy of the server values.
				IDictionary<string, int> dictionary = parseObject.Get<IDictionary<string, int>>("resources");
				foreach (string resourceType in dictionary.Keys)
				{
					SetResourceAmount(resourceType, dictionary[resourceType]);
				}
			}

			// resourceTimers
			if (parseObject.ContainsKey("resourceTimers"))
			{
				IDictionary<string, int> dictionary = parseObject.Get<IDictionary<string, int>>("resourceTimers");
				foreach (string resourceType in dictionary.Keys)
				{
					SetResourceTimer(resourceType, dictionary[resourceType]);
				}
			}

			// flags
			if (parseObject.ContainsKey("flags"))
			{
				// SetFlag returns false and stores nothing for a null or empty key, and that
				// result is ignored here, so such entries are dropped silently; timers and
				// counters below behave the same.
				IDictionary<string, bool> dictionary = parseObject.Get<IDictionary<string, bool>>("flags");
				foreach (string flag in dictionary.Keys)
				{
					SetFlag(flag, dictionary[flag]);
				}
			}

			// timers
			if (parseObject.ContainsKey("timers"))
			{
				IDictionary<string, int> dictionary = parseObject.Get<IDictionary<string, int>>("timers");
				foreach (string timer in dictionary.Keys)
				{
					SetTimer(timer, dictionary[timer]);
				}
			}

			// counters
			if (parseObject.ContainsKey("counters"))
			{
				IDictionary<string, int> dictionary = parseObject.Get<IDictionary<string, int>>("counters");
				foreach (string counter in dictionary.Keys)
				{
					SetCounter(counter, dictionary[counter]);
				}
			}

			// arenaAttackers
			if (parseObject.ContainsKey("arenaAttackers"))
			{
				// Exactly three empty inner lists are made first, and the server's inner lists
				// fill them in order by index. With fewer than three, the later slots stay empty;
				// with more than three, the index runs past the end and List throws
				// ArgumentOutOfRangeException.
				arenaAttackers = new List<List<string>>()
				{
				new List<string>(),
				new List<string>(),
				new List<string>()
				};

				IList<IList<string>> serverAttackers = parseObject.Get<IList<IList<string>>>("arenaAttackers");
				int listIndex = 0;
				foreach (IList<string> serverAttacker in serverAttackers)
				{
					foreach (string objectId in serverAttacker)
					{
						arenaAttackers[listIndex].Add(objectId);
					}

					listIndex++;
				}
			}

			// arenaDefenders
			if (parseObject.ContainsKey("arenaDefenders"))
			{
				// Same three-slot layout and copy by position as arenaAttackers.
				arenaDefenders = new List<List<string>>()
				{
				new List<string>(),
				new List<string>(),
				new List<string>()
				};

				IList<IList<string>> serverDefenders = parseObject.Get<IList<IList<string>>>("arenaDefenders");
				int listIndex = 0;
				foreach (IList<string> serverDefender in serverDefenders)
				{
					foreach (string objectId in serverDefender)
					{
						arenaDefenders[listIndex].Add(objectId);
					}

					listIndex++;
				}
			}

			// buildingResearchLevels
			if (parseObject.ContainsKey("buildingsResearchLevels"))
			{
				// A new inner dictionary is built for each building and filled with each research
				// type's level, so the model's dictionaries are distinct from the ones the Parse
				// object returned.
				IDictionary<string, IDictionary<string, int>> serverBuildingDictionary = parseObject.Get<IDictionary<string, IDictionary<string, int>>>("buildingsResearchLevels");
				foreach (string buildingID in serverBuildingDictionary.Keys)
				{
					Dictionary<string, int> allResearchLevels = new Dictionary<string, int>();
					buildingsResearchLevels.Add(buildingID, allResearchLevels);

					IDictionary<string, int> serverAllResearchLevels = serverBuildingDictionary[buildingID];
					foreach (KeyValuePair<string, int> serverResearchLevelKvp in serverAllResearchLevels)
					{
						string type = serverResearchLevelKvp.Key;
						// This local level hides the level field inside the loop; the player's
						// level is not changed here.
						int level = serverResearchLevelKvp.Value;
						allResearchLevels.Add(type, level);
					}
				}
			}

			// buildingsResearchInvestments
			if (parseObject.ContainsKey("buildingsResearchInvestments"))
			{
				IDictionary<string, IDictionary<string, int>> serverBuildingDictionary = parseObject.Get<IDictionary<string, IDictionary<string, int>>>("buildingsResearchInvestments");
				foreach (string buildingID in serverBuildingDictionary.Keys)
				{
					Dictionary<string, int> allResearchInvestments = new Dictionary<string, int>();
					buildingsResearchInvestments.Add(buildingID, allResearchInvestments);

					IDictionary<string, int> serverAllResearchInvestments = serverBuildingDictionary[buildingID];
					foreach (KeyValuePair<string, int> serverResearchInvestmentKvp in serverAllResearchInvestments)
					{
						string type = serverResearchInvestmentKvp.Key;
						int investment = serverResearchInvestmentKvp.Value;
						allResearchInvestments.Add(type, investment);
					}
				}
			}

			// guild
			if (parseObject.ContainsKey("guild"))
			{
				ParseObject parseObjectGuild = parseObject.Get<ParseObject>("guild");
				// A present but null guild pointer leaves guild null and skips guildRole, so
				// guildRole stays at its default enum value whenever there is no guild.
				if (parseObjectGuild != null)
				{
					guild = new GuildModel(parseObjectGuild);

					// guildRole
					if (parseObject.ContainsKey("guildRole"))
					{
						string stringGuildRole = parseObject.Get<string>("guildRole");
						guildRole = EnumUtil.Parse<GuildMemberRole>(stringGuildRole);
					}
				}
			}

			// claimedGuildBossLevels
			if (parseObject.ContainsKey("claimedGuildBossLevels"))
			{
				// Allocated only when the key exists; the strings are copied into a new list that
				// the model owns.
				claimedGuildBossLevels = new List<string>();
				IList<string> serverClaimedLevels = parseObject.Get<IList<string>>("claimedGuildBossLevels");
				foreach (string level in serverClaimedLevels)
				{
					claimedGuildBossLevels.Add(level);
				}
			}
		}

		/// <summary>
		/// Deep clone copy from the current model
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Serializing and then deserializing yields a new object with its own dictionaries and
			// lists for every JSON field, so edits to the copy don't reach this instance.
			UserMetadataModel model = JsonConvert.DeserializeObject<UserMetadataModel>(JsonConvert.SerializeObject(this));
			// The guild is copied through its own Clone; a null guild stays null on the copy.
			model.guild = guild != null ? guild.Clone() as GuildModel : null;
			model.guildRole = guildRole;
			return model;
		}

		/// <summary>
		/// Get the current amount for the resource type
		/// </summary>
		/// <param name="resourceType"></param>
		/// <returns></returns>
		public int GetResourceAmount(string resourceType)
		{
			// A missing resource reads as 0, so callers cannot tell an absent key from a stored
			// zero.
			int resource = 0;
			if (resources.ContainsKey(resourceType))
			{
				resource = resources[resourceType];
			}

			return resource;
		}

		/// <summary>
		/// Set the current amount for the resource type
		/// </summary>
		/// <param name="resourceType"></param>
		/// <param name="amount"></param>
		public void SetResourceAmount(string resourceType, int amount)
		{
			// Inserts or overwrites with no empty-key check, unlike SetFlag, SetTimer and
			// SetCounter; a null key makes the dictionary indexer throw ArgumentNullException.
			resources[resourceType] = amount;
		}

		/// <summary>
		/// Get the current timer for the resource type
		/// </summary>
		/// <param name="resourceType"></param>
		/// <returns></returns>
		public int GetResourceTimer(string resourceType)
		{
			int resource = 0;
			if (resourceTimers.ContainsKey(resourceType))
			{
				resource = resourceTimers[resourceType];
			}

			return resource;
		}

		/// <summary>
		/// Set the current timer for the resource type
		/// </summary>
		/// <param name="resourceType"></param>
		/// <param name="timer"></param>
		public void SetResourceTimer(string resourceType, int timer)
		{
			resourceTimers[resourceType] = timer;
		}

		/// <summary>
		/// Check if the flag is set
		/// </summary>
		/// <returns></returns>
		public bool GetFlag(string flag)
		{
			// A flag that was never set reads as false.
			bool value = false;
			if (flags.ContainsKey(flag))
			{
				value = flags[flag];
			}

			return value;
		}

		/// <summary>
		/// Set the flag value
		/// </summary>
		/// <param name="flag"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool SetFlag(string flag, bool value)
		{
			// A null or empty name is rejected and reported through the false return; otherwise
			// the value is inserted or overwritten and true is returned.
			if (string.IsNullOrEmpty(flag))
			{
				return false;
			}

			flags[flag] = value;
			return true;
		}

		/// <summary>
		/// Get the timer value for the given key
		/// </summary>
		/// <param name="timer"></param>
		/// <returns></returns>
		public int GetTimer(string timer)
		{
			// Unknown timer keys read as 0.
			int value = 0;
			if (timers.ContainsKey(timer))
			{
				value = timers[timer];
			}

			return value;
		}

		/// <summary>
		/// Set the timer value. Key will be created if the key does not exist
		/// </summary>
		/// <param name="timer"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool SetTimer(string timer, int value)
		{
			// Same empty-key guard and insert-or-overwrite as SetFlag.
			if (string.IsNullOrEmpty(timer))
			{
				return false;
			}

			timers[timer] = value;
			return true;
		}

		/// <summary>
		/// Get the value of the counter for the given key
		/// </summary>
		/// <param name="counter"></param>
		/// <returns></returns>
		public int GetCounter(string counter)
		{
			// Unknown counter keys read as 0; to increment, read with GetCounter, add, then write
			// with SetCounter.
			int value = 0;
			if (counters.ContainsKey(counter))
			{
				value = counters[counter];
			}

			return value;
		}

		/// <summary>
		/// Set the value of the counter. Key will be created if it does not exist.
		/// </summary>
		/// <param name="counter"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool SetCounter(string counter, int value)
		{
			if (string.IsNullOrEmpty(counter))
			{
				return false;
			}

			counters[counter] = value;
			return true;
		}
	}
}
