/*
 * Tracks timed-recharge energy per type on top of the user's metadata, which holds a stored amount
 * and a server-time timer for each type. The current amount is the stored amount plus one unit per
 * full recharge period elapsed since the timer, clamped to the maximum. Adds and subtracts write
 * that recomputed amount back and move the timer, so partial progress toward the next unit is
 * kept. Configs load lazily from the game config, while maximums sit in a cache that
 * RefreshMaxAmounts rebuilds from base values plus active MaxEnergy bonuses; until it runs, every
 * maximum reads 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Utils;
using Newtonsoft.Json;

namespace Jallatro.Helpers
{
	public class EnergyHelper
	{		
		/// <summary>
		/// One shared instance created at type initialization, so the cached state below is shared
		/// by every caller.
		/// </summary>
		private static readonly EnergyHelper m_instance = new EnergyHelper();

		public static EnergyHelper instance
		{
			get
			{
				return m_instance;
			}
		}
		
		private Dictionary<string, EnergyTypeConfig> m_energyTypeConfigs;
		private List<string> m_energyTypes;
		/// <summary>
		/// Cached maximum per energy type; it stays empty until RefreshMaxAmounts runs with
		/// UserManager initialized.
		/// </summary>
		private Dictionary<string, int> m_maxAmounts = new Dictionary<string, int>();

		public Dictionary<string, EnergyTypeConfig> energyTypeConfigs
		{
			get
			{
				if (m_energyTypeConfigs == null)
				{
					// Loaded on first access and kept afterwards; a null result stays null and is
					// looked up again on the next access.
					m_energyTypeConfigs = GameConfigManager.instance.GetGameConfig<Dictionary<string, EnergyTypeConfig> >("config", "energy");
				}

				return m_energyTypeConfigs;
			}
		}
		
		public List<string> energyTypes
		{
			get
			{
				if(m_energyTypes == null)
				{
					// Snapshot of the config keys taken on first access.
					m_energyTypes = new List<string>(energyTypeConfigs.Keys);
				}

				return m_energyTypes;
			}
		}

		public bool IsEnergyType(string energyType)
		{
			return energyTypes.Contains(energyType);
		}
		
		public EnergyTypeConfig GetEnergyConfig(string energyType)
		{
			EnergyTypeConfig output = null;

			if(energyTypeConfigs != null)
			{
				// A missing type leaves output null, which logs a warning and makes GetRefillCost
				// and GetRechargePeriod return 0.
				energyTypeConfigs.TryGetValue(energyType, out output);
			}

			if(output == null)
			{
				Debug.LogWarning("Could not find config for " + energyType);
			}

			return output;
		}
		
		public int GetRefillCost(string energyType)
		{
			int refillCost = 0;
			
			EnergyTypeConfig energyConfig = GetEnergyConfig(energyType);

			if(energyConfig != null)
			{
				refillCost = energyConfig.refillCost;
			}
			
			return refillCost;
		}

		public int GetRechargePeriod(string energyType)
		{
			int rechargePeriod = 0;
			
			EnergyTypeConfig energyConfig = GetEnergyConfig(energyType);

			if(energyConfig != null)
			{
				rechargePeriod = energyConfig.rechargePeriod;
			}
			
			return rechargePeriod;
		}

		public void RefreshMaxAmounts()
		{
			// Cleared first, so if the user isn't initialized yet, every maximum reads 0
			// afterwards.
			m_maxAmounts.Clear();

			if(UserManager.instance.initialized)
			{
				foreach (string key in energyTypeConfigs.Keys)
				{
					EnergyTypeConfig config = energyTypeConfigs[key];

					if(config != null)		
					{
						m_maxAmounts [key] = config.baseValue;
					}
					else
					{
						Debug.LogWarning("Energy config is not set.");
					}
				}

				Dictionary<string, object> activeBonuses = BonusHelper.instance.GetActiveBonuses();

				if(activeBonuses != null && activeBonuses.Count > 0)
				{
					// Bonuses whose names carry the MaxEnergy prefix adjust the base values, and
					// the helper's result replaces the cache.
					m_maxAmounts = BonusHelper.instance.ApplyPrefixedBonusToDictionary<int>(activeBonuses, "MaxEnergy", m_maxAmounts);
				}
			}
			else
			{
				Debug.LogWarning("UserManager has not been initialized yet.");
			}
		}
		
		public bool IsFull(string energyType)
		{
			return GetAmount(energyType) >= GetMaxAmount(energyType);
		}
		
		public int GetMaxAmount(string energyType)
		{
			int max = 0;
			m_maxAmounts.TryGetValue(energyType, out max);
			return max;
		}

		public int GetAmount(string energyType)
		{
			int amount = 0;

			UserMetadataModel metadata = UserHelper.instance.GetMetadata();

			if(metadata != null)
			{
				amount = metadata.GetResourceAmount(energyType);
			}

			int max = GetMaxAmount(energyType);

			// Recharge is added only while the stored amount is below max, so a stored amount
			// above max is returned as is. Example: stored 3, max 10, period 60 and 150 seconds
			// since the timer give 3 + 2 = 5.
			if(amount < max)
			{
				amount += GetAmountRechargedSinceTimer(energyType);
				amount = Mathf.Clamp(amount, 0, max);
			}
				
			return amount;
		}
		
		public int AddAmount(string energyType, int amount)
		{
			int currentAmount = GetAmount(energyType);
			int newAmount = currentAmount + amount;

			// A timer of 0 is stored when the new amount reaches max, meaning no recharge is
			// pending.
			int nextTimer = 0;
			int maxAmount = GetMaxAmount(energyType);

			if(newAmount < maxAmount)
			{
				int currentTime = TimeHelper.instance.serverTime;
				int timer = GetTimer(energyType);
				
				int timeElapsedSinceTimer = currentTime - timer;
				int rechargePeriod = GetRechargePeriod(energyType);
				// Keeps the time already spent on the unfinished period: with period 60 and 150
				// seconds elapsed the remainder is 30, so the new timer lies 30 seconds in the
				// past. The two whole periods already folded into currentAmount by GetAmount are
				// therefore not counted again.
				int timeRemainder = rechargePeriod > 0 ? timeElapsedSinceTimer % rechargePeriod : 0;

				nextTimer = currentTime - timeRemainder;
			}

			UserMetadataModel metadata = UserHelper.instance.GetMetadata();

			if(metadata != null)
			{
				metadata.SetResourceAmount(energyType, newAmount);
			}

			SetTimer(energyType, nextTimer);
			
			return amount;
		}
		
		public void AddAmounts(IDictionary<string, int> amounts)
		{
			foreach(string energyType in amounts.Keys)
			{
				AddAmount(energyType, amounts[energyType]);
			}
		}
		
		public bool SubtractAmount(string energyType, int amount)
		{
			bool subtracted = false;

			int currentAmount = GetAmount(energyType);
			
			// Compared against the recharged amount, so energy gained since the timer can be
			// spent.
			if(currentAmount >= amount)
			{
				int newAmount = currentAmount - amount;

				int nextTimer = 0;
				int maxAmount = GetMaxAmount(energyType);

				if(newAmount < maxAmount)
				{
					// Dropping from full starts a fresh period now, because no recharge progress
					// was being tracked while full.
					if(currentAmount >= maxAmount)
					{
						nextTimer = TimeHelper.instance.serverTime;
					}
					else
					{
						int currentTime = TimeHelper.instance.serverTime;
						int timer = GetTimer(energyType);
						
						int timeElapsedSinceTimer = currentTime - timer;
						int rechargePeriod = GetRechargePeriod(energyType);
						int timeRemainder = rechargePeriod > 0 ? timeElapsedSinceTimer % rechargePeriod : 0;

						nextTimer = currentTime - timeRemainder;
					}
				}

				UserMetadataModel metadata = UserHelper.instance.GetMetadata();

				if(metadata != null)
				{
					metadata.SetResourceAmount(energyType, newAmount);
				}

				SetTimer(energyType, nextTimer);

				subtracted = true;
			}
			else
			{
				Debug.LogWarning("Insufficient energy available.");
			}

			return subtracted;
		}
		
		public void SubtractAmounts(IDictionary<string, int> amounts)
		{
			foreach(string energyType in amounts.Keys)
			{
				SubtractAmount(energyType, amounts[energyType]);
			}
		}
		
		public bool HasAmount(string energyType, int amount)
		{
			return GetAmount(energyType) >= amount;
		}
		
		/// <summary>
		/// Sets the stored amount to the cached maximum and clears the timer, leaving no recharge
		/// pending.
		/// </summary>
		public void Refill(string energyType)
		{
			UserMetadataModel metadata = UserHelper.instance.GetMetadata();

			if(metadata != null)
			{
				metadata.SetResourceAmount(energyType, GetMaxAmount(energyType));
				metadata.SetResourceTimer(energyType, 0);
			}
		}
		
		public int GetTimer(string energyType)
		{
			int timer = 0;

			UserMetadataModel metadata = UserHelper.instance.GetMetadata();

			if(metadata != null)
			{
				timer = metadata.GetResourceTimer(energyType);
			}

			return timer;
		}

		public void SetTimer(string energyType, int timer)
		{
			UserMetadataModel metadata = UserHelper.instance.GetMetadata();
			
			if(metadata != null)
			{
				metadata.SetResourceTimer(energyType, timer);
			}
		}

		public int GetTimeElapsedSinceTimer(string energyType)
		{
			return TimeHelper.instance.GetTimeElapsedSinceEvent(GetTimer(energyType));
		}

		public int GetAmountRechargedSinceTimer(string energyType)
		{
			int amount = 0;
			
			int rechargePeriod = GetRechargePeriod(energyType);
			
			if(rechargePeriod > 0)
			{
				int timeElapsedSinceTimer = GetTimeElapsedSinceTimer(energyType);
				// Integer division already floors (150 / 60 = 2), and Max with 0 keeps a timer in
				// the future from producing a negative recharge.
				amount = Mathf.FloorToInt(timeElapsedSinceTimer / rechargePeriod);
				amount = Mathf.Max(amount, 0);
			}
			
			return amount;
		}
		
		public int GetLastRechargeTime(string energyType)
		{
			int time = 0;

			int rechargePeriod = GetRechargePeriod(energyType);
			
			if(rechargePeriod > 0)
			{
				int timer = GetTimer(energyType);
				int amountRecharged = GetAmountRechargedSinceTimer(energyType);

				// Example: timer 1000, period 60 and 150 seconds elapsed give 2 units and a last
				// recharge at 1120.
				time = timer + (amountRecharged * rechargePeriod);
			}

			return time;
		}
		
		public int GetNextRechargeTime(string energyType)
		{
			int time = 0;
			
			int rechargePeriod = GetRechargePeriod(energyType);
			
			if(rechargePeriod > 0)
			{
				int lastTime = GetLastRechargeTime(energyType);

				// No next time is reported while the last recharge time is 0 or less.
				if(lastTime > 0)
				{
					time = lastTime + rechargePeriod;
				}
			}
			
			return time;
		}
		
		public int GetFullRechargeTime(string energyType)
		{
			int time = 0;
			
			int amountUntilFull = GetMaxAmount(energyType) - GetAmount(energyType);

			if (amountUntilFull > 0)
			{
				// The first missing unit arrives at the next recharge time and each further unit
				// one period later; for example, 3 missing, period 60 and next at 1180 give full
				// at 1180 + 120 = 1300.
				int amountAfterNextPeriod = amountUntilFull - 1;
				int timeAfterNextPeriod = amountAfterNextPeriod > 0 ? amountAfterNextPeriod * GetRechargePeriod(energyType) : 0;
				
				time = GetNextRechargeTime(energyType) + timeAfterNextPeriod;
			}
			
			return time;
		}
		
		public int GetTimeRemainingUntilNextRecharge(string energyType)
		{
			int time = 0;
			
			int nextRechargeTime = GetNextRechargeTime(energyType);
			
			if (nextRechargeTime > 0)
			{
				// Converts the absolute server time into a remaining duration; the result stays 0
				// when no next recharge is scheduled.
				time = TimeHelper.instance.GetTimeRemainingUntilEvent(nextRechargeTime);	
			}
			
			return time;
		}

		public int GetTimeRemainingUntilFullRecharge(string energyType)
		{
			int time = 0;
			
			int fullRechargeTime = GetFullRechargeTime(energyType);
			
			if (fullRechargeTime > 0)
			{
				time = TimeHelper.instance.GetTimeRemainingUntilEvent(fullRechargeTime);	
			}
			
			return time;
		}
	}
}
