/*
 * Manages the paid VIP membership. The tier comes from accumulated vipPoints measured against the
 * vip config. Activation comes from the vipTimestamp expiration in user metadata compared with
 * server time. Purchase bundles are found through IAPManager, and active bonuses come from the
 * current tier. IncrementPoints changes the points and then re-evaluates the seen state. SetSeen
 * and RefreshSeen keep a locally stored seen flag, tier and last-seen time, which drive the
 * notification dot.
 */
namespace Jallatro.Helpers
{
	public class VIPHelper
	{
		private static readonly VIPHelper m_instance = new VIPHelper();

		public static VIPHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		public Data.Config.VIPConfig GetConfig()
		{
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<Data.Config.VIPConfig>("config", "vip");
		}

		public string GetAchievementName()
		{
            return "SpentPremium";
		}

		public Data.Entry.IAPEntry GetBundleEntry()
		{
			// Returns null, logging rather than warning, until IAPManager initializes; the bundle
			// is found by the name given in config.
			Data.Entry.IAPEntry bundleEntry = null;

			if (MonoBehaviourSingleton<IAPManager>.instance.initialized)
			{
				Data.Config.VIPConfig config = GetConfig();

				if (config != null)
				{
					bundleEntry = MonoBehaviourSingleton<IAPManager>.instance.GetIAPEntryByName(config.bundleName);
				}
			}
			else
			{
				UnityEngine.Debug.Log("IAPManager is not initialized yet.");
			}

			return bundleEntry;
		}

		public Data.Entry.IAPEntry GetFirstPurchaseBundleEntry()
		{
			Data.Entry.IAPEntry bundleEntry = null;

			if (MonoBehaviourSingleton<IAPManager>.instance.initialized)
			{
				Data.Config.VIPConfig config = GetConfig();

				if (config != null)
				{
					bundleEntry = MonoBehaviourSingleton<IAPManager>.instance.GetIAPEntryByName(config.firstPurchaseBundleName);
				}
			}
			else
			{
				UnityEngine.Debug.Log("IAPManager is not initialized yet.");
			}

			return bundleEntry;
		}

		public string GetActivationCost(Data.Entry.IAPEntry bundleEntry)
		{
			// Formats the price with the bundle's currency code; null when there is no bundle.
			string costText = null;

			if (bundleEntry != null)
			{
				costText = Utils.CurrencyUtil.FormatPrice(bundleEntry.currencyCode, bundleEntry.price);
			}

			return costText;
		}

		public int GetActivationPeriod(Data.Entry.IAPEntry bundleEntry)
		{
			// The activation period is the VIP reward value inside the bundle's rewards; 0 without
			// a bundle.
			int period = 0;

			if (bundleEntry != null)
			{
				period = Helpers.RewardHelper.instance.GetVIPReward(bundleEntry.rewards);
			}

			return period;
		}

		public int GetTier(int points)
		{
			// Walks the tiers in list order and stops at the first unmet requirement, so
			// requiredPoints are expected to rise along the list. Example: {0,100,500} with 250
			// points gives tier 2. Defaults to 1 even with no config or no tiers.
			int tier = 1;

			Data.Config.VIPConfig config = GetConfig();

			if ((config != null) && (config.tiers != null))
			{
				for (int i = 0; i < config.tiers.Count; ++i)
				{
					Data.Config.VIPTierConfig tierConfig = config.tiers[i];

					if (points >= tierConfig.requiredPoints)
					{
						tier = (i + 1);
                    }
					else
                    {
						break;
					}
				}
			}

			return tier;
		}

		public Data.Config.VIPTierConfig GetTierConfig(int tier)
		{
			// Tier 0 means the last tier, and other values are clamped into range. Example: with 3
			// tiers, tier 4 gives index 3, which clamps to 2, so a tier past the top returns the
			// top tier again.
			Data.Config.VIPTierConfig tierConfig = null;

            Data.Config.VIPConfig config = GetConfig();

            if ((config != null) && (config.tiers != null))
            {
				if (tier == 0)
				{
					tier = config.tiers.Count;
				}

				int index = (tier - 1);
				index = UnityEngine.Mathf.Clamp(index, 0, (config.tiers.Count - 1));

                tierConfig = config.tiers[index];
            }

			return tierConfig;
		}

		public int GetNumberOfTiers()
		{
			int numberOfTiers = 0;

			Data.Config.VIPConfig config = GetConfig();

			if ((config != null) && (config.tiers != null))
			{
				numberOfTiers = config.tiers.Count;
			}

			return numberOfTiers;
		}

		public bool IsEnabled()
		{
			bool enabled = false;

			Data.Config.VIPConfig config = GetConfig();

			if (config != null)
			{
				enabled = Helpers.PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs);
			}

			return enabled;
		}

		public int GetExpirationTime()
		{
			// The expiration stored in metadata, compared against server time by the callers
			// below; 0 before initialization.
			int expirationTime = 0;

            if (MonoBehaviourSingleton<UserManager>.instance.initialized)
			{
                expirationTime = MonoBehaviourSingleton<UserManager>.instance.metadata.vipTimestamp;
			}
			else
			{
				UnityEngine.Debug.LogWarning("UserManager has not been initialized yet.");
			}

			return expirationTime;
		}

