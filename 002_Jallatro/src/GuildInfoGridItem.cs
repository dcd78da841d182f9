/*
 * Displays one member in a guild member list with role icons, name, level, and promote, demote and
 * kick buttons. Button visibility depends on the local user's standing in the guild. The buttons
 * do no work themselves: each click raises its own event with this item, and a listener reads
 * guild and guildMember from it to act.
 */
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class GuildInfoGridItem : MonoBehaviour
{
    public Text nameText;
    public Text levelText;
    public Image ownerIcon;
    public Image officerIcon;
    public Button promoteButton;
    public Button demoteButton;
    public Button kickButton;

    public delegate void GuildInfoGridItemDelegate(GuildInfoGridItem gridItem);
    public event GuildInfoGridItemDelegate promoteButtonClickListeners;
    public event GuildInfoGridItemDelegate demoteButtonClickListeners;
    public event GuildInfoGridItemDelegate kickButtonClickListeners;

    #region Public getters
    public GuildModel guild { get; private set; }
    public GuildMemberInfoModel guildMember { get; private set; }
    #endregion
	
    public void OnClick()
    {

    }

    public void OnPromoteButtonClick()
    {
        if (promoteButtonClickListeners != null)
            promoteButtonClickListeners(this);
    }

    public void OnDemoteButtonClick()
    {
        if (demoteButtonClickListeners != null)
            demoteButtonClickListeners(this);
    }

    public void OnKickButtonClick()
    {
        if (kickButtonClickListeners != null)
            kickButtonClickListeners(this);
    }

    public void Populate(GuildModel guild, GuildMemberInfoModel guildMember)
    {
        this.guild = guild;
        this.guildMember = guildMember;

        // With a null member, only the guild and member properties are stored and no UI is
        // touched.
        if (guildMember != null)
        {
			// populate self colors
			bool isSelf = (UserHelper.instance.GetUserId () == guildMember.objectId);

            // populate owner icon
            bool isOwner = (guildMember.guildRole == GuildMemberRole.Owner);
            if (ownerIcon) ownerIcon.gameObject.SetActive(isOwner);
            // The officer icon shows only for officer rows, and only while IsOwnerOfGuild reports
            // false for this guild.
            if (officerIcon) officerIcon.gameObject.SetActive(!GuildHelper.instance.IsOwnerOfGuild(guild) && guildMember.guildRole == GuildMemberRole.Officer);

            // populate username and username color
            if (nameText)
            {
                // populate username
                this.nameText.text = isSelf ? UserHelper.instance.GetUsername() : guildMember.username;

				// populate username color
				this.nameText.color = GuildHelper.instance.GetGuildMemberNameColor(guildMember);
            }

            // populate level count
            if (levelText)
            {
                // populate user level
                this.levelText.text = isSelf ? UserHelper.instance.GetLevel().ToString() : guildMember.level.ToString();
            }

            // populate buttons
            bool isChatOwnerDifferent = (UserHelper.instance.GetUserId() != guildMember.objectId) && GuildHelper.instance.IsOwnerOfGuild(guild);
            // Promote shows only on a plain member's row and demote only on an officer's row, and
            // both only when the row is not the local user's and the local user owns the guild. An
            // owner sees promote on a member row and neither button on their own row.
            if (promoteButton) promoteButton.gameObject.SetActive(isChatOwnerDifferent && (guildMember.guildRole == GuildMemberRole.Member));
            if (demoteButton) demoteButton.gameObject.SetActive(isChatOwnerDifferent && (guildMember.guildRole == GuildMemberRole.Officer));
            if (kickButton) kickButton.gameObject.SetActive(CanKickUser(guild, guildMember));
        }
    }

    /// <summary>
    /// Owners may kick anyone but themselves. Officers may kick only rows that are neither officer
    /// nor owner. Everyone else may kick no one. For example, an officer viewing another officer's
    /// row gets false.
    /// </summary>
    private bool CanKickUser(GuildModel guild, GuildMemberInfoModel guildMember)
    {
        // cannot kick self
        if (UserHelper.instance.GetUserId() == guildMember.objectId) return false;

        // can kick anyone if owner
        if (GuildHelper.instance.IsOwnerOfGuild(guild)) return true;

        if (GuildHelper.instance.IsOfficerOfGuild(guild))
        {
            // cannot kick an officer
            if (guildMember.guildRole == GuildMemberRole.Officer) return false;
            // cannot kick the owner
            if (guildMember.guildRole == GuildMemberRole.Owner) return false;
            // can kick any other member
            return true;
        }

        // unknown cases cannot kick
        return false;
    }
}
