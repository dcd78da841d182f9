/*
 * Reads and updates the signed-in player's progression through one shared instance. Identity comes
 * from the current user. Level, XP and saved flags, timers and counters come from the user
 * metadata. The XP table and level cap come from the "user" game config. Metadata stores level and
 * xp separately, with xp being progress inside the current level, while the config table holds the
 * cumulative XP at the start of each level, so most XP math converts between the two forms.
 * GrantXP is the only path here that changes the level, and it fires the level-up side effects.
 * Before UserManager has initialized, getters fall back to defaults and setters do nothing.
 */
namespace Jallatro.Helpers
{
	public class UserHelper
	{
		/// <summary>
		/// Created once, eagerly; every caller goes through instance, and the helper keeps no other
		/// state of its own.
		/// </summary>
		private static readonly UserHelper m_instance = new UserHelper();

		public static UserHelper instance
		{
			get
			{
				return m_instance;
			}
		}
		
		/// <summary>
		/// Looked up on every call rather than cached; the callers below treat a null result by
		/// falling back to defaults.
		/// </summary>
		public Data.Config.UserConfig GetConfig()
		{
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<Data.Config.UserConfig>("config", "user");
		}

		/// <summary>
		/// Returns null and logs a warning until UserManager has a current user.
		/// </summary>
		public string GetUserId()
		{
			string userId = null;

			if (MonoBehaviourSingleton<UserManager>.instance.currentUser != null)
			{
				userId = MonoBehaviourSingleton<UserManager>.instance.currentUser.objectId;
			}
			else
			{
				UnityEngine.Debug.LogWarning("Current User has not been initialized yet.");
			}

			return userId;
		}

		public string GetUsername()
		{
			string username = null;

			if (MonoBehaviourSingleton<UserManager>.instance.currentUser != null)
			{
				username = MonoBehaviourSingleton<UserManager>.instance.currentUser.username;
			}
			else
			{
				UnityEngine.Debug.LogWarning("Current User has not been initialized yet.");
			}

			return username;
		}

		/// <summary>
		/// Gated on UserManager.initialized rather than on a null check. Before initialization
		/// every getter below returns its default and every setter is a no-op.
		/// </summary>
		public Data.Models.UserMetadataModel GetMetadata()
		{
			Data.Models.UserMetadataModel metadata = null;

            if (MonoBehaviourSingleton<UserManager>.instance.initialized)
			{
				metadata = MonoBehaviourSingleton<UserManager>.instance.metadata;
			}
			else
			{
				UnityEngine.Debug.LogWarning("UserManager has not been initialized yet.");
			}

			return metadata;
		}

		/// <summary>
		/// Falls back to level 1 when metadata is unavailable.
		/// </summary>
		public int GetLevel()
		{
			int level = 1;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				level = metadata.level;
			}

			return level;
		}

		/// <summary>
		/// XP earned within the current level, not the lifetime total; 0 without metadata.
		/// </summary>
		public int GetXP()
		{
			int xp = 0;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				xp = metadata.xp;
			}

