/*
 * Shows one guild member's name and level with a kick button, and clicking kick raises an event
 * carrying this row so listeners can read its guild and member models.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Serialization;
using Jallatro.Utils;

public class GuildMemberGridItem : MonoBehaviour {
	public delegate void KickButtonClickDelegate(GuildMemberGridItem gridItem);

	public event KickButtonClickDelegate kickButtonClickListeners;

	public Text nameText;
	public Text levelText;
	public Button kickButton;

	protected GuildModel m_guildModel;	
	protected GuildMemberModel m_guildMemberModel;

	public GuildModel guildModel { get { return m_guildModel; } }
	public GuildMemberModel guildMemberModel { get { return m_guildMemberModel; } }

	public void OnClick() {
	}

	public void OnKickButtonClick () {
		if (kickButtonClickListeners != null) {
			kickButtonClickListeners(this);
		}
	}

	/// <summary>
	/// For the signed-in user, name and level come from the current user and UserHelper rather than
	/// the model. The kick button shows only for other members, and only when the current user owns
	/// the guild. A null member leaves all fields untouched.
	/// </summary>
	public void Populate(GuildModel guildModel, GuildMemberModel guildMemberModel)
	{
		m_guildModel = guildModel;
		m_guildMemberModel = guildMemberModel;

		if (m_guildMemberModel != null)	{

			bool isCurrentUserClicked = MonoBehaviourSingleton<UserManager>.instance.currentUser.objectId == m_guildMemberModel.userObjectId;

			if (nameText) {
				nameText.text = isCurrentUserClicked ? MonoBehaviourSingleton<UserManager>.instance.currentUser.username : m_guildMemberModel.username;
			}

			if (levelText) {
				levelText.text = isCurrentUserClicked ? 
					UserHelper.instance.GetLevel().ToString() : 
					m_guildMemberModel.level.ToString();
			}

			if (kickButton) {
				kickButton.gameObject.SetActive(!isCurrentUserClicked && GuildHelper.instance.IsOwnerOfGuild(m_guildModel));
			}
		
		}

	}
}
