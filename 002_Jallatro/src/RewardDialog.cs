/*
 * Shows a grid of rewards that RewardHelper builds from a name-to-value dictionary, and on accept
 * closes and plays the collect sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Config;

public class RewardDialog : BaseDialog
{
	public GridLayoutGroup rewardsGrid;
	public GameObject rewardsGridItemPrefab;

	protected IDictionary<string, object> m_rewards;
			
	public void Populate(IDictionary<string, object> rewards)
	{
		m_rewards = rewards;
		RewardHelper.instance.PopulateRewardsLayout(rewardsGrid, rewardsGridItemPrefab, rewards, false, false, false);
	}

	#region Events

	public override void OnAcceptButtonClick()
	{
		// Back runs first, so the clip plays as the dialog closes.
		Back ();
		UltraSoundManager.instance.PlayClip(AudioClipName.CollectRewards, false);
	}

	#endregion Events

}
