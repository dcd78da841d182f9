using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;

public class ShopGridItem : MonoBehaviour
{
	// Inspector fields
	// Use the following objects in the inspector for different effects
	
	/// the icon of the shop item
	public Image iconImage;

	/// the name / title of the shop item
	public Text nameText;

	/// the description / subtitle of the shop item
	public Text descriptionText;

	/// the limit to the shop item being purchased
	public Text limitText;

	/// the timespan before a sale ends limiting more purchases
	public Text timeLeftText;

	/// an alternate timespan before the IAP expires
	public Text altTimeLeft;
	
	/// the container which is made visible when the shop item is locked
	public GameObject lockedContainer;
	
	/// the description / subtitle of the reason why the shop item is locked
	public Text lockedDescriptionText;
	
	/// the layout grid where we will put the resource cost for this shop item
	public VerticalLayoutGroup resourceCostGrid;
	
	/// the prefab that has a Image and a Text component to show inside the cost grid. (adds one for each resource cost)
	public GameObject resourceCostGridItemPrefab;
	
	/// where to put the background image to make this shop item look special
	public GameObject highlightBackground;

	/// which gradient to use on the highlight background
	public TextGradient highlightGradient;

	/// prevent the shimmer from being applied because oftentimes the shop can populate invisible grid items
	public bool preventShimmer;

	/// prevent the yellow dot from being applied because we still want the shimmer for some buttons, but some can produce an infinite notification dot loop
	public bool preventYellowDot;
	
	// Private fields
	
	// Our shop item config containing DB values
	private ShopItemConfig m_shopItemConfig;

	// Click listener added while the item is locked behind a level limit
	private UnityAction m_levelLimitListener;

	/// Called by client objects to populate the shop item with the shop item data model from the DB
	public void Populate(ShopItemConfig shopItemConfig)
	{
		m_shopItemConfig = shopItemConfig;
		
		// Refresh which calls each component populate method
		Refresh();
	}
	
	/// Refreshes all of the UI components
	private void Refresh()
	{
		if(m_shopItemConfig != null)
		{
			// Reset the UI to defaults
			SetIconImage (null);
			SetNameText (null);
			SetDescriptionText (null);
			SetLimitText (null);
			SetTimeLeftText (null);
			SetLockedContainerText (null);
			SetResourceCostGrid(false);
			SetHighlightBackground (m_shopItemConfig.highlightStyle == 1);

			if(m_levelLimitListener != null)
			{
				Button limitButton = gameObject.GetComponentInChildren<Button>();
				if(limitButton != null)
				{
					limitButton.onClick.RemoveListener(m_levelLimitListener);
				}
				m_levelLimitListener = null;
			}

			bool showYellowNotification = false;
			bool showOrangeNotification = false;

			switch(m_shopItemConfig.action)
			{
				case ShopItemAction.BuyBuildingItem:
				{
					RefreshForBuyBuildingItem();
					break;
				}
				case ShopItemAction.ClaimItemPack:
				{
					RefreshForClaimItemPack();

					if(PrerequisiteHelper.instance.HasPrerequisite(m_shopItemConfig.prereqs, "genericTimer"))
					{
						int genericTimerTimeLeft = PrerequisiteHelper.instance.GetGenericTimerPrerequisiteTimeLeft(m_shopItemConfig.prereqs);
						showYellowNotification = (genericTimerTimeLeft <= 0);
					}
					break;
				}
				case ShopItemAction.BuyItemPack:
				{
					RefreshForBuyItemPack();

					if(ShopHelper.instance.IsHeroShardPackWeCanAfford(m_shopItemConfig))
					{
						showYellowNotification = true;
					}
					break;
				}
				case ShopItemAction.BuyResources:
				{
					RefreshForBuyResources();
					break;
				}
				case ShopItemAction.BuyIAP:
				{
					RefreshForBuyIAP();

					string iapBundleName = m_shopItemConfig.GetIAPBundleName();
					if(IAPManager.instance.IsSuggestedIAPBundle(iapBundleName))
					{
						showOrangeNotification = true;
					}
					break;
				}
				case ShopItemAction.OpenGachaBox:
				{
					RefreshForOpenGachaBox();

					string gachaBoxName = m_shopItemConfig.GetGachaBoxName();
					if(GachaBoxManager.instance.IsGachaBoxUnseen(gachaBoxName))
					{
						showOrangeNotification = true;
					}
					break;
				}
			}

			if(preventYellowDot)
			{
				showOrangeNotification = false;
			}

			UIUtil.SetNotificationDotVisibility(gameObject, showYellowNotification);
			UIUtil.SetNotificationDotVisibility(gameObject, showOrangeNotification, Color.yellow, true);
		}
	}

