/*
 * Builds a grid of numbered level buttons for a campaign-type user event and opens a battle-select
 * dialog for whichever level is clicked. Populate fills the instruction text, rebuilds the grid
 * from the event's progress, marks each button as done, current or locked, and scrolls to the
 * current row. Each button's click goes to OnCampaignLevelButtonClick, which turns the flat button
 * number into a level and world and picks one of three dialogs by campaign mode. The back and
 * unstack overrides either return to the event menu or repopulate so fresh progress shows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Utils;

public class CampaignUserEventLevelSelectDialog : UserEventDialog {

    /// <summary>
    /// Loading data text field.
    /// </summary>
    public Text statusText;

    /// <summary>
    /// The item scroll rect.
    /// </summary>
    public ScrollRect itemScrollRect;

    /// <summary>
    /// The item layout.
    /// </summary>
    public GridLayoutGroup itemLayout;

    /// <summary>
    /// The item prefab.
    /// </summary>
    public GameObject itemPrefab;

    /// <summary>
    /// Native back button action
    /// </summary>
    public override void OnBackButtonClick() {

        // if all other dialogs are closed, jump back to menu
        if(DialogManager.instance.dialogStack.Count == 0) {
            // With no other dialog stacked, back closes this one and reopens the event menu with
            // the same schedule and origin instead of falling through to the base behaviour.
            Close();
            UserEventHelper.instance.DisplayMenuDialog(scheduleConfig, navActionOrigin);
        }
        // pass through
        else {
            base.OnBackButtonClick();
        }
    }

    /// <summary>
    /// Raises the unstack event.
    /// </summary>
    /// <param name="refreshDialog">If set to <c>true</c> refresh dialog.</param>
    public override void OnUnstack(bool refreshDialog=false) {
        base.OnUnstack(refreshDialog);

        // Repopulating destroys and recreates every grid item, so progress earned in the dialog
        // that just closed is reflected in the button states.
        if(refreshDialog) {
            Populate(scheduleConfig, navActionOrigin);
        }
    }

    /// <summary>
    /// Raises the campaign level button click event.
    /// </summary>
    /// <param name="value">Value.</param>
    public void OnCampaignLevelButtonClick(int value) {

        // Only the Campaign event type is handled; any other type, or a missing config, makes the
        // click do nothing.
        if(scheduleConfig != null && templateConfig != null) {
            switch(templateConfig.type) {

                // CAMPAIGN
                case UserEventType.Campaign:
                    {
                        // The analytics call after the three branches runs whichever dialog is
                        // chosen, even when StackDialog returns nothing.
                        var campaignConfig = CampaignHelper.instance.GetCampaignConfig(templateConfig.campaignName);

                        // arena
                        if(campaignConfig.arenaMode) {
                            ArenaBattleSelectDialog dialog = DialogManager.instance.StackDialog<ArenaBattleSelectDialog>();
                            if(dialog) {
                                int campaignLevelCount           = CampaignHelper.instance.GetCampaignLevelCount(templateConfig.campaignName);
                                // The button number is a 1-based flat index. With 10 levels per
                                // world, 23 gives level 23 % 10 = 3 in world ceil(2.3) = 3, while
                                // 20 gives 0, which is replaced by 10, in world ceil(2.0) = 2.
                                int campaignLevel                = (value % campaignLevelCount);
                                if(campaignLevel == 0) campaignLevel = campaignLevelCount;
                                int campaignWorld                = Mathf.CeilToInt((value * 1f) / campaignLevelCount);

                                dialog.PopulateCampaignLevel(templateConfig.campaignName, campaignLevel, campaignWorld);
                            }
                        }
                        // brawl
                        else if(campaignConfig.brawlMode) {
                            ArmyVersusArmyBattleSelectDialog dialog = DialogManager.instance.StackDialog<ArmyVersusArmyBattleSelectDialog>();
                            if(dialog) {
                                int campaignLevelCount = CampaignHelper.instance.GetCampaignLevelCount(templateConfig.campaignName);
                                int campaignLevel = (value % campaignLevelCount);
                                if(campaignLevel == 0) campaignLevel = campaignLevelCount;
                                int campaignWorld = Mathf.CeilToInt((value * 1f) / campaignLevelCount);

                                dialog.PopulateCampaignLevel(templateConfig.campaignName, campaignLevel, campaignWorld);
                            }
                        }
                        // modal
                        else {
                            // Same level and world split as the arena and brawl branches, used for
                            // campaigns with neither mode set.
                            BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
                            if(dialog) {
                                int campaignLevelCount           = CampaignHelper.instance.GetCampaignLevelCount(templateConfig.campaignName);
                                int campaignLevel                = (value % campaignLevelCount);
                                if(campaignLevel == 0) campaignLevel = campaignLevelCount;
                                int campaignWorld                = Mathf.CeilToInt((value * 1f) / campaignLevelCount);

                                dialog.PopulateCampaignLevel(templateConfig.campaignName, campaignLevel, campaignWorld);
                            }
                        }
                        

                        // analytics
                        AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "level_select", value.ToString(), scheduleConfig.name);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Populate this instance.
    /// </summary>
    /// <param name="scheduleConfig">Config.</param>
    public override void Populate(UserEventScheduleConfig scheduleConfig, string navActionOrigin="city") {

        // Called before anything else; the checks below read templateConfig, which this class
        // never assigns itself.
        base.Populate(scheduleConfig, navActionOrigin);

        if(scheduleConfig != null && templateConfig != null) {

            // populate
            if(statusText) {
                // The instruction text gets the localized name of the event's resource through the
                // "resourceType" token.
                Dictionary<string, string> replacements = new Dictionary<string, string>{
                    {"resourceType", LocalizationHelper.Instance.GetResourceName(templateConfig.resourceType)}
                };

                statusText.text = LocalizationHelper.Instance.GetText("CampaignUserEventLevelSelectDialog_Instructions", replacements);
            }

            var campaignConfig = CampaignHelper.instance.GetCampaignConfig(templateConfig.campaignName);
            if(campaignConfig != null) {
                if(itemLayout) {
                    // Clearing first keeps repeated Populate calls, such as those from OnUnstack,
                    // from appending a second set of buttons.
                    GameObjectUtil.DestroyChildren(itemLayout.gameObject);
                    
                    if(itemPrefab) {
                        // campaign data
                        int campaignLevelCount = CampaignHelper.instance.GetTotalStarsAvailable(templateConfig.campaignName);
                        // The grid has one button per star available in the campaign, while the
                        // click handler divides by the level count, so higher button numbers map
                        // into later worlds; the event progress is the zero-based index of the
                        // current button.
                        int campaignProgress   = UserEventHelper.instance.GetEventProgress(scheduleConfig.name);

                        // populate by level
                        for(int i = 1; i <= campaignLevelCount; i++) {
                            // new child
                            GameObject itemGameObject    = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
                            NumberButtonGridItem item    = GameObjectUtil.GetComponent<NumberButtonGridItem>(itemGameObject, false);
                            
                            if(item) {
                                // determine state
                                Sprite icon    = null;
                                // With progress 3, buttons 1 to 3 are available with an accept
                                // icon, button 4 is highlighted with no icon and still clickable,
                                // and buttons from 5 on get a lock icon, grey labels and no
                                // interaction.
                                bool available = (i-1 <= campaignProgress);
                                bool highlight = (i-1 == campaignProgress);

                                if(highlight) {
                                    icon = null;
                                }
                                else if(available) {
                                    string iconPath = "UI/Icons/buttons/AcceptIcon";

                                    icon = SpriteHelper.instance.LoadSprite(iconPath);
                                }
                                else {
                                    string iconPath = "UI/Icons/buttons/LockIcon";

                                    icon = SpriteHelper.instance.LoadSprite(iconPath);
                                }

                                // apply
                                item.Populate(i);
                                // Each new item gets its own subscription; the old items and their
                                // handlers were destroyed at the start of this call.
                                item.OnClickEvent += OnCampaignLevelButtonClick;
                                item.iconSprite = icon;
                                item.interactable = available;
                                item.labelColor = available ? Color.white : Color.grey;
                            }
                        }

                        // scroll to progress


                        int itemCount = campaignLevelCount;

                        // The item count check keeps the row count above zero before it is used as
                        // a divisor.
                        if(itemScrollRect && itemCount > 0) {

                            int itemsPerRow = itemLayout.constraintCount;
                            // The layout's constraint count is taken as items per row; 23 items at
                            // 5 per row give ceil(4.6) = 5 rows.
                            int numberOfRows = Mathf.CeilToInt((1f * itemCount) / itemsPerRow);

                            int itemIndex = campaignProgress;
                            // Progress 12 at 5 per row sits in row floor(2.4) = 2.
                            int rowIndex = Mathf.FloorToInt((1f * itemIndex) / itemsPerRow);

                            // With 5 rows and row 2 this gives (5 - 2) / 5 = 0.6; row 0 gives 1,
                            // the top of a vertical ScrollRect.
                            float scrollValue =
                                ((numberOfRows - rowIndex))/
                                ((1f * numberOfRows));

                            itemScrollRect.verticalNormalizedPosition = scrollValue;
                        }
                    }
                }
            }
        }
    }
}
