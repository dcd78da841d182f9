/*
 * Holds the player's activity feed items in a lazily created singleton. Init clears the list and
 * fills it either with seven local battle entries or, asynchronously, from a
 * "GetActivityFeedItems" transaction. That transaction's ParseObjects become ActivityFeedItemModel
 * instances, sorted by the model's own ordering. Callers read items, ask DesiresRedDot whether any
 * reward is waiting, and claim gift items, which marks them locally before the backend is told.
 */
using Parse;
using System;
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;

/// <summary>
/// This contains all of the feed data for the player population based on the services provided by the backend
/// </summary>
public class ActivityFeedManager
{
	private static ActivityFeedManager m_instance;
    private List<ActivityFeedItemModel> m_items = new List<ActivityFeedItemModel>();

	private ActivityFeedManager()
	{
	}

	/// <summary>
	/// Created on first access; the constructor is private, so this is the only way to obtain the
	/// manager.
	/// </summary>
	public static ActivityFeedManager instance
	{		
		get {
			if (m_instance == null)
			{
				m_instance = new ActivityFeedManager();
			}
			return (m_instance);
		}
	}

    /// <summary>
    /// Returns the live list, not a copy; Init clears it, and the remote path fills it later.
    /// </summary>
    public List<ActivityFeedItemModel> items
    {
        get
        {
            return m_items;
        }
    }

    public void Init(bool useRemoteData = false)
    {
        m_items.Clear();

        // With remote data the list stays empty until OnGetActivityFeed runs.
        if (useRemoteData)
        {
            GetActivityFeed();
        }
        else
        {
            FakeData();
        }
    }

	/// <summary>
	/// Seven battle items alternating victory and defeat, with timestamps 1 through 7 below the
	/// current server time so each is older than the one before.
	/// </summary>
	private void FakeData()
    {
        ActivityFeedItemModel m = new ActivityFeedItemModel();
        m.Timestamp = TimeHelper.instance.serverTime - 1;
        m.Type = ActivityFeedItemType.Battle;
        m.Props["victory"] = true;
        m.Props["attackerName"] = "FakeData";
        m_items.Add(m);

        m = new ActivityFeedItemModel();
        m.Timestamp = TimeHelper.instance.serverTime - 2;
        m.Type = ActivityFeedItemType.Battle;
        m.Props["victory"] = false;
        m.Props["attackerName"] = "FakeData";
        m_items.Add(m);

        m = new ActivityFeedItemModel();
        m.Timestamp = TimeHelper.instance.serverTime - 3;
        m.Type = ActivityFeedItemType.Battle;
        m.Props["victory"] = true;
        m.Props["attackerName"] = "FakeData";
        m_items.Add(m);

        m = new ActivityFeedItemModel();
        m.Timestamp = TimeHelper.instance.serverTime - 4;
        m.Type = ActivityFeedItemType.Battle;
        m.Props["victory"] = false;
        m.Props["attackerName"] = "FakeData";
        m_items.Add(m);

        m = new ActivityFeedItemModel();
        m.Timestamp = TimeHelper.instance.serverTime - 5;
        m.Type = ActivityFeedItemType.Battle;
        m.Props["victory"] = true;
        m.Props["attackerName"] = "FakeData";
        m_items.Add(m);

        m = new ActivityFeedItemModel();
        m.Timestamp = TimeHelper.instance.serverTime - 6;
        m.Type = ActivityFeedItemType.Battle;
        m.Props["victory"] = false;
        m.Props["attackerName"] = "FakeData";
        m_items.Add(m);

        m = new ActivityFeedItemModel();
        m.Timestamp = TimeHelper.instance.serverTime - 7;
        m.Type = ActivityFeedItemType.Battle;
        m.Props["victory"] = true;
        m.Props["attackerName"] = "FakeData";
        m_items.Add(m);
    }

    public bool DesiresRedDot()
    {
        // True as soon as any item has a collectible reward; an empty list gives false.
        if (instance.items == null) { return false; }

        foreach (ActivityFeedItemModel item in instance.items)
        {
            if (item.HasCollectibleReward())
            {
                return true;
            }
        }

        return false;
    }

	public void ClaimActivityFeedGiftItem(ActivityFeedItemModel item)
	{
		// Marked claimed before the request is sent, so the item stops counting as collectible
		// right away, whatever the server replies.
		item.MarkGiftClaimed();

		Dictionary<string, object> payloadData = new Dictionary<string, object>();
		payloadData.Add("feedItemId", item.ObjectId);

		Transaction claimTransaction = new Transaction("ClaimActivityFeedGift", payloadData, ClaimGiftResult);
		claimTransaction.gateLatestContent = true;
		claimTransaction.forceRestartOnUpdate = true;
		claimTransaction.metadataValidationType = Transaction.MetadataValidationType.None;
		TransactionManager.instance.AddTransaction(claimTransaction);
	}

	private void ClaimGiftResult(TransactionResult result)
	{
		
	}

    private void GetActivityFeed()
    {
        Transaction transaction = new Transaction("GetActivityFeedItems", OnGetActivityFeed);
        transaction.ignoreQueue = true;
        TransactionManager.instance.AddTransaction(transaction);
    }

    private void OnGetActivityFeed(TransactionResult result)
    {
        // A result that is not a list is ignored, leaving the list as Init left it.
        if (result.data != null && result.data is List<object>)
        {
            List<object> data = result.data as List<object>;
            
            foreach (object d in data)
            {
                // Elements that are not ParseObjects are skipped.
                if (d is ParseObject)
                {
                    ParseObject o = d as ParseObject;

                    ActivityFeedItemModel m = new ActivityFeedItemModel();
                    m.ObjectId = o.ObjectId;
                    // Enum.Parse throws if the "type" string matches no ActivityFeedItemType name.
                    m.Type = (ActivityFeedItemType)Enum.Parse(typeof(ActivityFeedItemType), o.Get<string>("type"));
                    m.Timestamp = o.Get<int>("timestamp");
                    m.Props = o.Get<Dictionary<string, object>>("props");

                    m_items.Add(m);
                }
            }

            // Sorted once after all items are added, using the model's own comparison.
            m_items.Sort();
        }
    }
}