	/// Refresh all view components for our ShopItemAction.BuyBuildingItem type
	private void RefreshForBuyBuildingItem()
	{
		string buildingName = m_shopItemConfig.GetItemName();
		if(!string.IsNullOrEmpty(buildingName))
		{
			// Populate the UI with our model object data from the DB
			SetIconImage(SpriteHelper.instance.GetItemIcon(buildingName));
			SetNameText(LocalizationHelper.Instance.GetItemName(buildingName));
			SetDescriptionText(LocalizationHelper.Instance.GetItemText(buildingName, "ItemDescriptionMarket_"));
			
			int numberOwned = BuildingLimitHelper.instance.GetNumberOwned(buildingName);
			int maxCount = BuildingLimitHelper.instance.GetCurrentLimit(buildingName);
			int absoluteMaxCount = BuildingLimitHelper.instance.GetMaxLimit(buildingName);


			bool hasReachedCurrentLimit = BuildingLimitHelper.instance.HasReachedCurrentLimit(buildingName);
			bool isMaxLevel = (absoluteMaxCount == maxCount);

			if(!hasReachedCurrentLimit)
			{
				// Show the limits and the cost while more can be purchased
				SetLimitText(numberOwned + "/" + maxCount);
				SetResourceCostGrid(true);
			}
			else if(isMaxLevel)
			{
				// Shows the message instead and we will want to prevent purchase for this item...
				SetDescriptionText(LocalizationHelper.Instance.GetText("MessageMaxLevelLimitReached", null));

				// We want to make sure this button is not pressed if we're already at the absolute limit
				SetInteractable(false);
			}
			else
			{
				// Show the needed level to expand the limit by
				int nextLevel = BuildingLimitHelper.instance.GetLevelForLimitChange(buildingName);
				SetLockedContainerText(LocalizationHelper.Instance.GetText("MessageLevelLimitReached", new Dictionary<string, string>{{"level", nextLevel.ToString()}}));

				// Clicking shows the keep so the player can see how to expand the limit
				Button button = gameObject.GetComponentInChildren<Button>();
				m_levelLimitListener = () => {

					// Only one instance allowed in existence
					BuildingInfoDialog dialog = DialogManager.instance.StackDialog<BuildingInfoDialog>();
					if(dialog)
					{
						// Populate with the keep item model.  This isn't an upgrade Dialog...  so we won't populate it with a specific building like in SelectBuildingDialog
						GameObject item = GameHelper.GetKeep();
						dialog.Populate(item, true);
					}
				};
				button.onClick.AddListener(m_levelLimitListener);
			}
		}
	}

	/// Refresh all view components for our ShopItemAction.ClaimItemPack type
	private void RefreshForClaimItemPack()
	{
		string itemPackName = m_shopItemConfig.GetItemPackName();
		if(!string.IsNullOrEmpty(itemPackName))
		{
			// Populate the UI with our model object data from the DB
			SetIconImage(SpriteHelper.instance.GetItemIcon(itemPackName));
			SetNameText(LocalizationHelper.Instance.GetItemName(itemPackName));
			SetDescriptionText(LocalizationHelper.Instance.GetItemText(itemPackName, "ItemDescriptionMarket_"));
		}

		if(!IsInvoking("RefreshClaimTimeLeft"))
		{
			InvokeRepeating("RefreshClaimTimeLeft", 0, 1.0f);
		}
	}

