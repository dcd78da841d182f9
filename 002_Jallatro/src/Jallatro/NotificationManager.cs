/*
 * Builds the game's local (device) notifications for the current session and hands them to the
 * platform layer. FlushAndScheduleNotifications cancels everything already scheduled.
 * ProcessSessionNotifications then gathers candidate alerts from tournaments, energy, buildings,
 * free shop packs and retention reminders into m_notifications, dropping types the player has
 * turned off. ScheduleNotifications orders that batch and shifts fire times to respect a quiet
 * period and a minimum gap. It passes each entry to PlatformBindings and records it in
 * m_lastScheduled, which PrepareForSessionEnd later reads to report every scheduled notification
 * to analytics.
 */
using Jallatro.Data.Config;
using Jallatro.Utils;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Jallatro {

  public class NotificationManager : MonoBehaviourSingleton<NotificationManager>
  {
    /// <summary>
    /// Loaded lazily by GetConfig. While the lookup keeps returning null it is retried on every
    /// call, and callers treat a null config as notifications being off.
    /// </summary>
    private NotificationsConfig m_config;
    /// <summary>
    /// Candidates collected by ProcessSessionNotifications. The list is copied and cleared before
    /// each scheduling pass, and it is also cleared by FlushAndScheduleNotifications.
    /// </summary>
    private List<LocalNotif> m_notifications = new List<LocalNotif>();
    /// <summary>
    /// What the latest ScheduleNotifications pass actually sent to the platform, with adjusted fire
    /// times. It is cleared at the start of that pass and read by PrepareForSessionEnd.
    /// </summary>
    private List<LocalNotif> m_lastScheduled = new List<LocalNotif>();
    /// <summary>
    /// Both coroutine handles are kept so FlushAndScheduleNotifications can stop a pass that is
    /// still running before it starts a new one.
    /// </summary>
    private Coroutine m_processCoroutine;
    private Coroutine m_scheduleCoroutine;

    #region MonoBehaviour

    private void Awake()
    {
      // Keeps the manager, its lists and its coroutines alive across scene loads.
      DontDestroyOnLoad(gameObject);
    }

    #endregion MonoBehaviour

    public NotificationsConfig GetConfig()
    {
      if (this.m_config == null)
      {
        this.m_config = GameConfigManager.instance.GetGameConfig<NotificationsConfig>("config", "notifications");
      }
      return this.m_config;
    }

    /// <summary>
    /// Per-type key: the prefix, an underscore, then the enum name. For example, LocalNotifType.PVP
    /// gives the prefix value followed by "_PVP".
    /// </summary>
    public string GetLocalStorageKey(LocalNotifType notifType)
    {
      return LocalStorageConstants.LOCAL_NOTIF_ENABLED_PREFIX + "_" + notifType.ToString();
    }

    public bool AreLocalNotificationsEnabled()
    {
      return PlatformBindings.AreLocalNotificationsEnabled();
    }

    public IEnumerator RegisterForLocalNotifications()
    {
      // The platform is only asked for permission while notifications are not yet enabled, so
      // repeated calls make no platform call and log no second analytics event.
      if (AreLocalNotificationsEnabled() == false)
      {
        PlatformBindings.RegisterForLocalNotifications();
        KongregateAPI.GetAPI().Analytics.AddEvent("swrve.local_notifs_requested", string.Empty);
        yield return new WaitForEndOfFrame();
      }
    }

    public bool CanLocalNotificationTypeBeDisabled(LocalNotifType notifType)
    {
      NotificationsConfig config = GetConfig();
      if (config == null)
      {
        return false;
      }

      string typeString = notifType.ToString();
      // A type missing from the canBeDisabled map can be toggled by the player by default. A
      // missing config makes every type non-toggleable.
      bool canBeDisabled = true;

      if (config.canBeDisabled.ContainsKey(typeString))
      {
        canBeDisabled = config.canBeDisabled[typeString];
      }

      return canBeDisabled;
    }

    public IEnumerator FlushAndScheduleNotifications()
    {
      // Stops any running pass so two passes never interleave their writes to m_notifications and
      // m_lastScheduled.
      if (m_processCoroutine != null)
      {
        StopCoroutine(m_processCoroutine);
        m_processCoroutine = null;
      }
      if (m_scheduleCoroutine != null)
      {
        StopCoroutine(m_scheduleCoroutine);
        m_scheduleCoroutine = null;
      }

      // Clears the local batch and every platform-side notification before rebuilding, so alerts
      // based on older game state do not stay pending.
      m_notifications.Clear();
      PlatformBindings.CancelAllNotifications();

      yield return new WaitForEndOfFrame();

      // If the player has not granted notifications, the method ends after cancelling and nothing
      // is scheduled.
      if(AreLocalNotificationsEnabled())
      {
        m_processCoroutine = StartCoroutine(ProcessSessionNotifications());
        yield return m_processCoroutine;
      }
    }

    public void ToggleLocalNotificationTypeEnabled(LocalNotifType notifType)
    {
      // Types the config marks as not disableable cannot be toggled, and their stored value is
      // left as it is.
      if (CanLocalNotificationTypeBeDisabled(notifType) == false)
      {
        Debug.Log("CAN'T DISABLE " + notifType);
        return;
      }

      // Flips the effective state. For a type that was never toggled, that state is the config's
      // enabledInitially default.
      bool isEnabled = IsLocalNotificationTypeEnabled(notifType);
      bool newValue = !isEnabled;
      Debug.Log("newValue " + newValue);

      LocalStorage.Set(GetLocalStorageKey(notifType), newValue, true);
    }

    /// <summary>
    /// Resolution order: with no config the result is false; a type that cannot be disabled is
    /// always enabled; otherwise the stored flag is used, falling back to enabledInitially, which
    /// is true when the type is unlisted. Example: a toggleable type listed as enabledInitially
    /// false and never toggled reads false until a toggle stores true.
    /// </summary>
    public bool IsLocalNotificationTypeEnabled(LocalNotifType notifType)
    {
      NotificationsConfig config = GetConfig();
      if (config == null)
      {
        return false;
      }

      string typeString = notifType.ToString();
      bool enabledInitially = true;

      if (config.enabledInitially != null && config.enabledInitially.ContainsKey(typeString))
      {
        enabledInitially = config.enabledInitially[typeString];
      }


      bool canBeDisabled = CanLocalNotificationTypeBeDisabled(notifType);
      bool enabled = true;
      if (canBeDisabled)
      {
        string key = GetLocalStorageKey(notifType);
        enabled = LocalStorage.Get(key, enabledInitially);
      }

      return enabled;
    }


    private void AddLocalNotification(LocalNotifType type, string message, DateTime fireDate, IDictionary userInfo = null)
    {
      // Disabled types are dropped here, so every source in ProcessSessionNotifications can add
      // its notification without checking first.
      bool typeEnabled = IsLocalNotificationTypeEnabled(type);
      if (typeEnabled == false)
      {
        return;
      }
      LocalNotif entry = new LocalNotif { fireDate = fireDate, message = message, userInfo = userInfo, type = type };
      m_notifications.Add(entry);
    }

    private void ScheduleLocalNotification(LocalNotif entry)
    {
      // Recorded before the handoff so PrepareForSessionEnd reports exactly what this pass
      // scheduled, with the adjusted fire times.
      m_lastScheduled.Add(entry);
      PlatformBindings.ScheduleLocalNotification(entry);
    }

    private IEnumerator ScheduleNotifications(List<LocalNotif> notificationsToSchedule)
    {
      // Sorts in place using LocalNotif's own ordering. The spacing below compares each entry with
      // the adjusted delay of the entry scheduled before it.
      notificationsToSchedule.Sort();
      LogManager.instance.DumpObjectRemote(notificationsToSchedule, "ScheduleNotifications");
      NotificationsConfig config = GetConfig();
      if (config != null)
      {
        // lastDelay holds the adjusted delay, in seconds, of the previously scheduled entry. A
        // value of 0 means none has been scheduled yet, which selects the quiet-period rule.
        int lastDelay = 0;
        m_lastScheduled.Clear();
        foreach (LocalNotif notif in notificationsToSchedule)
        {
          if (config.testMode)
          {
            // Test mode makes every notification due now, so only the quiet period and the queue
            // interval set their delays.
            notif.fireDate = DateTime.Now;
          }
          int secondsFromNow = Convert.ToInt32((notif.fireDate - DateTime.Now).TotalSeconds);
          // Entries whose fire time has already passed are skipped entirely and are neither
          // scheduled nor recorded.
          if (secondsFromNow >= 0)
          {
            // The first upcoming entry is pushed out to the quiet period, and each later entry to
            // at least queueInterval after the previous adjusted delay. Example with quietPeriod
            // 300 and queueInterval 60: entries due in 100, 150 and 1000 seconds become 300, 360
            // and 1000. If the first entry is already past the quiet period, its own delay becomes
            // lastDelay and spacing starts from there.
            if (lastDelay == 0 && config.quietPeriod > 0 && secondsFromNow < config.quietPeriod)
            {
              int delta = config.quietPeriod - secondsFromNow;
              notif.fireDate = notif.fireDate.AddSeconds(delta);
              lastDelay = config.quietPeriod;
            }
            else
            {
              int nextAllowedDelay = lastDelay + config.queueInterval;
              if (lastDelay > 0 && config.queueInterval > 0 && secondsFromNow < nextAllowedDelay)
              {
                int delta = nextAllowedDelay - secondsFromNow;
                notif.fireDate = notif.fireDate.AddSeconds(delta);
                lastDelay = nextAllowedDelay;
              }
              else
              {
                lastDelay = secondsFromNow;
              }

            }
            ScheduleLocalNotification(notif);
            // Waits a frame after each platform call, which spreads the scheduling over several
            // frames.
            yield return new WaitForEndOfFrame();
          }
        }


      }
      else {
        Debug.LogWarning("Notifications config is not available.");
      }

      yield return new WaitForEndOfFrame();
    }

    public IEnumerator PrepareForSessionEnd()
    {
      foreach (LocalNotif notif in m_lastScheduled)
      {
        var notifData = new Dictionary<string, System.Object>();
        notifData.Add("type", "local_notification");
        notifData.Add("category", notif.type.ToString());
        notifData.Add("message", notif.message);

        // Re-expresses the fire time on the server clock: the remaining local interval is added to
        // the server's current time, then measured in whole seconds from
        // TimeUtil.GetUnixDateTime(). Example: an entry due in 600 seconds is reported as the
        // server's current time plus 600 seconds, counted that way.
        TimeSpan delta = notif.fireDate - DateTime.Now;
        DateTime fireDateServerTime = TimeHelper.instance.GetServerDateTime().AddSeconds(delta.TotalSeconds);
        long serverTimestamp = Convert.ToInt64((fireDateServerTime - TimeUtil.GetUnixDateTime()).TotalSeconds);
        notifData.Add("message_time_local", serverTimestamp);

        notifData.Add("scheduled", true);

        AnalyticsHelper.TrackPublisherEvent("message", notifData);
      }

      yield return new WaitForEndOfFrame();
    }

    public IEnumerator ProcessSessionNotifications()
    {
      // While a purchase is pending nothing is built or scheduled and the method only waits one
      // frame, so notifications cancelled by a preceding flush stay cancelled.
      if (IAPManager.instance.HasPendingPurchase() == false)
      {
        // Each source has its own try block, so an exception in one is only logged and the
        // remaining sources still add their notifications.
        try
        {
          if (UserTournamentHelper.instance.IsCurrentUserInUserTournament())
          {
            int timeRemaining = TimeHelper.instance.GetTimeRemainingUntilEvent(UserTournamentManager.instance.expires);
            if (timeRemaining > 0)
            {
              AddLocalNotification(LocalNotifType.UserTournament, LocalizationHelper.Instance.GetText("LocalNotif_UserTournament"), DateTime.Now.AddSeconds(timeRemaining));
            }
          }

        }
        catch (Exception ex)
        {
          Debug.LogError(ex);
        }

        try
        {
          // Fires when the named energy pool would be full. Zero or a negative value means it is
          // already full, and nothing is added.
          int pvpRechargeTime = EnergyHelper.instance.GetTimeRemainingUntilFullRecharge("PVPEnergy");
          if (pvpRechargeTime > 0)
          {
            AddLocalNotification(LocalNotifType.PVP, LocalizationHelper.Instance.GetText("LocalNotif_PVPEnergy"), DateTime.Now.AddSeconds(pvpRechargeTime));

          }
        }
        catch (Exception ex)
        {
          Debug.LogError(ex);
        }

        try
        {
          int pveRechargeTime = EnergyHelper.instance.GetTimeRemainingUntilFullRecharge("PVEEnergy");
          if (pveRechargeTime > 0)
          {
            AddLocalNotification(LocalNotifType.PVE, LocalizationHelper.Instance.GetText("LocalNotif_PVEEnergy"), DateTime.Now.AddSeconds(pveRechargeTime));
          }
        }
        catch (Exception ex)
        {
          Debug.LogError(ex);
        }

        try
        {
          ItemModelList itemModels = UserManager.instance.items;
          if (itemModels != null)
          {
            // Base names, with the level stripped, of buildings that already have a harvest alert,
            // so several copies or levels of one building produce a single alert.
            List<string> addedHarvestableBuildingNames = new List<string>();
            foreach (ItemModel itemModel in itemModels)
            {
              BuildingItemModel buildingItemModel = itemModel as BuildingItemModel;
              if (buildingItemModel != null)
              {
                Dictionary<string, object> modelHarvestConfig = ItemUtil.GetComponentConfig(itemModel.name, "HarvestableObjectBehaviour");
                if (modelHarvestConfig != null)
                {
                  float amountPerHour = Convert.ToSingle(modelHarvestConfig["AmountPerHour"]);
                  int maxAmount = Convert.ToInt32(modelHarvestConfig["MaxAmount"]); ;
                  string resourceType = modelHarvestConfig["Type"] as string;

                  string harvestableBuildingName = BuildingItemUtil.StripItemLevel(buildingItemModel.name);

                  if (amountPerHour > 0.0f && maxAmount > 0
                      && string.IsNullOrEmpty(resourceType) == false
                      && addedHarvestableBuildingNames.Contains(harvestableBuildingName) == false)
                  {
                    // Estimated stock is the stored remainder plus whole units produced since the
                    // last harvest, capped at MaxAmount. Example: AmountPerHour 60, MaxAmount 100,
                    // remainder 20 and 1800 seconds elapsed give 20 + 30 = 50. The remaining 50
                    // units at 1/60 per second make the alert fire in 3000 seconds.
                    int potentialAmount = buildingItemModel.harvestRemainder;
                    if (potentialAmount < maxAmount)
                    {
                      float elapsedHours = TimeHelper.instance.GetTimeElapsedSinceEvent(buildingItemModel.lastHarvestedTime) / 3600.0f;
                      potentialAmount += Mathf.FloorToInt(elapsedHours * amountPerHour);
                      potentialAmount = Mathf.Min(potentialAmount, maxAmount);
                    }
                    float deltaAmount = maxAmount - potentialAmount;
                    // A building already at capacity gets no alert and its name is not recorded,
                    // so a later copy with the same base name can still add one.
                    if (deltaAmount > 0.0f)
                    {
                      float amountPerSecond = amountPerHour / 3600.0f;
                      if (amountPerSecond > 0.0f)
                      {
                        int secondsUntilMaxHarvest = Mathf.FloorToInt(deltaAmount / amountPerSecond);
                        string bldgName = LocalizationHelper.Instance.GetItemName(buildingItemModel.name);
                        string message = LocalizationHelper.Instance.GetText("LocalNotif_Harvest", new Dictionary<string, string>() { { "buildingName", bldgName } });

                        AddLocalNotification(LocalNotifType.Harvest, message, DateTime.Now.AddSeconds(secondsUntilMaxHarvest));

                        addedHarvestableBuildingNames.Add(harvestableBuildingName);
                      }
                    }
                  }
                }

                // The upgrade check runs for every building, independently of the harvest check,
                // and fires when startTime plus Period is reached.
                Dictionary<string, object> modelUpgradeConfig = ItemUtil.GetComponentConfig(itemModel.name, "UpgradableObjectBehaviour");
                if (modelUpgradeConfig != null)
                {
                  int period = Convert.ToInt32(modelUpgradeConfig["Period"]);
                  if (period > 0)
                  {
                    int completionTime = buildingItemModel.startTime + period;
                    int timeToFinish = TimeHelper.instance.GetTimeRemainingUntilEvent(completionTime);
                    if (timeToFinish > 0)
                    {

                      string bldgName = LocalizationHelper.Instance.GetItemName(buildingItemModel.name);
                      // The message shows the next level, one above the level parsed from the item
                      // name.
                      string level = (BuildingItemUtil.GetItemLevelFromName(buildingItemModel.name) + 1).ToString();
                      string message = LocalizationHelper.Instance.GetText("LocalNotif_Building", new Dictionary<string, string>() { { "buildingName", bldgName }, { "level", level } });

                      AddLocalNotification(LocalNotifType.Building, message, DateTime.Now.AddSeconds(timeToFinish));

                    }
                  }
                }


              }
            }
          }

        }
        catch (Exception ex)
        {
          Debug.LogError(ex);
        }

        try
        {
          List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.shopItemConfigs;
          if (shopItemConfigs != null)
          {
            foreach (ShopItemConfig shopItemConfig in shopItemConfigs)
            {
              // Only the two free daily packs are considered; the continue skips every other shop
              // item.
              switch (shopItemConfig.name)
              {
                case "pack_daily_free":
                case "pack_weapon_daily_free":
                  break;
                default:
                  continue;
              }
              int timeLeftItem = PrerequisiteHelper.instance.GetGenericTimerPrerequisiteTimeLeft(shopItemConfig.prereqs);
              // When the pack's timer has no time left, the reminder is placed 21600 seconds (six
              // hours) out instead.
              DateTime notifTime = timeLeftItem > 0 ? DateTime.Now.AddSeconds(timeLeftItem) : DateTime.Now.AddSeconds(21600);
              string messageKey = "LocalNotif_" + shopItemConfig.name;
              AddLocalNotification(LocalNotifType.Gacha, LocalizationHelper.Instance.GetText(messageKey), notifTime);
            }
          }
        }
        catch (Exception ex)
        {
          Debug.LogError(ex);
        }

        try
        {
          // Retention reminders go out at two, four, seven and fourteen days, which are 172800,
          // 345600, 604800 and 1209600 seconds.
          int oneDay = 24 * 60 * 60;
          int twoDays = oneDay * 2;
          int fourDays = twoDays * 2;
          int oneWeek = oneDay * 7;
          int twoWeek = oneWeek * 2;

          // The integer overload of Random.Range excludes its upper bound, so randIndex is 0 or 1
          // and selects LocalNotif_Rand0 or LocalNotif_Rand1.
          int randIndex = (int)Mathf.Round(UnityEngine.Random.Range(0, 2));
          AddLocalNotification(LocalNotifType.Retention, LocalizationHelper.Instance.GetText(String.Format("LocalNotif_Rand{0}", randIndex)), DateTime.Now.AddSeconds(twoDays));

          randIndex = (int)Mathf.Round(UnityEngine.Random.Range(0, 2));
          AddLocalNotification(LocalNotifType.Retention, LocalizationHelper.Instance.GetText(String.Format("LocalNotif_Rand{0}", randIndex)), DateTime.Now.AddSeconds(fourDays));

          randIndex = (int)Mathf.Round(UnityEngine.Random.Range(0, 2));
          AddLocalNotification(LocalNotifType.Retention, LocalizationHelper.Instance.GetText(String.Format("LocalNotif_Rand{0}", randIndex)), DateTime.Now.AddSeconds(oneWeek));

          randIndex = (int)Mathf.Round(UnityEngine.Random.Range(0, 2));
          AddLocalNotification(LocalNotifType.Retention, LocalizationHelper.Instance.GetText(String.Format("LocalNotif_Rand{0}", randIndex)), DateTime.Now.AddSeconds(twoWeek));

          // A one-day reminder is added only while the basic tutorial flow is unfinished.
          if (!FTUEManager.instance.AreAllBasicFTUEsDone())
          {
            AddLocalNotification(LocalNotifType.Retention, LocalizationHelper.Instance.GetText("LocalNotif_FTUE"), DateTime.Now.AddSeconds(oneDay));
          }
        }
        catch (Exception ex)
        {
          Debug.LogError(ex);
        }

        // The batch is copied and m_notifications cleared before scheduling, so
        // ScheduleNotifications works on its own list and the next pass starts empty.
        List<LocalNotif> freshNotifList = new List<LocalNotif>();
        foreach (LocalNotif listNotif in m_notifications)
        {
          freshNotifList.Add(listNotif);
        }

        m_notifications.Clear();
        // The handle is stored so a flush can stop the scheduling pass partway through.
        m_scheduleCoroutine = StartCoroutine(ScheduleNotifications(freshNotifList));
        yield return m_scheduleCoroutine;
      }
      else
      {
        yield return new WaitForEndOfFrame();
      }
    }
  }
}
