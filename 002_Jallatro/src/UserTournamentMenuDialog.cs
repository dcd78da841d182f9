/*
 * Builds the tournament menu once the server rank and the managers are ready. Start disables input
 * and asks for the player's tournament rank. Its callback starts a coroutine that waits until both
 * the tournament and guild managers report initialized, then re-enables input and runs Populate.
 * Populate creates the panel once, clears the list and adds six entries that open the related
 * dialogs. OnUnstack runs Populate again on refresh.
 */
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Constants;
using Jallatro.Utils;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class UserTournamentMenuDialog : GenericListDialog
{

    //Public Members
    public LayoutGroup mainLayout;
    public GameObject userTournamentPanelPrefab;
    public UserTournamentPanel userTournamentPanel;

    //Protected Methods
    protected override void Start()
    {
        base.Start();

        GetUserTournamentRank();
    }

    public override void OnUnstack(bool refreshDialog = false)
    {
        // A refresh rebuilds right away without asking for the rank again.
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            //Refresh
            Populate();
        }
    }

    //Private Methods

    private void GetUserTournamentRank()
    {
        DisableAllSelectableComponents(false, true);

        // Perform rank get to make sure it's synchronized
        MonoBehaviourSingleton<UserTournamentManager>.instance.GetUserTournamentRank(
            new Transaction.TransactionResultDelegate(OnGetUserTournamentRank));
    }

    private void OnGetUserTournamentRank(TransactionResult result)
    {
        // The result is not read; the callback only starts the wait for the managers.
        StartCoroutine(OnManagersInitialized());
    }

    private IEnumerator OnManagersInitialized()
    {
        // Checks once per frame and keeps waiting while either manager is not initialized; input
        // stays disabled until both are.
        while (!MonoBehaviourSingleton<UserTournamentManager>.instance.initialized ||
            !MonoBehaviourSingleton<GuildManager>.instance.initialized)
        {
            yield return new WaitForEndOfFrame();
        }

        ReenableSelectableComponents();

        Populate();
    }

    private void Populate()
    {
        // The panel is created only if none is assigned and both the layout and the prefab exist;
        // later calls reuse it.
        if (!userTournamentPanel && mainLayout && userTournamentPanelPrefab)
        {
            var userTournamentPanelGO = UIUtil.AddChild(mainLayout.gameObject, userTournamentPanelPrefab);
            userTournamentPanelGO.transform.SetAsFirstSibling();
            userTournamentPanel = GameObjectUtil.GetComponent<UserTournamentPanel>(userTournamentPanelGO);
        }
        if (userTournamentPanel)
        {
            userTournamentPanel.Populate();
        }
        // Clearing first keeps a repeated Populate from duplicating the six entries.
        ClearItems();

        // Find Opponent
        AddItem("UserTournamentMenuItemFindOpponent", "UI/Icons/buttons/BattleIcon", () =>
        {
            //Find battle select dialog
            var battleSelectDialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
            if (battleSelectDialog)
            {
                battleSelectDialog.PopulatePVP();
            }
        });

        // User Leaderboard
        AddItem("UserTournamentMenuItemUserLeaderboard", "UI/Icons/buttons/UserTournamentLeaderboardIcon", () =>
        {
            DialogManager.instance.StackDialog<UserTournamentLeaderboardDialog>();
        });

        // User Rewards
        AddItem("UserTournamentMenuItemUserRewards", "UI/Icons/buttons/UserTournamentRewardsIcon", () =>
        {
            DialogManager.instance.StackDialog<UserTournamentRewardsDialog>();
        });

        // Guild Leaderboard
        AddItem("UserTournamentMenuItemGuildLeaderboard", "UI/Icons/buttons/GuildTournamentLeaderboardIcon", () =>
        {
            DialogManager.instance.StackDialog<GuildTournamentLeaderboardDialog>();
        });

        // Guild Rewards
        AddItem("UserTournamentMenuItemGuildRewards", "UI/Icons/buttons/GuildTournamentRewardsIcon", () =>
        {
            DialogManager.instance.StackDialog<GuildTournamentRewardsDialog>();
        });

        // Info (PVP Battle details)
        AddItem("UserTournamentMenuItemInfo", "UI/Icons/buttons/UserTournamentInfoIcon", () =>
        {
            // Info shows the manager's welcome dialog instead of stacking a dialog of its own.
            MonoBehaviourSingleton<UserTournamentManager>.instance.DisplayWelcomeDialog();
        });
    }
}
