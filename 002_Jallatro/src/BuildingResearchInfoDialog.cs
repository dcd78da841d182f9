using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jallatro;
using Jallatro.Utils;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Data.Transactions;

public class BuildingResearchInfoDialog : BaseDialog
{
	public Image buildingIconImage;
	public Text buildingNameText;
	public Text buildingLevelText;

	public BuildingResearchPanel buildingResearchPanel;

	public GameObject resourcePanel;
	public Image resourceIcon;
	public Text resourceCountText;

	public Text investMessageText;
	public LayoutGroup investButtonLayout;
	public GameObject investButtonPrefab;

	public BuildingItemModel buildingModel { get; private set; }
	public ResearchBonusConfig bonusConfig { get; private set; }

	public List<SingleResourceButton> investButtons { get; private set; }

	protected override void Awake()
	{
		base.Awake();

		if (buildingResearchPanel != null && buildingResearchPanel.progressBar != null)
		{
			buildingResearchPanel.progressBar.OnTweenListeners += OnProgressBarTween;
		}
	}

	public void OnInvestButtonClick(SingleResourceButton button)
	{
		if (button != null)
		{
			if (button.resourceAmount > 0)
			{
				AnalyticsHelper.TrackEconomyEventStart(
					"Building Research Invest",
					"Building Research Dialog",
					string.Empty,
					new Dictionary<string, object>() {
						{ "buildingName", BuildingItemUtil.StripItemLevel(buildingModel.name) },
						{ "buildingLevel", BuildingItemUtil.GetItemLevelFromName(buildingModel.name) },
						{ "bonusType", bonusConfig.bonusType },
						{ "bonusLevel", BuildingResearchHelper.instance.GetLevel(buildingModel.name, bonusConfig.bonusType) + 1 }
					},
					string.Empty
				);

				Dictionary<string, int> cost = new Dictionary<string, int>() { { button.resourceType, button.resourceAmount } };
				PurchaseHelper.Purchase(cost,
					() => {
						OnPurchaseSuccess(button);
					}
				);
			}
			else
			{
				OnPurchaseSuccess(button);
			}
		}
	}

	private void OnPurchaseSuccess(SingleResourceButton button)
	{
		// Disable ALL investment buttons (we don't want users flailing out sending multiple transactions)
		DisableInvestButtons();

		// Animate
		if (button.resourceAmount > 0)
		{
			if (buildingResearchPanel != null && buildingResearchPanel.progressBar != null)
			{
				buildingResearchPanel.progressBar.tweenValue = buildingResearchPanel.progressBar.currentValue + button.resourceAmount;
			}
			RefreshResourcePanel();
		}

		// Invest locally so this change is persisted for when the user navigates away and comes back to this dialog
		BuildingResearchHelper.instance.Invest(buildingModel, bonusConfig.bonusType, button.resourceAmount);

		// If dealing with a free invest
		// Just refresh the entire dialog panel and the buttons
		if (button.resourceAmount == 0)
		{
			if (buildingResearchPanel != null)
			{
				buildingResearchPanel.Populate(buildingModel, bonusConfig);
			}
			RefreshInvestButtons();
		}

		// Send transaction
		Dictionary<string, object> data = new Dictionary<string, object>() {
			{ "bonusType", bonusConfig.bonusType }, { "amount", button.resourceAmount }
		};
		ItemTransaction itemTransaction = new ItemTransaction("InvestBuildingResearch", buildingModel, data, null);
		itemTransaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
		MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(itemTransaction);

		// If the user backs out of the dialog, we want the dialog logic above to refresh
		m_refreshDialogOnBack = true;
	}

	private void OnProgressBarTween(ProgressBarBehaviour progressBar)
	{
		// We'll receive this callback once when the tween begins
		// and once when it completes (resets to tween value min)
		if (progressBar.tweenValue == float.MinValue)
		{
			// Case: complete -- no longer return to zero when the tween is completed
			if (progressBar.currentValue == progressBar.maxValue)
			{
				if (buildingResearchPanel != null)
				{
					buildingResearchPanel.Populate(buildingModel, bonusConfig);
				}
			}

			// Case: I'm leaving this outside of the above if statement
			// because environments where investment AND resource types can be free
			// or the player could have so much (super stacked)... we might not even
			// get such to trigger this condition but still refresh the invest buttons
			RefreshInvestButtons();
		}
	}

	private void RefreshResourcePanel()
	{
		// Only show the panel for resource types that aren't premium, shards or stored in buildings
		if (bonusConfig != null && resourcePanel != null)
		{
			if (
				bonusConfig.resourceType != "Premium"
				&& bonusConfig.resourceType != "Shards"
				&& ResourceHelper.instance.IsResourceTypeStoredInBuildings(bonusConfig.resourceType) == false
			)
			{
				if (resourceIcon != null)
				{
					resourceIcon.sprite = SpriteHelper.instance.GetResourceIconSprite(bonusConfig.resourceType);
				}

				if (resourceCountText != null)
				{
					resourceCountText.text = ResourceHelper.instance.GetAmount(bonusConfig.resourceType).ToString();
				}

				resourcePanel.gameObject.SetActive(true);
			}
			else
			{
				resourcePanel.gameObject.SetActive(false);
			}
		}
	}

