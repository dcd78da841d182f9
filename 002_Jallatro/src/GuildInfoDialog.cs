/*
 * Shows one guild's details and member roster, and sends the viewer's guild actions (edit, join,
 * leave, destroy, promote, demote, kick) to GuildManager. The view is built either from a
 * GuildModel already in hand, or from an object id: in that case the fields are cleared and the
 * model is fetched first. After each request the dialog's selectables are disabled, and the
 * request's callback re-enables them and rebuilds the view through Populate(GuildModel). That
 * method also fetches the member list when the model has none. Actions that change membership set
 * the inherited m_refreshDialogOnBack flag, and OnUnstack rebuilds from the stored guild when
 * asked to refresh.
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

public class GuildInfoDialog : BaseDialog
{
    public Text nameText;
    public Text messageText;
    public Text requiredUserLevelText;
    public Toggle inviteOnlyToggle;
    public Button editButton;
    public Button joinButton;
    public Button leaveButton;
    public Button destroyButton;
    public GridLayoutGroup memberGrid;
    public GameObject memberPrefab;

    /// <summary>
    /// Holds the last guild passed to Populate, and every callback rebuilds from it. It is null
    /// while a lookup by id is pending.
    /// </summary>
    public GuildModel guild { get; private set; }

    /// <summary>
    /// Base handling runs first. A refresh rebuilds from the stored guild reference and does not
    /// fetch it again.
    /// </summary>
    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Populate(guild);
        }
    }

    public void OnEditButtonClick()
    {
        // The settings dialog is stacked above this one. It is filled in Edit mode with the
        // current guild only if it was actually created.
        var guildSettings = DialogManager.instance.StackDialog<GuildSettingsDialog>();
        if (guildSettings)
        {
            guildSettings.Populate(GuildSettingsDialog.Mode.Edit, guild);
        }
    }

    public void OnJoinButtonClick()
    {
        // Selectables are disabled after the request is sent, and OnJoinGuild re-enables them.
        MonoBehaviourSingleton<GuildManager>.instance.JoinGuild(guild, OnJoinGuild);
        DisableAllSelectableComponents(true, true);
    }

    /// <summary>
    /// The result is not inspected. Whether the join succeeded or failed, the view is rebuilt so
    /// the buttons show GuildHelper's current answers for join, leave and the rest.
    /// </summary>
    private void OnJoinGuild(TransactionResult result)
    {
        m_refreshDialogOnBack = true;
        ReenableSelectableComponents();
        Populate(guild);
    }

    public void OnLeaveButtonClick()
    {
        DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("GuildLeave", "ConfirmTitle_"), LocalizationHelper.Instance.GetPrefixedText("GuildLeave", "ConfirmMessage_"), OnLeaveConfirm);
    }

    /// <summary>
    /// LeaveGuild takes no callback, so the view is rebuilt right away from the stored guild.
    /// </summary>
    private void OnLeaveConfirm()
    {
        m_refreshDialogOnBack = true;
        MonoBehaviourSingleton<GuildManager>.instance.LeaveGuild();
        Populate(guild);
    }

    public void OnDestroyButtonClick()
    {
        // A guild can only be destroyed when it has at most one member. For example, a count of 1
        // goes on to the confirm step, while a count of 2 shows the not-empty alert.
        if (guild.memberCount > 1)
        {
            DialogHelper.DisplayAlert("GuildDestroyNotEmpty");
            return;
        }

        DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("GuildDestroy", "ConfirmTitle_"), LocalizationHelper.Instance.GetPrefixedText("GuildDestroy", "ConfirmMessage_"), OnDestroyConfirm);
    }

    /// <summary>
    /// After destroying, the dialog goes to the guild menu instead of rebuilding this view from the
    /// stored guild.
    /// </summary>
    private void OnDestroyConfirm()
    {
        m_refreshDialogOnBack = true;
        MonoBehaviourSingleton<GuildManager>.instance.DestroyGuild();
        DialogManager.instance.DisplayDialog<GuildMenuDialog>();
    }

    /// <summary>
    /// Handles the lookup started by Populate(string). The result data must be a dictionary holding
    /// a GuildModel under "guild". A missing dictionary, a missing key or a value of the wrong type
    /// all count as not found: the dialog backs out and shows the GuildNotFound alert.
    /// </summary>
    private void OnGetGuildInfo(TransactionResult result)
    {
        GuildModel guild = null;
        var resultData = result.data as Dictionary<string, object>;
        if (resultData != null && resultData.ContainsKey("guild"))
        {
            guild = resultData["guild"] as GuildModel;
        }

        if (guild != null)
        {
            ReenableSelectableComponents();
            Populate(guild);
        }
        else
        {
            Back();
            DialogHelper.DisplayAlert("GuildNotFound");
        }
    }

    /// <summary>
    /// Runs after members were requested for a guild whose list was null. Rebuilding from the
    /// stored guild reads that list again, and if it is still null, Populate requests it once more.
    /// </summary>
    private void OnGetGuildMembers(TransactionResult result)
    {
        m_refreshDialogOnBack = true;
        ReenableSelectableComponents();
        Populate(guild);
    }

    public void OnPromoteButtonClick(GuildInfoGridItem gridItem)
    {
        MonoBehaviourSingleton<GuildManager>.instance.PromoteGuildMember(gridItem.guildMember, OnPromoteOrDemoteGuildMemberTransactionResult);
        DisableAllSelectableComponents(false, true);
    }

    public void OnDemoteButtonClick(GuildInfoGridItem gridItem)
    {
        MonoBehaviourSingleton<GuildManager>.instance.DemoteGuildMember(gridItem.guildMember, OnPromoteOrDemoteGuildMemberTransactionResult);
        DisableAllSelectableComponents(false, true);
    }

    /// <summary>
    /// Promote and demote share this handler. The result is ignored and the roster is rebuilt from
    /// the stored guild before the controls are re-enabled.
    /// </summary>
    private void OnPromoteOrDemoteGuildMemberTransactionResult(TransactionResult result)
    {
        Populate(guild);
        ReenableSelectableComponents();
    }

    public void OnKickButtonClick(GuildInfoGridItem gridItem)
    {
        // The member's username fills the {username} parameter of both localized confirm texts.
        // The lambda captures the grid item so the confirm handler knows which row to kick.
        Dictionary<string, string> parameters = new Dictionary<string, string>() {{"username", gridItem.guildMember.username}};
        DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("GuildMemberKick", "ConfirmTitle_", parameters),
                LocalizationHelper.Instance.GetPrefixedText("GuildMemberKick", "ConfirmMessage_", parameters),
                () => { OnKickConfirm(gridItem); });
    }

    /// <summary>
    /// The kick is sent without a callback and the row is removed locally. SetActive(false) hides
    /// the row at once, because Unity's Destroy only takes effect at the end of the frame.
    /// </summary>
    private void OnKickConfirm(GuildInfoGridItem gridItem)
    {
        m_refreshDialogOnBack = true;
        MonoBehaviourSingleton<GuildManager>.instance.KickGuildMember(gridItem.guild, gridItem.guildMember);
        gridItem.gameObject.SetActive(false);
        Destroy(gridItem.gameObject);
    }

    /// <summary>
    /// Fills each assigned UI reference from the model and skips unassigned ones. A null guild only
    /// clears the stored reference and leaves the UI as it was.
    /// </summary>
    public void Populate(GuildModel guild)
    {
        this.guild = guild;
        if (guild != null)
        {
            if (nameText)
            {
                nameText.text = guild.name;
            }
            if (requiredUserLevelText)
            {
                // The level is shown as at least 1; for example, a stored requirement of 0
                // displays "1".
                requiredUserLevelText.text = Mathf.Max(guild.requiredUserLevel, 1).ToString();
            }
            if (inviteOnlyToggle)
            {
                inviteOnlyToggle.isOn = guild.inviteOnly;
                // The toggle only displays the setting here; the player cannot change it from this
                // dialog.
                inviteOnlyToggle.interactable = false;
            }
            if (messageText)
            {
                messageText.text = guild.message;
            }
            if (editButton)
            {
                // Each button's visibility comes from GuildHelper's rules for the current user.
                // Edit and destroy share the same ownership check.
                editButton.gameObject.SetActive(GuildHelper.instance.IsOwnerOfGuild(guild));
            }
            if (leaveButton)
            {
                leaveButton.gameObject.SetActive(GuildHelper.instance.CanLeaveGuild(guild));
            }
            if (joinButton)
            {
                joinButton.gameObject.SetActive(GuildHelper.instance.CanJoinGuild(guild));
            }
            if (destroyButton)
            {
                destroyButton.gameObject.SetActive(GuildHelper.instance.IsOwnerOfGuild(guild));
            }
            if (memberGrid && memberPrefab)
            {
                // Old rows are destroyed before the rebuild, so the listeners attached below are
                // only ever added to freshly created rows.
                GameObjectUtil.DestroyChildren(memberGrid.gameObject);
                if (guild.guildMembers == null)
                {
                    // With no member list yet, the grid stays empty and a member request is sent.
                    // OnGetGuildMembers rebuilds the view when it returns.
                    MonoBehaviourSingleton<GuildManager>.instance.GetGuildMembers(guild, OnGetGuildMembers);
                    DisableAllSelectableComponents(false, true);
                }
                else
                {
                    // Sorts the model's own list in place with the element type's default
                    // comparison, so the new order also stays on the shared model.
                    guild.guildMembers.Sort();
                    foreach (GuildMemberInfoModel guildMember in guild.guildMembers)
                    {
                        GameObject item = UIUtil.AddChild(memberGrid.gameObject, memberPrefab);
                        GuildInfoGridItem guildGridItem = GameObjectUtil.GetComponent<GuildInfoGridItem>(item, false);
                        if (guildGridItem)
                        {
                            guildGridItem.promoteButtonClickListeners += OnPromoteButtonClick;
                            guildGridItem.demoteButtonClickListeners += OnDemoteButtonClick;
                            guildGridItem.kickButtonClickListeners += OnKickButtonClick;
                            guildGridItem.Populate(guild, guildMember);
                        }
                    }
                    // The grid is sized from the member count after all the rows have been added.
                    UIUtil.FitGridToContents(memberGrid, guild.guildMembers.Count);
                }
            }

            // This is checked on every rebuild that has a guild. FTUEManager decides whether the
            // owner intro actually appears.
            if (GuildHelper.instance.ShouldShowGuildOwnerYellowDot())
            {
                MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEGuildOwnerIntro();
            }
        }
    }

    /// <summary>
    /// Resets every field and hides every action button, so nothing from a previous guild shows
    /// while the lookup by id runs. OnGetGuildInfo then either fills the view or backs out.
    /// </summary>
    public void Populate(string guildObjectId)
    {
        guild = null;
        if (nameText)
        {
            nameText.text = string.Empty;
        }
        if (requiredUserLevelText)
        {
            requiredUserLevelText.text = string.Empty;
        }
        if (inviteOnlyToggle)
        {
            inviteOnlyToggle.isOn = false;
            inviteOnlyToggle.interactable = false;
        }
        if (messageText)
        {
            messageText.text = string.Empty;
        }
        if (editButton)
        {
            editButton.gameObject.SetActive(false);
        }
        if (leaveButton)
        {
            leaveButton.gameObject.SetActive(false);
        }
        if (joinButton)
        {
            joinButton.gameObject.SetActive(false);
        }
        if (destroyButton)
        {
            destroyButton.gameObject.SetActive(false);
        }
        if (memberGrid)
        {
            GameObjectUtil.DestroyChildren(memberGrid.gameObject);
        }

        MonoBehaviourSingleton<GuildManager>.instance.GetGuildInfo(guildObjectId, OnGetGuildInfo);
        DisableAllSelectableComponents(false, true);
    }
}
