/*
 * Drives a HUD panel for one scheduled user event. Populate stores the schedule config and origin
 * tag, then looks up the template config by the schedule's template name. Refresh then fills
 * whichever optional widgets are assigned (name, icons, energy bar, resource count, progress,
 * reward and featured unit) from that template. Update re-runs RefreshTimer about once a second,
 * so the countdown stays live without a full Refresh. A tap opens an info-only or a menu dialog,
 * depending on the template. The single reward tile opens either a quest dialog or a gacha box
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Entry;
using Jallatro.Data.Config;
using Jallatro.Data.Models;

public class UserEventPanel : MonoBehaviour
{
  public Text nameText;
  public Image iconImage;
  public Image panelBackgroundImage;
  public Text timerText;
  /// <summary>
  /// When true, the countdown omits seconds; RefreshTimer passes the negation as showSeconds.
  /// </summary>
  public bool displayTimeOnly;
  public Image resourceIcon;
  public Text resourceCountText;
  public ProgressBarBehaviour progressBar;
  public GameObject rewardPanel;
  public GridLayoutGroup rewardLayout;
  public GameObject rewardPrefab;
  public Image rewardCheckIcon;
  public EnergyBarBehaviour energyBar;
  public UnitItemPreviewPanel featuredUnitPreviewPanel;
  public Image featuredUnitIcon;

  protected UserEventScheduleConfig scheduleConfig { get; private set; }
  protected UserEventTemplateConfig templateConfig { get; private set; }
  /// <summary>
  /// Origin tag passed to the dialogs and to TrackNavAction; Populate defaults it to "city".
  /// </summary>
  protected string navActionOrigin { get; private set; }

  /// <summary>
  /// Realtime timestamp of the last timer refresh. It starts at 0, so the first Update after
  /// realtime passes the refresh interval refreshes at once.
  /// </summary>
  private float m_lastUpdateTime = 0;

  protected void Update()
  {
    // Uses realtimeSinceStartup, so the countdown keeps ticking when Time.timeScale is changed or
    // set to zero.
    float time = Time.realtimeSinceStartup;
    if (time > m_lastUpdateTime + Constant.kRefreshRate1Sec)
    {
      m_lastUpdateTime = time;
      RefreshTimer();
    }
  }

  // Shows a dialog for this user event
  public void OnClick()
  {
    // Nothing is shown until Populate has resolved a template.
    if (templateConfig == null)
    {
      return;
    }

    if (templateConfig.infoDialogOnly)
    {
      UserEventHelper.instance.DisplayInfoDialog(scheduleConfig, navActionOrigin);
    }
    else
    {
      UserEventHelper.instance.DisplayMenuDialog(scheduleConfig, navActionOrigin);
    }

    // The tracked event name comes from the schedule config, so tracking is skipped when that
    // config is absent.
    if (scheduleConfig != null)
    {
      AnalyticsHelper.TrackNavAction(navActionOrigin, "event_button", null, "tap", scheduleConfig.name);
    }
  }

  /// <summary>
  /// Callback wired onto the reward tile in Refresh. The grid item argument is not used; the
  /// template alone picks the dialog. Quest-based rewards stack a QuestDialog keyed by the template
  /// name, and anything else stacks a GachaBoxDialog for the template's gacha box.
  /// </summary>
  private void OnRewardButtonClick(ExperientialItemGridItem gridItem)
  {
    if (templateConfig != null)
    {
      if (UserEventHelper.instance.IsEventRewardFromQuest(templateConfig))
      {
        var questDialog = DialogManager.instance.StackDialog<QuestDialog>();
        if (questDialog != null)
        {
          questDialog.Populate(templateConfig.name);
        }
      }
      else
      {
        var gachaBoxDialog = DialogManager.instance.StackDialog<GachaBoxDialog>();
        if (gachaBoxDialog != null)
        {
          gachaBoxDialog.Populate(templateConfig.gachaBoxName);
        }
      }
    }
  }

  public virtual void Refresh()
  {
    // Without both configs, every widget keeps its previous state and only the timer is refreshed
    // at the end.
    if (scheduleConfig != null && templateConfig != null)
    {
      if (nameText)
      {
        // The localization key is built from the template name, so a template named X reads
        // "UserEventName_X".
        nameText.text = LocalizationHelper.Instance.GetText("UserEventName_" + templateConfig.name);
      }

      if (iconImage)
      {
        iconImage.sprite = SpriteHelper.instance.LoadSprite(templateConfig.hudIconPath);
      }

      if (panelBackgroundImage)
      {
        // An empty background path hides the background instead of loading a sprite.
        if (!string.IsNullOrEmpty(templateConfig.panelBackgroundPath))
        {
          panelBackgroundImage.sprite = SpriteHelper.instance.LoadSprite(templateConfig.panelBackgroundPath);
          panelBackgroundImage.gameObject.SetActive(true);
        }
        else
        {
          panelBackgroundImage.gameObject.SetActive(false);
        }
      }

      if (energyBar)
      {
        // Only campaign and the two PVP event types have an energy pool. A campaign asks
        // CampaignHelper for its own energy type, the PVP types use fixed keys, and every other
        // type hides the bar.
        switch (templateConfig.type)
        {
          case UserEventType.Campaign:
            string campaignEnergyType = CampaignHelper.instance.GetEnergyType(templateConfig.campaignName);
            energyBar.Populate(campaignEnergyType);
            energyBar.gameObject.SetActive(true);
            break;
          case UserEventType.PVP:
            energyBar.Populate("PVPEnergy");
            energyBar.gameObject.SetActive(true);
            break;
          case UserEventType.PVPArena:
            energyBar.Populate("PVPArenaEnergy");
            energyBar.gameObject.SetActive(true);
            break;
          default:
            energyBar.gameObject.SetActive(false);
            break;
        }
      }

      if (resourceIcon)
      {
        resourceIcon.sprite = SpriteHelper.instance.GetResourceIconSprite(templateConfig.resourceType);
      }

      if (resourceCountText)
      {
        resourceCountText.text = ResourceHelper.instance.GetAmount(templateConfig.resourceType).ToString();
      }

      if (progressBar)
      {
        // Any user event that has progress should go here
        if (UserEventHelper.instance.HasProgress(templateConfig.type))
        {
          switch (templateConfig.type)
          {
            case UserEventType.Campaign:
              progressBar.maxValue = CampaignHelper.instance.GetTotalStarsAvailable(templateConfig.campaignName);
              progressBar.currentValue = CampaignHelper.instance.GetTotalStarsEarned(templateConfig.campaignName);
              progressBar.gameObject.SetActive(true);
              break;
            default:
              progressBar.gameObject.SetActive(false);
              break;
          }
        }
        else
        {
          progressBar.gameObject.SetActive(false);
        }
      }

      if (rewardPanel)
      {
        // The current event system only allows 1 item reward
        var rewardItem = UserEventHelper.instance.GetEventRewardItem(templateConfig);
        if (rewardItem != null && rewardLayout)
        {
          // Destroy all children first
          GameObjectUtil.DestroyChildren(rewardLayout.gameObject);

          if (rewardPrefab)
          {
            GameObject rewardObj = UIUtil.AddChild(rewardLayout.gameObject, rewardPrefab);
            ExperientialItemGridItem rewardGridItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(rewardObj);
            if (rewardGridItem != null)
            {
              rewardGridItem.Populate(rewardItem);
              // The tile is display-only: adding and removing are disabled, and a tap calls
              // OnRewardButtonClick instead of the tile's default action. The listener goes onto
              // the freshly created tile, so each tile gets it once.
              rewardGridItem.isAddable = false;
              rewardGridItem.isRemoveable = false;
              rewardGridItem.clickAction = ExperientialItemGridItem.Action.Callback;
              rewardGridItem.clickListeners += this.OnRewardButtonClick;
            }
          }

          // Only handles quest rewards for now
          bool hasClaimableQuest = false;
          // The red notification dot appears only when the reward quest is currently active and
          // claimable; a missing or inactive quest leaves it off.
          QuestItemConfig questConfig = UserEventHelper.instance.GetEventRewardQuest(templateConfig);
          if (questConfig != null)
          {
            QuestEntry questEntry = QuestManager.instance.GetActiveQuestByName(questConfig.name);
            if (questEntry != null && questEntry.IsClaimable())
            {
              hasClaimableQuest = true;
            }
          }
          rewardPanel.SetNotificationDotVisibility(hasClaimableQuest, Color.red);

          if (rewardCheckIcon)
          {
            // Show the check if the reward is claimed
            bool isClaimed = questConfig != null && QuestManager.instance.IsQuestClaimed(questConfig.name);
            rewardCheckIcon.gameObject.SetActive(isClaimed);
          }

          rewardPanel.SetActive(true);
        }
        else
        {
          // If there is no reward item, or no layout to hold it, the whole reward panel is hidden.
          rewardPanel.SetActive(false);
        }
      }


      // Panel for displaying one featured unit
      if (featuredUnitPreviewPanel || featuredUnitIcon)
      {
        UnitItemModel featuredUnit = null;
        List<ItemModel> featuredItems = null;
        // Only the first converted featured item is used, and only when it is a unit. For example,
        // a list whose first entry is not a unit hides both the preview and the icon, even if
        // later entries are units.
        if (templateConfig.featuredItems != null)
        {
          featuredItems = templateConfig.featuredItems.ConvertItems();
          if (featuredItems != null && featuredItems.Count > 0)
          {
            featuredUnit = featuredItems[0] as UnitItemModel;
          }
        }

        if (featuredUnitPreviewPanel)
        {
          featuredUnitPreviewPanel.Clear();
          if (featuredUnit != null)
          {
            // The preview receives the unit together with the full converted list.
            featuredUnitPreviewPanel.Populate(featuredUnit, false, null, null, 0, new ItemModelList(featuredItems));
            featuredUnitPreviewPanel.gameObject.SetActive(true);
          }
          else
          {
            featuredUnitPreviewPanel.gameObject.SetActive(false);
          }
        }

        if (featuredUnitIcon)
        {
          if (featuredUnit != null)
          {
            featuredUnitIcon.sprite = SpriteHelper.instance.GetItemIcon(featuredUnit);
            featuredUnitIcon.gameObject.SetActive(true);
          }
          else
          {
            featuredUnitIcon.gameObject.SetActive(false);
          }
        }
      }
    }

    // Runs regardless of the config check above, so the timer always reflects the stored schedule.
    RefreshTimer();
  }

  public void RefreshTimer()
  {
    if (scheduleConfig != null)
    {
      // The countdown comes from the schedule's end prerequisite. Zero or a negative value hides
      // the timer text rather than showing an expired label.
      int timeLeft = PrerequisiteHelper.instance.GetEndPrerequisiteTimeLeft(scheduleConfig.prereqs);
      if (timeLeft > 0)
      {
        if (timerText)
        {
          timerText.text = TimeUtil.FormatTimeRemainingAbbrevated(timeLeft, showSeconds: !displayTimeOnly);
          timerText.gameObject.SetActive(true);
        }
      }
      else if (timerText)
      {
        timerText.gameObject.SetActive(false);
      }
    }
  }

  public void Populate(UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city")
  {
    this.scheduleConfig = scheduleConfig;
    this.navActionOrigin = navActionOrigin;

    if (scheduleConfig != null)
    {
      templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
      Refresh();
    }
  }
}
