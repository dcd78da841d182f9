/*
 * Shows another player's name and level and decides whether the viewer may invite or kick them.
 * Populate stores the model and fills the texts. If the viewer is a guild owner or officer and is
 * not viewing themselves, it shows invite for players outside the viewer's guild and kick for
 * players inside it; otherwise both buttons are hidden. The invite and kick handlers read the
 * stored model, so Populate must run before either button is clicked.
 */
using System;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class UserInfoDialog : BaseDialog
{
    //Public Members
    public Text nameText;
    public Text levelText;
    public Button inviteButton;
    public Button kickButton;

    //Private Members
    private UserInfoModel m_userInfoModel;

    /// <summary>
    /// Compares the viewed player's level with the level required for the guild building. For
    /// example, with 10 required, a level 8 player gets an alert with {"level": "10"} and no invite
    /// is sent.
    /// </summary>
    public void OnInviteButtonClick()
    {
        // Get level requirement
        var requiredLevel = GuildHelper.instance.GetKeepLevelRequiredForGuildBuilding();

        // Send invite
        if (m_userInfoModel.level >= requiredLevel)
        {
            MonoBehaviourSingleton<GuildManager>.instance.SendGuildInvite(
                m_userInfoModel, new Transaction.TransactionResultDelegate(OnSendGuildInvite));

            inviteButton.interactable = false;
            // Input stays disabled until OnSendGuildInvite re-enables it, whatever the transaction
            // result is.
            DisableAllSelectableComponents(true, true);
        }
        else
        {
            // Alert can't send (levels too low)
            var parameters = new Dictionary<string, string>
            {
                { "level", requiredLevel.ToString() }
            };
            DialogHelper.DisplayAlert("GuildInviteUserLevel", parameters);
        }
    }

    private void OnSendGuildInvite(TransactionResult result)
    {
        ReenableSelectableComponents();
    }

    /// <summary>
    /// Only asks for confirmation; the kick itself happens in OnKickConfirm.
    /// </summary>
    public void OnKickButtonClick()
    {
        // Confirm dialog
        var parameters = new Dictionary<string, string>
        {
            { "username", m_userInfoModel.username }
        };
        DialogHelper.DisplayConfirm(
            LocalizationHelper.Instance.GetPrefixedText("GuildMemberKick", "ConfirmTitle_", parameters),
            LocalizationHelper.Instance.GetPrefixedText("GuildMemberKick", "ConfirmMessage_", parameters),
            OnKickConfirm);
    }

    private void OnKickConfirm()
    {
        // The guild member is found by the viewed player's objectId within the viewer's current
        // guild; the dialog then goes back without waiting for any result.
        MonoBehaviourSingleton<GuildManager>.instance.KickGuildMember(GuildHelper.instance.GetGuild(), GuildHelper.instance.GetGuildMember(m_userInfoModel.objectId));
        Back();
    }

    public void Populate(UserInfoModel userInfoModel)
    {
        m_userInfoModel = userInfoModel;
        if (m_userInfoModel != null)
        {
            if (nameText)
            {
                nameText.text = m_userInfoModel.username;
            }
            if (levelText)
            {
                // A level of 0 or below is shown as "1".
                var level = Math.Max(m_userInfoModel.level, 1);
                levelText.text = level.ToString();
            }

            // Check if we display invite/kick buttons
            var userIsOwner = MonoBehaviourSingleton<UserManager>.instance.currentUser.objectId == m_userInfoModel.objectId;
            // Viewing yourself hides both buttons even if you are an owner or officer.
            if (!userIsOwner && (GuildHelper.instance.IsGuildOwner() || GuildHelper.instance.IsGuildOfficer()))
            {
                var guildObjectId = GuildHelper.instance.GetGuildObjectId();

                // Check if we display invite button
                if (inviteButton)
                {
                    // The two conditions are exact opposites, so exactly one of the two buttons is
                    // shown in this branch.
                    inviteButton.gameObject.SetActive(m_userInfoModel.guildObjectId != guildObjectId);
                }

                // Check if we display kick button
                if (kickButton)
                {
                    kickButton.gameObject.SetActive(m_userInfoModel.guildObjectId == guildObjectId);
                }
            }
            else
            {
                if (inviteButton)
                {
                    inviteButton.gameObject.SetActive(false);
                }
                if (kickButton)
                {
                    kickButton.gameObject.SetActive(false);
                }
            }
        }
    }
}
