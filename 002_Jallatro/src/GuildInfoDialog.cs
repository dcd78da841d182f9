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

    public GuildModel guild { get; private set; }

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
        var guildSettings = DialogManager.instance.StackDialog<GuildSettingsDialog>();
        if (guildSettings)
        {
            guildSettings.Populate(GuildSettingsDialog.Mode.Edit, guild);
        }
    }

    public void OnJoinButtonClick()
    {
        MonoBehaviourSingleton<GuildManager>.instance.JoinGuild(guild, OnJoinGuild);
        DisableAllSelectableComponents(disableThis: true, includeInactive: true);
    }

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

    private void OnLeaveConfirm()
    {
        m_refreshDialogOnBack = true;
        MonoBehaviourSingleton<GuildManager>.instance.LeaveGuild();
        Populate(guild);
    }

    public void OnDestroyButtonClick()
    {
        if (guild.memberCount > 1)
        {
            DialogHelper.DisplayAlert("GuildDestroyNotEmpty", null, null);
            return;
        }

        DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("GuildDestroy", "ConfirmTitle_"), LocalizationHelper.Instance.GetPrefixedText("GuildDestroy", "ConfirmMessage_"), OnDestroyConfirm);
    }

    private void OnDestroyConfirm()
    {
        m_refreshDialogOnBack = true;
        MonoBehaviourSingleton<GuildManager>.instance.DestroyGuild();
        DialogManager.instance.DisplayDialog<GuildMenuDialog>();
    }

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
            DialogHelper.DisplayAlert("GuildNotFound", null, null);
        }
    }

    private void OnGetGuildMembers(TransactionResult result)
    {
        m_refreshDialogOnBack = true;
        ReenableSelectableComponents();
        Populate(guild);
    }

    public void OnPromoteButtonClick(GuildInfoGridItem gridItem)
    {
        MonoBehaviourSingleton<GuildManager>.instance.PromoteGuildMember(gridItem.guildMember, OnPromoteOrDemoteGuildMemberTransactionResult);
        DisableAllSelectableComponents(disableThis: false, includeInactive: true);
    }

    public void OnDemoteButtonClick(GuildInfoGridItem gridItem)
    {
        MonoBehaviourSingleton<GuildManager>.instance.DemoteGuildMember(gridItem.guildMember, OnPromoteOrDemoteGuildMemberTransactionResult);
        DisableAllSelectableComponents(disableThis: false, includeInactive: true);
    }

    private void OnPromoteOrDemoteGuildMemberTransactionResult(TransactionResult result)
    {
        Populate(guild);
        ReenableSelectableComponents();
    }

    public void OnKickButtonClick(GuildInfoGridItem gridItem)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>() {{"username", gridItem.guildMember.username}};
        DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("GuildMemberKick", "ConfirmTitle_", parameters),
                LocalizationHelper.Instance.GetPrefixedText("GuildMemberKick", "ConfirmMessage_", parameters),
                () => { OnKickConfirm(gridItem); });
    }

    private void OnKickConfirm(GuildInfoGridItem gridItem)
    {
        m_refreshDialogOnBack = true;
        MonoBehaviourSingleton<GuildManager>.instance.KickGuildMember(gridItem.guild, gridItem.guildMember);
        gridItem.gameObject.SetActive(false);
        Destroy(gridItem.gameObject);
    }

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
                requiredUserLevelText.text = Mathf.Max(guild.requiredUserLevel, 1).ToString();
            }
            if (inviteOnlyToggle)
            {
                inviteOnlyToggle.isOn = guild.inviteOnly;
                inviteOnlyToggle.interactable = false;
            }
            if (messageText)
            {
                messageText.text = guild.message;
            }
            if (editButton)
            {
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
                GameObjectUtil.DestroyChildren(memberGrid.gameObject);
                if (guild.guildMembers == null)
                {
                    MonoBehaviourSingleton<GuildManager>.instance.GetGuildMembers(guild, OnGetGuildMembers);
                    DisableAllSelectableComponents(disableThis: false, includeInactive: true);
                }
                else
                {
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
                    UIUtil.FitGridToContents(memberGrid, guild.guildMembers.Count);
                }
            }

            if (GuildHelper.instance.ShouldShowGuildOwnerYellowDot())
            {
                MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEGuildOwnerIntro();
            }
        }
    }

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
        DisableAllSelectableComponents(disableThis: false, includeInactive: true);
    }
}
