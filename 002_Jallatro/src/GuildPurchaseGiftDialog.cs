using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

using Jallatro.AssetBundles;
using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Data.Controllers;
using Jallatro.Data.Controllers.Command;
using Jallatro.Data.Managers.Badges;
using Jallatro.Data.Map;
using Jallatro.Data.Map.DataUris;
using Jallatro.Data.Map.MapData;
using Jallatro.Data.Models;
using Jallatro.Data.Models.Deltas.Map;
using Jallatro.Data.Models.Serializable;
using Jallatro.Data.Network;
using Jallatro.Data.Network.Responses;
using Jallatro.Data.ParseObject;
using Jallatro.Data.Server;
using Jallatro.Data.Server.DataObjects;
using Jallatro.Data.Social;
using Jallatro.Data.Triggers.Config;
using Jallatro.Data.Transactions;
using Jallatro.Data.Transactions.RemoteTransactions;
using Jallatro.Data.Transactions.RemoteTransactions.Request;
using Jallatro.Data.Transactions.RemoteTransactions.Response;
using Jallatro.Data.Transactions.TransactionWarningHandlers;
using Jallatro.Data.Triggers;
using Jallatro.Exceptions;
using Jallatro.Helpers;
using Jallatro.Logging;
using Jallatro.Localization;
using Jallatro.Localization.Resources;
using Jallatro.Localization.ScriptKeys;
using Jallatro.Managers;
using Jallatro.Managers.Events.Rules;
using Jallatro.Managers.Network.EventHandling;
using Jallatro.Managers.Network.EventHandling.EventRequirements;
using Jallatro.Managers.Perks;
using Jallatro.Rules.UserAchievements.Rules;
using Jallatro.Serialization;
using Jallatro.Sound;
using Jallatro.UI;
using Jallatro.UI.LiveOps;
using Jallatro.UI.Shop;
using Jallatro.UI.ScriptableUI;
using Jallatro.UI.Dialogs.Internal;
using Jallatro.UI.Navigation;
using Jallatro.UI.Navigation.FTUE;
using Jallatro.UI.Leaderboards;
using Jallatro.UI.Debug;
using Jallatro.UI.Screens;
using Jallatro.UI.Items;
using Jallatro.UI.Tutorial;
using Jallatro.UI.Tutorial.FTUE;
using Jallatro.Utils;
using Jallatro.TypeHandling;

public class GuildPurchaseGiftDialog : BaseDialog
{
    public GridLayoutGroup rewardsGrid;
    public GameObject rewardsGridItemPrefab;
    public Text subtitleTextfield;

    public Dictionary<string, int> resourceRewards { get; private set; }
    private GiftConfig m_giftConfig;
    private ActivityFeedItemModel m_activityFeedItem;
    private bool m_claimed;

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
            resourceRewards = dictionaryConverter.ConvertFrom(gift.rewards["resources"]) as Dictionary<string, int>;
        }

        m_giftConfig = gift;
        m_activityFeedItem = item;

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
                rewardsGridItemIconAndLabelBehaviour.labelText = string.Format("{0:n0}", reward.Value);
            }
        }
    }

    private void ClaimRewards()
    {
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