	private void RefreshInvestButtons()
	{
		if (investButtonLayout != null)
		{
			GameObjectUtil.DestroyChildren(investButtonLayout.gameObject);
			investButtons = new List<SingleResourceButton>();

			if (buildingModel != null && bonusConfig != null)
			{
				int level = BuildingResearchHelper.instance.GetLevel(buildingModel.name, bonusConfig.bonusType);
				int maxLevel = BuildingResearchHelper.instance.GetMaxBonusLevel(buildingModel.name, bonusConfig.bonusType);

				if (level < maxLevel)
				{
					// For the given bonus type, determines the max level for the given building as well
					// (This controls the requirement to return to the building to level the building
					// to continue leveling the bonus type)
					int buildingItemLevel = BuildingItemUtil.GetItemLevelFromName(buildingModel.name);
					if (level < buildingItemLevel)
					{
						if (investButtonPrefab != null)
						{
							ResearchBonusLevelConfig nextBonusLevelConfig = BuildingResearchHelper.instance.GetBonusLevelConfig(buildingModel.name, bonusConfig.bonusType, level + 1);
							if (nextBonusLevelConfig != null)
							{
								// We need to account for finishing the research
								// in a way where we can't over-invest - we need to check
								// prior amounts to determine what the remaining is for us
								int totalAmount = nextBonusLevelConfig.resourceAmount;
								int investment = BuildingResearchHelper.instance.GetInvestment(buildingModel.name, bonusConfig.bonusType);
								int remainingAmount = totalAmount - investment;
								if (remainingAmount > 0)
								{
									BuildingResearchConfig config = BuildingResearchHelper.instance.GetConfig();
									if (config.investAmounts != null)
									{
										foreach (int amount in config.investAmounts)
										{
											int modAmount = Mathf.Min(amount, remainingAmount);
											GameObject instance = UIUtil.AddChild(investButtonLayout.gameObject, investButtonPrefab);
											SingleResourceButton singleResourceButton = GameObjectUtil.GetComponent<SingleResourceButton>(instance);
											if (singleResourceButton != null)
											{
												singleResourceButton.Populate(null, bonusConfig.resourceType, modAmount, OnInvestButtonClick);

												investButtons.Add(singleResourceButton);
											}

											// If we've crossed over into the last button with the modified amount,
											// exit the for loop now we've got all our buttons
											if (modAmount != amount || modAmount == remainingAmount)
											{
												break;
											}
										}
									}
								}
								else
								{
									GameObject instance = UIUtil.AddChild(investButtonLayout.gameObject, investButtonPrefab);
									SingleResourceButton singleResourceButton = GameObjectUtil.GetComponent<SingleResourceButton>(instance);
									if (singleResourceButton != null)
									{
										// Free invest buttons have no resource type
										singleResourceButton.Populate("Free", null, 0, OnInvestButtonClick);
									}
								}
							}
						}

						if (investMessageText != null)
						{
							investMessageText.gameObject.SetActive(false);
						}
					}
					else if (investMessageText != null)
					{
						// Level up the building to continue leveling this bonus for this building
						investMessageText.text = LocalizationHelper.Instance.GetText(
							"BuildingResearchInfoDialog_Message_BuildingLimit",
							new Dictionary<string, string> {
								{ "buildingName", LocalizationHelper.Instance.GetItemName(buildingModel.name) }
							}
						);
						investMessageText.gameObject.SetActive(true);
					}
				}
				else if (investMessageText != null)
				{
					// Max level already!
					investMessageText.text = LocalizationHelper.Instance.GetText("BuildingResearchInfoDialog_Message_MaxLimit");
					investMessageText.gameObject.SetActive(true);
				}
			}
		}
	}

	private void DisableInvestButtons()
	{
		if (investButtons != null)
		{
			foreach (SingleResourceButton instance in investButtons)
			{
				Button button = GameObjectUtil.GetComponent<Button>(instance.gameObject);
				if (button != null)
				{
					button.interactable = false;
				}
			}
		}
	}

	public void Populate(BuildingItemModel buildingModel, ResearchBonusConfig bonusConfig)
	{
		this.buildingModel = buildingModel;
		this.bonusConfig = bonusConfig;

		if (buildingModel != null && bonusConfig != null) {
			if (buildingIconImage != null)
			{
				buildingIconImage.sprite = SpriteHelper.instance.GetItemIcon(buildingModel);
			}

			if (buildingNameText != null)
			{
				buildingNameText.text = LocalizationHelper.Instance.GetItemName(buildingModel.name);
			}

			if (buildingLevelText != null)
			{
				int buildingLevel = BuildingItemUtil.GetItemLevelFromName(buildingModel.name);
				buildingLevelText.text = LocalizationHelper.Instance.GetText(
					"Level",
					new Dictionary<string, string>
					{
						{ "level", buildingLevel.ToString() }
					}
				);
			}

			if (buildingResearchPanel != null)
			{
				buildingResearchPanel.Populate(buildingModel, bonusConfig);
			}
		}

		RefreshResourcePanel();
		RefreshInvestButtons();
	}
}
