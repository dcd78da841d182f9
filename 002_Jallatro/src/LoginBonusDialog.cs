using System;
using System.Collections.Generic;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/* LoginBonusDialog CLASS DESCRIPTION
// Shows a dialog displaying how much resources a player collected after they log back into the game.
*/
//----------------------------------------------------------------------------------------------------------------
public class LoginBonusDialog : BaseDialog
{
	public GridLayoutGroup rewardsGrid;
	public GameObject rewardsGridItemPrefab;
	public Text subtitleTextfield;

	public int minutes { get; private set; }
	public Dictionary<string, int> rewards { get; private set; }
	public bool claimed { get; private set; }

	//----------------------------------------------------------------------------------------------------------------
	public override void OnAcceptButtonClick() // The accept button is mapped to OK, we need to claim. Could of collapsed Back and OK but Back is already being used for dismissing an action on Android.
	{
		ClaimRewards();
		base.OnAcceptButtonClick();
	}

	//----------------------------------------------------------------------------------------------------------------
	public override void Close()
	{
		ClaimRewards(); // X button and action cancel. If it's open then it's collected.
		base.Close();
	}

	//----------------------------------------------------------------------------------------------------------------
	protected override void OnClosed()
	{
		ClaimRewards(); // Just in case.
		base.OnClosed();
	}

	//----------------------------------------------------------------------------------------------------------------
	protected override void OnBacked()
	{
		ClaimRewards(); // Back button and X button at the sametime in the same frame.
		base.OnBacked();
	}

	//----------------------------------------------------------------------------------------------------------------
	public void Populate(int minutes)
	{
		this.minutes = minutes;
		rewards = LoginBonusHelper.instance.CalculateRewards(minutes);
		string time = TimeUtil.FormatTimeRemaining(minutes*60,int.MinValue,true,false);
		subtitleTextfield.text = LocalizationHelper.Instance.GetText("LoginBonus_ReturnMessage", new System.Collections.Generic.Dictionary<string, string>{{"time",time}});
		RefreshRewards();
	}

	//----------------------------------------------------------------------------------------------------------------
	private void RefreshRewards()
	{
		foreach(KeyValuePair<string, int> resource in rewards)
		{
			GameObject itemObject = UIUtil.AddChild(rewardsGrid.gameObject, rewardsGridItemPrefab);
			IconAndLabelBehaviour item = itemObject.GetComponent<IconAndLabelBehaviour>();
			if (item != null)
			{
				item.iconSprite = SpriteHelper.instance.GetLargeResourceIconSprite(resource.Key);
				item.labelText = string.Format("{0:n0}", resource.Value);
			}
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	private void ClaimRewards()
	{
		if (!claimed)
		{
			claimed = true;
			ResourceHelper.instance.AddAmounts(rewards, false, true);
			if (rewards.Count > 0)
			{
				AchievementManager.instance.IncrementEconomyAchievement("Earned", rewards);
			}

			Dictionary<string, object> metadata = new Dictionary<string, object>() { { "minutes", minutes } };
			Transaction transaction = new Transaction("ClaimLoginBonus", metadata, null) { metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess };
			TransactionManager.instance.AddTransaction(transaction);
			AnalyticsHelper.TrackEconomyEvent("Login Bonus", String.Empty, String.Empty, rewards, false, String.Empty);
			UltraSoundManager.instance.PlayClip(Jallatro.Constants.AudioClipName.CollectRewards);
		}
	}
}
