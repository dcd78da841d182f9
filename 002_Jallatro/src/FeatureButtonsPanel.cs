/*
 * Builds and rebuilds the HUD feature buttons in a left and a right grid. Start launches one
 * polling coroutine per manager, and each one calls its matching Refresh method once that manager
 * reports it is initialized. Most Refresh methods destroy the buttons of their own kind and add
 * new ones from current data. The trial, tournament and VIP buttons are instead kept in properties
 * and created or destroyed on demand. Every new button passes through AddFeatureButton, which
 * decorates it and parents it to a grid. RefreshVIPButton and RefreshGiftButtons are not started
 * here, so other code must call them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class FeatureButtonsPanel : MonoBehaviour
{
  public TrialPanel		trialPanel { get; private set; }
  public UserTournamentPanel	userTournamentPanel { get; private set; }
  public VIPPanel		vipPanel { get; private set; }
  public GridLayoutGroup	leftGrid;
  public GridLayoutGroup	rightGrid;
  /// <summary>
  /// When this is set before Start runs, no manager waits start, and buttons appear only when other
  /// code calls the Refresh methods.
  /// </summary>
  public bool			disableCoroutines;

  void Start()
  {
    if (!disableCoroutines)
    {
      // The coroutines run independently, so each group of buttons appears whenever its own
      // manager finishes, in no fixed order.
      StartCoroutine(OnIAPManagerInitialized());
      StartCoroutine(OnQuestManagerInitialized());
      StartCoroutine(OnUserEventManagerInitialized());
      StartCoroutine(OnUserTournamentManagerInitialized());
      StartCoroutine(OnGachaBoxManagerInitialized());
    }
  }
  IEnumerator OnGachaBoxManagerInitialized()
  {
    // The flag is checked every 0.1 seconds, and the loop lasts as long as the manager stays
    // uninitialized and this component keeps running coroutines.
    while (!GachaBoxManager.instance.initialized)
      yield return new WaitForSeconds(0.1f);
    RefreshGachaBoxButtons();
  }

  IEnumerator OnIAPManagerInitialized()
  {
    while (!IAPManager.instance.initialized)
      yield return new WaitForSeconds(0.1f);
    RefreshCashBundleButtons();
  }

  IEnumerator OnQuestManagerInitialized()
  {
    while (!QuestManager.instance.initialized)
      yield return new WaitForSeconds(0.1f);
    RefreshTrialButton();
  }

  IEnumerator OnUserEventManagerInitialized()
  {
    while (!UserEventManager.instance.initialized)
      yield return new WaitForSeconds(0.1f);
    RefreshUserEventButtons();
  }

  IEnumerator OnUserTournamentManagerInitialized()
  {
    while (!UserTournamentManager.instance.initialized)
      yield return new WaitForSeconds(0.1f);
    RefreshUserTournamentButton();
  }

  public void RefreshCashBundleButtons()
  {
    if (rightGrid)
    {
      // Passing true includes inactive children, so hidden buttons are removed too. Destroy takes
      // effect at the end of the frame, so old and new buttons share the grid for the rest of this
      // frame.
      CashBundleButton[] buttons = rightGrid.gameObject.GetComponentsInChildren<CashBundleButton>(true);

      foreach (CashBundleButton button in buttons)
        Destroy(button.gameObject);
    }

    foreach (IAPConfig bundleConfig in IAPManager.instance.activeBundles)
    {
      //we could do intensive checking here like checking that the user
      //hasn't exceeded the purchasable limit, but then if a user buys some gems
      //we need to call this again to remove the button, or change the desc.
      //we want the buttons to pop in and out as little as possible.
      //we can just attempt to purchase and if we fail then go to the shop.
      if (bundleConfig.hudIconPriority > 0)
      {
        AddCashBundleButton(bundleConfig);
      }
    }
  }

  public void AddCashBundleButton(IAPConfig bundleConfig)
  {
    // The button is attached to the grid through AddFeatureButton before Populate fills it.
    GameObject buttonGO = UltraAssetManager.Instantiate("gui/rightpanel/CashBundleButton");
	
    if (buttonGO != null)
    {
      AddFeatureButton(buttonGO);

      CashBundleButton cashBundleButton = buttonGO.GetComponent<CashBundleButton>();
      if (cashBundleButton != null)
        cashBundleButton.Populate(bundleConfig);
    }
  }
  public void RefreshGachaBoxButtons()
  {
    if (rightGrid)
    {
      GenericFeatureButton[] buttons = rightGrid.gameObject.GetComponentsInChildren<GenericFeatureButton>(true);

      // Only generic buttons whose config is a GachaBoxConfig are removed, so generic buttons of
      // other features stay. The manager then adds its own buttons back through this panel.
      foreach (GenericFeatureButton button in buttons)
        if (button.config is GachaBoxConfig)
          Destroy(button.gameObject);
    }    
    
    GachaBoxManager.instance.AddFeatureButtons(this);
  }

  public void RefreshUserEventButtons()
  {
    if (rightGrid)
    {
      UserEventPanel[] buttons = null;

      // User event buttons can sit in either grid, depending on hudIconLocation, so both grids are
      // cleared.
      buttons = leftGrid.gameObject.GetComponentsInChildren<UserEventPanel>(true);
      foreach (UserEventPanel button in buttons)
        Destroy(button.gameObject);

      buttons = rightGrid.gameObject.GetComponentsInChildren<UserEventPanel>(true);
      foreach (UserEventPanel button in buttons)
        Destroy(button.gameObject);
    }

    // Without the true flag only active TrialPanels are found. While one is present in the right
    // grid, no user event buttons are created.
    TrialPanel[] trial_buttons = rightGrid.gameObject.GetComponentsInChildren<TrialPanel>();
    bool boolIsTrialButtons = trial_buttons != null && trial_buttons.Length > 0;

    if (!boolIsTrialButtons)
    {
      List<UserEventScheduleConfig> schedules = UserEventHelper.instance.GetActiveScheduleConfigs();

      if (schedules != null)
      {
        // Create new buttons
        foreach (UserEventScheduleConfig schedule in schedules)
        {
          UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(schedule.templateName);

          // A schedule is skipped when its template is missing or its priority is zero or less.
          if (templateConfig != null && templateConfig.hudIconPriority > 0)
            AddUserEventButton(schedule, templateConfig.hudIconLocation);
        }
      }
    }
  }

  public void AddUserEventButton(UserEventScheduleConfig scheduleConfig, string hudIconLocation)
  {
    GameObject go = UltraAssetManager.Instantiate("gui/rightpanel/UserEventHudButton");

    if (go != null)
    {
      // Only an exact, case-sensitive "Left" selects the left grid. Any other value, including
      // null, uses the right grid.
      GridLayoutGroup grid = (hudIconLocation == "Left" ? leftGrid : rightGrid);
      AddFeatureButton(go, grid);

      UserEventPanel panel = go.GetComponent<UserEventPanel>();
      if (panel != null)
        panel.Populate(scheduleConfig);
    }
  }

  public void RefreshTrialButton()
  {
    // A direct call made before the quest manager is ready removes any existing trial button.
    if (QuestManager.instance.initialized)
    {
      List<TrialConfig> trialConfigs = TrialHelper.instance.GetActiveTrials();

      if (trialConfigs != null && trialConfigs.Count > 0)
      {
        // Only the first active trial gets a button. With three active trials, only
        // trialConfigs[0] is shown.
        TrialConfig trialConfig = trialConfigs[0];
        
        if (trialConfig != null)
          EnableTrialButton(trialConfig);
        else
          DestroyTrialButton();
      }
      else
        DestroyTrialButton();
    }
    else
      DestroyTrialButton();
  }

  private void EnableTrialButton(TrialConfig trialConfig)
  {
    // An existing panel is reused, but it is populated again and reactivated on every refresh.
    if (trialPanel == null)
    {
      trialPanel = UltraAssetManager.Instantiate("gui/RightPanel/TrialButton").GetComponent<TrialPanel>();
      AddFeatureButton(trialPanel.gameObject);
    }

    trialPanel.Populate(trialConfig);
    trialPanel.gameObject.SetActive(true);
  }

  private void DestroyTrialButton()
  {
    // Once the destruction completes, Unity's overloaded equality makes trialPanel compare equal
    // to null, so the next enable creates a fresh panel.
    if (trialPanel != null)
      Destroy(trialPanel.gameObject);	
  }

  public void RefreshUserTournamentButton()
  {
    UserTournamentModel userTournamentModel = UserTournamentHelper.instance.GetCurrentUserTournament();
    // The button needs both a current tournament and unlocked PVP, and losing either one removes
    // it.
    if (userTournamentModel != null && PVPHelper.instance.IsPVPUnlocked())
    {
      if (userTournamentPanel == null)
      {
        userTournamentPanel = UltraAssetManager.Instantiate("gui/RightPanel/UserTournamentHudButton").GetComponent<UserTournamentPanel>();
        // Populate runs only when the panel is created, so later refreshes leave an existing
        // panel's contents as they are.
        userTournamentPanel.Populate();
        AddFeatureButton(userTournamentPanel.gameObject);
      }
    }
    else
    {
      if (userTournamentPanel != null)
        Destroy(userTournamentPanel.gameObject);
    }
  }

  public void RefreshVIPButton()
  {
    if (VIPHelper.instance.IsEnabled())
    {
      if (vipPanel == null)
      {
        // The VIP button always goes to the left grid and, like the tournament button, is
        // populated only once.
        vipPanel = UltraAssetManager.Instantiate("VIPHudButton").GetComponent<VIPPanel>();
        vipPanel.Populate();
        AddFeatureButton(vipPanel.gameObject, leftGrid);
      }
    }
    else
    {
      if (vipPanel != null)
        Destroy(vipPanel.gameObject);
    }
  }

  public void AddFeatureButton(GameObject go, GridLayoutGroup grid = null)
  {
    if (grid == null)
      grid = rightGrid;

    // add button shimmer
    go.GetOrCreateComponent<ButtonShimmer>();

    // add shadow
    Button button = go.GetComponent<Button>();
    if (button != null)
    {
      // A new Shadow is added on each call, placed on the button's image object and offset 7 units
      // right and 7 down.
      UnityEngine.UI.Shadow shadow = button.image.gameObject.AddComponent<UnityEngine.UI.Shadow>();
      shadow.effectDistance = new Vector2(7, -7);
    }

    // Attach to transform
    UIUtil.AttachChild(grid.gameObject, go);
  }
  public void RefreshGiftButtons()
  {
    if (leftGrid)
    {
      // Gift buttons are cleared from the left grid only, which is where AddGiftButton places
      // them.
      GiftButton[] buttons = leftGrid.gameObject.GetComponentsInChildren<GiftButton>(true);

      foreach (GiftButton button in buttons)
        Destroy(button.gameObject);
    }
    if (ActivityFeedManager.instance != null && ActivityFeedManager.instance.items != null)
    {
      foreach (ActivityFeedItemModel item in ActivityFeedManager.instance.items)
      {
        if (item.Type == ActivityFeedItemType.Gift && item.HasUnclaimedGift())
        {
          AddGiftButton(item);
          // The loop stops at the first gift item with an unclaimed gift, so at most one gift
          // button is added.
          break;
        }
      }
    }
  }
  public void AddGiftButton(ActivityFeedItemModel item)
  {
    List<GiftConfig> gifts = GiftHelper.instance.GetEligibleGifts(item.Props);

    // When no gift is eligible, nothing replaces the removed buttons. Otherwise only gifts[0] is
    // shown.
    if (gifts.Count > 0)
    {
      GameObject button_go = UltraAssetManager.Instantiate("gui/rightpanel/giftButton");

      if (button_go != null)
      {
        AddFeatureButton(button_go, leftGrid);

        GiftButton button = button_go.GetComponent<GiftButton>();

        if (button != null)
          button.Populate(gifts[0], item);
      }
    }
  }
}
