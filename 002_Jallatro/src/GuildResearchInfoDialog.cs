/*
 * Shows one guild research bonus and lets the player invest resources toward its next level.
 * Populate stores the bonus config and fills the texts, the progress panel, the resource count and
 * the invest buttons. A button click pays the chosen amount through PurchaseHelper, or skips
 * payment for a zero-amount button. OnPurchaseSuccess then locks the dialog, tweens the progress
 * bar ahead and sends the investment to GuildManager. The result callback applies any returned
 * loot, shows it in a reveal dialog, unlocks the dialog and rebuilds the buttons, while
 * isInvestPending keeps the buttons from being rebuilt during the request.
 */
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class GuildResearchInfoDialog : BaseDialog
{
  public Text guildNameText;
  public Text instructionsText;
  public GuildResearchPanel guildResearchPanel;
  public GameObject resourcePanel;
  public Image resourceIcon;
  public Text resourceCountText;
  public Text investMessageText;
  public LayoutGroup investButtonLayout;
  public GameObject investButtonPrefab;

  public ResearchBonusConfig bonusConfig { get; private set; }
  /// <summary>
  /// True from the moment an investment request is sent until its result callback runs; while true,
  /// RefreshInvestButtons leaves the button row untouched.
  /// </summary>
  public bool isInvestPending { get; private set; }

  protected override void Awake()
  {
    base.Awake();

    // Subscribing here lets the dialog repopulate the research panel after the bar finishes a
    // tween, as handled in OnProgressBarTween.
    if (guildResearchPanel && guildResearchPanel.progressBar)
    {
      guildResearchPanel.progressBar.OnTweenListeners += OnProgressBarTween;
    }
  }

  public void OnInvestButtonClick(SingleResourceButton button)
  {
    if (button)
    {
      // A positive amount must be paid first; the zero-amount "Free" button built in
      // RefreshInvestButtons skips payment and goes straight to OnPurchaseSuccess.
      if (button.resourceAmount > 0)
      {
        // The tracked bonusLevel is the current research level plus one, the level this investment
        // works toward.
        AnalyticsHelper.TrackEconomyEventStart(
          "Guild Research",
          "Invest",
          string.Empty,
          new Dictionary<string, object>
          {
            ["bonusType"] = bonusConfig.bonusType,
            ["bonusLevel"] = GuildResearchHelper.instance.GetLevel(GuildHelper.instance.GetGuild(), bonusConfig.bonusType) + 1
          });

        var resourceCosts = new Dictionary<string, int>
        {
          [button.resourceType] = button.resourceAmount
        };

        // OnPurchaseSuccess is handed to the purchase as its callback, so the investment request
        // is sent from there rather than here.
        PurchaseHelper.Purchase(resourceCosts, new UnityEngine.Events.UnityAction(() =>
        {
          OnPurchaseSuccess(button);
        }));
      }
      else
      {
        OnPurchaseSuccess(button);
      }
    }
  }

  private void OnPurchaseSuccess(SingleResourceButton button)
  {
    // Selectables stay disabled until OnInvestGuildResearchResult re-enables them.
    DisableAllSelectableComponents(true, true);

    // Increment the progress bar
    if (button.resourceAmount > 0)
    {
      if (guildResearchPanel && guildResearchPanel.progressBar)
      {
        // Moves the bar's tween target ahead by the invested amount before the server replies; a
        // bar at 40 with a 10-point investment tweens toward 50.
        guildResearchPanel.progressBar.tweenValue = guildResearchPanel.progressBar.currentValue + button.resourceAmount;
      }

      RefreshResourcePanel();
    }

    // Zero amounts are sent too, so the Free button still issues an invest request.
    GuildManager.instance.InvestGuildResearch(bonusConfig.bonusType, button.resourceAmount, OnInvestGuildResearchResult);
    m_refreshDialogOnBack = true;
    // Set after the request call, this blocks RefreshInvestButtons until the result arrives.
    isInvestPending = true;
  }

  private void OnInvestGuildResearchResult(TransactionResult result)
  {
    // Cleared first so that the RefreshInvestButtons call at the end of this method can rebuild
    // the row.
    isInvestPending = false;

    // A null result or data that is not a dictionary yields no loot, but the dialog is still
    // unlocked below.
    var resultData = result != null ? result.data as Dictionary<string, object> : null;

    if (resultData != null && resultData.ContainsKey("loots"))
    {
      var loots = resultData["loots"] as List<LootModel>;

      if (loots != null && loots.Count > 0)
      {
        LootHelper.instance.ApplyLoots(loots, true);

        // Track resource loot acquisition
        var resourceTypeAmounts = new Dictionary<string, int>();

        // Sums resource loot per resource type for the analytics end event; two resource loots of
        // the same type worth 5 and 3 become one entry of 8. Loots that are not ResourceLootModel
        // are skipped here but were already applied above.
        foreach (var loot in loots)
        {
          var resourceLoot = loot as ResourceLootModel;

          if (resourceLoot != null)
          {
            if (!resourceTypeAmounts.ContainsKey(resourceLoot.resourceType))
            {
              resourceTypeAmounts[resourceLoot.resourceType] = 0;
            }

            resourceTypeAmounts[resourceLoot.resourceType] += resourceLoot.amount;
          }
        }

        AnalyticsHelper.TrackEconomyEventStart(
          "Guild Research",
          "Result",
          string.Empty,
          new Dictionary<string, object>
          {
            ["bonusType"] = bonusConfig.bonusType,
            ["bonusLevel"] = GuildResearchHelper.instance.GetLevel(GuildHelper.instance.GetGuild(), bonusConfig.bonusType) + 1
          });
        AnalyticsHelper.TrackEconomyEventEnd(resourceTypeAmounts, false);

        DisplayRevealDialog(loots);
      }
    }

    // Runs whether or not loot came back, so an empty or failed result still leaves the dialog
    // usable.
    ReenableSelectableComponents();
    RefreshInvestButtons();
  }

  /// <summary>
  /// Called on the progress bar's tween updates. It repopulates the research panel from the current
  /// bonus config only when the tween target has been reset to float.MinValue and the bar is full.
  /// </summary>
  private void OnProgressBarTween(ProgressBarBehaviour progressBar)
  {
    // Wait for the tween reset signal
    if (progressBar.tweenValue == float.MinValue && progressBar.currentValue == progressBar.maxValue)
    {
      // Refresh with the new values
      if (guildResearchPanel)
      {
        guildResearchPanel.Populate(bonusConfig);
      }
    }
  }

  private void RefreshResourcePanel()
  {
    // Shows the player's amount of the bonus resource only when that type is not "Premium" or
    // "Shards" and is not stored in buildings, and hides the panel in every other case. With no
    // config or no panel, nothing changes.
    if (bonusConfig != null)
    {
      if (resourcePanel)
      {
        // Check for resources that are not stored in buildings
        if (bonusConfig.resourceType != "Premium" &&
          bonusConfig.resourceType != "Shards" &&
          !ResourceHelper.instance.IsResourceTypeStoredInBuildings(bonusConfig.resourceType))
        {
          if (resourceIcon)
          {
            resourceIcon.sprite = SpriteHelper.instance.GetResourceIconSprite(bonusConfig.resourceType);
          }

          if (resourceCountText)
          {
            resourceCountText.text = ResourceHelper.instance.GetAmount(bonusConfig.resourceType).ToString();
          }

          resourcePanel.gameObject.SetActive(true);
        }
        else
        {
          resourcePanel.gameObject.SetActive(false);
        }
      }
    }
  }

  /// <summary>
  /// Rebuilds the invest buttons from scratch and does nothing while an investment is pending. At
  /// the maximum research level it shows the max-limit message instead of buttons. Below it, the
  /// buttons come from the config's investAmounts, capped by what is still needed for the next
  /// level.
  /// </summary>
  private void RefreshInvestButtons()
  {
    if (investButtonLayout && !isInvestPending)
    {
      GameObjectUtil.DestroyChildren(investButtonLayout.gameObject);

      if (bonusConfig != null)
      {
        var guildModel = GuildHelper.instance.GetGuild();

        if (guildModel != null)
        {
          var researchLevel = GuildResearchHelper.instance.GetLevel(guildModel, bonusConfig.bonusType);
          var maxBonusLevel = GuildResearchHelper.instance.GetMaxBonusLevel(bonusConfig.bonusType);

          if (researchLevel < maxBonusLevel)
          {
            if (investButtonPrefab)
            {
              // Looks up the next level's config, whose resourceAmount is the total investment
              // that level requires.
              var bonusLevelConfig = GuildResearchHelper.instance.GetBonusLevelConfig(bonusConfig.bonusType, researchLevel + 1);

              if (bonusLevelConfig != null)
              {
                // Check how many more times you can invest
                var maxCount = bonusLevelConfig.resourceAmount;
                var count = GuildResearchHelper.instance.GetInvestment(guildModel, bonusConfig.bonusType);
                // A level needing 100 with 40 already invested leaves 60.
                var remainingCount = maxCount - count;

                if (remainingCount > 0)
                {
                  // Add the button starting with each invest amount
                  var guildResearchConfig = GuildResearchHelper.instance.GetConfig();
                  var amounts = guildResearchConfig.investAmounts;

                  if (amounts != null)
                  {
                    foreach (var amount in amounts)
                    {
                      // Each preset is capped at the remainder. With presets 10, 50 and 100 and 60
                      // remaining, the buttons read 10, 50 and 60.
                      var investAmount = Mathf.Min(amount, remainingCount);
                      var buttonObject = UIUtil.AddChild(investButtonLayout.gameObject, investButtonPrefab);
                      var singleResourceButton = GameObjectUtil.GetComponent<SingleResourceButton>(buttonObject, false);

                      if (singleResourceButton)
                      {
                        singleResourceButton.Populate(null, bonusConfig.resourceType, investAmount, OnInvestButtonClick);
                      }

                      // Stop once the last button is reached
                      if (investAmount != amount || investAmount == remainingCount)
                      {
                        // Stops after the first capped button or after one that uses up the
                        // remainder exactly; with 50 remaining, the presets above give only 10 and
                        // 50.
                        break;
                      }
                    }
                  }
                }
                else
                {
                  // When nothing remains to invest for this level, a single "Free" button is added
                  // with amount 0 and no resource type, and clicking it sends a zero investment.
                  var buttonObject = UIUtil.AddChild(investButtonLayout.gameObject, investButtonPrefab);
                  var singleResourceButton = GameObjectUtil.GetComponent<SingleResourceButton>(buttonObject, false);

                  if (singleResourceButton)
                  {
                    singleResourceButton.Populate("Free", null, 0, OnInvestButtonClick);
                  }
                }
              }
            }

            if (investMessageText)
            {
              investMessageText.gameObject.SetActive(false);
            }
          }
          else
          {
            if (investMessageText)
            {
              investMessageText.text = LocalizationHelper.Instance.GetText("GuildResearchInfoDialog_Message_MaxLimit");
              investMessageText.gameObject.SetActive(true);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// The investment and refresh paths all read bonusConfig, so this must run first. The resource
  /// panel and the invest buttons are refreshed even for a null config, and each of them checks the
  /// config itself.
  /// </summary>
  public void Populate(ResearchBonusConfig bonusConfig)
  {
    this.bonusConfig = bonusConfig;

    if (bonusConfig != null)
    {
      // Populate guild name
      if (guildNameText)
      {
        guildNameText.text = GuildHelper.instance.GetGuild().name;
      }

      // Populate instructions
      if (instructionsText)
      {
        instructionsText.text = LocalizationHelper.Instance.GetText("GuildResearchMenuDialog_Instructions");
      }

      // Populate guild research panel
      if (guildResearchPanel)
      {
        guildResearchPanel.Populate(bonusConfig);
      }
    }

    // Populate resource panel
    RefreshResourcePanel();

    // Populate invest buttons
    RefreshInvestButtons();

    MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEGuildResearchSelected();
  }

  /// <summary>
  /// Stacks a reveal dialog over this one to show the loot, with resources combined, tracking
  /// tagged as Guild Research/Invest, a reveal text key, a partly transparent background and the
  /// coin background hidden.
  /// </summary>
  protected void DisplayRevealDialog(List<LootModel> loots)
  {
    // Spawn a reveal dialog
    var dialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>();

    if (dialog)
    {
      dialog.combineResources = true;
      dialog.RegisterTracking("Guild Research", "Invest");
      dialog.revealLocKey = "LootRevealItemFusion";
      dialog.background.alpha = 0.8f;
      dialog.backgroundCoins.gameObject.SetActive(false);
      RectTransform rectTransform = (RectTransform)dialog.transform;
      // Shifts the reveal dialog 1000 units along negative local z from where the stack placed it.
      rectTransform.localPosition += new Vector3(0, 0, -1000);
      dialog.Populate(loots);

      // Triggers the contextual tutorial step only when the loot includes a "GuildResearchToken"
      // resource.
      if (LootUtil.HasResourceLoot(loots, "GuildResearchToken"))
      {
        FTUEManager.instance.TryTriggerContextualFTUEGRTAwarded();
      }
    }
  }
}
