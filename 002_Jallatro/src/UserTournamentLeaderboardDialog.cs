/*
 * Shows the player tournament leaderboard as a grid under the tournament panel. Start disables the
 * previous button, clears the grid and asks the tournament manager for the leaderboard while input
 * is disabled. When the callback fires, the grid is rebuilt from the manager's userLeaderboard
 * list and its single extra entry. The previous and next buttons change currentPage and the
 * previous button's state.
 */
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UserTournamentLeaderboardDialog : UserTournamentDialog
{
    //Public Members
    public GridLayoutGroup itemLayout;
    public GameObject itemPrefab;
    public GameObject ellipsesItemPrefab;
    public Button previousButton;
    public Button nextButton;

    //Public Properties
    public int currentPage { get; private set; }
    public List<LeaderboardInfoModel> leaderboardModels { get; private set; }
    /// <summary>
    /// An extra row shown after an ellipsis separator, below the main list.
    /// </summary>
    public LeaderboardInfoModel postEllipsisLeaderboardModel { get; private set; }

    //Protected Methods
    protected override void Start()
    {
        base.Start();

        if (previousButton)
        {
            previousButton.interactable = false;
        }

        // Resolves to this class's two-argument Populate with both arguments null, so the grid
        // starts empty before the request.
        Populate();
        GetUserTournamentLeaderboard();
    }

    private int GetResultsPerPage()
    {
        // A full page has this many rows; the next button uses it as the limit.
        return 100;
    }

    //Private Methods
    private void GetUserTournamentLeaderboard()
    {
        if (itemLayout)
        {
            GameObjectUtil.DestroyChildren(itemLayout.gameObject);
        }

        DisableAllSelectableComponents(false, true);

        MonoBehaviourSingleton<UserTournamentManager>.instance.GetUserTournamentLeaderboard(
            new Transaction.TransactionResultDelegate(OnGetUserTournamentLeaderboard));
    }

    private void OnGetUserTournamentLeaderboard(TransactionResult result)
    {
        ReenableSelectableComponents();

        // The transaction result is not read; the rows come from the state the manager holds after
        // the request.
        Populate(MonoBehaviourSingleton<UserTournamentManager>.instance.userLeaderboard,
            MonoBehaviourSingleton<UserTournamentManager>.instance.userLeaderboardModel);

        // Disable next button if we received the max amount calculated from expected number of results
        if (nextButton && leaderboardModels != null)
        {
            // For example, 100 rows enables next, and 42 rows disables it.
            nextButton.interactable = leaderboardModels.Count >= GetResultsPerPage();
        }
    }

    public void OnPreviousButtonClick()
    {
        // Get the previous leaderboard page
        if (currentPage > 0)
        {
            // The guard keeps the page from going below 0.
            currentPage--;

            // Update previous button's interactable state
            if (previousButton)
            {
                previousButton.interactable = (currentPage > 0);
            }
        }
    }

    public void OnNextButtonClick()
    {
        // Get the next leaderboard page
        currentPage++;

        // Update previous button's interactable state
        if (previousButton)
        {
            previousButton.interactable = true;
        }
    }

    private void Populate(List<LeaderboardInfoModel> leaderboardModels = null, LeaderboardInfoModel postEllipsisLeaderboardModel = null)
    {
        // The base call keeps the tournament panel in place and refreshed before the grid is
        // rebuilt.
        base.Populate();

        // Set player leaderboard infos
        this.leaderboardModels = leaderboardModels;
        this.postEllipsisLeaderboardModel = postEllipsisLeaderboardModel;

        // Add grid items
        if (itemLayout)
        {
            GameObjectUtil.DestroyChildren(itemLayout.gameObject);

            // Without a prefab or a list the grid stays empty, and the post-ellipsis row is
            // skipped as well.
            if (itemPrefab && leaderboardModels != null)
            {
                foreach (var leaderboardModel in leaderboardModels)
                {
                    var itemGO = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
                    var item = GameObjectUtil.GetComponent<LeaderboardGridItem>(itemGO);
                    if (item)
                    {
                        item.Populate(leaderboardModel);
                    }
                }

                // Add post ellipsis item
                if (postEllipsisLeaderboardModel != null)
                {
                    // Add ellipses item
                    if (ellipsesItemPrefab)
                    {
                        UIUtil.AddChild(itemLayout.gameObject, ellipsesItemPrefab);
                    }

                    // Add post ellipses leaderboard item
                    var itemGO = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
                    var item = GameObjectUtil.GetComponent<LeaderboardGridItem>(itemGO);
                    if (item)
                    {
                        item.Populate(postEllipsisLeaderboardModel);
                    }
                }
            }
        }
    }
}
