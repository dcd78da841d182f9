/*
 * Shows a player's end-of-tournament results and claims their rewards. Populate hides the result
 * panels and asks the tournament manager for the rank, disabling input while it waits. When the
 * reply arrives, a coroutine waits for both the tournament and guild managers to report
 * initialized, then re-enables input. It then fills the user panel, plus either the guild panel or
 * the no-guild panel. Accept and close both claim, only once; the claim callback closes the
 * dialog, may open a loot reveal, and completes the optional idle action.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Idle;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class UserTournamentRewardDialog : BaseDialog
{
    public GameObject userResultsPanel;
    public Image userTierIcon;
    public Text userRankText;
    public Text userPointsText;
    public GridLayoutGroup userRewardsGrid;
    public GameObject guildResultsPanel;
    public Image guildTierIcon;
    public Text guildRankText;
    public Text guildPointsText;
    public GridLayoutGroup guildRewardsGrid;
    public GameObject rewardItemPrefab;

    public GameObject noGuildPanel;

    #region Properties

    /// <summary>
    /// Optional action to complete after claiming; it stays null when Populate is called without
    /// one.
    /// </summary>
    public IdleAction idleAction { get; private set; }
    /// <summary>
    /// Set on the first claim so that a second button press does not request the rewards again.
    /// </summary>
    public bool claimed { get; private set; }

    #endregion

    #region Events

    protected override void Start()
    {
        // Back and close buttons are hidden. The close handler below still claims, so any close
        // route collects the rewards.
        SetBackButtonActive(false);
        SetCloseButtonActive(false);
    }

    #endregion

    #region Buttons

    public override void OnAcceptButtonClick()
    {
        ClaimRewards();
    }

    public override void OnCloseButtonClick()
    {
        ClaimRewards();
    }

    #endregion

    #region Networking

    private void GetUserTournamentRank()
    {
        DisableAllSelectableComponents(true, true);
        MonoBehaviourSingleton<UserTournamentManager>.instance.GetUserTournamentRank(OnGetUserTournamentRank);
    }

    private void OnGetUserTournamentRank(TransactionResult result)
    {
        // Filling waits in a coroutine until both managers are initialized, because
        // PopulateResults reads tournament data and guild data.
        StartCoroutine(OnManagersInitialized());
    }

    private IEnumerator OnManagersInitialized()
    {
        while(!(MonoBehaviourSingleton<UserTournamentManager>.instance.initialized 
            && MonoBehaviourSingleton<GuildManager>.instance.initialized))
        {
            // Checks once per frame, at the end of the frame, until both managers are ready.
            yield return new WaitForEndOfFrame();
        }
        ReenableSelectableComponents();
        PopulateResults();
    }

    #endregion

    public void Populate(IdleAction idleAction = null)
    {
        this.idleAction = idleAction;

        if (userResultsPanel)
        {
            userResultsPanel.SetActive(false);
        }

        if (guildResultsPanel)
        {
            guildResultsPanel.SetActive(false);
        }

        if (noGuildPanel)
        {
            noGuildPanel.gameObject.SetActive(false);
        }

        GetUserTournamentRank();
    }

    private void PopulateResults()
    {
        if (userRankText)
        {
            int rank = UserTournamentHelper.instance.GetCurrentUserTournamentRank();
            string rankText = UserTournamentHelper.instance.GetRankText(rank);
            // The rank goes through GetRankText before it is put into the "rank" placeholder of
            // the localized label.
            userRankText.text = LocalizationHelper.Instance.GetText("UserTournamentRewardDialog_RankLabel", new System.Collections.Generic.Dictionary<string, string> {
                { "rank", rankText }
            });                          
        }

        if (userPointsText)
        {
            int points = UserTournamentHelper.instance.GetCurrentUserTournamentPoints();
            userPointsText.text = points.ToString();
        }
         
        Jallatro.Data.Config.UserTournamentTierConfig userTierConfig = UserTournamentHelper.instance.GetCurrentUserTournamentTierConfig();

        // Without a tier config, the icon and reward grid keep their previous contents, but the
        // user panel is still shown below.
        if (userTierConfig != null)
        {
            if (userTierIcon)
            {
                userTierIcon.sprite = UserTournamentHelper.instance.GetTierIcon(userTierConfig);
            }

            RewardHelper.instance.PopulateRewardsLayout(userRewardsGrid, rewardItemPrefab, userTierConfig.rewards);
        }
        if (userResultsPanel)
        {
            userResultsPanel.SetActive(true);
        }

        // The guild section needs both membership and a positive guild rank. A member with rank 0
        // sees the no-guild panel instead.
        if (GuildHelper.instance.IsGuildMember() && UserTournamentHelper.instance.GetCurrentGuildTournamentRank() > 0)
        {
            if (guildRankText)
            {
                int rank = UserTournamentHelper.instance.GetCurrentGuildTournamentRank();
                string rankText = UserTournamentHelper.instance.GetRankText(rank);
                guildRankText.text = LocalizationHelper.Instance.GetText("UserTournamentRewardDialog_RankLabel", new System.Collections.Generic.Dictionary<string, string> {
                { "rank", rankText }
                });
            }

            if (guildPointsText)
            {
                int points = UserTournamentHelper.instance.GetCurrentGuildTournamentPoints();
                guildPointsText.text = points.ToString();
            }

            Jallatro.Data.Config.UserTournamentTierConfig guildTierConfig = UserTournamentHelper.instance.GetCurrentGuildTournamentTierConfig();

            if (guildTierConfig != null)
            {
                if (guildTierIcon)
                {
                    guildTierIcon.sprite = UserTournamentHelper.instance.GetTierIcon(guildTierConfig);
                }

                RewardHelper.instance.PopulateRewardsLayout(guildRewardsGrid, rewardItemPrefab, guildTierConfig.rewards);
            }

            if (guildResultsPanel)
            {
                guildResultsPanel.SetActive(true);
            }

            if (noGuildPanel)
            {
                noGuildPanel.gameObject.SetActive(false);
            }
        }
        else
        {
            if (guildResultsPanel)
            {
                guildResultsPanel.SetActive(false);
            }

            if (noGuildPanel)
            {
                noGuildPanel.gameObject.SetActive(true);
            }
        }
    }

    private void ClaimRewards()
    {
        if(!claimed)
        {
            // Marked before the request is sent, so clicks that arrive while the request is
            // pending are ignored.
            claimed = true;
            DisableAllSelectableComponents(true, true);
            MonoBehaviourSingleton<UserTournamentManager>.instance.ClaimUserTournamentRewards(OnClaimUserTournamentRewards);
            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.CollectRewards);
        }
    }

    private void OnClaimUserTournamentRewards(TransactionResult result)
    {
        // Closes on every reply, whatever the result. The reveal below opens only when an expired
        // tournament and a non-empty loot list are both present.
        Close();

        if(MonoBehaviourSingleton<UserTournamentManager>.instance.expiredTournament != null &&
            MonoBehaviourSingleton<UserTournamentManager>.instance.expiredTournamentLoots != null &&
            MonoBehaviourSingleton<UserTournamentManager>.instance.expiredTournamentLoots.Count > 0)
        {
            RevealFlowStartDialog dialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>();

            if (dialog)
            {
                // The tracking id is "tourney_" followed by the expired tournament's string form.
                dialog.RegisterTracking("Tournament Reward", "tourney_" + MonoBehaviourSingleton<UserTournamentManager>.instance.expiredTournament, "");
                dialog.Populate(MonoBehaviourSingleton<UserTournamentManager>.instance.expiredTournamentLoots);
            }
        }

        if (idleAction != null)
        {
            // Runs last, after any reveal dialog has been stacked.
            idleAction.OnActionComplete();
        }
    }
}
