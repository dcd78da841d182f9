/*
 * Decides whether to show a ratings prompt and, if it may, queues it as an idle action.
 * RequestRatingFlow does nothing until Initialize has loaded the ratings config.
 * CanTriggerRatingsFlow runs its checks in order: a stored positive-rating flag, the impression
 * count, the cooldown since the prompt was last seen, win streaks for battle origins, and then
 * config prereqs. The prereqs are resolved by reflection and evaluated through Compare.
 */
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Helpers;
using System.Reflection;
using System;
using Newtonsoft.Json;
using Jallatro.Utils;

namespace Jallatro {
	public class RatingsManager : MonoBehaviourSingleton<RatingsManager> {
		public bool initialized { get; private set; }
		private RatingConfig m_ratingConfig;
		
		private void Awake() {
			// Cannot be destroyed on load, this is a singleton
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// The config is read once, from the "ratings" entry of the "config" game config, and
		/// initialized becomes true only here.
		/// </summary>
		public void Initialize () {
			// get ratings config
			m_ratingConfig = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<RatingConfig>("config", "ratings");
			// set initialized
			initialized = true;
		}

		// Triggers the ratings flow if the conditions from config are met
		public void RequestRatingFlow(string origin) {
			if(origin == null || m_ratingConfig == null || !CanTriggerRatingsFlow(origin)) {
				return;
			}
			
			// Queue ratings popup.
			var displayRatingsSuggestAction = new DisplayRatingsSuggestIdleAction();
			displayRatingsSuggestAction.origin = origin;	
			displayRatingsSuggestAction.ratingConfig = m_ratingConfig;
			MonoBehaviourSingleton<IdleActionManager>.instance.QueueAction(displayRatingsSuggestAction, true);
		}

		// Returns true if prereqs for ratings flow met
		public bool CanTriggerRatingsFlow(string origin) {
			var canTriggerFlow = true;

			// 0. check if player already rated positive
			bool hasRatedPositive = LocalStorage.Get<bool>(LocalStorageConstants.RATINGS_HAS_RATED_POSITIVE, false);
			if(hasRatedPositive) {
				canTriggerFlow = false;
			}

			// 1. check freq cap
			int impressionsShown = LocalStorage.Get<int>(LocalStorageConstants.RATINGS_IMPRESSION_COUNT, 0);
			// A stored count at or above the cap blocks the flow. For example, with frequencyCap
			// 3, a stored count of 3 stops it.
			if(canTriggerFlow && impressionsShown >= m_ratingConfig.frequencyCap) {
				canTriggerFlow = false;
			}

			// 2. check cool down
			if(canTriggerFlow) {
				var deviceTimestamp = TimeUtil.GetDeviceTime();
				var ratingsLastSeenTS = LocalStorage.Get<int>(LocalStorageConstants.RATINGS_LASTSEEN_TIMESTAMP, 0);
				// A missing timestamp defaults to 0, so the whole device time counts as elapsed.
				// Otherwise, a stored 1000 and a device time of 1500 give 500, which a cooldown of
				// 600 still blocks.
				var secondsSinceLastSeen = deviceTimestamp - ratingsLastSeenTS;
				if(secondsSinceLastSeen <= m_ratingConfig.cooldown)
					canTriggerFlow = false;
			}

			// 3. if they are about to trigger a PvX, check the win count
			if( canTriggerFlow && origin.Equals("BattleComplete") ) {
				var pvpWins = MonoBehaviourSingleton<UserManager>.instance.metadata.consecutiveWins;
				var pveWins = MonoBehaviourSingleton<UserManager>.instance.metadata.pveConsecutiveWins;
				// The flow is blocked only when both streaks fall short, so either the PvP streak
				// or the PvE streak meeting its threshold is enough.
				if(pvpWins < m_ratingConfig.consecutivePVPWins && pveWins < m_ratingConfig.consecutivePVEWins) {
					canTriggerFlow = false;
				}
			}

			// 4. check prereqs from config via reflection
			if(canTriggerFlow) {
				foreach(var entry in m_ratingConfig.prereqs) {
					var fakePropertyType = typeof(CommonPropertiesHelper);
					// Each prereq names a public parameterless static method on
					// CommonPropertiesHelper, and its return type decides how the config value is
					// converted.
					var propertyFunc = fakePropertyType.GetMethod(entry.property);
					if(propertyFunc != null) {
						object returnVal = propertyFunc.Invoke(null, null);
						if(returnVal is Int32) {
							int rightConfigVal = Convert.ToInt32(entry.value);
							int leftValue = Convert.ToInt32(returnVal);
							
							canTriggerFlow = Compare<int>(entry.condition, leftValue, rightConfigVal);
						} else if(returnVal is float) {
							float rightConfigVal = Convert.ToSingle(entry.value);
							float leftValue = Convert.ToSingle(returnVal);
							canTriggerFlow = Compare<float>(entry.condition, leftValue, rightConfigVal);
						} else if (returnVal is bool) {
							bool rightConfigVal = Convert.ToBoolean(entry.value);
							bool lefValue = Convert.ToBoolean(returnVal);
							canTriggerFlow = Compare<bool>(entry.condition, lefValue, rightConfigVal);
						} else if (returnVal is string) {
							string rightConfigVal = entry.value.ToString();
							string leftValue = returnVal.ToString();
							canTriggerFlow = Compare<string>(entry.condition, leftValue, rightConfigVal);
						} else {
							Debug.Log("property not a supported type for entry " + JsonConvert.SerializeObject(entry));
						}
						// stop at the first failed entry
						if(!canTriggerFlow) {
							break;
						}
					} else {
						// An unknown method name fails the whole check rather than being skipped.
						canTriggerFlow = false;
						Debug.LogWarning("Common property not found for entry " + JsonConvert.SerializeObject(entry));
						break; // missing property, break out
					}
				}
			}

			return canTriggerFlow;
		}

		// Convenience method for comparing generics
		static bool Compare<T>(string op, T left, T right) where T : IComparable<T> {
			// The == and != operators use Equals, while the ordering operators use CompareTo. An
			// unrecognized operator returns false, which fails that prereq.
			switch (op) {
				case "<": return left.CompareTo(right) < 0;
				case ">": return left.CompareTo(right) > 0;
				case "<=": return left.CompareTo(right) <= 0;
				case ">=": return left.CompareTo(right) >= 0;
				case "==": return left.Equals(right);
				case "!=": return !left.Equals(right);
				default: Debug.LogWarning("Invalid conditional for rating config operator: " + op); return false;
			}
		}
	}
}
