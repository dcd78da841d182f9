/*
 * Shows one user's name and level, and a click opens a UserInfoDialog for that user.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Models;

public class UserInfoGridItem : MonoBehaviour
{
	public Text nameText;
	public Text levelText;	

	protected UserInfoModel m_userInfoModel;

	public UserInfoModel userInfoModel
	{
		get
		{
			return m_userInfoModel;
		}
	}

	public void OnClick()
	{
		UserInfoDialog dialog = DialogManager.instance.StackDialog<UserInfoDialog>();
		if(dialog)
		{
			dialog.Populate(m_userInfoModel);
		}
	}

	public void Populate(UserInfoModel userInfoModel)
	{
		m_userInfoModel = userInfoModel;
		
		// Populate the UI
		if(m_userInfoModel != null)
		{
			// For the signed-in user, the name and level come from UserHelper instead of the
			// model, so the row shows current values rather than the stored ones.
			bool isCurrentUser = (UserManager.instance.currentUser.objectId == m_userInfoModel.objectId);

			if(nameText)
			{
				nameText.text = isCurrentUser ? Jallatro.Helpers.UserHelper.instance.GetUsername() : m_userInfoModel.username;
			}

			if(levelText)
			{
				levelText.text = isCurrentUser ? Jallatro.Helpers.UserHelper.instance.GetLevel().ToString() : m_userInfoModel.level.ToString();
			}
		}
	}
}
