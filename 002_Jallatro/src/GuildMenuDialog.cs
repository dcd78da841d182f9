/*
 * Builds the guild hub menu: a status line showing the guild XP bonus, and a list of navigation
 * items. Which items appear depends on guild membership, the player's rank and which guild
 * features are enabled. Each item's action stacks the matching dialog, fills it where needed, and
 * records a navigation event through GuildHelper. The menu is built on Start and again when
 * OnUnstack is asked to refresh; old items are cleared first so none are duplicated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildMenuDialog : GenericListDialog
{
    public GameObject statusPanel;
    public Text statusText;

    protected override void Start()
    {
        base.Start();
        Populate();
    }

    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Populate();
        }
    }

    private void Populate()
    {
        PopulateStatus();
        PopulateGrid();
    }

    private void PopulateStatus()
    {
        if (statusPanel)
        {
            statusPanel.SetActive(true);
        }

        if (statusText)
        {
            // The "UserXP" bonus is stored as a fraction and shown as a whole percentage,
            // truncated: 0.25 becomes 25 and 0.157 becomes 15. With no bonuses, or no "UserXP"
            // entry, the label shows 0.
            var guildBonusXPStat = 0;
            GuildsConfig config = GuildHelper.instance.GetConfig();
            if (config.bonuses != null)
            {
                object stat = null;
                if (config.bonuses.TryGetValue("UserXP", out stat))
                {
                    guildBonusXPStat = (int)(Convert.ToSingle(stat) * 100);
                }
            }

            statusText.text = LocalizationHelper.Instance.GetText("DialogLabel_GuildBonusXP", new Dictionary<string, string>() {{"percent", guildBonusXPStat.ToString()}});
        }
    }

    private void PopulateGrid()
    {
        ClearItems();

        // Members get the guild, chat, members and optional boss and research items, plus the
        // invite item if they are an owner or officer. Non-members get only the create item.
        // Everyone gets the find and invitations items, which are added afterwards.
        if (GuildHelper.instance.IsGuildMember())
        {
            AddItem("GuildsItemViewGuild", "UI/Icons/buttons/GuildInfoIcon", () => {

                var dialog = DialogManager.instance.StackDialog<GuildInfoDialog>();
                if (dialog)
                {
                    // The info dialog is opened with the player's own guild model, so it skips the
                    // lookup by id.
                    dialog.Populate(GuildHelper.instance.GetGuild());
                }
                GuildHelper.instance.TrackNavAction("guild_info", "tap");

            }, false, null, null,
                () => GuildHelper.instance.ShouldShowGuildOwnerYellowDot(), false);

            // The chat item passes a chest unlock-or-claim check in the same argument position
            // where the boss item passes its red-dot check.
            AddItem("GuildsItemGuildChat", "UI/Icons/buttons/GuildChatIcon", () => {

                // When chat is disabled, the player sees an alert keyed by the GuildChatDisabled
                // warning name instead of the chat dialog. The tap is tracked either way.
                if (MonoBehaviourSingleton<GuildManager>.instance.chatDisabled)
                {
                    DialogHelper.DisplayAlert(TransactionWarning.GuildChatDisabled.ToString());
                }
                else
                {
                    DialogManager.instance.StackDialog<GuildChatDialog>();
                }

                GuildHelper.instance.TrackNavAction("guild_chat", "tap");

            }, false, () => GuildHelper.instance.CanUnlockChest() || GuildHelper.instance.CanClaimChest(), null, null, false);

            // The boss and research items are only added while their helpers report the feature as
            // enabled.
            if (GuildBossHelper.instance.IsEnabled())
            {
                AddItem("GuildsItemGuildBoss", "UI/Icons/buttons/GuildBossIcon", () => {
                    var dialog = DialogManager.instance.StackDialog<GuildBossMenuDialog>();
                    if (dialog)
                    {
                        dialog.Initialize();
                    }

                    GuildHelper.instance.TrackNavAction("guild_conquest", "tap");

                }, false, () => GuildBossHelper.instance.ShouldShowRedDot(), null,
                () => GuildBossHelper.instance.ShouldShowYellowDot(), false);
            }

            if (GuildResearchHelper.instance.IsEnabled())
            {
                AddItem("GuildsItemGuildResearch", "UI/Icons/buttons/ResearchIcon", () => {

                    var dialog = DialogManager.instance.StackDialog<GuildResearchMenuDialog>();
                    if (dialog)
                    {
                        dialog.Populate();
                    }
                    GuildHelper.instance.TrackNavAction("guild_research", "tap");

                }, false, null, null,
                () => GuildResearchHelper.instance.ShouldShowYellowDot(), false);
            }

            AddItem("GuildsItemGuildMembers", "UI/Icons/buttons/GuildMembersIcon", () => {

                var dialog = DialogManager.instance.StackDialog<GuildMembersDialog>();
                if (dialog)
                {
                    dialog.Populate(GuildHelper.instance.GetGuild());
                }
                GuildHelper.instance.TrackNavAction("guild_members", "tap");

            }, false, null, null, null, false);

            // Only guild owners and officers get the item for inviting users.
            if (GuildHelper.instance.IsGuildOwner() || GuildHelper.instance.IsGuildOfficer())
            {
                AddItem("GuildsItemInviteUser", "UI/Icons/buttons/GuildSendInviteIcon", () => {

                    DialogManager.instance.StackDialog<UserSearchDialog>();
                    GuildHelper.instance.TrackNavAction("send_invites", "tap");

                }, false, null, null, null, false);
            }
        }
        else
        {
            AddItem("GuildsItemCreateGuild", "UI/Icons/buttons/GuildCreateIcon", () => {

                var dialog = DialogManager.instance.StackDialog<GuildSettingsDialog>();
                if (dialog)
                {
                    dialog.Populate(GuildSettingsDialog.Mode.Create, null);
                }
                GuildHelper.instance.TrackNavAction("create_guild", "tap");

            }, false, null, null, null, false);
        }

        AddItem("GuildsItemFindGuild", "UI/Icons/buttons/GuildSearchIcon", () => {

            DialogManager.instance.StackDialog<GuildSearchDialog>();
            GuildHelper.instance.TrackNavAction("find_guild", "tap");

        }, false, null, null, null, false);

        AddItem("GuildsItemViewInvitations", "UI/Icons/buttons/GuildViewInvitesIcon", () => {

            // The invites dialog opens only when GuildManager holds at least one invite. A null or
            // empty list shows the GuildInvitesNone alert instead.
            if (MonoBehaviourSingleton<GuildManager>.instance.guildInvites != null && MonoBehaviourSingleton<GuildManager>.instance.guildInvites.Count > 0)
            {
                var dialog = DialogManager.instance.StackDialog<GuildInvitesDialog>();
                if (dialog)
                {
                    dialog.Populate();
                }
            }
            else
            {
                DialogHelper.DisplayAlert("GuildInvitesNone");
            }

            GuildHelper.instance.TrackNavAction("view_invites", "tap");
            
        }, false, null, null, null, false);
    }
}
