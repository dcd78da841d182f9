/*
 * Idle action that picks the dialog to show after a battle by reading the user's battle manifest.
 * It can execute only once the IAP, user event and tournament managers are all initialized. With
 * no manifest it opens the campaign dialog, and PVP battles stack PVP battle selection. Campaign
 * battles either move on to a next level or star tier, or go back to the campaign dialog or the
 * event level select. OnActionComplete runs at the end of Execute whichever branch was taken.
 */
using System;
using System.Xml.Serialization;
using Jallatro.Data.Config;
using UnityEngine;

namespace Jallatro.Data.Idle
{
  [Serializable]
  public class DisplayCampaignDialogIdleAction : IdleAction
  {
    public override bool CanExecute()
    {
      bool canExecute = base.CanExecute();

      if (canExecute)
      {
        // Base checks must pass first, and then a single uninitialized manager makes the action
        // unexecutable.
        canExecute = MonoBehaviourSingleton<IAPManager>.instance.initialized && MonoBehaviourSingleton<UserEventManager>.instance.initialized && MonoBehaviourSingleton<UserTournamentManager>.instance.initialized;
      }

      return canExecute;
    }

    public override void Execute()
    {
      BattleManifest battleManifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;

      if (battleManifest == null)
      {
        DialogManager.instance.DisplayDialog<CampaignDialog>();
      }
      else if (battleManifest.isCampaignBattle)
      {
        CampaignConfig campaignConfig = Jallatro.Helpers.CampaignHelper.instance.GetCampaignConfig(battleManifest.campaignName);

        // Campaigns tied to a user event step through levels and star tiers here; other campaigns
        // ask CampaignHelper whether a next level exists.
        if (campaignConfig != null && !string.IsNullOrEmpty(campaignConfig.userEventName))
        {
          bool next = false;
          int level = battleManifest.campaignLevel;
          int stars = battleManifest.campaignStars;

          // Example with levelCount 5 and starsPerLevel 3: a win on level 2 at 1 star gives level
          // 3. A win on level 5 at 1 star gives level 1 at 2 stars. A win on level 5 at 3 stars
          // leaves next false, so the event level select opens.
          if (battleManifest.isVictory)
          {
            if (level < campaignConfig.levelCount)
            {
              level++;
              next = true;
            }
            else if (stars < campaignConfig.starsPerLevel)
            {
              level = 1;
              stars++;
              next = true;
            }
          }
          else
          {
            // A loss reopens the same level and star tier.
            next = true;
          }

          if (next)
          {
            BattleSelectDialog battleSelectDialog = DialogManager.instance.StackDialog<BattleSelectDialog>();

            if ((bool) battleSelectDialog)
            {
              battleSelectDialog.PopulateCampaignLevel(battleManifest.campaignName, level, stars);
              // This flag is set on every battle select dialog this action opens.
              battleSelectDialog.forceBackButtonToLoadCampaignDialog = true;
            }
          }
          else
          {
            CampaignUserEventLevelSelectDialog dialog = DialogManager.instance.DisplayDialog<CampaignUserEventLevelSelectDialog>();

            if ((bool) dialog)
            {
              dialog.Populate(Jallatro.Helpers.UserEventHelper.instance.GetActiveScheduleConfigByTemplateName(campaignConfig.userEventName), "city");
            }
          }
        }
        else
        {
          bool next = Jallatro.Helpers.CampaignHelper.instance.HasNextLevelAvailable(battleManifest.campaignName);

          if (!next)
          {
            DialogManager.instance.DisplayDialog<CampaignDialog>();
          }
          else
          {
            // A victory advances the level by one and a loss keeps it; both go to
            // PopulateCampaignLevelForNextDifficulty.
            int level = battleManifest.campaignLevel;

            if (battleManifest.isVictory)
            {
              level++;
            }

            BattleSelectDialog battleSelectDialog = DialogManager.instance.StackDialog<BattleSelectDialog>();

            if ((bool) battleSelectDialog)
            {
              battleSelectDialog.PopulateCampaignLevelForNextDifficulty(battleManifest.campaignName, level);
              battleSelectDialog.forceBackButtonToLoadCampaignDialog = true;
            }
          }
        }
      }
      else if (battleManifest.isPVPBattle)
      {
        BattleSelectDialog battleSelectDialog = DialogManager.instance.StackDialog<BattleSelectDialog>();

        if ((bool) battleSelectDialog)
        {
          battleSelectDialog.PopulatePVP();
          battleSelectDialog.forceBackButtonToLoadCampaignDialog = true;
        }
      }

      // A manifest that is neither a campaign nor a PVP battle shows no dialog, but the action
      // still completes.
      OnActionComplete();
    }
  }
}