	/// Refresh all view components for our ShopItemAction.BuyItemPack type
	private void RefreshForBuyItemPack()
	{
		string itemPackName = m_shopItemConfig.GetItemPackName();
		if(!string.IsNullOrEmpty(itemPackName))
		{
			// Populate the UI with our model object data from the DB
			SetIconImage(SpriteHelper.instance.GetItemIcon(itemPackName));
			SetNameText(LocalizationHelper.Instance.GetItemName(itemPackName));
			SetDescriptionText(LocalizationHelper.Instance.GetItemText(itemPackName, "ItemDescriptionMarket_"));
		}

		SetResourceCostGrid(true);
	}

	private void RefreshForBuyResources()
	{
		if(!string.IsNullOrEmpty(m_shopItemConfig.name))
		{
			// Populate the UI with our model object data from the DB
			SetIconImage(SpriteHelper.instance.GetItemIcon(m_shopItemConfig.name));
			SetNameText(LocalizationHelper.Instance.GetItemName(m_shopItemConfig.name));
			SetDescriptionText(LocalizationHelper.Instance.GetItemText(m_shopItemConfig.name, "ItemDescriptionMarket_"));
		}

		SetResourceCostGrid(true);
	}

	private void RefreshForBuyIAP()
	{
		string iapBundleName = m_shopItemConfig.GetIAPBundleName();
		IAPEntry iapEntry = IAPManager.instance.GetIAPEntryByName(iapBundleName);
		if(iapEntry != null)
		{
			// Populate the UI with our model object data from the DB
			SetIconImage(SpriteHelper.instance.GetItemIcon(iapEntry.name));
			SetNameText(LocalizationHelper.Instance.GetItemName(iapEntry.name));
			SetDescriptionText(LocalizationHelper.Instance.GetPrefixedText(iapEntry.name, "ItemDescriptionMarket_"));

			// Populate the IAP cost with the IAP configuration data
			string priceText = (iapEntry.needsProductData) ? null : CurrencyUtil.FormatPrice(iapEntry.currencyCode, iapEntry.price);
			SetTimeLeftText(priceText);

			// We don't want to allow purchases without product data since that doesn't work in the IAP backend
			SetInteractable(!iapEntry.needsProductData);

			// Handle showing timers for IAPs which only last a certain amount of time
			if(!IsInvoking("RefreshActivatedIAPTimeLeft"))
			{
				InvokeRepeating("RefreshActivatedIAPTimeLeft", 0, 1.0f);
			}
		}
	}

	private void RefreshForOpenGachaBox()
	{
		string gachaBoxName = m_shopItemConfig.GetGachaBoxName();
		if(!string.IsNullOrEmpty(gachaBoxName))
		{
			// Populate the UI with our model object data from the DB
			SetIconImage(SpriteHelper.instance.GetItemIcon(gachaBoxName));
			SetNameText(LocalizationHelper.Instance.GetItemName(gachaBoxName));
			SetDescriptionText(LocalizationHelper.Instance.GetPrefixedText(gachaBoxName, "ItemDescriptionMarket_"));
		}

		if(!IsInvoking("RefreshGachaBoxTimeLeft"))
		{
			InvokeRepeating("RefreshGachaBoxTimeLeft", 0, 1.0f);
		}
	}

	private void RefreshClaimTimeLeft()
	{
		if(PrerequisiteHelper.instance.HasPrerequisite(m_shopItemConfig.prereqs, "genericTimer"))
		{
			int genericTimerTimeLeft = PrerequisiteHelper.instance.GetGenericTimerPrerequisiteTimeLeft(m_shopItemConfig.prereqs);
			if(genericTimerTimeLeft <= 0)
			{
				SetTimeLeftText(LocalizationHelper.Instance.GetText("Free", null));
				SetInteractable(true);
			}
			else
			{
				string formattedTime = TimeUtil.FormatTimeRemaining(genericTimerTimeLeft, 2, true);
				SetTimeLeftText(LocalizationHelper.Instance.GetText("TimeLeft", new Dictionary<string, string>{{"timeLeft", formattedTime}}));
				SetInteractable(false);
			}
		}
		else
		{
			// No timer, so clear it
			SetTimeLeftText(null);
		}
	}

