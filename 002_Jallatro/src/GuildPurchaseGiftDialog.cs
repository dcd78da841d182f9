/*
 * Shows the resource gift that a guild activity-feed item grants to the player, and grants it when
 * the dialog is dismissed by any route. Populate must run first. It converts the gift's resource
 * rewards, fills the subtitle with the sender's name, adds a row for each resource, and logs an
 * impression. Accept, Close, OnClosed and OnBacked each call ClaimRewards, and m_claimed lets only
 * the first of these apply the gift.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Serialization;
using Jallatro.Utils;

public class GuildPurchaseGiftDialog : BaseDialog
{
    public GridLayoutGroup rewardsGrid;
    public GameObject rewardsGridItemPrefab;
    public Text subtitleTextfield;

    public Dictionary<string, int> resourceRewards { get; private set; }
    private GiftConfig m_giftConfig;
    private ActivityFeedItemModel m_activityFeedItem;
    /// <summary>
    /// Set once the gift has been applied. Several dismissal paths can run for a single close, so
    /// this flag stops the gift from being applied twice.
    /// </summary>
    private bool m_claimed;

    /// <summary>
    /// Rewards are claimed before base handling runs. Then the click is tracked, and a CTA opens
    /// the shop dialog with its Resources section selected.
    /// </summary>
    public override void OnAcceptButtonClick()
    {
        ClaimRewards();

        base.OnAcceptButtonClick();
        AnalyticsHelper.TrackNavAction("Guild Purchase Gift Dialog", GetType().ToString(), "reciprocate_guild_purchase_gift", "clicked");

        var condition = new Dictionary<string,object>()
        {
            {"type", "openShopDialog"},
            {"select", "Resources"}
        };

        CTAHelper.instance.TriggerCTA(condition);
    }

    public override void Close()
    {
        ClaimRewards();
        base.Close();
    }

    protected override void OnClosed()
    {
        ClaimRewards();
        base.OnClosed();
    }

    protected override void OnBacked()
    {
        ClaimRewards();
        base.OnBacked();
    }

    public void Populate(GiftConfig gift, ActivityFeedItemModel item)
    {
        var dictionaryConverter = new DictionaryTypeConverter<string, int>();
        if (dictionaryConverter != null)
        {
            // gift.rewards must hold a "resources" entry that converts to a string-to-int
            // dictionary. RefreshRewards and the analytics string both read the result.
            resourceRewards = dictionaryConverter.ConvertFrom(gift.rewards["resources"]) as Dictionary<string, int>;
        }

        m_giftConfig = gift;
        m_activityFeedItem = item;

        // A feed item with no "sender" prop gives an empty username in the message.
        string sender = m_activityFeedItem.Props.ContainsKey("sender") ? m_activityFeedItem.Props["sender"].ToString() : string.Empty;
        subtitleTextfield.text = LocalizationHelper.Instance.GetText("GuildPurchaseGift_Message", new Dictionary<string, string>(){{"username", sender}});

        AnalyticsHelper.TrackNavAction("Guild Purchase Gift Dialog", GetType().ToString(), GetSubElementString(), "impression", GetContentString());
        RefreshRewards();
    }

    private void RefreshRewards()
    {
        foreach (var reward in resourceRewards)
        {
            GameObject rewardsGridItem = UIUtil.AddChild(rewardsGrid.gameObject, rewardsGridItemPrefab);
            IconAndLabelBehaviour rewardsGridItemIconAndLabelBehaviour = rewardsGridItem.GetComponent<IconAndLabelBehaviour>();
            if (rewardsGridItemIconAndLabelBehaviour != null)
            {
                rewardsGridItemIconAndLabelBehaviour.iconSprite = SpriteHelper.instance.GetLargeResourceIconSprite(reward.Key);
                // Amounts get group separators and no decimals; for example, 12500 shows as
                // "12,500" in an English culture.
                rewardsGridItemIconAndLabelBehaviour.labelText = string.Format("{0:n0}", reward.Value);
            }
        }
    }

    private void ClaimRewards()
    {
        // Does nothing until Populate has stored a feed item.
        if (!m_claimed && m_activityFeedItem != null)
        {
            m_claimed = true;

            // Actually give player their rewards now
            GiftHelper.instance.ApplyGiftRewards(m_giftConfig);
            ActivityFeedManager.instance.ClaimActivityFeedGiftItem(m_activityFeedItem);
        }
    }

    private string GetSubElementString()
    {
        string subElementString = string.Empty;

        foreach (var resourceReward in resourceRewards)
        {
            // Pairs are joined with no separator, in the dictionary's enumeration order. For
            // example, wood 100 and stone 50 give "wood:100stone:50".
            subElementString += resourceReward.Key + ":" + resourceReward.Value.ToString();
        }

        return subElementString;
    }

    private string GetContentString()
    {
        string contentString = "guild_purchase_gift";

        return contentString;
    }
}
