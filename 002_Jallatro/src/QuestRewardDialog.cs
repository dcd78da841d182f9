using Jallatro;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;
using Constants = Jallatro.Constants;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Class <c>QuestRewardDialog</c> is a UI Dialog class that displays Quest rewards.
/// </summary>
public class QuestRewardDialog : RewardDialog
{
	/// <summary> Refrence to the quest entry </summary>
	private QuestEntry m_entry;

	/// <summary>
	/// Call this function to populate this dialog with the given quest entry rewards.
	/// </summary>
	/// <param name='entry'>The quest entry to which display rewards.</param>
	public void Populate(QuestEntry entry)
	{
		// Store the entry object locally...
		m_entry = entry;

		// Make sure our entry reference is valid
		if (m_entry != null)
		{
			// Grab the quest entry's required number
			string count = StringUtil.AbbreviateNumber (m_entry.GetRequired());

			// Create the key value pairs to replace necessary variables in our locale string
			Dictionary<string, string> replacements = new Dictionary<string, string> () {{"count", count}};

			// Get the quest entry title string
			SetTitleText (LocalizationHelper.Instance.GetPrefixedText (m_entry.name, "QuestTitle_", replacements));

			// Show the quest entry rewards
			base.Populate (m_entry.rewards);
		}
	}

	/// <summary>
	/// Claim accept button wrapper that will be called when accept is clicked.
	/// </summary>
	public override void OnAcceptButtonClick()
	{
		if (m_entry != null)
		{
			bool hasOverflow = false;

			Dictionary<string, int> resourceRewards = RewardHelper.instance.GetResourcesReward (m_rewards);
			if (resourceRewards != null && resourceRewards.Count > 0)
			{
				hasOverflow = !ResourceHelper.instance.HasSpaceAvailable (resourceRewards);
			}

			// If we have overflow...
			if (hasOverflow)
			{
				DialogHelper.DisplayConfirm (LocalizationHelper.Instance.GetPrefixedText ("ResourcesNotEnoughSpaceAvailable", "ConfirmTitle_"),
											LocalizationHelper.Instance.GetPrefixedText ("ResourcesNotEnoughSpaceAvailable", "ConfirmMessage_"),
											ClaimRewardsAndCloseDialog, null, null, null, "Accept", "Cancel");
			}
			// Otherwise if we have no overflow...
			else
			{
				ClaimRewardsAndCloseDialog ();
			}
		}
	}

	/// <summary>
	/// Closes this dialog and claims the rewards...
	/// </summary>
	private void ClaimRewardsAndCloseDialog()
	{
		// Make sure we store the name of the quest entry...
		string questName = m_entry.name;

		// Clear the entry...
		m_entry = null;

		// Close the dialog...
		Back ();

		// Claim the quest with that name...
		MonoBehaviourSingleton<QuestManager>.instance.ClaimQuest (questName);

		// Play the claim reward music
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip (Constants.AudioClipName.CollectRewards);
	}
}