		public int GetTimeRemaining()
		{
			return TimeHelper.instance.GetTimeRemainingUntilEvent(GetExpirationTime());
		}

		public bool IsActive()
		{
			// Active only while the expiration is still in the future. HasActivated, by contrast,
			// only checks that any expiration was ever stored.
			return (GetTimeRemaining() > 0);
		}

        public bool HasActivated()
        {
            return (GetExpirationTime() > 0);
        }
        
		public int GetPoints()
		{
			int points = 0;

            if (MonoBehaviourSingleton<UserManager>.instance.initialized)
            {
                points = MonoBehaviourSingleton<UserManager>.instance.metadata.vipPoints;
            }
            else
            {
                UnityEngine.Debug.LogWarning("UserManager has not been initialized yet.");
            }

			return points;
		}

		public int GetCurrentTier()
		{
			return GetTier(GetPoints());
		}

        public Data.Config.VIPTierConfig GetCurrentTierConfig()
        {
            return GetTierConfig(GetCurrentTier());
        }

        public Data.Config.VIPTierConfig GetNextTierConfig()
        {
            // At the top tier, the clamp in GetTierConfig makes this return the current tier's
            // config.
            return GetTierConfig(GetCurrentTier() + 1);
        }

		public System.Collections.Generic.Dictionary<string, object> GetActiveBonuses()
		{
			// Null while VIP is inactive, so an expired membership contributes no bonuses even
			// though its tier remains.
			System.Collections.Generic.Dictionary<string, object> bonuses = null;

			if (IsActive())
			{
				Data.Config.VIPTierConfig config = GetCurrentTierConfig();

				if (config != null)
				{
					bonuses = config.bonuses;
				}
			}

			return bonuses;
		}

		public bool IsQuestsPrerequisiteBonusActive()
		{
			// A missing bonus value reads as false, since Convert.ToBoolean returns false for
			// null.
			bool enabled = System.Convert.ToBoolean(Helpers.BonusHelper.instance.GetActiveBonusValue("PrerequisiteVIPQuests"));
			return enabled;
		}

		public string LocalizeTierName(string name)
		{
			return LocalizationHelper.Instance.GetPrefixedText(name, "VIPTierName_");
		}

        public bool IncrementPoints(int delta)
		{
			// The tier is sampled before and after the change so that energy maximums are
			// refreshed only when the tier actually moves. The seen state is re-evaluated in every
			// case.
			bool updated = false;

			if (MonoBehaviourSingleton<UserManager>.instance.initialized)
			{
				int tierBefore = GetCurrentTier();
                MonoBehaviourSingleton<UserManager>.instance.metadata.vipPoints += delta;
				int tierAfter = GetCurrentTier();

				if (tierBefore != tierAfter)
				{
                    Helpers.EnergyHelper.instance.RefreshMaxAmounts();
				}

				RefreshSeen();

				updated = true;
			}
			else
			{
				UnityEngine.Debug.LogWarning("UserManager has not been initialized yet.");
			}

			return updated;
		}

		public void SetSeen()
		{
			// Stores the current tier, the seen flag and server time as the last-seen time;
			// RefreshSeen compares against these later.
			LocalStorage.Set("VIPTier", GetCurrentTier(), false);
            LocalStorage.Set(LocalStorage.GetHasSeenKey("VIP"), true);
            LocalStorage.Set(LocalStorage.GetLastSeenKey("VIP"), TimeHelper.instance.serverTime);

            if (HUDManager.instance != null)
            {
                HUDManager.instance.RefreshNotificationDots();
            }
        }

		public void RefreshSeen()
        {
            // Only ever clears an existing seen flag. It is cleared when the tier rose above the
            // stored one, or when the expiration is later than the last-seen time and VIP is no
            // longer active.
            bool hasSeen = LocalStorage.Get(LocalStorage.GetHasSeenKey("VIP"), false);

            if (hasSeen)
            {
                bool setSeenFalse = false;

				// determine if the player has increased tiers without seeing it
				if (GetCurrentTier() > LocalStorage.Get("VIPTier", 1))
				{
					setSeenFalse = true;
				}
				else
				{
					// determine if the player has extended their VIP since they last saw it
					int timeNew = GetExpirationTime();

					if ((timeNew > 0) && (timeNew > LocalStorage.Get(LocalStorage.GetLastSeenKey("VIP"), 0)))
					{
						// determine if their VIP expired since they last saw it
						if (!IsActive())
						{
							setSeenFalse = true;
						}
					}
				}

				if (setSeenFalse)
				{
					LocalStorage.Set(LocalStorage.GetHasSeenKey("VIP"), false);
				}
			}
		}

		public bool ShouldShowRedDot()
		{
			// The dot shows when the VIP prerequisites pass and the seen flag is unset or was
			// never written.
			bool shouldShowRedDot = IsEnabled() && !LocalStorage.Get(LocalStorage.GetHasSeenKey("VIP"), false);
			return shouldShowRedDot;
		}
	}
}
