/*
 * Builds the menu for one scheduled user event. Populate stores the schedule and the origin label,
 * looks up the event's template, and makes sure a banner panel sits at the top of mainLayout. It
 * then clears the list and adds entries in this sequence: premium rewards, the entries for the
 * event type, gacha rewards, quests, leaderboard and info. Each entry's handler stacks a child
 * dialog and then reports the tap to analytics under the origin label. OnUnstack runs the same
 * Populate again from the stored fields, so Populate must have run once before any refresh can
 * rebuild anything.
 */
using Jallatro.Constants;
using Jallatro.Data.Transactions;
using Jallatro.Data.Models;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using UnityEngine;
using UnityEngine.UI;

public class UserEventMenuDialog : GenericListDialog
{
    //Public Members

    //Protected Members
    protected UserEventScheduleConfig scheduleConfig { get; private set; }
    /// <summary>
    /// Set from the schedule's templateName on each Populate that receives a non-null schedule; a
    /// null schedule leaves the previous template in place.
    /// </summary>
    protected UserEventTemplateConfig templateConfig { get; private set; }
    /// <summary>
    /// Passed as the first argument of every TrackNavAction call and forwarded to the level select
    /// and leaderboard dialogs; Populate defaults it to "city".
    /// </summary>
    protected string navActionOrigin { get; private set; }

    public LayoutGroup mainLayout;
    /// <summary>
    /// If this is assigned in the inspector, no banner is instantiated; otherwise Populate creates
    /// one the first time and reuses it afterwards.
    /// </summary>
    public UserEventPanel userEventPanel;

