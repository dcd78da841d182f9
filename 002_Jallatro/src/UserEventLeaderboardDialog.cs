/*
 * Paged leaderboard for a user event. Populate requests the first page, and the previous and next
 * buttons move m_currentPage and request again. Each request clears the grid and disables
 * selectables until the callback re-enables them, stores the user list and rebuilds one row per
 * user. Ranks are numbered continuously across pages.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Jallatro.Utils;

public class UserEventLeaderboardDialog : UserEventDialog
{
    public GridLayoutGroup itemLayout;
    public GameObject itemPrefab;
    public Button previousButton;
    public Button nextButton;

    /// <summary>
    /// Zero-based page index. It also offsets the rank numbering in RefreshItems.
    /// </summary>
    private int m_currentPage;

    private List<Jallatro.Data.Models.UserLeaderboardInfoModel> m_infoModels;

    /// <summary>
    /// Disabled at start because the first page is page 0.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (previousButton)
        {
            previousButton.interactable = false;
        }
    }

    private int GetResultsPerPage()
    {
        return 100;
    }

    /// <summary>
    /// Clears the rows before the request, so the grid stays empty until the reply arrives.
    /// </summary>
    private void GetUserEventLeaderboard(int page = 0)
    {
        if (itemLayout)
        {
            GameObjectUtil.DestroyChildren(itemLayout.gameObject);
        }

        DisableAllSelectableComponents(false, true);

        MonoBehaviourSingleton<UserEventManager>.instance.GetUserEventLeaderboard(scheduleConfig.name, page, OnGetUserEventLeaderboard);
    }

    /// <summary>
    /// Re-enables input first, so the controls come back whatever the reply contains.
    /// </summary>
    private void OnGetUserEventLeaderboard(Jallatro.Data.Transactions.TransactionResult result)
    {
        ReenableSelectableComponents();

        Dictionary<string, object> dictionary = result.data as Dictionary<string, object>;

        // Reset before parsing. A reply that is not a dictionary, or that has no "users", leaves
        // the grid empty and the next button unchanged.
        m_infoModels = null;

        if (dictionary != null && dictionary.ContainsKey("users"))
        {
            m_infoModels = dictionary["users"] as List<Jallatro.Data.Models.UserLeaderboardInfoModel>;
            
            if (nextButton && m_infoModels != null)
            {
                // A full page is taken to mean more may follow. For example, 100 users enables
                // next, while 37 disables it.
                nextButton.interactable = m_infoModels.Count >= GetResultsPerPage();
            }
        }

        RefreshItems();
    }

    public void OnPreviousButtonClick()
    {
        if (m_currentPage > 0)
        {
            m_currentPage--;
            
            if (previousButton)
            {
                previousButton.interactable = m_currentPage > 0;
            }

            GetUserEventLeaderboard(m_currentPage);
        }
    }

    public void OnNextButtonClick()
    {
        // No upper bound here. Reaching the end relies on the next button being disabled after a
        // short page.
        m_currentPage++;
        
        if (previousButton)
        {
            previousButton.interactable = true;
        }

        GetUserEventLeaderboard(m_currentPage);
    }

    private void RefreshItems()
    {
        if (itemLayout)
        {
            GameObjectUtil.DestroyChildren(itemLayout.gameObject);

            if (itemPrefab && m_infoModels != null)
            {
                // First rank of the page. For example, page 2 with 100 per page starts at 201.
                int calcRank = (m_currentPage * GetResultsPerPage()) + 1;

                Sprite resourceIcon = Jallatro.Helpers.SpriteHelper.instance.LoadSprite("UI/icons/campaign/CampaignLevelIcon", false);

                foreach (Jallatro.Data.Models.UserLeaderboardInfoModel infoModel in m_infoModels)
                {
                    // Comparing against the signed-in user's object ID marks that user's own row.
                    string userObjectId = MonoBehaviourSingleton<UserManager>.instance.currentUser.objectId;

                    GameObject go = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
                    LeaderboardGridItem gridItem = GameObjectUtil.GetComponent<LeaderboardGridItem>(go);

                    if (gridItem)
                    {
                        Jallatro.Data.Models.LeaderboardInfoModel leaderboardInfoModel = new Jallatro.Data.Models.LeaderboardInfoModel(calcRank, infoModel.points, infoModel.username, userObjectId == infoModel.objectId);
    
                        gridItem.Populate(leaderboardInfoModel);

                        if (gridItem.pointsIcon)
                        {
                            gridItem.pointsIcon.sprite = resourceIcon;
                        }
                    }
                    
                    // Incremented even when a row lacks a grid item, so later ranks stay aligned
                    // with their position.
                    calcRank++;
                }
            }
        }
    }

    public override void Populate(Jallatro.Data.Config.UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city")
    {
        base.Populate(scheduleConfig, navActionOrigin);

        if (scheduleConfig != null && templateConfig != null)
        {
            // Loads page 0 only when a template was found for the schedule.
            GetUserEventLeaderboard();
        }
    }
}
