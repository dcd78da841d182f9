/*
 * Shows one page of the lifetime leaderboard. Each Start or page-button press clears the list and
 * grid, disables input, and queues a "GetLeaderboardData" transaction. Its callback re-enables
 * input, turns the returned "lifetime_scores" entries into ranked models and calls Render, which
 * draws only the slice for m_pageIndex. The whole list is fetched again for every page and paged
 * locally.
 */
using System;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

/* LeaderboardDialog CLASS DESCRIPTION
// Displays leaderboard for usernames and points
*/
//----------------------------------------------------------------------------------------------------------------
public class LeaderboardDialog : BaseDialog
{
	public GridLayoutGroup itemsLayout;
	public GameObject itemPrefab;
	public GameObject morePanel;
	/// <summary>
	/// Rows per page, and also the stride Render uses to work out how many entries to skip.
	/// </summary>
	public int maxEntries = 10;

	/// <summary>
	/// Zero-based page; the left button clamps it at 0 and the right button increments it.
	/// </summary>
	private int m_pageIndex;
	private List<LeaderboardInfoModel> m_players = new List<LeaderboardInfoModel>();

	//----------------------------------------------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
		GetLeaderboardData();
	}

	//----------------------------------------------------------------------------------------------------------------
	public void OnLeftButtonClick()
	{
		// Mathf.Max keeps page 0 from going negative, though the data is still fetched again.
		m_pageIndex = Mathf.Max(0, m_pageIndex - 1);
		GetLeaderboardData();
	}

	//----------------------------------------------------------------------------------------------------------------
	public void OnRightButtonClick()
	{
		m_pageIndex++;
		GetLeaderboardData();
	}

	//----------------------------------------------------------------------------------------------------------------
	public void Render()
	{
		if (itemsLayout && itemPrefab && m_players.Count > 0)
		{
			int i = 0;
			// Example: page 2 with maxEntries 10 skips 20 entries, so ranks 21 to 30 are drawn; a
			// page that starts past the end adds no rows.
			int skip = m_pageIndex * maxEntries;
			Sprite pointsIconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/PVPMedalIcon");
			foreach (LeaderboardInfoModel player in m_players)
			{
				// Post-decrement tests skip before lowering it, so exactly skip entries are passed
				// over.
				if (skip-- > 0) { continue; }
				GameObject itemObject = UIUtil.AddChild(itemsLayout.gameObject, itemPrefab);
				LeaderboardGridItem item = GameObjectUtil.GetComponent<LeaderboardGridItem>(itemObject);
				if (item)
				{
					item.Populate(player);
					if (item.pointsIcon)
					{
						item.pointsIcon.sprite = pointsIconSprite;
					}
				}
				i = i + 1;
				// i counts the rows added, so the loop stops after maxEntries rows.
				if (i >= maxEntries){ break; }
			}
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	public void ShowKongregatePanelWithHighScores()
	{
		try
		{
			if (morePanel != null)
			{
				// The panel is hidden before the external high-scores window opens; any exception
				// from the API is caught and only logged.
				morePanel.SetActive(false);
			}
			KongregateAPI kapi = KongregateAPI.GetAPI();
			kapi.Mobile.OpenKongregateWindow("high_scores");
		}
		catch
		{
			Debug.Log("Failed to open high scores");
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	private void GetLeaderboardData()
	{
		m_players.Clear();
		if (itemsLayout)
		{
			GameObjectUtil.DestroyChildren(itemsLayout.gameObject);
		}
		// Input is disabled here and re-enabled first thing in OnGetLeaderboardData.
		DisableAllSelectableComponents(false, true);
		TransactionManager.instance.AddTransaction(new Transaction("GetLeaderboardData", OnGetLeaderboardData));
	}

	//----------------------------------------------------------------------------------------------------------------
	private void OnGetLeaderboardData(TransactionResult result)
	{
		ReenableSelectableComponents();
		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null && data.ContainsKey("lifetime_scores"))
		{
			// Ranks follow list order starting at 1 and advance only for entries that are
			// dictionaries, so skipped entries leave no gap in the numbering.
			int rank = 1;
			List<object> scoresList = data["lifetime_scores"] as List<object>;
			if (scoresList != null)
			{
				foreach (object scoreObject in scoresList)
				{
					Dictionary<string, object> scoreDictionary = scoreObject as Dictionary<string, object>;
					if (scoreDictionary != null)
					{
						LeaderboardInfoModel model = new LeaderboardInfoModel();
						model.rank = rank;
						
						object pointsObject = null;
						scoreDictionary.TryGetValue("score", out pointsObject);
						// A missing score or username leaves the model's default value.
						// Convert.ToInt32 accepts any boxed number, such as a long, and throws if
						// it is out of int range.
						if (pointsObject != null)
						{
							model.points = Convert.ToInt32(pointsObject);
						}

						object userNameObject = null;
						scoreDictionary.TryGetValue("username", out userNameObject);
						if (userNameObject != null)
						{
							model.name = userNameObject.ToString();
						}
						m_players.Add(model);
						rank = rank + 1;
					}
				}
			}
		}
		// Render also runs when the data is missing; m_players is then empty and nothing is drawn.
		Render();
	}
}
