/*
 * Runs the screen for a single recipe. Populate stores the building and recipe and fills the fixed
 * labels. A once-per-second Update then reads the crafting state to relabel and restyle the one
 * action button, and OnClick sends each press to start, speed up or claim. Starting queues a
 * StartCrafting transaction, writes the start time and recipe onto the shared building model, and
 * pays the input resources. Speeding up asks for confirmation, buys with premium currency and then
 * claims. Claiming checks storage space, queues a ClaimCraftedGoods transaction, opens the reveal
 * dialog and clears the model's crafting fields; the transaction callback later fills that dialog
 * with the returned loot.
 */
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BuildingCraftingInfoDialog : BaseDialog
{
	public BuildingItemModel buildingModel { get; private set; }

	public CraftingRecipeConfig recipeConfig { get; private set; }

	/// <summary>
	/// Builds an id from the model's current fields to tie analytics events to one craft run, e.g.
	/// objectId 7, start time 1000 and recipe "x" give "7-1000-x". Because it is read live, its
	/// value changes once a craft starts or is claimed.
	/// </summary>
	private string transactionId
	{
		get
		{
			return string.Concat(new object[]
			{
				this.buildingModel.objectId,
				"-",
				this.buildingModel.craftingStartTime,
				"-",
				this.buildingModel.craftingRecipe
			});
		}
	}

	/// <summary>
	/// Repopulates when a dialog stacked above closes with refresh requested; OnClick sets
	/// m_refreshDialogOnBack so the dialogs it opens trigger this.
	/// </summary>
	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);
		if (refreshDialog)
		{
			this.Populate(this.buildingModel, this.recipeConfig);
		}
	}

	/// <summary>
	/// realtimeSinceStartup ignores Time.timeScale, so the button state refreshes about once per
	/// real second even while game time is paused or scaled.
	/// </summary>
	private void Update()
	{
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		if (realtimeSinceStartup > this.m_lastUpdateTime + 1f)
		{
			this.m_lastUpdateTime = realtimeSinceStartup;
			this.Refresh();
		}
	}

	/// <summary>
	/// Checks three states in priority order: finished gives a Claim label and the finished sprite;
	/// crafting this recipe gives Speed Up; anything else, including a building busy with a
	/// different recipe, gives the craft label with the recipe period shown. The button stays
	/// interactable in every state.
	/// </summary>
	private void Refresh()
	{
		if (BuildingCraftingManager.IsRecipeFinished(this.buildingModel))
		{
			if (this.craftButtonLabel != null)
			{
				this.craftButtonLabel.text = LocalizationHelper.Instance.GetText("Claim", null);
			}
			if (this.recipePeriodLabel != null)
			{
				this.recipePeriodLabel.gameObject.SetActive(false);
			}
			this.SetCraftButtonInteractable(true);
			this.DisplayFinishedBackground();
			return;
		}
		if (BuildingCraftingManager.IsCrafting(this.buildingModel) && this.buildingModel.craftingRecipe == this.recipeConfig.name)
		{
			if (this.craftButtonLabel != null)
			{
				this.craftButtonLabel.text = LocalizationHelper.Instance.GetText("Crafting_SpeedUp", null);
			}
			if (this.recipePeriodLabel != null)
			{
				this.recipePeriodLabel.gameObject.SetActive(false);
			}
			this.SetCraftButtonInteractable(true);
			this.DisplayNormalBackground();
			return;
		}
		if (this.craftButtonLabel != null)
		{
			this.craftButtonLabel.text = LocalizationHelper.Instance.GetText("BuildingCraftingInfoDialog_CraftButton_Label", null);
		}
		this.SetCraftButtonInteractable(true);
		if (this.recipePeriodLabel != null)
		{
			this.recipePeriodLabel.gameObject.SetActive(true);
		}
		this.DisplayNormalBackground();
	}

	private void SetCraftButtonInteractable(bool display)
	{
		if (this.craftButton != null)
		{
			this.craftButton.interactable = display;
		}
	}

	/// <summary>
	/// Assigns the sprite only when it differs, so repeated once-per-second refreshes leave an
	/// already-set sprite alone.
	/// </summary>
	public void DisplayFinishedBackground()
	{
		if (this.craftButtonBackground != null && this.craftButtonBackground.sprite != this.finishedBackground)
		{
			this.craftButtonBackground.sprite = this.finishedBackground;
		}
	}

	public void DisplayNormalBackground()
	{
		if (this.craftButtonBackground != null && this.craftButtonBackground.sprite != this.normalBackground)
		{
			this.craftButtonBackground.sprite = this.normalBackground;
		}
	}

	/// <summary>
	/// Stores both references even when null, but fills the widgets only when both are present.
	/// </summary>
	public void Populate(BuildingItemModel buildingModel, CraftingRecipeConfig recipeConfig)
	{
		this.buildingModel = buildingModel;
		this.recipeConfig = recipeConfig;
		if (buildingModel != null && recipeConfig != null)
		{
			if (this.buildingIconImage)
			{
				this.buildingIconImage.sprite = SpriteHelper.instance.GetItemIcon(buildingModel);
			}
			if (this.buildingNameText)
			{
				this.buildingNameText.text = LocalizationHelper.Instance.GetItemName(buildingModel.name);
			}
			if (this.buildingLevelText)
			{
				int itemLevelFromName = BuildingItemUtil.GetItemLevelFromName(buildingModel.name);
				this.buildingLevelText.text = LocalizationHelper.Instance.GetText("Level", new Dictionary<string, string> { 
				{
					"level",
					itemLevelFromName.ToString()
				} });
			}
			if (this.buildingCraftingPanel)
			{
				this.buildingCraftingPanel.Populate(buildingModel, recipeConfig);
			}
			if (this.recipePeriodLabel != null)
			{
				// Shows the recipe's full period, not the time left.
				this.recipePeriodLabel.text = LocalizationHelper.Instance.GetText("Crafting_TotalRecipeTime", new Dictionary<string, string> { 
				{
					"time",
					TimeUtil.FormatTimeRemaining(recipeConfig.period, int.MinValue, true, false)
				} });
			}
		}
	}

	/// <summary>
	/// Computes the premium cost once, so the message and purchaseCost show the same "Premium"
	/// amount.
	/// </summary>
	private void DisplayPayToCompleteDialog()
	{
		Dictionary<string, int> completionCost = this.GetCompletionCost();
		string recipeName = LocalizationHelper.Instance.GetText("BuildingCraftingTitle_" + this.recipeConfig.name, null);
		string title = LocalizationHelper.Instance.GetText("Finish_SpeedUp_Recipe_Title", null);
		string message = LocalizationHelper.Instance.GetText("Finish_SpeedUp_Recipe_Message", new Dictionary<string, string>
		{
			{
				"amount",
				completionCost["Premium"].ToString()
			},
			{
				"recipeName",
				recipeName
			}
		});
		PurchaseConfirmDialog purchaseConfirmDialog = DialogManager.instance.StackDialog<PurchaseConfirmDialog>(true);
		purchaseConfirmDialog.purchaseCost = completionCost["Premium"];
		purchaseConfirmDialog.purchaseMessageString = message;
		purchaseConfirmDialog.SetTitleText(title);
		purchaseConfirmDialog.onAccept = new UnityAction(this.OnPayToCompleteAccept);
		purchaseConfirmDialog.onCancel = new UnityAction(this.OnPayToCompleteCancel);
	}

	/// <summary>
	/// Recomputes the cost at acceptance, so time that passed while the confirm dialog was open is
	/// reflected. The captured cost goes to PayToComplete on success, and failure routes to the
	/// empty cancel handler.
	/// </summary>
	private void OnPayToCompleteAccept()
	{
		Dictionary<string, int> cost = this.GetCompletionCost();
		AnalyticsHelper.TrackEconomyEventStart("Speed Up Crafting", "Speed Up Crafting Dialog", this.recipeConfig.name, null, this.transactionId);
		PurchaseHelper.Purchase(cost, delegate
		{
			this.PayToComplete(cost);
		}, delegate
		{
			this.OnPayToCompleteCancel();
		});
	}

	private void OnPayToCompleteCancel()
	{
	}

	protected void PayToComplete(Dictionary<string, int> cost)
	{
		this.ClaimCraftedGoods(true, cost["Premium"]);
	}

	/// <summary>
	/// Full storage does not block the claim: the confirm dialog lets the player go ahead anyway,
	/// while Cancel drops the claim and leaves the recipe finished. A null or empty reward skips
	/// the space check.
	/// </summary>
	public void ClaimCraftedGoods(bool payToComplete, int costToComplete = 0)
	{
		bool isStorageFull = false;
		Dictionary<string, int> resourcesReward = RewardHelper.instance.GetResourcesReward(this.recipeConfig.output);
		if (resourcesReward != null && resourcesReward.Count > 0)
		{
			isStorageFull = !ResourceHelper.instance.HasSpaceAvailable(resourcesReward);
		}
		if (isStorageFull)
		{
			DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("ResourcesNotEnoughSpaceAvailable", "ConfirmTitle_", null), LocalizationHelper.Instance.GetPrefixedText("ResourcesNotEnoughSpaceAvailable", "ConfirmMessage_", null), delegate
			{
				this.ClaimCraftedGoodsTransaction(payToComplete, costToComplete);
			}, null, null, null, "Accept", "Cancel");
		}
		else
		{
			this.ClaimCraftedGoodsTransaction(payToComplete, costToComplete);
		}
	}

	/// <summary>
	/// The order matters here. The transaction is queued and the reveal dialog registers
	/// transactionId before the model's recipe and start time are cleared, so tracking still
	/// carries this run's id.
	/// </summary>
	private void ClaimCraftedGoodsTransaction(bool payToComplete, int costToComplete = 0)
	{
		Dictionary<string, object> metadata = new Dictionary<string, object>
		{
			{
				"payToComplete",
				payToComplete
			},
			{
				"costToComplete",
				costToComplete
			}
		};
		ItemTransaction transaction = new ItemTransaction("ClaimCraftedGoods", this.buildingModel, metadata, new Transaction.TransactionResultDelegate(this.OnClaimCraftedGoods))
		{
			metadataValidationType = Transaction.MetadataValidationType.AfterSuccess
		};
		TransactionManager.instance.AddTransaction(transaction);
		this.DisplayRevealDialog();
		this.buildingModel.craftingRecipe = null;
		this.buildingModel.craftingStartTime = 0;
		string buildingType = BuildingItemUtil.StripItemLevel(this.buildingModel.name);
		// For a level-stripped name "forge" this produces the trigger key "ClaimedForgeCraft".
		string triggerKey = "Claimed" + StringUtil.FirstLetterToUpper(buildingType) + "Craft";
		ObjectiveHelper.instance.IncrementTriggerObjectives(triggerKey, 1);
	}

	/// <summary>
	/// Tests the states in this order: finished, then crafting, then affordable. Whichever branch
	/// runs, Refresh and the panel progress update at the end.
	/// </summary>
	public void OnClick()
	{
		this.m_refreshDialogOnBack = true;
		if (BuildingCraftingManager.IsRecipeFinished(this.buildingModel))
		{
			this.ClaimCraftedGoods(false, 0);
		}
		else if (BuildingCraftingManager.IsCrafting(this.buildingModel))
		{
			if (this.buildingModel.craftingRecipe == this.recipeConfig.name)
			{
				this.DisplayPayToCompleteDialog();
			}
		}
		else if (ResourceHelper.instance.HasAmounts(RewardHelper.instance.GetResourcesReward(this.recipeConfig.input)))
		{
			// Updates the model locally right away instead of through a callback; the transaction
			// is given none.
			Dictionary<string, object> metadata = new Dictionary<string, object>
			{
				{
					"recipeName",
					this.recipeConfig.name
				}
			};
			Transaction transaction = new ItemTransaction("StartCrafting", this.buildingModel, metadata, null)
			{
				metadataValidationType = Transaction.MetadataValidationType.AfterSuccess
			};
			TransactionManager.instance.AddTransaction(transaction);
			// Server time is used so that GetTimeRemainingUntilCompletion measures against the
			// same clock. The start time and recipe must be set before transactionId is read for
			// analytics below.
			this.buildingModel.craftingStartTime = TimeHelper.instance.serverTime;
			this.buildingModel.craftingRecipe = this.recipeConfig.name;
			string buildingType = BuildingItemUtil.StripItemLevel(this.buildingModel.name);
			AnalyticsHelper.TrackEconomyEventStart("Crafting", buildingType, this.recipeConfig.name, null, this.transactionId);
			// Deducts the input resources; the success callback is empty.
			PurchaseHelper.Purchase(RewardHelper.instance.GetResourcesReward(this.recipeConfig.input), delegate
			{
			}, null);
			this.Populate(this.buildingModel, this.recipeConfig);
		}
		else
		{
			DialogHelper.DisplayAlert("Crafting_NotEnoughResources");
		}
		this.Refresh();
		this.buildingCraftingPanel.RefreshProgress();
	}

	private int GetTimeRemainingUntilCompletion()
	{
		// The craft ends at start time plus period, e.g. start 1000 and period 600 count down to
		// 1600.
		return TimeHelper.instance.GetTimeRemainingUntilEvent(this.buildingModel.craftingStartTime + this.recipeConfig.period);
	}

	/// <summary>
	/// Maps the seconds left onto a premium price through the "finishCrafting" time-cost config and
	/// returns it under the "Premium" key that callers read.
	/// </summary>
	private Dictionary<string, int> GetCompletionCost()
	{
		int timeRemainingUntilCompletion = this.GetTimeRemainingUntilCompletion();
		TimeCostInterpolationConfig timeCostConfig = InterpolationHelper.instance.GetTimeCostConfig("finishCrafting");
		int interpolatedCost = InterpolationHelper.instance.GetInterpolatedCost(timeRemainingUntilCompletion, timeCostConfig);
		return new Dictionary<string, int> { 
		{
			"Premium",
			interpolatedCost
		} };
	}

	protected void DisplayRevealDialog()
	{
		// The reveal dialog is stacked before the loot is known, and OnClaimCraftedGoods fills it
		// later. It is then shifted 1000 units along negative z.
		this.m_revealFlowStartDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);
		this.m_revealFlowStartDialog.combineResources = true;
		this.m_revealFlowStartDialog.RegisterTracking("Collect Crafted Goods", "Crafting", this.transactionId);
		this.m_revealFlowStartDialog.revealLocKey = "LootRevealCraftedGoods";
		this.m_revealFlowStartDialog.RefreshDialogOnBack(true);
		RectTransform rectTransform = this.m_revealFlowStartDialog.transform as RectTransform;
		rectTransform.localPosition += new Vector3(0f, 0f, -1000f);
	}

	/// <summary>
	/// Treats result.data as a dictionary. Entries that are not dictionaries or fail conversion are
	/// skipped, loot is applied only when the list is non-empty, and the HUD refreshes whenever a
	/// "loots" key exists. The reveal dialog is populated even with an empty list.
	/// </summary>
	private void OnClaimCraftedGoods(TransactionResult result)
	{
		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		List<LootModel> loots = new List<LootModel>();
		if (data.ContainsKey("loots"))
		{
			List<object> lootObjects = data["loots"] as List<object>;
			if (lootObjects != null && lootObjects.Count > 0)
			{
				foreach (object lootObject in lootObjects)
				{
					Dictionary<string, object> lootData = lootObject as Dictionary<string, object>;
					if (lootData != null)
					{
						LootModel lootModel = LootUtil.ConvertLoot(lootData);
						if (lootModel != null)
						{
							loots.Add(lootModel);
						}
					}
				}
				LootHelper.instance.ApplyLoots(loots, true);
			}
			HUDManager.instance.RefreshResources(true);
		}
		if (this.m_revealFlowStartDialog != null)
		{
			this.m_revealFlowStartDialog.RefreshDialogOnBack(true);
			this.m_revealFlowStartDialog.Populate(loots);
		}
	}

	public Image buildingIconImage;

	public Text buildingNameText;

	public Text buildingLevelText;

	public BuildingCraftingPanel buildingCraftingPanel;

	public Text craftButtonLabel;

	public Button craftButton;

	public Image craftButtonBackground;

	public Text recipePeriodLabel;

	public Sprite normalBackground;

	public Sprite finishedBackground;

	/// <summary>
	/// Keeps the reveal dialog between the claim and the transaction callback that fills it.
	/// </summary>
	private RevealFlowStartDialog m_revealFlowStartDialog;

	/// <summary>
	/// Real time of the last Refresh, used by the one-second throttle in Update.
	/// </summary>
	private float m_lastUpdateTime;
}
