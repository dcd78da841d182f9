/*
 * Lazily created singleton that holds a list of LeaderboardItemModel entries. The first access to
 * instance fills the list with generated entries. Init clears the list and refills it with
 * generated entries unless useRemoteData is true, in which case the list stays empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Jallatro.Data;
using Jallatro.Data.Transactions;
using Jallatro.Data.Models;
using Jallatro.Helpers;

/// <summary>
/// The manager that retrieves and stores local and global leaderboard data for use by the application
/// </summary>
public class LeaderboardManager
{
    #region Private Fields
    private static LeaderboardManager m_instance;
    #endregion

    #region Private Properties
    private List<LeaderboardItemModel> m_items = new List<LeaderboardItemModel>();
    #endregion

    /// <summary>
    /// The private constructor means callers obtain the object only through instance.
    /// </summary>
    private LeaderboardManager()
    {
    }

    // Explicit static constructor to tell C# compiler not to mark type as before-field init
    static LeaderboardManager()
    {

    }

    #region Properties
    public static LeaderboardManager instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new LeaderboardManager();
                m_instance.FakeData();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// The list of any leaderboard data
    /// </summary>
    public List<LeaderboardItemModel> items
    {
        get
        {
            return m_items;
        }
    }
    #endregion

    #region Instance methods
    public void Init(bool useRemoteData = false)
    {
        // Clearing first keeps entries from the initial fill from doubling up with the new ones.
        m_items.Clear();

        if (useRemoteData)
        {

        }
        else
        {
            FakeData();
        }
    }

    private void FakeData()
    {
        string[] usernames = new string[] { "rightSaidFred", "Copernicus", "SD12032", "R2D2", "Backstreet", "Red", "Yellow", "Green", "Twenty22", "Dublin", "London", "Flacker" };

        // Builds 29 ranked entries with levels from 50 down to 22.
        int len = 29;
        for (int i = 0; i < len; i++)
        {
            var item = new LeaderboardItemModel();
            item.Rank = i + 1;
            item.PlayerLevel = 50 - i;
            // Names are drawn at random, so several entries can share one username.
            item.Username = usernames[UnityEngine.Random.Range(0, usernames.Length)];
            // Example: i = 0 gives 290000 minus 0 to 999, and i = 28 gives 262000 minus 0 to 999;
            // neighbours differ by 1000 plus or minus under 1000, so points strictly fall as rank
            // rises.
            item.PVPPoints = (10000 * len) - (i * 1000) - (int)Mathf.Floor(UnityEngine.Random.Range(0, 1000));

            m_items.Add(item);
        }

        // Order follows LeaderboardItemModel's own comparison; List.Sort throws
        // InvalidOperationException if the model is not comparable.
        m_items.Sort();
    }

    private void GetLeaderboardStats()
    {
    }

    private void OnLeaderboardStats(TransactionResult result)
    {
    }
    #endregion
}
