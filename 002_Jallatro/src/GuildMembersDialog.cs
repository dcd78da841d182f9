/*
 * Shows a guild's member roster and lets the player reload it with full member data.
 * waitForRefresh controls the reload: a second tap while a reload is pending is ignored, and a
 * result that arrives while the flag is clear is dropped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Utils;

public class GuildMembersDialog : BaseDialog
{
    public GridLayoutGroup memberGrid;
    public GameObject memberPrefab;
    public GameObject optionsPanel;
    public GuildModel guild { get; private set; }
    public bool waitForRefresh { get; private set; }

    public void Populate(GuildModel guild)
    {
        this.guild = guild;
        if (guild != null)
        {
            // The member list can be null here; PopulateGuildMembers then only empties the grid.
            PopulateGuildMembers(guild.guildMembers);
        }
    }

    private void PopulateGuildMembers(List<GuildMemberInfoModel> guildMembers)
    {
        GameObjectUtil.DestroyChildren(memberGrid.gameObject);
        if (guildMembers != null && guildMembers.Count > 0)
        {
            // Sorts the guild model's own list in place.
            guildMembers.Sort();
            foreach (var member in guildMembers)
            {
                var memberItem = UIUtil.AddChild(memberGrid.gameObject, memberPrefab);
                var memberGridItem = GameObjectUtil.GetComponent<GuildMembersGridItem>(memberItem, false);
                if (memberGridItem != null)
                {
                    memberGridItem.Populate(member);
                }
            }

            UIUtil.FitGridToContents(memberGrid, guildMembers.Count);
        }
    }

    public void OnRefreshButtonClick()
    {
        if (!waitForRefresh)
        {
            MonoBehaviourSingleton<GuildManager>.instance.GetGuildMembersWithAllData(guild, OnGetGuildMembersWithAllDataTransactionResult);
            // Passing null clears the grid while the reload is pending.
            PopulateGuildMembers(null);
            DisableAllSelectableComponents(false, true);
            waitForRefresh = true;
        }
    }

    private void OnGetGuildMembersWithAllDataTransactionResult(TransactionResult result)
    {
        if (waitForRefresh)
        {
            // The reloaded guild is read from the transaction itself, not from the stored guild,
            // and Populate replaces the stored guild with it.
            GuildTransaction guildTransaction = result.transaction as GuildTransaction;
            ReenableSelectableComponents();
            Populate(guildTransaction.model);
            waitForRefresh = false;
        }
    }
}
