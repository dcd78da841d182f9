/*
 * Lists the player's pending guild invites held by GuildManager and lets each one be accepted or
 * declined. Accepting remembers the tapped row until the result returns, while declining removes
 * the row at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildInvitesDialog : BaseDialog
{
    public GridLayoutGroup itemsGrid;
    public GameObject gridItemPrefab;

    /// <summary>
    /// The row whose accept request is in flight. The accept result handler reads it and clears it.
    /// </summary>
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
        // A player who is already in a guild gets an alert, and no request is sent.
        if (GuildHelper.instance.IsGuildMember())
        {
            DialogHelper.DisplayAlert("GuildAlreadyAMember");
        }
        else
        {
            m_selectedGridItem = gridItem;
            MonoBehaviourSingleton<GuildManager>.instance.AcceptGuildInvite(gridItem.guildInviteModel, OnAcceptGuildInviteTransactionResult);
            DisableAllSelectableComponents(true, true);
        }
    }

    private void OnAcceptGuildInviteTransactionResult(TransactionResult result)
    {
        ReenableSelectableComponents();
        // A warning other than GuildIsFull removes the invite's row, while GuildIsFull keeps the
        // row on screen. With no warning the accept succeeded, so the refresh flag is set and the
        // dialog backs out.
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
        // Declines without waiting for a result. The row is hidden immediately because Destroy is
        // deferred to the end of the frame.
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

        // The grid is cleared before this check, so a null invite list leaves an empty grid.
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
