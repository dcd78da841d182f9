/*
 * Tracks player stats (achievement counts) and passes each change on to objectives, the VIP points
 * counter and platform achievements. Initialize resets state and sends a "GetAchievementData"
 * transaction. When its result arrives, the user's stored counts become AchievementEntry objects,
 * the platform config is loaded and initialized turns true. Updates made before that point are
 * queued in m_cachedAchievements and replayed in order once loading succeeds. Each applied update
 * goes through UpdateUserAchievement, which updates objectives, then the matching entry, then
 * checks every configured platform achievement for unlocking.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Constants;

/// <summary>
/// Jallatro.Data.Entry.AchievementEntry manager, used for centralizing tracking of player actions.
/// 
/// Achievements can be used for objectives as well as other mechanics within the game.
/// 
/// All achievement names associated with this class are set externally from our backend.
/// 
/// </summary>

public class AchievementManager : MonoBehaviourSingleton<AchievementManager> 
{
    /// <summary>
    /// Update kinds passed to UpdateUserAchievement; they also select which ObjectiveHelper calls
    /// run and which AchievementEntry method changes the count.
    /// </summary>
    const string UPDATE_INCREMENT       = "increment";
    const string UPDATE_SET             = "set";
    const string UPDATE_SET_MAX         = "setMax";

    // Stat prefixes of the economy achievements ("Earned" + resource type, ...)
    public static class ECONOMY_ACHIEVEMENT_TYPE
    {
        public const string Harvested = "Harvested";
        public const string Earned = "Earned";
    }

	public Jallatro.Data.Config.PlatformConfig platformConfig;

	/// <summary>
	/// One update recorded while the manager is uninitialized, replayed with the same type, stat
	/// and value by ApplyCachedAchievementEntries.
	/// </summary>
	private class CachedAchievementEntry
	{
		public string update;
		public string stat;
		public int value;

		public override string ToString ()
		{
			return "update:" + update + ", stat: " + stat + ", value: " + value;
		}
	}

	/// <summary>
	/// Grows until a load succeeds; if the data request fails, updates keep queuing here.
	/// </summary>
	private List<CachedAchievementEntry> m_cachedAchievements = new List<CachedAchievementEntry>();

	public bool initialized {get; private set;}
	public List<Jallatro.Data.Entry.AchievementEntry> allAchievements {get; private set;}


    void Awake () 
	{
        DontDestroyOnLoad(gameObject);
    }

	/// <summary>
	/// initialized stays false until GetAchievementDataResult succeeds, so calling this again
	/// mid-session makes new updates queue until the reload finishes.
	/// </summary>
	public void Initialize()
	{
        _debug("initializing AchievementManager...");

		Reset();
		GetAchievementData();
	}

	private void Reset()
	{
        _debug("resetting AchievementManager...");

        initialized = false;
        allAchievements = null;
    }

    private void GetAchievementData()
	{
        _debug("requesting achievement data...");

		Jallatro.Data.Transactions.Transaction transaction = new Jallatro.Data.Transactions.Transaction("GetAchievementData", GetAchievementDataResult);
		transaction.ignoreQueue = true;
		TransactionManager.instance.AddTransaction(transaction);
	}

	private void GetAchievementDataResult(Jallatro.Data.Transactions.TransactionResult result)
	{
		if (!result.success)
		{
			_warn("GetAchievementDataResult - error getting achievement data, " + result.errorMessage);
			return;
		}

		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data == null)
		{
			_warn("GetAchievementDataResult - transaction data is empty or malformed, " + JsonConvert.SerializeObject(result.data));
			return;
		}

		List<Jallatro.Data.Models.UserAchievementModel> userAchievements = new List<Jallatro.Data.Models.UserAchievementModel>();
		// A missing "userAchievements" key aborts loading and leaves the manager uninitialized,
		// while a present but non-list value continues with no stored counts.
		if (data.ContainsKey("userAchievements")) 
		{
			List<object> aData = data["userAchievements"] as List<object>;
			if (aData != null)
			{
				// The foreach casts each element to Parse.ParseObject, so the list is expected to
				// hold only those.
				foreach (Parse.ParseObject o in aData) 
				{
					Jallatro.Data.Models.UserAchievementModel model = new Jallatro.Data.Models.UserAchievementModel(o);
					userAchievements.Add(model);
				}
			}
		} 
		else 
		{
            _warn("GetAchievementDataResult - unable to get user achievements.");
			return;
		}

		// Created only after the data checks pass, so allAchievements stays null after any failed
		// load.
		allAchievements = new List<Jallatro.Data.Entry.AchievementEntry>();

		PopulateUserAchievements(userAchievements);

		// Outside production the sandbox platform config is loaded instead.
		string configName = (SessionManager.instance.isProduction) ? "platform" : "platform_sandbox";
		platformConfig = GameConfigManager.instance.GetGameConfig<Jallatro.Data.Config.PlatformConfig>("config", configName );

		// Must be set before the queue is replayed, because UpdateUserAchievement would otherwise
		// queue the replayed updates again.
		initialized = true;


        _debug("AchievementManager initialized.");

        ApplyCachedAchievementEntries();
        VIPHelper.instance.RefreshSeen();
    }

    private void PopulateUserAchievements(List<Jallatro.Data.Models.UserAchievementModel> userAchievements)
	{
		foreach (Jallatro.Data.Models.UserAchievementModel m in userAchievements)
		{
			Jallatro.Data.Entry.AchievementEntry entry = new Jallatro.Data.Entry.AchievementEntry(m.name);
			entry.UpdateModel(m);
			allAchievements.Add(entry);
		}
	}

    private void ApplyCachedAchievementEntries()
	{
		if (!instance.initialized)
		{
			_warn ("ApplyCachedAchievementEntries - AchievementManager is not initialized, not applying cached achievements.");
			return;
		}

		foreach (CachedAchievementEntry e in m_cachedAchievements)
		{
			UpdateUserAchievement (e.update, e.stat, e.value);
			_debug ("applying cached achievement update: " + e.ToString ());
		}

		// Replaced once the replay loop has applied every queued update, so none is applied twice.
		m_cachedAchievements = new List<CachedAchievementEntry>();
	}
		
	public void IncrementUserAchievement (string stat, int delta)
	{
		UpdateUserAchievement (UPDATE_INCREMENT, stat, delta);
	}

	/// <summary>
	/// Applies each eligible resource delta as its own increment; for example, prefix "Earned" with
	/// {"Wood": 5} increments stat "EarnedWood" by 5, and dust resources are skipped.
	/// </summary>
	public void IncrementEconomyAchievement(string statPrefix, Dictionary<string, int> resourcesDelta)
	{
		foreach (KeyValuePair<string, int> resourceDelta in resourcesDelta)
		{
			if( EconomyAchievementEligible(resourceDelta.Key) )
			{
				IncrementEconomyAchievement( statPrefix, resourceDelta.Key, resourceDelta.Value );
			}
		}
	}

	public void IncrementEconomyAchievement(string statPrefix, string resourceType, int delta)
	{
		// Eligibility is checked again here so direct callers of this overload also skip dust
		// resources.
		if (EconomyAchievementEligible (resourceType))
		{
			string stat = statPrefix + resourceType;
			AchievementManager.instance.IncrementUserAchievement (stat, delta);
		}
	}


	private bool EconomyAchievementEligible(string resourceName)
	{
		// Every resource counts except those that ItemPromotionManager classes as dust.
		bool isEligible = true;

		if (ItemPromotionManager.IsDustResource(resourceName))
		{
			isEligible = false;
		}

		return isEligible;
	}
	public void SetUserAchievement (string stat, int value)
	{
		UpdateUserAchievement (UPDATE_SET, stat, value);
	}

	public void SetMaxUserAchievement (string stat, int max)
	{
		UpdateUserAchievement (UPDATE_SET_MAX, stat, max);
	}

	private void UpdateUserAchievement(string updateType, string stat, int value)
	{
		// Before initialization the update is only queued; objectives, entries and platform
		// achievements are untouched until the replay.
		if (!this.initialized)
		{
			CachedAchievementEntry entry = new CachedAchievementEntry ();
			entry.update = updateType;
			entry.stat = stat;
			entry.value = value;
			m_cachedAchievements.Add (entry);


            _debug ("AchievementManager is not initialized, caching achievement update: " + entry.ToString ());
			return;
		}


		// Objectives see the update first; a plain set touches only lifetime objectives, while
		// increment and setMax touch trigger objectives too.
		if (updateType == UPDATE_INCREMENT)
		{
			ObjectiveHelper.instance.IncrementTriggerObjectives (stat, value);
			ObjectiveHelper.instance.IncrementLifetimeObjectives (stat, value);
		}
		else if (updateType == UPDATE_SET)
		{
			ObjectiveHelper.instance.SetLifetimeObjectives(stat, value);
		}
		else if (updateType == UPDATE_SET_MAX)
		{
			ObjectiveHelper.instance.SetMaxTriggerObjectives(stat, value);
			ObjectiveHelper.instance.SetMaxLifetimeObjectives(stat, value);
		}


		// An unknown stat gets a fresh entry, so a stat can be tracked even if the backend never
		// returned it.
		Jallatro.Data.Entry.AchievementEntry achievementEntry = GetAchievementByName(stat);
		if (achievementEntry == null)
		{
			achievementEntry = new Jallatro.Data.Entry.AchievementEntry(stat);
			allAchievements.Add(achievementEntry);
		}
			
		if (updateType == UPDATE_INCREMENT)
		{
			achievementEntry.IncrementCount(value);
            // Increments of the stat named by VIPHelper also add the same amount to VIP points;
            // set and setMax do not.
            if (stat == VIPHelper.instance.GetAchievementName())
            {
                VIPHelper.instance.IncrementPoints(value);
            }
		}
		else if (updateType == UPDATE_SET)
		{
			achievementEntry.SetCount(value);
		}
		else if (updateType == UPDATE_SET_MAX)
		{
			achievementEntry.SetMaxCount(value);
		}
		else
		{
			// For an unsupported type a new entry may still have been created above, and the
			// platform check below still runs.
			_warn("UpdateUserAchievements - update type in not supported: " + updateType);
		}

		// Runs after every applied update, so a platform achievement unlocks as soon as its stat
		// meets the objective.
		UpdatePlatformAchievements();
	}

	/// <summary>
	/// Linear scan in which the last entry with a matching name wins; returns null when none
	/// matches or before data is loaded.
	/// </summary>
	public Jallatro.Data.Entry.AchievementEntry GetAchievementByName(string achievementName)
	{
		Jallatro.Data.Entry.AchievementEntry entry = null;
		if (allAchievements != null)
		{
			foreach (Jallatro.Data.Entry.AchievementEntry a in allAchievements)
			{
				if (a.name == achievementName)
				{
					entry = a;
				}
			}
		}
		return entry;
	}

	/// <summary>
	/// Returns 0 both for an unknown stat and before initialization, so callers cannot tell those
	/// cases from a real zero count.
	/// </summary>
	public int GetAchievementCountByName(string achievementName) 
	{
		int count = 0;
		if (initialized) 
		{
			Jallatro.Data.Entry.AchievementEntry entry = GetAchievementByName(achievementName);
			if (entry != null) 
			{
				count = entry.count;
			}
		} 
		else 
		{
			Debug.LogWarning("AchievementManager has not been initialized yet.");
		}

		return count;
	}

	/// <summary>
	/// Returns null rather than an empty dictionary when no entry yields a payload; Dictionary.Add
	/// throws if two entries share a name.
	/// </summary>
	public Dictionary<string, object> GetAllTransactionPayloads()
	{
		Dictionary<string, object> entries = null;
		if (allAchievements != null) 
		{
			foreach (Jallatro.Data.Entry.AchievementEntry a in allAchievements)
			{
				Dictionary<string, object> p = a.GetTransactionPayload();
				if (p != null)
				{
					if (entries == null)
					{
						entries = new Dictionary<string, object>();
					}
					entries.Add(a.name, p);
				}
			}
		}
		return entries;
	}

    /// <summary>
    /// Update platform achievements when a new user achievement count increases.
    /// </summary>
    private void UpdatePlatformAchievements()
	{
        // Skipped until the platform config has been loaded during initialization.
        if (platformConfig != null) 
		{
            // loop through all of the configured achievements
            foreach (string achievementName in platformConfig.AchievementNames) 
			{
                // check if the achievement is already unlocked, only continue if it's not
                int count = PlayerPrefs.GetInt(platformConfig.GetAchievementId(achievementName), 0);
                // A stored 1 under the platform achievement id marks it as already unlocked on
                // this device, so it is not reported again.
                if (count == 0)
				{
                    // get the stat using the achievement name and test the achievement count to see if the criteria is met and the achievement needs to be unlocked
                    int currentCount = GetAchievementCountByName(platformConfig.GetAchievementStat(achievementName));
                    bool success = ObjectiveHelper.instance.MeetsObjective(platformConfig.GetAchievementObjective(achievementName), currentCount);
                    if (success) 
					{
                        // mark the achievement as unlock in the platform and in user prefs
                        UnlockPlatformAchievement(achievementName);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Expects platformConfig to be loaded; the platform call and the prefs flag happen only when
	/// the id is non-empty.
	/// </summary>
	public void UnlockPlatformAchievement(string achievementName)
	{
		// make sure gameCenterId is not null before trying to unlock
		string gameCenterId = platformConfig.GetAchievementId (achievementName);
		if (!string.IsNullOrEmpty (gameCenterId))
		{
			PlatformBindings.UnlockGameCenterAchievement(gameCenterId);

			// save the game center achievement for preservation
			PlayerPrefs.SetInt(gameCenterId, 1);
			// Saved at once so the unlocked flag persists even if the app quits right after.
			PlayerPrefs.Save ();
		}
	}

    /// <summary>
    /// Messages are discarded; only _warn writes to the Unity log.
    /// </summary>
    private void _debug(string message)
    {
    }

    private void _warn(string message)
    {
        Debug.LogWarning("AchievementManager WARN: " + message);
    }
}
