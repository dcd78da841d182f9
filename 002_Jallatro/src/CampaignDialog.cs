/*
 * Shows a campaign map in a scroll view, with earned-star totals and an ascension button. When
 * CampaignManager is initialized, Populate fills the map, the ascension panel and the star counts
 * at once. Otherwise it hides the scroll view, disables selectables and starts a coroutine that
 * waits for initialization, then re-enables them and runs the same three steps. OnUnstack clears
 * the overlay's input blocking and repopulates on refresh. The ascension button stacks
 * CampaignAscensionDialog for the stored campaign.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Config;

public class CampaignDialog : BaseDialog
{
	/// <summary>
	/// The check is strictly greater than, so at user level 10 the shimmer is skipped and the stars
	/// container is hidden; from level 11 the shimmer is added.
	/// </summary>
	public const int LEVEL_BELOW_WHICH_WE_HIDE_UI_DETAIL = 10;

	public CampaignMapPanel mapPanel;
	public ScrollRect scrollRect;
	public Scrollbar scrollbar;
	public GameObject buttonToAnimate;
	public CanvasGroup overlayCanvasGroup;

	public EnergyBarBehaviour energyBar;
	public GameObject starsContainer;
	public Text starCountText;
	public Button ascensionButton;
	public Text ascensionStarCountText;

	public string campaignName { get; private set; }

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);

		// Overlay input is turned off on every unstack, whether or not a refresh is requested.
		if (overlayCanvasGroup != null)
		{
			overlayCanvasGroup.interactable = false;
			overlayCanvasGroup.blocksRaycasts = false;
		}

		if (refreshDialog)
		{
			Populate(campaignName);
		}
	}

	private void TweenButton(object tweenUp)
	{
		if (buttonToAnimate != null)
		{
			LeanTween.cancel(buttonToAnimate);
			if ((bool)tweenUp)
			{
				LeanTween.scale(buttonToAnimate, Vector3.one * 1.08f, 0.5f).setDelay(3.0f).setEase(LeanTweenType.easeOutBounce).setOnComplete(TweenButton).setOnCompleteParam(!(bool)tweenUp);
			}
			else
			{
				LeanTween.scale(buttonToAnimate, Vector3.one, 0.5f).setDelay(1.0f).setOnComplete(TweenButton).setOnCompleteParam(!(bool)tweenUp);
			}
		}
	}

	private System.Collections.IEnumerator OnCampaignManagerInitialized() {
		// Polls every 0.1 seconds of scaled time until CampaignManager reports that it is
		// initialized.
		while (!MonoBehaviourSingleton<CampaignManager>.instance.initialized) {
			yield return new WaitForSeconds(.1f);
		}
		// Undoes the DisableAllSelectableComponents call made in Populate's uninitialized branch.
		ReenableSelectableComponents();

		if (scrollRect != null)
		{
			scrollRect.gameObject.SetActive (true);
		}

		PopulateMapPanel ();

		RefreshAscensionPanel ();
		RefreshStarCounts();
	}

	public void Populate(string campaignName = "campaign_default")
	{
		this.campaignName = campaignName;

		if (scrollbar != null)
		{
			scrollbar.gameObject.SetActive(false);
		}

		if (UserHelper.instance.GetLevel() > LEVEL_BELOW_WHICH_WE_HIDE_UI_DETAIL)
		{
			if (buttonToAnimate != null)
			{
				GameObjectUtil.GetOrCreateComponent<ButtonShimmer>(buttonToAnimate);
			}
		}
		else
		{
			if (starsContainer != null)
			{
				starsContainer.gameObject.SetActive(false);
			}
		}

		if (mapPanel != null)
		{
			// With no mapPanel neither branch runs, so the ascension panel and star counts aren't
			// refreshed either.
			if (MonoBehaviourSingleton<CampaignManager>.instance.initialized) {
				PopulateMapPanel ();

				RefreshAscensionPanel ();
				RefreshStarCounts();
			}
			else {
				if (scrollRect != null)
				{
					scrollRect.gameObject.SetActive (false);
				}
				DisableAllSelectableComponents (false, true);
				StartCoroutine (OnCampaignManagerInitialized ());
			}
		}
	}

	private void PopulateMapPanel()
	{
		if (mapPanel != null)
		{
			mapPanel.Populate(campaignName);
		}

		// During some FTUE, disable the userability to scroll, since tutorials now point to a node on the map!
		if (MonoBehaviourSingleton<FTUEManager>.instance.IsAnyFTUEActive())
		{
			DisableScrollableComponents();
		}
	}

	private void RefreshStarCounts()
	{
		if (starCountText != null)
		{
			int stars = CampaignHelper.instance.GetTotalStarsEarned(campaignName);
			int totalStarCount = CampaignHelper.instance.GetTotalStarsUnlocked(campaignName);
			// Shows earned over unlocked stars; for example, 12 earned of 45 unlocked reads "12 /
			// 45".
			starCountText.text = stars + " / " + totalStarCount;
		}
	}

	public void OnAscensionButtonClick()
	{
		CampaignAscensionDialog dialog = DialogManager.instance.StackDialog<CampaignAscensionDialog>(true);
		if (dialog != null) {
			dialog.Populate(campaignName);
		}
	}

	private void RefreshAscensionPanel()
	{
		if (ascensionButton != null)
		{
			CampaignConfig campaignConfig = CampaignHelper.instance.GetCampaignConfig(campaignName);
			if (campaignConfig != null && campaignConfig.ascensionEnabled)
			{
				// Present this ascension state when the user has reached the final level
				// and not yet ascended, or has ascended
				if (
					CampaignHelper.instance.GetAscension(campaignName) > 0
					||
					CampaignHelper.instance.HasNextLevelAvailable(campaignName) == false
				)
				{
					int starCount = CampaignHelper.instance.GetTotalStarsEarned(campaignName);

					if (ascensionStarCountText != null)
					{
						// Capped at the threshold: 40 stars with starsForAscension 30 shows
						// "30/30".
						ascensionStarCountText.text = Mathf.Min(starCount, campaignConfig.starsForAscension) + "/" + campaignConfig.starsForAscension;
					}

					ascensionButton.gameObject.SetActive(true);
				}
				else
				{
					ascensionButton.gameObject.SetActive(false);
				}
			}
			else
			{
				ascensionButton.gameObject.SetActive(false);
			}
		}
	}
}
