/*
 * Evaluates lists of prerequisite dictionaries against current game state, and writes back the
 * user metadata that timer and flag prerequisites read. CheckPrerequisites walks a list and stops
 * at the first entry that fails. CheckPrerequisite reads each entry's type through
 * PrerequisiteUtil and sends it to a private check, which compares the entry's values with server
 * time, user metadata, quests, achievements, bonuses, platform, guild progress or a
 * caller-supplied props dictionary. The time-left getters use the same date and timer reads as the
 * end and genericTimer checks. UpdatePrerequisites restarts timers and flips flags, so a gate that
 * just passed will fail on its next check.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Utils;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;

namespace Jallatro.Helpers
{
	/// <summary>
	/// Reached through the static instance. It holds no per-instance fields, so every answer
	/// depends only on the arguments and on the other helpers and managers it queries.
	/// </summary>
	public class PrerequisiteHelper
	{
		public PrerequisiteHelper()
		{
		}


        // Instance
        static readonly PrerequisiteHelper m_instance = new PrerequisiteHelper();
        public static PrerequisiteHelper instance { get { return m_instance; } }

		/// <summary>
		/// Reports only whether the list holds an entry of the given type, not whether that entry
		/// passes.
		/// </summary>
		public bool HasPrerequisite(List<Dictionary<string, object>> prereqs, string type) {
			return (PrerequisiteUtil.GetPrerequisite(prereqs, type) != null);
		}

		/// <summary>
		/// Combines entries with AND. A null or empty list passes, and null entries are skipped.
		/// The loop stops at the first failure, so later entries are never evaluated. For example,
		/// with [start passes, disabled=true, platform] the result is false and the platform check
		/// never runs. Only range entries use props.
		/// </summary>
		public bool CheckPrerequisites(List<Dictionary<string, object>> prereqs, Dictionary<string, object> props=null) {
            bool passed = true;

            if (prereqs != null) {
                foreach (Dictionary<string,object> prereq in prereqs) {
				    if (prereq != null) {
					    if (!CheckPrerequisite(prereq, props)) {
						    passed = false;
						    break;
					    }
				    }
                }
			}

			return passed;
		}

		/// <summary>
		/// A null entry fails. An unrecognised type only logs a warning and leaves passed false, so
		/// one unknown type makes the whole CheckPrerequisites list fail.
		/// </summary>
		public bool CheckPrerequisite(Dictionary<string, object> prereq, Dictionary<string, object> props=null) {
            bool passed = false;

            if (prereq != null) {
				string type = PrerequisiteUtil.GetPrerequisiteType(prereq);

				switch (type) {

                    // Start Date
                    case "start":
						passed = CheckStartPrerequisite(prereq);
						break;

                    // End Date
                    case "end":
						passed = CheckEndPrerequisite(prereq);
						break;

                    // Disabled
                    case "disabled":
						passed = CheckDisabledPrerequisite(prereq);
						break;

                    // Generic Timer
                    case "genericTimer":
						passed = CheckGenericTimerPrerequisite(prereq);
						break;

                    // Generic Flag
                    case "genericFlag":
						passed = CheckGenericFlagPrerequisite(prereq);
						break;

                    // Min Player Level
                    case "minPlayerLevel":
						passed = CheckMinPlayerLevelPrerequisite(prereq);
						break;

                    // Min Keep Level
                    case "minKeepLevel":
						passed = CheckMinKeepLevelPrerequisite(prereq);
						break;

                    // Quest Completed
                    case "questCompleted":
						passed = CheckQuestCompletedPrerequisite(prereq);
						break;

                    // Quest NOT Completed
                    case "questNotCompleted":
						passed = CheckQuestNotCompletedPrerequisite(prereq);
						break;

                    // User Achievement Met
                    case "userAchievementMet":
						passed = CheckUserAchievementMetPrerequisite(prereq);
						break;

                    // User Event Active
                    case "userEventEligible":
						passed = CheckUserEventActivePrerequisite(prereq);
						break;

                    // Bonus Active
                    case "bonusActive":
						passed = CheckBonusActivePrerequisite(prereq);
						break;

                    // Platform
                    case "platform":
						passed = CheckPlatformPrerequisite(prereq);
						break;

                    // Range (Float value)
                    case "range":
						passed = CheckWithinRangePrerequisite(prereq, props);
						break;

                    // Guild Boss Level Completed
                    case "guildBossLevelCompleted":
						passed = CheckGuildBossLevelCompletedPrequisite(prereq);
						break;

					default:
						Debug.LogWarning("CheckPrerequisite: Unknown prerequisite type: " + type);
						break;
				}
			}

			return passed;
		}

		/// <summary>
		/// The start date is inclusive. With date 1000 and server time 1000, the check passes.
		/// </summary>
		bool CheckStartPrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

			int date = PrerequisiteUtil.GetPrerequisiteDate(prereq);
			if (date <= TimeHelper.instance.serverTime) {
				passed = true;
			}

			return passed;
		}

		/// <summary>
		/// The end date is also inclusive, so start and end entries with the same date both pass at
		/// exactly that server time.
		/// </summary>
		bool CheckEndPrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

			int date = PrerequisiteUtil.GetPrerequisiteDate(prereq);
			if (date >= TimeHelper.instance.serverTime) {
				passed = true;
			}

			return passed;
		}

		/// <summary>
		/// The stored bool means "disabled", so the check passes only when it reads false.
		/// </summary>
		bool CheckDisabledPrerequisite(Dictionary<string, object> prereq) {
			bool disabled = PrerequisiteUtil.GetPrerequisiteBool(prereq);
			return !disabled;
		}

		/// <summary>
		/// Any non-positive time left passes. That includes the 0 that the time-left getter returns
		/// for an empty key, a zero duration or a timer the user never started, so an unstarted
		/// timer does not block.
		/// </summary>
		bool CheckGenericTimerPrerequisite(Dictionary<string, object> prereq) {
			int time = GetGenericTimerPrerequisiteTimeLeft(prereq);
			return (time <= 0);
		}

		/// <summary>
		/// Passes when the user's flag equals the configured bool. For example, toggle=true passes
		/// only once the flag reads true. An empty flag key fails with a warning.
		/// </summary>
		bool CheckGenericFlagPrerequisite(Dictionary<string, object> prereq) {
			string key = PrerequisiteUtil.GetPrerequisiteMetadataFlag(prereq);
			bool toggle = PrerequisiteUtil.GetPrerequisiteBool(prereq);

            if (string.IsNullOrEmpty(key)) {
				Debug.LogWarning("Could not get metadata flag for flag prerequisite: invalid user metadata flag.");
				return false;
			}

			bool isFlagSet = UserHelper.instance.GetMetadataFlag(key);
			return (toggle == isFlagSet);
		}

		/// <summary>
		/// Inclusive: a required level of 10 passes at user level 10.
		/// </summary>
		bool CheckMinPlayerLevelPrerequisite(Dictionary<string, object> prereq) {
			int lvl = PrerequisiteUtil.GetPrerequisiteInt(prereq);
			int userLvl = UserHelper.instance.GetLevel();
            return (userLvl >= lvl);
		}

		/// <summary>
		/// Inclusive comparison, in the same form as the player-level check, against the value
		/// ItemHelper returns.
		/// </summary>
		bool CheckMinKeepLevelPrerequisite(Dictionary<string, object> prereq) {
			int lvl = PrerequisiteUtil.GetPrerequisiteInt(prereq);
			int keepLvl = ItemHelper.instance.GetKeepLevel(null);
			return (keepLvl >= lvl);
		}

		/// <summary>
		/// Completed means the quest has been claimed, as QuestManager reports it. A null label
		/// fails.
		/// </summary>
		bool CheckQuestCompletedPrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

			string questLabel = PrerequisiteUtil.GetPrerequisiteString(prereq);
            if (questLabel != null) {
				passed = QuestManager.instance.IsQuestClaimed(questLabel);
			}

			return passed;
		}

		/// <summary>
		/// Not the plain negation of the completed check: a null label also fails here, so both
		/// checks return false for an entry without a label.
		/// </summary>
		bool CheckQuestNotCompletedPrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

			string questLabel = PrerequisiteUtil.GetPrerequisiteString(prereq);
            if (questLabel != null)
            {
				passed = !QuestManager.instance.IsQuestClaimed(questLabel);
			}

			return passed;
		}

		bool CheckUserEventActivePrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

			string templateName = PrerequisiteUtil.GetPrerequisiteString(prereq);
            if (templateName != null) {
				passed = UserEventHelper.instance.IsTemplateActive(templateName);
			}

			return passed;
		}

		/// <summary>
		/// The same entry supplies both the achievement name (string value) and the required count
		/// (int value). The check fails while AchievementManager is uninitialised or the name is
		/// not found, and it passes when count &gt;= amount.
		/// </summary>
		bool CheckUserAchievementMetPrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

            string key = PrerequisiteUtil.GetPrerequisiteString(prereq);
            int amount = PrerequisiteUtil.GetPrerequisiteInt(prereq);
            if (!string.IsNullOrEmpty(key)) {
                if (AchievementManager.instance.initialized) {
                    AchievementEntry entry = AchievementManager.instance.GetAchievementByName(key);
                    if (entry != null)
                        passed = entry.count >= amount;
                }
            }
            return passed;
		}

		/// <summary>
		/// An empty key fails. Otherwise the active bonus value goes through
		/// System.Convert.ToBoolean, so it must be a value that Convert accepts.
		/// </summary>
		bool CheckBonusActivePrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

			string key = PrerequisiteUtil.GetPrerequisiteString(prereq);

            if (!string.IsNullOrEmpty(key))
				passed = System.Convert.ToBoolean(BonusHelper.instance.GetActiveBonusValue(key));

			return passed;
		}

		/// <summary>
		/// Only three platforms can match: Android, IPhonePlayer, and any RuntimePlatform whose
		/// name contains WebPlayer. The configured list must use those exact strings, and a device
		/// on any other platform fails even if its name is listed.
		/// </summary>
		bool CheckPlatformPrerequisite(Dictionary<string, object> prereq) {
            bool passed = false;

            RuntimePlatform platform = SystemInfoHelper.instance.platform;
            List<string> platforms = PrerequisiteUtil.GetPrerequisiteList<string>(prereq);
            if (platforms != null) {
                if ((platform == RuntimePlatform.Android && platforms.Contains("Android")) ||
                  (platform == RuntimePlatform.IPhonePlayer && platforms.Contains("IPhonePlayer")) ||
                  (platform.ToString().Contains("WebPlayer") && platforms.Contains("WebPlayer")))
					passed = true;
			}

			return passed;
		}

        /// <summary>
        /// Reads min, max and the props key from the entry itself. A missing min or max defaults to
        /// 0, so an entry with only min=5 has max=0 and can never pass. Both bounds are inclusive.
        /// All three numbers go through float.Parse, which throws on text it cannot read in the
        /// current culture.
        /// </summary>
        bool CheckWithinRangePrerequisite(Dictionary<string, object> prereq, Dictionary<string, object> props) {
            bool passed = false;

            float min = prereq.ContainsKey("min") ? float.Parse(prereq["min"].ToString()) : 0f;
            float max = prereq.ContainsKey("max") ? float.Parse(prereq["max"].ToString()) : 0f;
            string key = prereq.ContainsKey("float") ? prereq["float"].ToString() : null;

            if (props != null) {
                if (!string.IsNullOrEmpty(key) && props.ContainsKey(key)) {
                    float rangeValue = float.Parse(props[key].ToString());
                    if (rangeValue >= min && rangeValue <= max) {
                        passed = true;
                    }
                }
                else
                    Debug.Log("Range property key missing. " + key + " was found in the prereq config, but not in the props dictionary provided.");
                
            }
            else
                Debug.Log("Range prerequisites require a properties dictionary that contains a float value with matching key as per the prereq config");

            return passed;
        }

		/// <summary>
		/// Fails when there is no level name, no guild, or no completed-level list. It passes only
		/// when the guild's completed list contains the exact name.
		/// </summary>
		bool CheckGuildBossLevelCompletedPrequisite(Dictionary<string, object> prereq) {
            bool passed = false;

			string levelName = PrerequisiteUtil.GetPrerequisiteString(prereq);
			GuildModel guild = GuildManager.instance.guild;
            if (levelName != null && guild != null && guild.completedGuildBossLevels != null && guild.completedGuildBossLevels.Contains(levelName))
				passed = true;

			return passed;
		}

		/// <summary>
		/// Returns 0 when the list has no end entry.
		/// </summary>
		public int GetEndPrerequisiteTimeLeft(List<Dictionary<string, object>> prereqs) {
			int timeLeft = 0;
			Dictionary<string, object> prereq = PrerequisiteUtil.GetPrerequisite(prereqs, "end");
			if (prereq != null) {
				timeLeft = GetEndPrerequisiteTimeLeft(prereq);
			}
			return timeLeft;
		}

		/// <summary>
		/// Hands the entry's date to TimeHelper, so the sign and units of the result follow
		/// GetTimeRemainingUntilEvent.
		/// </summary>
		public int GetEndPrerequisiteTimeLeft(Dictionary<string, object> prereq) {
			int date = PrerequisiteUtil.GetPrerequisiteDate(prereq);
			return TimeHelper.instance.GetTimeRemainingUntilEvent(date);
		}

		public int GetGenericTimerPrerequisiteTimeLeft(List<Dictionary<string, object>> prereqs) {
			int timeLeft = 0;
			Dictionary<string, object> prereq = PrerequisiteUtil.GetPrerequisite(prereqs, "genericTimer");
			if (prereq != null) {
				timeLeft = GetGenericTimerPrerequisiteTimeLeft(prereq);
			}
			return timeLeft;
		}

		/// <summary>
		/// An empty key or zero duration returns 0 with a warning. A timer the user never set
		/// (metadata 0) returns 0 without one. Otherwise the deadline is the start plus the
		/// duration: a timer set at 5000 with value 3600 counts down to 8600.
		/// </summary>
		public int GetGenericTimerPrerequisiteTimeLeft(Dictionary<string, object> prereq) {
			string key = PrerequisiteUtil.GetPrerequisiteMetadataTimer(prereq);
			int timerTime = PrerequisiteUtil.GetPrerequisiteInt(prereq);

            if (string.IsNullOrEmpty(key) || timerTime == 0) {
				Debug.LogWarning("Could not get time left for timer prerequisite: invalid timer key and/or value");
				return 0;
			}

			// get user metadata timer time
			int metadataTime = UserHelper.instance.GetMetadataTimer(key);
			if (metadataTime == 0) {
				return 0;
			}

			// remaining time from user metadata timer + timer time vs server time
			return TimeHelper.instance.GetTimeRemainingUntilEvent(metadataTime + timerTime);
		}

		/// <summary>
		/// Returns null when the list has no guildBossLevelCompleted entry.
		/// </summary>
		public string GetGuildBossLevelCompletedPrerequisiteLevelName(List<Dictionary<string, object>> prereqs) {
			string levelName = null;
			Dictionary<string, object> prereq = PrerequisiteUtil.GetPrerequisite(prereqs, "guildBossLevelCompleted");
            if (prereq != null) 
				levelName = PrerequisiteUtil.GetPrerequisiteString(prereq);

			return levelName;
		}

		/// <summary>
		/// Applies entries in order and stops at the first failed write. Entries already written
		/// are not undone. A null or empty list returns true. sendTransaction is passed unchanged
		/// to each UserHelper setter.
		/// </summary>
		public bool UpdatePrerequisites(List<Dictionary<string,object>> prereqs, bool sendTransaction=false) {
			bool success = true;
            if (prereqs != null) {
                foreach (Dictionary<string,object> prereq in prereqs) {
                    if (prereq != null) {
					    if (!UpdatePrerequisite(prereq, sendTransaction)) {
						    success = false;
						    break;
					    }
				    }
                }
			}
			return success;
		}

		/// <summary>
		/// Only genericTimer and genericFlag entries write anything. All other types report success
		/// without changes.
		/// </summary>
		bool UpdatePrerequisite(Dictionary<string, object> prereq, bool sendTransaction=false) {
	        bool success = false;
            if (prereq != null) {
				string type = PrerequisiteUtil.GetPrerequisiteType(prereq);

				switch (type) {
					// Generic Timer
					case "genericTimer":
						success = UpdateGenericTimerPrerequisite(prereq, sendTransaction);
						break;

					// Generic Flag
					case "genericFlag":
						success = UpdateGenericFlagPrerequisite(prereq, sendTransaction);
						break;

					default: 
						success = true;
						break;
				}
			}
			return success;
		}

		/// <summary>
		/// Restarts the timer at the current server time, so the matching check fails again until
		/// the full duration has elapsed.
		/// </summary>
		bool UpdateGenericTimerPrerequisite(Dictionary<string, object> prereq, bool sendTransaction=false) {
	        bool success = false;
			string key = PrerequisiteUtil.GetPrerequisiteMetadataTimer(prereq);
			success = UserHelper.instance.SetMetadataTimer(key, TimeHelper.instance.serverTime, sendTransaction);
			return success;
		}

		/// <summary>
		/// Writes the opposite of the configured bool. After this call,
		/// CheckGenericFlagPrerequisite for the same entry fails, which turns the entry into a
		/// one-time gate.
		/// </summary>
		bool UpdateGenericFlagPrerequisite(Dictionary<string, object> prereq, bool sendTransaction=false) {
	        bool success = false;
			string key = PrerequisiteUtil.GetPrerequisiteMetadataFlag(prereq);
			bool toggle = PrerequisiteUtil.GetPrerequisiteBool(prereq);
			success = UserHelper.instance.SetMetadataFlag(key, !toggle, sendTransaction);
			return success;
		}
	}
}