	private void RefreshGachaBoxTimeLeft()
	{
		// Boxes may have an end date, so prerequisite honored
		if(PrerequisiteHelper.instance.HasPrerequisite(m_shopItemConfig.prereqs, "end"))
		{
			int endTimeLeft = PrerequisiteHelper.instance.GetEndPrerequisiteTimeLeft(m_shopItemConfig.prereqs);
			if(endTimeLeft <= 0)
			{
				SetTimeLeftText(null);
				SetInteractable(false);
			}
			else
			{
				string formattedTime = TimeUtil.FormatTimeRemaining(endTimeLeft, 2, false);
				SetTimeLeftText(LocalizationHelper.Instance.GetText("ExtendedTimeLeft", new Dictionary<string, string>{{"timeLeft", formattedTime}}));
				SetInteractable(true);
			}
		}
		else
		{
			// No timer, so clear it
			SetTimeLeftText(null);
		}
	}

	private void RefreshActivatedIAPTimeLeft()
	{
		IAPConfig iapConfig = IAPManager.instance.GetIAPConfigByName(m_shopItemConfig.GetIAPBundleName());
		if(iapConfig != null && iapConfig.ExpirationTimeInSeconds > 0)
		{
			// Remove the item if it's been there longer than expected since activation, in case we failed to do so when we were due to
			int activationTime = IAPHelper.instance.GetBundleActivationTime(iapConfig);
			int timeElapsedSinceEvent = TimeHelper.instance.GetTimeElapsedSinceEvent(activationTime);
			int timeLeft = iapConfig.ExpirationTimeInSeconds - timeElapsedSinceEvent;

			if(timeLeft <= 0)
			{
				SetAltTimeLeftText(null);
				Destroy(gameObject);
			}
			else
			{
				string formattedTime = TimeUtil.FormatTimeRemaining(timeLeft, 1, true);
				SetAltTimeLeftText(LocalizationHelper.Instance.GetText("PurchaseTimeLeft", new Dictionary<string, string>{{"timeLeft", formattedTime}}));
				SetInteractable(true);
			}
		}
	}
	
	/// Button click - use config properties to handle this
	public void OnButtonClick()
	{
		bool doNotRefreshButton = false;

		if(m_shopItemConfig != null)
		{
			// Shop item action should drive the click action
			switch(m_shopItemConfig.action)
			{
				case ShopItemAction.BuyBuildingItem:
				{
					ShopHelper.instance.BuyBuildingItem(m_shopItemConfig);
					break;
				}
				case ShopItemAction.ClaimItemPack:
				{
					ShopHelper.instance.ClaimItemPack(m_shopItemConfig);
					break;
				}
				case ShopItemAction.BuyItemPack:
				{
					bool safelyShowConfirm = true;

					if(MonoBehaviourSingleton<FTUEManager>.instance != null && MonoBehaviourSingleton<FTUEManager>.instance.IsAnyFTUEActive())
					{
						safelyShowConfirm = false;
					}
					if(m_shopItemConfig.resourceCosts.Count > 1)
					{
						// We only support one resource for now
						Debug.Log("Confirm isn't smart enough to handle multiple resources");
						safelyShowConfirm = false;
					}

					if(safelyShowConfirm)
					{
						// Prompt confirm dialog to proceed.  I have to do this manually because a confirm popping up mid-FTUE can break FTUE
						ShopPurchaseConfirmDialog confirm = DialogManager.instance.StackDialog<ShopPurchaseConfirmDialog>();
						if(confirm)
						{
							confirm.Populate(m_shopItemConfig);
						}
					}
					else
					{
						// Purchase straight away
						ShopHelper.instance.BuyItemPack(m_shopItemConfig);
					}
					break;
				}
				case ShopItemAction.BuyResources:
				{
					ShopHelper.instance.BuyResources(m_shopItemConfig);
					break;
				}
				case ShopItemAction.BuyIAP:
				{
					ShopHelper.instance.BuyIAP(m_shopItemConfig);
					doNotRefreshButton = true;
					break;
				}
				case ShopItemAction.OpenGachaBox:
				{
					ShopHelper.instance.OpenGachaBox(m_shopItemConfig);
					break;
				}
			}

			// Refresh happens for all of them by default unless overridden with doNotRefreshButton = true
			if(!doNotRefreshButton)
			{
				Refresh();
			}
		}

		PlayMakerUtil.SendGlobalEvent("SHOP_ITEM_BUTTON_CLICK", null);
	}
	
