/*
 * Shows a guild's name and its member count against its limit, and opens a stacked guild info
 * dialog for that guild when clicked.
 */
using Jallatro.Data.Models;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class GuildGridItem : MonoBehaviour
{
    public Text nameText;
    public Text memberCountText;

    protected GuildModel m_guildModel;
    
    #region Public getters
    public GuildModel guildModel
    {
        get {
            return m_guildModel;
        }
    }
    #endregion

    public void OnClick()
    {
        GuildInfoDialog dialog = DialogManager.instance.StackDialog<GuildInfoDialog>();
        if (dialog) dialog.Populate(m_guildModel);
    }

    public void Populate(GuildModel guildModel)
    {
        m_guildModel = guildModel;

        if (m_guildModel != null)
        {
            // populate name
            if (nameText) this.nameText.text = this.m_guildModel.name;

            // populate member count
            if (memberCountText)
            {
                // With 12 members and a limit of 30 from the helper, this shows 12/30.
                this.memberCountText.text = m_guildModel.memberCount + "/" + GuildHelper.instance.GetMemberLimit(m_guildModel);
            }
        }
    }
}