    /// <summary>
    /// Calls the base first, then rebuilds from the stored schedule and origin only when asked to
    /// refresh; with a null stored schedule the rebuild does nothing.
    /// </summary>
    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Populate(scheduleConfig, navActionOrigin);
        }
    }

    /// <summary>
    /// The lambdas below capture these parameters, not the properties; they hold the same values
    /// because this method is the only place the properties are set.
    /// </summary>
    public void Populate(UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city")
    {
        this.scheduleConfig = scheduleConfig;
        this.navActionOrigin = navActionOrigin;

        if (scheduleConfig != null)
        {
            // A null template stops the whole build here, so the banner and the list keep whatever
            // an earlier call left in them.
            templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
            if (templateConfig != null)
            {
                //Main banner
                if (mainLayout && userEventPanel == null)
                {
                    //Add the banner panel if needed
                    var panelPath = UserEventHelper.instance.GetPanelPath(templateConfig.type);
                    // The path comes from the event type; an empty path means no banner is
                    // created, and userEventPanel stays null.
                    if (!string.IsNullOrEmpty(panelPath))
                    {
                        var panelGO = UltraAssetManager.Instantiate(panelPath);
                        if (panelGO)
                        {
                            UIUtil.AttachChild(mainLayout.gameObject, panelGO);
                            // Moving the panel to the first sibling keeps the banner above
                            // everything else in mainLayout.
                            panelGO.transform.SetAsFirstSibling();
                            userEventPanel = GameObjectUtil.GetComponent<UserEventPanel>(panelGO);
                        }
                    }
                }
                if (userEventPanel)
                {
                    userEventPanel.Populate(scheduleConfig);
                }
                // Clearing before any AddItem keeps repeated Populate calls, such as refreshes on
                // unstack, from duplicating entries.
                ClearItems();

                //Premium gacha box
                if (!string.IsNullOrEmpty(templateConfig.gachaBoxName))
                {
                    //Figure out if premium gacha box exists
                    var premiumGachaBoxName = templateConfig.gachaBoxName + "_premium";
                    // The premium box is found by naming convention: a template box named "spring"
                    // is looked up as "spring_premium". If no config has that name, no premium
                    // entry is added.
                    var premiumGachaBoxConfig = MonoBehaviourSingleton<GachaBoxManager>.instance.GetGachaBoxConfigByName(premiumGachaBoxName);

                    //Setup to view if it does
                    if (premiumGachaBoxConfig != null)
                    {
                        // Opens the premium box by its derived name, not by the template's base
                        // box name.
                        AddItem("PremiumRewards", "GachaBoxIcon", () =>
                        {
                            var gachaBoxDialog = DialogManager.instance.StackDialog<GachaBoxDialog>();
                            if (gachaBoxDialog != null)
                            {
                                gachaBoxDialog.Populate(premiumGachaBoxName);
                            }

                            // Track
                            AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "reward_card_premium", "tap", scheduleConfig.name);
                        }, true, null, null, null, true);
                    }
                }

                // Event types not listed here get no type-specific entries, only the shared ones
                // added before and after.
                switch (templateConfig.type)
                {
                    case UserEventType.Campaign:
                        AddItem("UserEventMenuItemCampaignLevelSelect", "UI/Icons/buttons/BattleIcon", () =>
                        {
                            var cueLevelSelectDialog = DialogManager.instance.StackDialog<CampaignUserEventLevelSelectDialog>();
                            if (cueLevelSelectDialog)
                            {
                                cueLevelSelectDialog.Populate(scheduleConfig, navActionOrigin);
                            }

                            // Track
                            AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "level_select_card", "tap", scheduleConfig.name);
                        }, true);
                        break;
                    case UserEventType.PVP:
                        AddItem("UserEventMenuItemFindOpponent", "UI/Icons/buttons/BattleIcon", () =>
                        {
                            //Find opponent
                            var battleSelectDialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
                            if (battleSelectDialog)
                            {
                                battleSelectDialog.PopulatePVP();
                            }

                            // Track
                            AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "find_opponent", "tap", scheduleConfig.name);
                        }, true);
                        break;
                    // Arena events get two entries, defender assignment and then opponent search;
                    // the search opens the arena variant of the battle select dialog.
                    case UserEventType.PVPArena:
                        //Assign defenders
                        AddItem("UserEventMenuItemAssignArenaDefenders", "UI/Icons/buttons/AssignArenaDefendersIcon", () =>
                        {
                            var assignArenaDefendersDialog = DialogManager.instance.StackDialog<AssignArenaWavesDialog>();
                            if (assignArenaDefendersDialog)
                            {
                                assignArenaDefendersDialog.Populate(ArenaContext.Defender);
                            }

                            // Track
                            AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "assign_defenders", "tap", scheduleConfig.name);
                        }, true);

                        //Find opponent
                        AddItem("UserEventMenuItemFindOpponent", "UI/Icons/buttons/BattleIcon", () =>
                        {
                            var arenaBattleSelectDialog = DialogManager.instance.StackDialog<ArenaBattleSelectDialog>();
                            if (arenaBattleSelectDialog)
                            {
                                arenaBattleSelectDialog.PopulatePVP();
                            }

                            // Track
                            AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "find_opponent", "tap", scheduleConfig.name);
                        }, true);
                        break;
                }

                //Show any gacha box rewards
                if (!string.IsNullOrEmpty(templateConfig.gachaBoxName))
                {
                    // The base box needs its own config lookup; a template that names a box with
                    // no config gets no rewards entry.
                    var gachaBoxConfig = MonoBehaviourSingleton<GachaBoxManager>.instance.GetGachaBoxConfigByName(templateConfig.gachaBoxName);
                    if (gachaBoxConfig != null)
                    {
                        AddItem("UserEventMenuItemGachaBox", "UI/Icons/buttons/UserEventRewardsIcon", () =>
                        {
                            var gachaBoxRankRewardsDialog = DialogManager.instance.StackDialog<GachaBoxDialog>();
                            if (gachaBoxRankRewardsDialog != null)
                            {
                                gachaBoxRankRewardsDialog.Populate(templateConfig.gachaBoxName);
                            }

                            // Track
                            AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "reward_card", "tap", scheduleConfig.name);
                        }, false, () =>
                        {
                            // Passed to AddItem as a predicate that compares the player's amount
                            // of the template's resource with the cost of one pull. For example,
                            // 300 held against a singlePullCost of 250 gives true, and 200 gives
                            // false.
                            return (ResourceHelper.instance.GetAmount(templateConfig.resourceType) >= gachaBoxConfig.singlePullCost);
                        });
                    }
                }

                //Show quests if needed
                var numberOfQuests = MonoBehaviourSingleton<QuestManager>.instance.GetNumberOfQuestItemConfigsByCategory(templateConfig.name);
                // The quest entry appears only when at least one quest config uses the template
                // name as its category.
                if (numberOfQuests > 0)
                {
                    AddItem("UserEventMenuItemQuests", "UI/Icons/buttons/UserEventQuestsIcon", () =>
                    {
                        var questDialog = DialogManager.instance.StackDialog<QuestDialog>();
                        if (questDialog)
                        {
                            // The quest dialog receives the schedule's templateName, while the
                            // count and the predicate use templateConfig.name.
                            questDialog.Populate(scheduleConfig.templateName);
                        }

                        // Track
                        AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "daily_event_quest", "tap", scheduleConfig.name);
                    }, false, () =>
                    {
                        return MonoBehaviourSingleton<QuestManager>.instance.HasClaimableQuestInCategory(templateConfig.name);
                    });
                }

                // Only event types with progress get a leaderboard entry.
                if (UserEventHelper.instance.HasProgress(templateConfig.type))
                {
                    //Leaderboard
                    AddItem("UserEventMenuItemLeaderboard", "UI/Icons/buttons/UserEventLeaderboardIcon", () =>
                    {
                        var ueLeaderboardDialog = DialogManager.instance.StackDialog<UserEventLeaderboardDialog>();
                        if (ueLeaderboardDialog)
                        {
                            ueLeaderboardDialog.Populate(scheduleConfig, navActionOrigin);
                        }

                        // Track
                        AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "leaderboard_card", "tap", scheduleConfig.name);
                    });
                }

                //Info
                AddItem("UserEventMenuItemInfo", "UI/Icons/buttons/UserEventInfoIcon", () =>
                {
                    // The info entry is added for every valid template, whatever its type.
                    UserEventHelper.instance.DisplayInfoDialog(scheduleConfig, navActionOrigin, false);

                    // Track
                    AnalyticsHelper.TrackNavAction(navActionOrigin, "event_ui", "help_button", "tap", scheduleConfig.name);
                });
            }
        }
    }
}