	private void SetIconImage(Sprite value)
	{
		if(iconImage != null)
		{
			bool isPopulated = value != null;
			iconImage.sprite = isPopulated ? value : null;
			iconImage.gameObject.SetActive(isPopulated);
		}
	}

	private void SetNameText(string value)
	{
		if(nameText != null)
		{
			bool isPopulated = !string.IsNullOrEmpty(value);
			nameText.text = isPopulated ? value : string.Empty;
			nameText.gameObject.SetActive(isPopulated);
		}
	}

	private void SetDescriptionText(string value)
	{
		if(descriptionText != null)
		{
			bool isPopulated = !string.IsNullOrEmpty(value);
			descriptionText.text = isPopulated ? value : string.Empty;
			descriptionText.gameObject.SetActive(isPopulated);
		}
	}

	private void SetLimitText(string value)
	{
		if(limitText != null)
		{
			bool isPopulated = !string.IsNullOrEmpty(value);
			limitText.text = isPopulated ? value : string.Empty;
			limitText.gameObject.SetActive(isPopulated);
		}
	}

	private void SetTimeLeftText(string value)
	{
		if(timeLeftText != null)
		{
			bool isPopulated = !string.IsNullOrEmpty(value);
			timeLeftText.text = isPopulated ? value : string.Empty;
			timeLeftText.gameObject.SetActive(isPopulated);
		}
	}

	private void SetAltTimeLeftText(string value)
	{
		if(altTimeLeft != null)
		{
			bool isPopulated = !string.IsNullOrEmpty(value);
			altTimeLeft.text = isPopulated ? value : string.Empty;
			altTimeLeft.gameObject.SetActive(isPopulated);
		}
	}

	private void SetLockedContainerText(string value)
	{
		if(lockedContainer != null && lockedDescriptionText != null)
		{
			bool isPopulated = !string.IsNullOrEmpty(value);
			lockedDescriptionText.text = isPopulated ? value : string.Empty;
			lockedContainer.SetActive(isPopulated);
		}
	}

	private void SetHighlightBackground(bool value)
	{
		// This core shimmer will kinda shimmy on top of our other adornments
		if(value && !preventShimmer)
		{
			ButtonShimmer shimmer = GameObjectUtil.GetOrCreateComponent<ButtonShimmer>(gameObject);
			shimmer.shimmerLength = 2;
			shimmer.shimmerInterval = 4f;
			shimmer.shimmerTweenTime = 0.7f;
			if(shimmer.shimmerContainer != null)
			{
				shimmer.shimmerContainer.localScale = new Vector3(3f, 3f, shimmer.shimmerContainer.localScale.z);
			}
		}
	}

	private void SetResourceCostGrid(bool value)
	{
		if(resourceCostGrid != null && resourceCostGridItemPrefab != null)
		{
			if(value)
			{
				// Make it visible since it will be populated with resource costs
				resourceCostGrid.gameObject.SetActive(true);

				Dictionary<string, int> resourceCosts = m_shopItemConfig.resourceCosts;
				if(resourceCosts != null && resourceCosts.Count > 0)
				{
					GameObjectUtil.DestroyChildren(resourceCostGrid.gameObject);

					foreach(string resourceName in resourceCosts.Keys)
					{
						GameObject resourceCostGridItem = UIUtil.AddChild(resourceCostGrid.gameObject, resourceCostGridItemPrefab);

						IconAndLabelBehaviour resourceImageAndText = resourceCostGridItem.GetComponent<IconAndLabelBehaviour>();
						if(resourceImageAndText != null)
						{
							resourceImageAndText.iconSprite = SpriteHelper.instance.GetResourceIconSprite(resourceName);
							resourceImageAndText.labelText = StringUtil.AbbreviateNumber(resourceCosts[resourceName], 2, true);
						}
					}
				}
			}
			else
			{
				// Make it hidden since there's no reason to show resource costs
				resourceCostGrid.gameObject.SetActive(false);
			}
		}
	}

	private void SetInteractable(bool value)
	{
		Button button = gameObject.GetComponentInChildren<Button>();
		if(button != null)
		{
			button.interactable = value;
		}
	}
}
