/*
 * Shows one guild invite as a localized message naming the sender and the guild. Accept and
 * decline clicks are forwarded to listeners along with this item. Clicking the row itself opens a
 * stacked guild info dialog looked up by the invite's guild object id.
 */
using Jallatro.Data.Models;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GuildInviteGridItem : MonoBehaviour
{
    public Text messageText;
    public Button acceptButton;
    public Button declineButton;

    public delegate void GuildInviteGridItemDelegate(GuildInviteGridItem gridItem);
    public event GuildInviteGridItemDelegate acceptButtonClickListeners;
    public event GuildInviteGridItemDelegate declineButtonClickListeners;

    #region Public getters
    public GuildInviteModel guildInviteModel { get; private set; }
    #endregion

    public void OnClick()
    {
        GuildInfoDialog dialog = DialogManager.instance.StackDialog<GuildInfoDialog>();
        // The dialog is populated from the guild object id alone, not from a full guild model.
        if (dialog) dialog.Populate(guildInviteModel.guildObjectId);
    }

    public void OnAcceptButtonClick()
    {
        if (acceptButtonClickListeners != null)
            acceptButtonClickListeners(this);
    }

    public void OnDeclineButtonClick()
    {
        if (declineButtonClickListeners != null)
            declineButtonClickListeners(this);
    }

    public void Populate(GuildInviteModel guildInviteModel)
    {
        this.guildInviteModel = guildInviteModel;

        // When there is no model or no message text component, the text is left as it was.
        if (guildInviteModel != null && messageText)
        {
            Dictionary<string, string> messageData = new Dictionary<string, string>() { 
                { "username", this.guildInviteModel.senderUsername },
                { "guild", this.guildInviteModel.guildName }
            };
            this.messageText.text = LocalizationHelper.Instance.GetText("GuildInviteGridItem_Message", messageData);
        }
    }
}