			return xp;
		}

		public int GetMaxLevel()
		{
			int maxLevel = 1;

			Data.Config.UserConfig userConfig = GetConfig();

			if (userConfig != null)
			{
				maxLevel = userConfig.maxLevel;
			}

			return maxLevel;
		}

		/// <summary>
		/// Scans the cumulative table from the highest level down and returns the first level whose
		/// threshold is reached. Example: with table {0,100,250} and 130 XP, index 2 needs 250 (no)
		/// and index 1 needs 100 (yes), so the result is level 2. XP below every entry, or a
		/// missing config, yields level 1.
		/// </summary>
		public int GetLevelForTotalXP(int totalXP)
		{
			int level = 1;

			Data.Config.UserConfig userConfig = GetConfig();

			if (userConfig != null)
			{
				for (int i = userConfig.totalXPByLevel.Length - 1; i >= 0; --i)
				{
					if (totalXP >= userConfig.totalXPByLevel[i])
					{
						level = i + 1;
                        break;
					}
				}
			}

			return level;
		}

		/// <summary>
		/// Maps a 1-based level to its table entry, the cumulative XP needed to reach that level.
		/// Levels past the end of the table yield 0, which GetXPRequiredForLevel uses to detect the
		/// top level.
		/// </summary>
		public int GetXPTotalForLevel(int level)
		{
			int xpTotal = 0;

			Data.Config.UserConfig userConfig = GetConfig();

			if (userConfig != null)
			{
				int levelIndex = level - 1;

				if (levelIndex < userConfig.totalXPByLevel.Length)
				{
					xpTotal = userConfig.totalXPByLevel[levelIndex];
				}
			}

			return xpTotal;
		}

		/// <summary>
		/// Rebuilds lifetime XP as the level's starting total plus the progress inside it. With
		/// table {0,100,250}, level 2 and xp 30 give 130.
		/// </summary>
		public int GetXPTotal()
		{
			return GetXPTotalForLevel(GetLevel()) + GetXP();
		}

		/// <summary>
		/// The cap is the cumulative XP of the max level, so a player at max level keeps no further
		/// progress XP.
		/// </summary>
		public int GetMaxXPTotal()
		{
			return GetXPTotalForLevel(GetMaxLevel());
		}

		/// <summary>
		/// Width of the given level's band: the next level's start minus this level's start. With
		/// {0,100,250}, level 2 needs 150. If the next level lies past the table (its total reads
		/// as 0), or the totals do not increase, int.MaxValue is returned as an unreachable
		/// requirement.
		/// </summary>
		public int GetXPRequiredForLevel(int level)
		{
			int required = int.MaxValue;

			int xpTotalCurrentLevel = GetXPTotalForLevel(level + 1);

			if (xpTotalCurrentLevel > 0)
			{
				int xpTotalPreviousLevel = GetXPTotalForLevel(level);

				if (xpTotalCurrentLevel > xpTotalPreviousLevel)
				{
					required = xpTotalCurrentLevel - xpTotalPreviousLevel;
				}
			}

			return required;
		}

		public int GetXPRequiredForCurrentLevel()
		{
			int level = GetLevel();
			return GetXPRequiredForLevel(level);
		}

		/// <summary>
		/// Returns the XP actually applied after capping. Returns 0 when nothing changed: no
		/// metadata, a non-positive grant, or already at the cap.
		/// </summary>
		public int GrantXP(int xp)
		{
			int xpActual = 0;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				int initialLevel = GetLevel();

				int xpTotal = GetXPTotal();
				// Works on lifetime totals so that a grant crossing several levels is resolved in
				// one step.
				int xpTotalNew = xpTotal + xp;
				int xpTotalMax = GetMaxXPTotal();
				// Example: table {0,100,250}, max level 3, player at level 2 with xp 30 (total
				// 130), grant of 200. The new total of 330 is capped to 250, the level becomes 3
				// with xp 0, and 120 is returned.
				int xpTotalNewCapped = UnityEngine.Mathf.Min(xpTotalNew, xpTotalMax);

				if (xpTotalNewCapped > xpTotal)
				{
					int levelNew = GetLevelForTotalXP(xpTotalNewCapped);
					int xpTotalLevelNew = GetXPTotalForLevel(levelNew);
					int xpNew = xpTotalNewCapped - xpTotalLevelNew;

                    // Metadata is written before the level-up side effects, so anything they read
                    // already sees the new level.
                    metadata.level = levelNew;
					metadata.xp = xpNew;
					
					// calculate the actual amount of XP gained accounting for capping
					xpActual = xpTotalNewCapped - xpTotal;

					// The HUD bar is tweened to the new lifetime total only when the HUD and its
					// bar exist, so grants made elsewhere still succeed.
					if (HUDManager.instance != null && HUDManager.instance.xpBar != null)
					{
						HUDManager.instance.xpBar.tweenTotalXPValue = xpTotalNewCapped;
					}

					// Runs once per grant even when several levels were crossed. Both initialLevel
					// and levelNew are passed on so the managers and the level-up display can
					// cover the whole range.
					if (levelNew != initialLevel)
					{
						// refill the energies
						EnergyHelper.instance.Refill("PVEEnergy");
						EnergyHelper.instance.Refill("PVPEnergy");

						// initialize any managers affected by this level up
						MonoBehaviourSingleton<UserManager>.instance.StartInitializeManagersOnLevelUpCoroutine(initialLevel, levelNew);

                        // queue a DisplayUserLevelUpIdleAction
                        Data.Idle.IdleAction idleAction = new Data.Idle.DisplayUserLevelUpIdleAction()
                        {
                            priority = MonoBehaviourSingleton<IdleActionManager>.instance.GetActionPriority<Data.Idle.DisplayUserLevelUpIdleAction>(),
                            previousLevel = initialLevel
                        };

                        MonoBehaviourSingleton<IdleActionManager>.instance.QueueAction(idleAction, true);

                        // set an analytics user prop whenever the player levels up
                        AnalyticsHelper.SetUserProp("player_level", levelNew);

						// send an analytics event on level up as well, including the new level as an event parameter
						AnalyticsHelper.TrackPublisherEvent("player_level_ups", new System.Collections.Generic.Dictionary<string, object>
						{
							{ "new_level", levelNew }
						});

                        MonoBehaviourSingleton<AchievementManager>.instance.SetMaxUserAchievement("PlayerLevel", levelNew);
					}
				}
			}

			return xpActual;
		}

		/// <summary>
		/// The int cast drops any fractional part of the bonused amount, so 12.5 becomes 12.
		/// </summary>
		public int GrantXPWithBonus(int xp)
		{
			int xpWithBonus = (int)Helpers.BonusHelper.instance.ApplyActiveBonus("UserXP", xp);
			return GrantXP(xpWithBonus);
		}

		/// <summary>
		/// Like the other plain setters here, this writes only to local metadata and queues no
		/// transaction.
		/// </summary>
		public void SetTier(int value)
		{
			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				metadata.tier = value;
			}
		}

		public void SetMedals(int value)
		{
			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				metadata.medals = value;
			}
		}

		public void SetConsecutiveWins(int value)
		{
			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				metadata.consecutiveWins = value;
			}
		}

		public void SetPVEConsectiveWins(int value)
		{
			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				metadata.pveConsecutiveWins = value;
			}
		}

		public bool GetMetadataFlag(string flag)
		{
			bool flagValue = false;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				flagValue = metadata.GetFlag(flag);
			}

			return flagValue;
		}

		/// <summary>
		/// Returns whether the stored value changed. A server transaction is queued only when the
		/// value changed and sendTransaction is set, so writing the same value again sends nothing.
		/// </summary>
		public bool SetMetadataFlag(string flag, bool value, bool sendTransaction = true)
		{
			bool updated = false;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				updated = metadata.SetFlag(flag, value);

				if (updated && sendTransaction)
				{
					System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>()
					{
						{ "flagName", flag },
						{ "flagValue", value }
					};

                    MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Data.Transactions.Transaction("UpdateMetadataFlag", parameters));
				}
			}

			return updated;
		}

		/// <summary>
		/// Returns 0 before initialization.
		/// </summary>
		public int GetMetadataTimer(string timer)
		{
			int timerValue = 0;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				timerValue = metadata.GetTimer(timer);
			}

			return timerValue;
		}

		/// <summary>
		/// Same change-then-queue pattern as SetMetadataFlag, with the timer name and value as
		/// parameters.
		/// </summary>
		public bool SetMetadataTimer(string timer, int value, bool sendTransaction = true)
		{
			bool updated = false;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				updated = metadata.SetTimer(timer, value);

				if (updated && sendTransaction)
				{
					System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>()
					{
						{ "timerName", timer },
						{ "timerValue", value }
					};

                    MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Data.Transactions.Transaction("UpdateMetadataTimer", parameters));
				}
			}

			return updated;
		}

		public int GetMetadataCounter(string counter)
		{
			int counterValue = 0;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				counterValue = metadata.GetCounter(counter);
			}

			return counterValue;
		}

		/// <summary>
		/// Same change-then-queue pattern as SetMetadataFlag, with the counter name and value as
		/// parameters.
		/// </summary>
		public bool SetMetadataCounter(string counter, int value, bool sendTransaction)
		{
			bool updated = false;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				updated = metadata.SetCounter(counter, value);

				if (updated && sendTransaction)
				{
					System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>()
					{
						{ "counterName", counter },
						{ "counterValue", value }
					};

                    MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Data.Transactions.Transaction("UpdateMetadataCounter", parameters));
				}
			}

			return updated;
		}

		/// <summary>
		/// Returns false before initialization. Otherwise the result of SetCounter decides whether
		/// a transaction is queued.
		/// </summary>
		public bool IncrementMetadataCounter(string counter, int delta, bool sendTransaction)
		{
			bool updated = false;

			Data.Models.UserMetadataModel metadata = GetMetadata();

			if (metadata != null)
			{
				// Grab the current count, increment it by the delta value,
				// then update the count in a single step

				int oldCount = metadata.GetCounter(counter);

				updated = metadata.SetCounter(counter, oldCount + delta);

				if (updated && sendTransaction)
				{
					System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>()
					{
						{ "counterName", counter },
						{ "counterValue", oldCount + delta }
					};

                    MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Data.Transactions.Transaction("UpdateMetadataCounter", parameters));
				}
			}

			return updated;
		}
	}
}
