/*
 * Shows a guild tournament leaderboard as a grid of rows. On start it disables the previous-page
 * button, fills the dialog once with no data, then requests the guild leaderboard from
 * UserTournamentManager. The dialog's selectables stay disabled while that request is out. The
 * callback re-enables them and rebuilds the grid from the manager's guildLeaderboard list, plus an
 * optional extra entry drawn after an ellipsis row. The page buttons only move currentPage and
 * toggle the previous button's interactable state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildTournamentLeaderboardDialog : UserTournamentDialog
{
    public int currentPage { get; private set; }
    public List<LeaderboardInfoModel> leaderboardModels { get; private set; }
    /// <summary>
    /// Entry drawn below the main list after an ellipsis row; null means neither the ellipsis nor
    /// the extra row is added.
    /// </summary>
    public LeaderboardInfoModel postEllipsisLeaderboardModel { get; private set; }
    public GridLayoutGroup itemLayout;
    public GameObject itemPrefab;
    public GameObject ellipsesItemPrefab;
    public Button previousButton;
    public Button nextButton;

    protected override void Start()
    {
        base.Start();

        if(previousButton)
        {
            previousButton.interactable = false;
        }

        Populate();
        GetGuildTournamentLeaderboard();
    }

    /// <summary>
    /// Fixed page size of 100. A returned list counts as full at 100 or more rows, so 100 rows
    /// enables the next button and 99 leaves it off.
    /// </summary>
    private int GetResultsPerPage()
    {
        return 100;
    }

    private void GetGuildTournamentLeaderboard()
    {
        if(itemLayout)
        {
            GameObjectUtil.DestroyChildren(itemLayout.gameObject);
        }

        // The selectables stay disabled until OnGetGuildTournamentLeaderboard re-enables them, so
        // the dialog's buttons can't be pressed while the request is pending.
        DisableAllSelectableComponents(false, true);
        UserTournamentManager.instance.GetGuildTournamentLeaderboard(OnGetGuildTournamentLeaderboard);
    }

    private void OnGetGuildTournamentLeaderboard(TransactionResult result)
    {
        ReenableSelectableComponents();
        Populate(UserTournamentManager.instance.guildLeaderboard, UserTournamentManager.instance.guildLeaderboardModel);

        // Reads the list that Populate has just stored; a null list leaves the next button in
        // whatever state it already had.
        if(nextButton && leaderboardModels != null)
        {
            nextButton.interactable = leaderboardModels.Count >= GetResultsPerPage();
        }
    }

    public void OnPreviousButtonClick()
    {
        if(currentPage > 0)
        {
            currentPage--;

            if(previousButton)
            {
                // Previous stays enabled only while a page exists before this one, so stepping
                // back from page 1 to page 0 disables it.
                previousButton.interactable = (currentPage > 0);
            }
        }
    }

    public void OnNextButtonClick()
    {
        currentPage++;

        if(previousButton)
        {
            previousButton.interactable = true;
        }
    }

    private void Populate(List<LeaderboardInfoModel> leaderboardModels = null, LeaderboardInfoModel postEllipsisLeaderboardModel = null)
    {
        base.Populate();
        // Both arguments are stored even when null, so a call with no arguments resets the list
        // and the extra entry to null.
        this.leaderboardModels = leaderboardModels;
        this.postEllipsisLeaderboardModel = postEllipsisLeaderboardModel;

        if(itemLayout)
        {
            // The grid is cleared before rows are added, so repeated calls don't stack rows; a
            // null list leaves the grid empty.
            GameObjectUtil.DestroyChildren(itemLayout.gameObject);

            if(itemPrefab && leaderboardModels != null)
            {
                // add all users to grid
                foreach(LeaderboardInfoModel model in leaderboardModels)
                {
                    GameObject newEntry = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
                    var gridItem = GameObjectUtil.GetComponent<LeaderboardGridItem>(newEntry);
                    if(gridItem)
                    {
                        gridItem.Populate(model);
                    }
                }

                // The extra entry is drawn only when itemPrefab exists and the main list is
                // non-null, because this check sits inside that block.
                if(postEllipsisLeaderboardModel != null)
                {
                    // add a skip indicator before
                    if(ellipsesItemPrefab)
                    {
                        UIUtil.AddChild(itemLayout.gameObject, ellipsesItemPrefab);
                    }

                    GameObject newEntry = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
                    var gridItem = GameObjectUtil.GetComponent<LeaderboardGridItem>(newEntry);
                    if(gridItem)
                    {
                        gridItem.Populate(postEllipsisLeaderboardModel);
                    }
                }
            }
        }
    }
}
