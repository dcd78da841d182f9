using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Jallatro.Data;
using Jallatro.Data.Controllers;
using Jallatro.Data.Controllers.Command;
using Jallatro.Data.Http;
using Jallatro.Data.Managers.Config;
using Jallatro.Data.Map;
using Jallatro.Data.Models;
using Jallatro.Data.Models.Stats;
using Jallatro.Data.Models.Timers;
using Jallatro.Data.Network;
using Jallatro.Data.Network.Responses;
using Jallatro.Data.Server;
using Jallatro.Data.Server.DataObjects;
using Jallatro.Data.Social;
using Jallatro.Data.Transactions;
using Jallatro.Exceptions;
using Jallatro.Helpers;
using Jallatro.Localization;
using Jallatro.Logging;
using Jallatro.Managers;
using Jallatro.UI;
using Jallatro.UI.Components.Badges;
using Jallatro.UI.Leaderboards;
using Jallatro.UI.LiveOps;
using Jallatro.UI.Items;
using Jallatro.UI.Screens;
using Jallatro.UI.ScriptableUI;
using Jallatro.UI.Tutorial.FTUE;
using Jallatro.Utils;

public class GuildInvitesDialog : BaseDialog
{
    public GridLayoutGroup itemsGrid;
    public GameObject gridItemPrefab;

    private GuildInviteGridItem m_selectedGridItem;

    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Populate();
        }
    }

    public void OnGridItemAcceptButtonClick(GuildInviteGridItem gridItem)
    {
        if (GuildHelper.instance.IsGuildMember())
        {
            DialogHelper.DisplayAlert("GuildAlreadyAMember", null, null);
        }
        else
        {
            m_selectedGridItem = gridItem;
            MonoBehaviourSingleton<GuildManager>.instance.AcceptGuildInvite(gridItem.guildInviteModel, OnAcceptGuildInviteTransactionResult);
            DisableAllSelectableComponents(disableThis: true, includeInactive: true);
        }
    }

    private void OnAcceptGuildInviteTransactionResult(TransactionResult result)
    {
        ReenableSelectableComponents();
        if (result.isWarning)
        {
            if (result.warningType != TransactionWarning.GuildIsFull)
            {
                m_selectedGridItem.gameObject.SetActive(false);
                Destroy(m_selectedGridItem.gameObject);
                m_selectedGridItem = null;
            }
        }
        else
        {
            m_refreshDialogOnBack = true;
            Back();
        }
    }

    public void OnGridItemDeclineButtonClick(GuildInviteGridItem gridItem)
    {
        MonoBehaviourSingleton<GuildManager>.instance.DeclineGuildInvite(gridItem.guildInviteModel);
        gridItem.gameObject.SetActive(false);
        Destroy(gridItem.gameObject);
    }

    public void Populate()
    {
        if (itemsGrid)
        {
            GameObjectUtil.DestroyChildren(itemsGrid.gameObject);
        }

        if (MonoBehaviourSingleton<GuildManager>.instance.guildInvites != null && itemsGrid && gridItemPrefab)
        {
            foreach (GuildInviteModel guildInviteModel in MonoBehaviourSingleton<GuildManager>.instance.guildInvites)
            {
                GameObject item = UIUtil.AddChild(itemsGrid.gameObject, gridItemPrefab);
                var guildInviteGridItem = GameObjectUtil.GetComponent<GuildInviteGridItem>(item, false);
                if (guildInviteGridItem != null)
                {
                    guildInviteGridItem.Populate(guildInviteModel);
                    guildInviteGridItem.acceptButtonClickListeners += OnGridItemAcceptButtonClick;
                    guildInviteGridItem.declineButtonClickListeners += OnGridItemDeclineButtonClick;
                }
            }

            UIUtil.FitGridToContents(itemsGrid, MonoBehaviourSingleton<GuildManager>.instance.guildInvites.Count);
        }
    }
}
