/*
 * Serves the game's shop from one shared instance. It loads the shop item list once from the game
 * config under "config"/"shop_items" and filters it by category and by each item's availability
 * rules. It also answers questions such as whether a free pack, an affordable shard pack or an
 * unseen gacha box exists. Buy and claim methods charge through PurchaseHelper or IAPManager and
 * then queue a Transaction with TransactionManager. For item packs, a RevealFlowStartDialog is
 * stacked and stored before the transaction is queued, and the completion callback later fills
 * that stored dialog with the parsed loot; activeShopDialog lets completions refresh or re-enable
 * the open shop screen.
 */
using Jallatro.Data.Config;
using Jallatro.Data.Transactions;
using Jallatro.Serialization;
using Jallatro.Utils;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Jallatro.Helpers
{
    public class ShopHelper
    {
        /// <summary>
        /// Created eagerly when the type is first used; the methods here reach the shared config
        /// cache and dialogs through it.
        /// </summary>
        private static readonly ShopHelper m_instance = new ShopHelper();

        /// <summary>
        /// Filled on the first read of shopItemConfigs. When the config returns nothing it stays
        /// null, and the load is tried again on the next read.
        /// </summary>
        private List<ShopItemConfig> m_shopItemConfigs;
        /// <summary>
        /// Dialog opened by the most recent pack claim or purchase. OnBuyItemPackComplete populates
        /// whatever this holds when the transaction finishes, so it is assigned before the
        /// transaction is queued.
        /// </summary>
        private RevealFlowStartDialog m_revealFlowDialog;

        /// <summary>
        /// Assigned from outside this class; every use here checks it for null first.
        /// </summary>
        public ShopDialog activeShopDialog;

        public ShopHelper()
        {
        }

        public static ShopHelper instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Loads lazily and runs InitializePrereqs on each config right after the load, so
        /// prerequisite data is ready before any availability check reads it.
        /// </summary>
        public List<ShopItemConfig> shopItemConfigs
        {
            get
            {
                if (m_shopItemConfigs == null)
                {
                    m_shopItemConfigs = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<List<ShopItemConfig>>("config", "shop_items");

                    if (m_shopItemConfigs != null)
                    {
                        foreach (ShopItemConfig itemConfig in m_shopItemConfigs)
                        {
                            itemConfig.InitializePrereqs();
                        }
                    }
                }

                return m_shopItemConfigs;
            }
        }

		/// <summary>
		/// Verifies the item is eligible to be purchased. Abides by visibility and limit constraints.
		/// </summary>
		public bool IsShopItemAvailable(ShopItemConfig shopItemConfig)
		{
			// Applies three exclusive rules in order. Items flagged alwaysShow are limited only by
			// a "bonusActive" prerequisite if they have one. Items tied to an IAP bundle defer to
			// IAPHelper's sale eligibility. All other items must pass every prerequisite. A null
			// config gives false with a warning.
			bool isAvailable = false;

			if (shopItemConfig != null)
			{
				if (shopItemConfig.alwaysShow)
				{
					// For alwaysShow items no other prerequisite in prereqs is checked; only a
					// "bonusActive" entry, when present, can hide the item.
					Dictionary<string, object> prerequisite = PrerequisiteUtil.GetPrerequisite(shopItemConfig.prereqs, "bonusActive");

					if (prerequisite != null)
					{
						isAvailable = PrerequisiteHelper.instance.CheckPrerequisite(prerequisite, null);
					}
					else
					{
						isAvailable = true;
					}
				}
				else if (!string.IsNullOrEmpty(shopItemConfig.GetIAPBundleName()))
				{
					IAPConfig iapConfig = MonoBehaviourSingleton<IAPManager>.instance.GetIAPConfigByName(shopItemConfig.GetIAPBundleName());

					isAvailable = IAPHelper.instance.IsBundleEligibleForShopSale(iapConfig);
				}
				else
				{
					isAvailable = PrerequisiteHelper.instance.CheckPrerequisites(shopItemConfig.prereqs, null);
				}
			}
			else
			{
				UnityEngine.Debug.LogWarning("Shop item config is null.");
			}

			return isAvailable;
		}

        /// <summary>
        /// Get all of the eligible shop items for a given category.
        /// </summary>
        public List<ShopItemConfig> GetShopItemConfigsByCategory(string category)
        {
            // Matches on exact, case-sensitive category equality and keeps config order. An
            // unknown category or a missing config gives an empty list, never null.
            List<ShopItemConfig> shopItemConfigs = new List<ShopItemConfig>();

            if (this.shopItemConfigs != null)
            {
                foreach (ShopItemConfig shopItemConfig in this.shopItemConfigs)
                {
					if (shopItemConfig.category == category && IsShopItemAvailable(shopItemConfig))
					{
						shopItemConfigs.Add(shopItemConfig);
					}
                }
            }

            return shopItemConfigs;
        }

        /// <summary>
        /// Scans the full list without the availability filter, so unavailable items can be
        /// returned. The first config whose parameter value, turned into text with ToString, equals
        /// the given text wins; for example a stored integer 5 matches "5". Returns null when
        /// nothing matches.
        /// </summary>
        public ShopItemConfig GetShopItemConfigByActionParam(string actionParamName, string actionParamValue)
        {
            ShopItemConfig shopItemConfig = null;

            if (shopItemConfigs != null)
            {
                foreach (ShopItemConfig itemConfig in shopItemConfigs)
                {
                    if (itemConfig != null && itemConfig.actionParams != null)
                    {
                        if (itemConfig.actionParams.ContainsKey(actionParamName))
                        {
                            if (itemConfig.actionParams[actionParamName].ToString().Equals(actionParamValue))
                            {
                                shopItemConfig = itemConfig;
                                break;
                            }
                        }
                    }
                }
            }
            return shopItemConfig;
        }

		/// <summary>
		/// Counts all of the Building shop items hat aren't locked by some in-game limit i.e. max number
		/// of kitchens etc.
		/// </summary>
		public int CountBuildingsAvailableInStore()
		{
			List<ShopItemConfig> buildingShopItems;
			// Counts only available "Buildings" items that carry an "itemName" action parameter
			// and whose building is still under BuildingLimitHelper's current limit. Items without
			// that parameter are skipped.
			int count = 0;

			buildingShopItems = instance.GetShopItemConfigsByCategory("Buildings");
			foreach(ShopItemConfig item in buildingShopItems)
			{
				if(item.actionParams.ContainsKey("itemName"))
				{
					string key = item.actionParams["itemName"] as string;
                    bool hasReachedLimit = BuildingLimitHelper.instance.HasReachedCurrentLimit(key);
                    if(hasReachedLimit == false)
                    {
                        count++;
                    }
				}
			}

			return count;
		}

        /// <summary>
        /// Does the player have at least one Building shop item that hasn't reached its limit?
        /// </summary>
        public bool HasUnbuiltBuildingUnlocked()
        {
            // Same test as CountBuildingsAvailableInStore, but it stops at the first building
            // still under its limit.
            List<ShopItemConfig> buildingShopItems = instance.GetShopItemConfigsByCategory("Buildings");

            foreach (ShopItemConfig item in buildingShopItems)
            {
                if(item.actionParams.ContainsKey("itemName"))
                {
                    string key = item.actionParams["itemName"] as string;
                    bool hasReachedLimit = BuildingLimitHelper.instance.HasReachedCurrentLimit(key);

                    if(hasReachedLimit == false)
                    {
                        return true;
                    }
                }
            }
			
			return false;
        }

		/// <summary>
		/// Is there a free hero pack available?
		/// </summary>
		public bool HasFreeHeroPackAvailable()
		{
			List<ShopItemConfig> itemPacks;

			// A "Units" pack counts as free when it has a "genericTimer" prerequisite whose
			// remaining time is zero or below. Packs without such a timer never count.
			itemPacks = ShopHelper.instance.GetShopItemConfigsByCategory("Units");
			foreach (ShopItemConfig shopItemConfig in itemPacks)
			{
				if (PrerequisiteHelper.instance.HasPrerequisite(shopItemConfig.prereqs, "genericTimer"))
				{
					int timeLeft = PrerequisiteHelper.instance.GetGenericTimerPrerequisiteTimeLeft(shopItemConfig.prereqs);

					if (timeLeft <= 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Can the player afford at least one hero item pack?
		/// </summary>
		public bool CanAffordAnyHeroShardPack()
		{
			// Both singletons are checked because IsHeroShardPackWeCanAfford dereferences
			// ResourceHelper.instance; if either is missing the result is false.
			if (ResourceHelper.instance == null)
			{
				return false;
			}

			if (ShopHelper.instance == null)
			{
				return false;
			}

			List<ShopItemConfig> packs = ShopHelper.instance.GetShopItemConfigsByCategory("Units");

			foreach (ShopItemConfig pack in packs)
			{
				if (IsHeroShardPackWeCanAfford(pack))
				{
					return true;
				}
			}

			return false;
		}

		public bool IsHeroShardPackWeCanAfford(ShopItemConfig shopItemConfig)
		{
			// True only when the pack name does not contain "pack_weapon" and its costs include a
			// positive "Shards" amount. The whole cost dictionary, not just the shard entry, is
			// then passed to ResourceHelper.HasAmounts.
			bool isNeedCost = false;

			if (shopItemConfig.name.IndexOf("pack_weapon") == -1)
			{
				Dictionary<string, int> shardsDictionary = shopItemConfig.resourceCosts;

				if (shardsDictionary != null && shardsDictionary.ContainsKey("Shards") && shardsDictionary["Shards"] > 0)
				{
					if (ResourceHelper.instance.HasAmounts(shardsDictionary))
					{
						isNeedCost = true;
					}
				}
			}

			return isNeedCost;
		}

		/// <summary>
		/// Checks if the player has any unseen hero gacha boxes.
		/// </summary>
		public bool HasUnseenHeroGachaBox()
		{
			// Looks only at available "Units" items that name a gacha box; whether a box is unseen
			// comes from GachaBoxManager.
			List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.GetShopItemConfigsByCategory("Units");

			foreach (ShopItemConfig shopItemConfig in shopItemConfigs)
			{
				string name = shopItemConfig.GetGachaBoxName();

				if (!string.IsNullOrEmpty(name) && MonoBehaviourSingleton<GachaBoxManager>.instance.IsGachaBoxUnseen(name))
				{
					return true;
				}
			}

			return false;
		}
			
		public bool HasFreeWeaponPackAvailable()
		{
			// Same as HasFreeHeroPackAvailable, but for the "Equipment" category.
			List<ShopItemConfig> itemPacks = ShopHelper.instance.GetShopItemConfigsByCategory("Equipment");

			foreach (ShopItemConfig shopItemConfig in itemPacks)
			{
				if (PrerequisiteHelper.instance.HasPrerequisite(shopItemConfig.prereqs, "genericTimer"))
				{
					int timeLeft = PrerequisiteHelper.instance.GetGenericTimerPrerequisiteTimeLeft(shopItemConfig.prereqs);

					if (timeLeft <= 0)
					{
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Checks if the player has any unseen equipment gacha boxes.
		/// </summary>
		public bool HasUnseenWeaponGachaBox()
		{
			// Same as HasUnseenHeroGachaBox, but over available "Equipment" items.
			List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.GetShopItemConfigsByCategory("Equipment");

			foreach (ShopItemConfig shopItemConfig in shopItemConfigs)
			{
				string name = shopItemConfig.GetGachaBoxName();

				if (!string.IsNullOrEmpty(name) && MonoBehaviourSingleton<GachaBoxManager>.instance.IsGachaBoxUnseen(name))
				{
					return true;
				}
			}

			return false;
		}

		public List<ShopItemConfig> GetVisibleGachaBoxes()
		{
			// Unlike the category helpers, this walks the raw list across all categories without
			// the IsShopItemAvailable filter; GachaBoxManager alone decides visibility.
			List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.shopItemConfigs;
			List<ShopItemConfig> visibleGachaBoxes = new List<ShopItemConfig>();

			foreach (ShopItemConfig shopItemConfig in shopItemConfigs)
			{
				string name = shopItemConfig.GetGachaBoxName();

				if (!string.IsNullOrEmpty(name) && MonoBehaviourSingleton<GachaBoxManager>.instance.IsGachaBoxVisible(name)) 
				{
					visibleGachaBoxes.Add(shopItemConfig);
				}
			}

			return visibleGachaBoxes;
		}

		/// <summary>
		/// Get a shop item by the IAP config it's using
		/// </summary>
		public ShopItemConfig GetShopItemConfigFromIAPConfig(IAPConfig iapConfig)
		{
			// Searches only available "Resources" items, comparing the IAP config's name with each
			// item's bundle name. It returns null when none matches, including when the matching
			// item is currently unavailable.
			List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.GetShopItemConfigsByCategory("Resources");

			foreach (ShopItemConfig shopItemConfig in shopItemConfigs)
			{
				string name = shopItemConfig.GetIAPBundleName();

				if (iapConfig.name == name)
				{
					return shopItemConfig;
				}
			}

			return null;
		}

		public bool HasSuggestedResourcesIAPBundle()
		{
			// True when any available "Resources" item has a bundle that IAPManager reports as
			// suggested. Items with no bundle name are skipped.
			List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.GetShopItemConfigsByCategory("Resources");

			foreach (ShopItemConfig shopItemConfig in shopItemConfigs)
			{
				string name = shopItemConfig.GetIAPBundleName();

				if (!string.IsNullOrEmpty(name) && MonoBehaviourSingleton<IAPManager>.instance.IsSuggestedIAPBundle(name))
				{
					return true;
				}
			}

			return false;
		}

        /// <summary>
        /// Buys a building or decoration item in the shop.
        /// </summary>
        public void BuyBuildingItem(string itemName)
        {
            // No resources are spent in this method. Under the limit, the current dialog closes
            // and placement of the new item starts in the city scene; at the limit the call does
            // nothing.
            bool hasReachedLimit = BuildingLimitHelper.instance.HasReachedCurrentLimit(itemName);
            if (hasReachedLimit == false)
            {
                DialogManager.instance.CloseCurrentDialog();

                // The dialog has already closed even when the active scene is not a
                // UserCitySceneController, and in that case no placement starts.
                UserCitySceneController userCitySceneController = GameHelper.GetSceneController() as UserCitySceneController;

                if (userCitySceneController)
                {
                    userCitySceneController.StartPlaceNewItemCoroutine(itemName);
                }
            }
        }

        /// <summary>
        /// Buys a building or decoration item in the shop.
        /// </summary>
        public void BuyBuildingItem(ShopItemConfig shopItemConfig)
        {
            // Resolves the item name from the config and then applies the same limit check and
            // placement.
            BuyBuildingItem(shopItemConfig.GetItemName());
        }

        public void ClaimItemPack(ShopItemConfig shopItemConfig)
        {
            // The claim path runs checks in order: prerequisites must pass, then inventory limits,
            // then UpdatePrerequisites must report success. A failure at any step leaves no dialog
            // and no transaction.
            if (!PrerequisiteHelper.instance.CheckPrerequisites(shopItemConfig.prereqs, null))
            {
                UnityEngine.Debug.LogError("Prerequisites not met in ClaimItemPack");
                return;
            }

            if (!this.CheckItemLimits(shopItemConfig))
            {
                return;
            }
			
			if (PrerequisiteHelper.instance.UpdatePrerequisites(shopItemConfig.prereqs, false))
            {
                this.m_revealFlowDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);
                this.m_revealFlowDialog.RegisterTracking("Claim Item Pack", shopItemConfig.GetItemPackName(), string.Empty);

                // Any category other than "Units" is counted as an equipment pack for objectives.
                string triggerObjectiveName = shopItemConfig.category == "Units" ? "OpenPackUnits" : "OpenPackEquipment";

                ObjectiveHelper.instance.IncrementTriggerObjectives(triggerObjectiveName, 1);

                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    {"shopItemName", shopItemConfig.name}
                };

                // The callback goes through OnClaimItemPackComplete into the shared pack
                // completion, which recognises claims by the transaction name "ClaimItemPack".
                Transaction transaction = new Transaction("ClaimItemPack", parameters, this.OnClaimItemPackComplete);

                transaction.gateLatestContent = true;
                MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
            }
        }

        private void OnClaimItemPackComplete(TransactionResult result)
        {
            this.OnBuyItemPackComplete(result);
        }

        public void BuyItemPack(ShopItemConfig shopItemConfig)
        {
            Dictionary<string, int> costs = shopItemConfig.resourceCosts;

            // Packs with null or empty costs are rejected with an error before anything else
            // happens.
            if (costs == null || costs.Count == 0)
            {
                UnityEngine.Debug.LogError("Invalid pack in BuyItemPack");
                return;
            }

            // Runs before any analytics or charge, so a full inventory stops the purchase, and
            // CheckItemLimits starts the inventory upgrade instead.
            if (this.CheckItemLimits(shopItemConfig) == false)
            {
                return;
            }

            AnalyticsHelper.TrackEconomyEventStart("Purchase Item Pack", "Shop", "+1 " + shopItemConfig.GetItemPackName(), null, string.Empty);

            // The delegate is handed to PurchaseHelper.Purchase together with the costs. The
            // dialog, the objective increment and the transaction happen only when PurchaseHelper
            // invokes it, and only if the prerequisite update then succeeds.
            PurchaseHelper.Purchase(costs, delegate
            {
                if (PrerequisiteHelper.instance.UpdatePrerequisites(shopItemConfig.prereqs, false))
                {
                    this.m_revealFlowDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);
                    this.m_revealFlowDialog.RegisterTracking("Purchase Item Pack", shopItemConfig.GetItemPackName(), string.Empty);

                    string triggerObjectiveName = shopItemConfig.category == "Units" ? "OpenPackUnits" : "OpenPackEquipment";

					ObjectiveHelper.instance.IncrementTriggerObjectives(triggerObjectiveName, 1);

                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        { "shopItemName", shopItemConfig.name }
                    };

                    Transaction transaction = new Transaction("PurchaseItemPack", parameters, this.OnBuyItemPackComplete);

                    transaction.gateLatestContent = true;
                    // Item packs validate metadata AfterSuccess, while the resource purchase uses
                    // BeforeSuccess.
                    transaction.metadataValidationType = Transaction.MetadataValidationType.AfterSuccess;
                    MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
                }
            },
                                    null
                          );
        }

        private void OnBuyItemPackComplete(TransactionResult result)
        {
            // Shared completion for bought and claimed packs. Loot under the "items" key is parsed
            // and shown in the stored reveal dialog. shopItemName is cleared and then set again
            // only for claims, so the dialog carries the pack name only after a claim. Missing or
            // non-dictionary data skips the reveal but still refreshes the shop.
            Dictionary<string, object> parameters = result.data as Dictionary<string, object>;

            if (parameters != null && parameters.ContainsKey("items"))
            {
                List<LootModel> lootModels = LootHelper.instance.ProcessParseLootItems(parameters["items"] as List<object>);

                this.m_revealFlowDialog.Populate(lootModels);
                this.m_revealFlowDialog.shopItemName = null;
				
				if (result.transaction.name == "ClaimItemPack")
				{
					this.m_revealFlowDialog.shopItemName = result.transaction.parameters["shopItemName"] as string;
				}
				
				// Raised only when loot was present in the result.
				PlayMakerUtil.SendGlobalEvent("ITEM_PACK_PURCHASED", null);
            }

            // The shop refreshes only while its dialog is still active in the hierarchy.
            if (this.activeShopDialog != null && this.activeShopDialog.gameObject.activeInHierarchy)
            {
                this.activeShopDialog.Refresh();
            }
        }

        public void BuyResources(ShopItemConfig shopItemConfig)
        {
            // Needs a non-null "resources" action parameter, converted to a resource dictionary,
            // and a non-empty cost dictionary. If any piece is missing, a warning is logged and
            // nothing is bought.
            if (shopItemConfig.actionParams.ContainsKey("resources"))
            {
                object actionParam = shopItemConfig.actionParams["resources"];

                if (actionParam != null)
                {
                    DictionaryTypeConverter<string, int> converter = new DictionaryTypeConverter<string, int>();
                    Dictionary<string, int> resources = converter.ConvertFrom(actionParam) as Dictionary<string, int>;
                    Dictionary<string, int> costs = shopItemConfig.resourceCosts;

                    if (costs != null && costs.Count > 0)
                    {
                        AnalyticsHelper.TrackEconomyEventStart("Purchase Resource Pack", "Shop", "+1 " + shopItemConfig.name, null, string.Empty);

                        PurchaseHelper.Purchase(costs, delegate
                        {
                            // The converted resources are granted locally inside the purchase
                            // callback before the transaction is queued.
                            ResourceHelper.instance.AddAmounts(resources, false, true);
                            Dictionary<string, object> parameters = new Dictionary<string, object>
                            {
                                {"shopItemName", shopItemConfig.name}
                            };

                            Transaction transaction = new Transaction("PurchaseResources", parameters, this.OnBuyResourcesComplete);

                            transaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
                            MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
                        },
                                                null
                                                );
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Failed to convert resources.");
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning("resources actionParam is null.");
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("Shop item config does not have resources actionParam configured.");
            }
        }

        private void OnBuyResourcesComplete(TransactionResult result)
        {
        }

        public void BuyIAP(ShopItemConfig shopItemConfig)
        {
            // Shop input is disabled before the store purchase starts and restored in
            // OnBuyIAPComplete. With no active shop dialog, neither step happens.
            if (this.activeShopDialog != null)
            {
                this.activeShopDialog.DisableAllSelectableComponents(true, true);
            }

            MonoBehaviourSingleton<IAPManager>.instance.Purchase(shopItemConfig.GetIAPBundleName(), "Shop", this.OnBuyIAPComplete);
        }

        private void OnBuyIAPComplete(IAPEntry entry)
        {
            // Whichever shop dialog is active when the purchase completes is re-enabled and
            // refreshed.
            if (this.activeShopDialog != null)
            {
                this.activeShopDialog.ReenableSelectableComponents();
                this.activeShopDialog.Refresh();
            }
        }

        public void OpenGachaBox(ShopItemConfig shopItemConfig)
        {
            // Stacks the gacha box dialog; only if it opened is it populated with the item's box
            // name and a navigation action tagged "gacha_box_" plus that name logged.
            GachaBoxDialog gachaBoxDialog = DialogManager.instance.StackDialog<GachaBoxDialog>(true);

            if (gachaBoxDialog != null)
            {
                string name = shopItemConfig.GetGachaBoxName();

                gachaBoxDialog.Populate(name);

                AnalyticsHelper.TrackNavAction("footer_hud", "shop", "gacha_box_" + name, "tap", null);
            }
        }

		private bool CheckItemLimits(ShopItemConfig shopItemConfig)
		{
            // Items with any "Premium" cost skip the check. Otherwise "Units" maps to the unit
            // inventory and "Equipment" to the equipment inventory, and other categories are never
            // limited.
            Dictionary<string,int> costs = shopItemConfig.resourceCosts;
            if(costs != null && costs.ContainsKey("Premium"))
            {
                return true;
            }

			System.Type itemType = null;

			if (shopItemConfig.category == "Units")
			{
				itemType = typeof(UnitItemModel);
			} 
			else if (shopItemConfig.category == "Equipment")
			{
				itemType = typeof(EquipmentItemModel);
			}

			bool isWithinInventoryLimit = true;

			if (itemType != null)
			{
				isWithinInventoryLimit = !InventoryHelper.instance.IsInventoryLimitReached(itemType);

				// When the inventory is full, the upgrade flow starts and false is returned, so
				// the caller abandons the pack.
				if (!isWithinInventoryLimit)
				{
					InventoryHelper.instance.UpgradeInventory(itemType);
				}
			}

			return isWithinInventoryLimit;
		}
    }
}
