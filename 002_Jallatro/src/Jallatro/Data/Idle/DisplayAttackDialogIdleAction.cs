/*
 * An idle action that, once the IAP, user event and tournament managers are initialized, reopens
 * the right dialog after a battle based on the user's battle manifest. Without a manifest it shows
 * the attack dialog. After a campaign battle it moves to the next level or star tier, or shows
 * overall campaign progress. After a PVP battle it reopens arena or regular PVP selection.
 * OnActionComplete runs at the end of Execute whichever branch was taken.
 */
using UnityEngine;

using Jallatro;
using Jallatro.Constants;
using Jallatro.Data;
using Jallatro.Data.Entry;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Helpers;

namespace Jallatro.Data.Idle {
    [System.Serializable]
    public class DisplayAttackDialogIdleAction : IdleAction {
        public DisplayAttackDialogIdleAction() { }

        /// <summary>
        /// Adds to the base check that all three managers have finished initializing; the managers
        /// are read only when the base check passes.
        /// </summary>
        public override bool CanExecute() {
            bool canExecute = base.CanExecute();
            if (canExecute) {
                canExecute =
                    MonoBehaviourSingleton<IAPManager>.instance.initialized &&
                    MonoBehaviourSingleton<UserEventManager>.instance.initialized &&
                    MonoBehaviourSingleton<UserTournamentManager>.instance.initialized;
            }
            return canExecute;
        }

        /// <summary>
        /// A manifest that is neither a campaign nor a PVP battle opens no dialog and only
        /// completes the action.
        /// </summary>
        public override void Execute() {
            BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;

            if (manifest == null) {
                DialogManager.instance.DisplayDialog<AttackDialog>();
            } else if (manifest.isCampaignBattle) {
                // get campaign config
                CampaignConfig config = CampaignHelper.instance.GetCampaignConfig(manifest.campaignName);

                // A campaign with a user event name is a limited event campaign; any other
                // campaign, including one with no config found, takes the unlimited branch.
                if (config != null && !string.IsNullOrEmpty(config.userEventName)) {
                    // user event campaign
                    bool isWinner = false;
                    int level = manifest.campaignLevel;
                    int stars = manifest.campaignStars;
                    // With levelCount 5 and starsPerLevel 3: a win on level 2 moves to level 3; a
                    // win on level 5 with 1 star restarts at level 1 with 2 stars; a win on level
                    // 5 with 3 stars is not a winner and shows the level select dialog. A loss
                    // counts as a winner and reopens the same level and stars.
                    if (manifest.isVictory) {
                        // determine if won the campaign
                        if (level < config.levelCount) {
                            level++;
                            isWinner = true;
                        }
                        else if (stars < config.starsPerLevel) {
                            level = 1; // restart levels
                            stars++;
                            isWinner = true;
                        }
                    }
                    else {
                        // always start off on a win
                        isWinner = true;
                    }

                    // check if winning
                    if (isWinner) {
                        // check if arena mode
                        if (config.arenaMode) {
                            // Arena mode is checked before brawl mode, so a config with both flags
                            // opens the arena dialog.
                            ArenaBattleSelectDialog dialog = DialogManager.instance.StackDialog<ArenaBattleSelectDialog>();
                            dialog.PopulateCampaignLevel(manifest.campaignName, level, stars);
                            dialog.forceBackButtonToLoadCampaignDialog = true;
                        } else if (config.brawlMode) {
                            ArmyVersusArmyBattleSelectDialog dialog = DialogManager.instance.StackDialog<ArmyVersusArmyBattleSelectDialog>();     
                            dialog.PopulateCampaignLevel(manifest.campaignName, level, stars);
                            dialog.forceBackButtonToLoadCampaignDialog = true;
                        } else {
                            // create battle select dialog and show the next available campaign battle
                            BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
                            if (dialog) {
                                dialog.PopulateCampaignLevel(manifest.campaignName, level, stars);
                                dialog.forceBackButtonToLoadCampaignDialog = true;
                            }
                        }
                    } else {
                        // create campaign select dialog to show overall progress
                        CampaignUserEventLevelSelectDialog dialog = DialogManager.instance.DisplayDialog<CampaignUserEventLevelSelectDialog>();
                        // Populated with the active schedule for the campaign's user event
                        // template and the "city" argument.
                        if (dialog) {
                            dialog.Populate(
                                UserEventHelper.instance.GetActiveScheduleConfigByTemplateName(config.userEventName),
                                "city"
                            );
                        }
                    }
                } else {
                    // unlimited campaign
                    int level = manifest.campaignLevel;
                    // The next level is capped at the campaign's level count; for example, winning
                    // level 10 of 10 shows level 10 again.
                    if (manifest.isVictory) {
                        level++;
                        level = Mathf.Min(level, CampaignHelper.instance.GetCampaignLevelCount(manifest.campaignName));
                    }

                    // create battle select dialog and show the next available campaign battle
                    BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
                    if (dialog) {
                        dialog.PopulateCampaignLevelForNextDifficulty(manifest.campaignName, level);
                        dialog.forceBackButtonToLoadCampaignDialog = true;
                    }
                }
            } else if (manifest.isPVPBattle) {
                // check if arena
                if (manifest.isArenaBattle) {
                    // create arena battle select
                    ArenaBattleSelectDialog dialog = DialogManager.instance.StackDialog<ArenaBattleSelectDialog>();
                    // Arena PVP and regular PVP both repopulate PVP options and set the back
                    // button to reload the campaign dialog.
                    if (dialog) {
                        dialog.PopulatePVP();
                        dialog.forceBackButtonToLoadCampaignDialog = true;
                    }
                }
                else {
                    // create battle select dialog and show the pvp battle options
                    BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
                    if (dialog) {
                        dialog.PopulatePVP();
                        dialog.forceBackButtonToLoadCampaignDialog = true;
                    }
                }
            }

            OnActionComplete();
        }
    }
}
