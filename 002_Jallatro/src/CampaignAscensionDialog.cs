/*
 * Shows a campaign's current and next ascension level, its earned stars against the ascension
 * threshold, and the next tier's rewards. The accept button is enabled only when the stars reach
 * that threshold. Accept opens a confirm prompt. Confirming disables the dialog's selectables and
 * asks CampaignManager to ascend. The result callback then re-enables them and repopulates from
 * the stored campaign name.
 */
using Parse;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;

public class CampaignAscensionDialog : BaseDialog
{
	public Text currentAscensionText;
	public Text nextAscensionText;
	public ProgressBarBehaviour progressBar;
	public GridLayoutGroup rewardsGrid;
	public GameObject rewardGridItem;
	public RectTransform warningPanel;
	public RectTransform requirementsPanel;

	public string campaignName { get; private set; }

	public override void OnAcceptButtonClick()
	{
		DialogHelper.DisplayConfirm(
			LocalizationHelper.Instance.GetPrefixedText("CampaignAscension", "ConfirmTitle_"),
			LocalizationHelper.Instance.GetPrefixedText("CampaignAscension", "ConfirmMessage_"),
			OnConfirmAccept,
			null,
			null,
			null,
			"Accept",
			"Cancel"
		);
	}

	private void OnConfirmAccept()
	{
		// Set before the ascend request, so the refresh-on-back flag is already in place when the
		// user backs out, whatever the result.
		m_refreshDialogOnBack = true;
		DisableAllSelectableComponents(true, true);
		MonoBehaviourSingleton<CampaignManager>.instance.AscendCampaign(campaignName, OnAscendCampaignTransactionResult);

		// Sound fx
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.CollectRewards);
	}

	private void OnAscendCampaignTransactionResult(TransactionResult result)
	{
		// The result isn't inspected; the view is rebuilt from CampaignHelper either way.
		ReenableSelectableComponents();

		Populate(campaignName);
	}

	public void Populate(string campaignName = "campaign_default")
	{
		this.campaignName = campaignName;

		CampaignConfig campaignConfig = CampaignHelper.instance.GetCampaignConfig(campaignName);
		if (campaignConfig != null)
		{
			// We need some state before doing things
			int ascensionLevel = CampaignHelper.instance.GetAscension(campaignName);
			int nextAscensionLevel = ascensionLevel + 1;
			int starCount = CampaignHelper.instance.GetTotalStarsEarned(campaignName);
			// With starsForAscension 30, 29 stars keep accept disabled and show the requirements
			// panel; 30 or more enable accept and show the warning panel.
			bool canAscend = starCount >= campaignConfig.starsForAscension;

			if (currentAscensionText != null)
			{
				currentAscensionText.text = ascensionLevel.ToString();
			}

			if (nextAscensionText != null)
			{
				nextAscensionText.text = nextAscensionLevel.ToString();
			}

			if (progressBar != null) {
				progressBar.maxValue = campaignConfig.starsForAscension;
				progressBar.currentValue = starCount;
			}

			// Populate our Next Ascension rewards
			if (rewardsGrid != null)
			{
				// Rewards come from the tier at ascension + 1, the level that accepting would
				// reach.
				CampaignAscensionTierConfig tierConfig = CampaignHelper.instance.GetAscensionTierConfig(campaignName, nextAscensionLevel);
				if (tierConfig != null)
				{
					RewardHelper.instance.PopulateRewardsLayout(
						rewardsGrid,
						rewardGridItem,
						tierConfig.rewards,
						canAscend,
						false,
						true
					);
				}
			}

			// Warning and Requirements panels
			if (warningPanel != null)
			{
				warningPanel.gameObject.SetActive(canAscend);
			}

			if (requirementsPanel != null)
			{
				requirementsPanel.gameObject.SetActive(canAscend == false);
			}

			SetAcceptButtonInteractable(canAscend);
		}
		else
		{
			// An unknown campaign only disables accept; the texts, bar and panels keep their
			// earlier values.
			SetAcceptButtonInteractable(false);
		}
	}
}
