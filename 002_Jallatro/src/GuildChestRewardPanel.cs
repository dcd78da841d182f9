using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildChestRewardPanel : MonoBehaviour
{
	public Button claimButton;
	public Image claimButtonIconLocked;
	public Image claimButtonIconReady;
	public Image claimButtonIconUnlocked;
	public Text messageText;

	BaseDialog m_parentDialog;
	bool m_isClaimPending;

	// Keeping track of the time since we don't want to update this UI 5 times a second just for this time remaining
	float m_lastUpdateTime;

	/** MonoBehaviour methods **/
	protected void Update()
	{
		float checkTime = Time.realtimeSinceStartup;
		
		if (checkTime > m_lastUpdateTime + 1f)
		{
			m_lastUpdateTime = checkTime;
			
			Refresh();
		}
	}

	/** Button methods **/
	public void OnClaimButtonClick()
	{
		if (m_parentDialog)
			m_parentDialog.DisableAllSelectableComponents(true, true);
		
		m_isClaimPending = true;

		GuildManager.instance.ClaimGuildChestReward(OnSendGuildChatTransactionResult);

		// We don't need to send a chat message as the update to the back end should allow us
		// to receive a guild chat poll that will have the new chest reward message
		if (m_parentDialog is GuildChatDialog)
			(m_parentDialog as GuildChatDialog).PollGuildChats();
	}

	/** Transaction methods **/
	private void OnSendGuildChatTransactionResult(TransactionResult result)
	{
		if (m_parentDialog)
			m_parentDialog.ReenableSelectableComponents();
		
		m_isClaimPending = false;

		// Then tell our UI it's ok to update itself
		Refresh();
	}

	public void Populate(BaseDialog parentDialog)
	{
		m_parentDialog = parentDialog;

		Refresh();
	}

	public void Refresh()
	{
		bool isUnlockable = false, isClaimable = false;
		string message = string.Empty;
		int stateTime = 0;

		if (GuildHelper.instance.IsChestLocked())
		{
			if (GuildHelper.instance.CanUnlockChest())
			{
				message = "GuildChestRewardPanel_Unlockable";
				isUnlockable = true;
			}
			else
			{
				message = "GuildChestRewardPanel_LockedUser";
				stateTime = GuildHelper.instance.GetTimeRemainingUntilUserCanUnlockChest();
			}
		}
		else if (GuildHelper.instance.CanClaimChest())
		{
			message = "GuildChestRewardPanel_Claimable";
			isClaimable = true;
		}
		else
		{
			message = "GuildChestRewardPanel_LockedGuild";
			stateTime = GuildHelper.instance.GetTimeRemainingUntilChestIsLocked();
		}
		
		if (claimButton)
			claimButton.interactable = (isUnlockable || isClaimable) && !m_isClaimPending;
		
		if (claimButtonIconLocked)
			claimButtonIconLocked.gameObject.SetActive(!(isUnlockable || isClaimable));
		
		if (claimButtonIconReady)
			claimButtonIconReady.gameObject.SetActive(isUnlockable);
		
		if (claimButtonIconUnlocked)
			claimButtonIconUnlocked.gameObject.SetActive(isClaimable);
		
		if (messageText)
		{
			Dictionary<string, string> valueLookup = new Dictionary<string, string>();
			
			if (stateTime > 0)
				valueLookup.Add("time", TimeUtil.FormatTimeRemaining(stateTime));
			
			messageText.text = LocalizationHelper.Instance.GetText(message, valueLookup);
		}
	}
}
