/*
 * Runs purchase flows that spend premium currency, energy or other resources, and offers dialogs
 * when the player is short. Purchase looks at the cost keys and chooses one of four paths:
 * PurchaseWithPremium, PurchaseWithEnergy, a direct multi-resource spend, or a premium buy-back of
 * the missing amounts priced through InterpolationHelper. A completed path deducts through
 * ResourceHelper or EnergyHelper, records analytics and achievement spend where it does so, and
 * then calls success. When premium runs short, PresentIAPOption calls cancel and points the player
 * to the shop. Flows that need the player's consent do their work inside dialog onAccept
 * delegates, so success fires later, on accept, not during the original call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Jallatro.Data.Transactions;
using Jallatro.Data.Config;


namespace Jallatro.Helpers
{
    /// <summary>
    /// PurchasesHelper wraps the created AsyncConfirmDialog and populates that dialog with the appropriate text
    /// </summary>
    public class PurchaseHelper
    {
        /// <summary>
        /// Every operation is static, so instances carry nothing.
        /// </summary>
        public PurchaseHelper() {
		}

        /// <summary>
        /// Purchase something with permium.  Provides feedback to the player if the user has the fund or not.  If not, a premium store dialog will be opened
        /// as well as the cancel action being triggered.  If player has the fund, a verification will occur to ensure the player wants to purchase the item.
        /// If the player aggress to the purchase, the success action will be completed, otherwise the cancel action will be triggered.
        /// </summary>
        public static void PurchaseWithPremium(int cost, UnityAction success, UnityAction cancel=null) {
            // When the player can afford it, premium is deducted and success runs immediately,
            // with no dialog opened in this method. Otherwise PresentIAPOption runs cancel before
            // showing the shop prompt.
            if(ResourceHelper.instance.HasAmount("Premium", cost)) {
				ResourceHelper.instance.SubtractAmount("Premium", cost, true);

				AnalyticsHelper.TrackEconomyEventEnd("Premium", cost, true);
				AchievementManager.instance.IncrementEconomyAchievement("Spent", "Premium", cost);

				success();
            } else
                PresentIAPOption(cost, success, cancel);
        }

		/// <summary>
		/// With enough energy, the method subtracts it and calls success at once. Without it, the
		/// method stacks a refill dialog priced in premium, which can also offer a different game
		/// mode as an alternative action.
		/// </summary>
		public static void PurchaseWithEnergy(string energyType, int cost, UnityAction success, UnityAction cancel=null) {
			if (EnergyHelper.instance.HasAmount(energyType, cost)) {
				EnergyHelper.instance.SubtractAmount(energyType, cost);
				success();
			} else {
				Dictionary<string, string> parameters = new Dictionary<string, string> { { "energyType", LocalizationHelper.Instance.GetResourceName(energyType) } };
				string confirmTitle = LocalizationHelper.Instance.GetPrefixedText("PurchaseEnergyRefill", "ConfirmTitle_", parameters);
				string confirmMessage = LocalizationHelper.Instance.GetPrefixedText("PurchaseEnergyRefill", "ConfirmMessage_", parameters);

                // default the alternate refill type as PVP energy when the player is purchasing an alternate dialog for campaign energy
                string alternateEnergyType = "PVPEnergy";
                // For any energy type other than PVPEnergy, the alternative is online play. It
                // counts as unlocked once PVP is unlocked.
                bool alternateEnergyUnlocked = PVPHelper.instance.IsPVPUnlocked();
                string alternateMessage = LocalizationHelper.Instance.GetText("EnergyDialogAlternativeAction_PlayOnline");
                UnityAction alternateSuccess = delegate {
                    DialogManager.instance.ClearDialogStack();
                    BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>(true); // take stack
                    dialog.PopulatePVP();
                };

                // change default alternate settings to campaign when viewing PVP energy dialogs
                if (energyType == "PVPEnergy") {
                    alternateEnergyType = "PVEEnergy";

                    string campaignName = "campaign_default";
                    alternateEnergyUnlocked = CampaignHelper.instance.HasNextLevelAvailable(campaignName);
                    alternateMessage = LocalizationHelper.Instance.GetText("EnergyDialogAlternativeAction_PlayCampaign");
                    alternateSuccess = delegate {
                        DialogManager.instance.ClearDialogStack();
                        BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>(true); // take stack

                        // use default campaign where appropriate
                        int lastLevelCompleted = CampaignHelper.instance.GetLastLevelCompleted(campaignName);
                        dialog.PopulateCampaignLevelForNextDifficulty(campaignName, lastLevelCompleted + 1);
                    };
                }

                bool useAlternative = false;
                // The alternative button is offered only when the player has at least 1 of the
                // alternate energy and that mode is unlocked.
                if (EnergyHelper.instance.HasAmount(alternateEnergyType, 1) && alternateEnergyUnlocked)
                    useAlternative = true;
                
				PurchaseEnergyDialog dialog2 = DialogManager.instance.StackDialog<PurchaseEnergyDialog>(true);
				// If the dialog cannot be stacked, nothing further happens and neither success nor
				// cancel is called.
				if (dialog2) {
					AnalyticsHelper.TrackEconomyEventStart("Energy Refill", "Purchase Energy Dialog", energyType + " refill", null, string.Empty);

					// The refill price is read once, when the dialog opens, and the accept
					// delegate uses that captured value.
					int premiumCostForRefill = EnergyHelper.instance.GetRefillCost(energyType); 
					dialog2.purchaseCost = premiumCostForRefill;
					dialog2.purchaseMessageString = confirmMessage;
					dialog2.SetTitleText(confirmTitle);

					dialog2.onAccept = delegate {
                        // Premium is checked again at accept time. Energy is refilled first and
                        // the original cost is then taken from the refilled amount. If premium has
                        // run short by then, the IAP prompt is shown instead.
                        if (ResourceHelper.instance.HasAmount("Premium", premiumCostForRefill)) {
                            EnergyHelper.instance.Refill(energyType);
                            EnergyHelper.instance.SubtractAmount(energyType, cost);
                            
						    ResourceHelper.instance.SubtractAmount("Premium", premiumCostForRefill, true);
						    AnalyticsHelper.TrackEconomyEventEnd("Premium", premiumCostForRefill, true);
						    AchievementManager.instance.IncrementEconomyAchievement("Spent", "Premium", premiumCostForRefill);

                            // save refill transaction to NEW user metadata
                            Dictionary<string, object> transactionData = new Dictionary<string, object>{{ "energyType", energyType.ToString() }};
                            // The refill is recorded as a transaction with no result callback.
                            TransactionManager.instance.AddTransaction(new Transaction("PurchaseEnergyRefill", transactionData, null));

                            success();
                        } else
                            PresentIAPOption(premiumCostForRefill, success, cancel); 
					};

					// May be null, in which case cancelling the dialog calls nothing.
					dialog2.onCancel = cancel;

					if (useAlternative) {
						dialog2.onAlternativeAction = alternateSuccess;
						dialog2.alternativeActionButtonLabel.text = alternateMessage;
					} else
						dialog2.DisableAlternativeAction();
				}
			}	
		}

		/// <summary>
		/// Purchase something with the provided costs
		/// </summary>
		public static void Purchase(Dictionary<string, int> costs, UnityAction success, UnityAction cancel=null) {
			// Routing stops at the first key that is Premium or an energy type. With mixed costs,
			// for example {Premium:5, Gold:100}, the method logs an error, still takes the Premium
			// path and charges only the 5 premium. Which key is found first follows Dictionary
			// enumeration order.
			bool hasPremium = false;
			bool hasEnergy = false;
			string energyType = null;
			foreach (string resourceType in costs.Keys) {
				if (resourceType == "Premium") {
					hasPremium = true;
					break;
				} else if (EnergyHelper.instance.IsEnergyType(resourceType)) {
					hasEnergy = true;
					energyType = resourceType;
					break;
				}
			}

			if (hasPremium || hasEnergy) {
				if (costs.Count > 1)
					Debug.LogError("Premium and Energy purchases must not contain other resource costs.");
			}

			if (hasPremium) {
				PurchaseWithPremium(costs["Premium"], success, cancel);
			} else if (hasEnergy) {
				PurchaseWithEnergy(energyType, costs [energyType], success, cancel);
			} else if (ResourceHelper.instance.HasAmounts(costs)) {
                ResourceHelper.instance.SubtractAmounts(costs, true);

                AnalyticsHelper.TrackEconomyEventEnd(costs, true);
                AchievementManager.instance.IncrementEconomyAchievement("Spent", costs);

                success();
			} else {
                // Prices each missing resource in premium through its interpolation config and
                // sums the results. If any missing resource has no config, the buy-back is
                // abandoned and the NotEnoughResources alert is shown instead. For example, with
                // Gold missing 200 (configured) and Wood missing 50 (not configured), the player
                // sees the alert.
                bool useMissingInterpolation = true;
                int premiumCostForMissingAmounts = 0;

                Dictionary<string, int> missingAmounts = ResourceHelper.instance.GetMissingAmounts(costs);
                foreach (KeyValuePair<string, int> kvp in missingAmounts) {
                    MissingResourceCostInterpolationConfig interpolationConfig = InterpolationHelper.instance.GetMissingResourceCostConfig(kvp.Key);
                    if (interpolationConfig != null) {
                        premiumCostForMissingAmounts += InterpolationHelper.instance.GetInterpolatedCost(kvp.Value, interpolationConfig);
                    } else {
                        useMissingInterpolation = false;
                        break;
                    }
                }

                if (useMissingInterpolation) {
                    // If the player can afford the buy-back premium, a confirm dialog opens.
                    // Otherwise the IAP prompt is shown for that premium amount.
                    if (ResourceHelper.instance.HasAmount("Premium", premiumCostForMissingAmounts)) {

                        Dictionary<string, string> parameters = new Dictionary<string, string> {{ "amount", premiumCostForMissingAmounts.ToString() }};
			            string confirmTitle = LocalizationHelper.Instance.GetPrefixedText("PurchaseMissingResources", "ConfirmTitle_");
			            string confirmMessage = LocalizationHelper.Instance.GetPrefixedText("PurchaseMissingResources", "ConfirmMessage_", parameters);

                        PurchaseConfirmDialog dialog = DialogManager.instance.StackDialog<PurchaseConfirmDialog>(true);
				        if (dialog) {
					        dialog.purchaseCost = premiumCostForMissingAmounts;
					        dialog.purchaseMessageString = confirmMessage;
					        dialog.SetTitleText(confirmTitle);

					        // On accept, the missing amounts are added first so that each balance
					        // reaches its cost, and then the full costs are subtracted. For
					        // example, a Gold cost of 500 with 300 held adds 200 and then
					        // subtracts 500, leaving 0. The transaction records premium as
					        // positive and each missing resource as negative (Gold: -200).
					        dialog.onAccept = delegate {
						        // add missing resource amounts to resources
						        ResourceHelper.instance.AddAmounts(missingAmounts, false, false);

						        // subtract premium cost for buying back missing amounts
						        ResourceHelper.instance.SubtractAmount("Premium", premiumCostForMissingAmounts, true);
						        AchievementManager.instance.IncrementEconomyAchievement("Spent", "Premium", premiumCostForMissingAmounts);

                                // save transaction (for missing amounts purchase) to NEW user metadata
                                Dictionary<string, object> transactionMetadata = new Dictionary<string, object>();
                                transactionMetadata.Add("Premium", premiumCostForMissingAmounts);
                                foreach (KeyValuePair<string, int> kvp in missingAmounts) {
                                    transactionMetadata.Add(kvp.Key, -1 * kvp.Value);
                                }

                                Dictionary<string, object> transactionData = new Dictionary<string, object>{{ "resources", transactionMetadata }};
                                Transaction transaction = new Transaction("PurchaseRemaining", transactionData, null);
                                transaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
                                TransactionManager.instance.AddTransaction(transaction);

                                // apply resource (cost) subtraction to user metadata
						        ResourceHelper.instance.SubtractAmounts(costs, true);

						        AnalyticsHelper.TrackEconomyEventEnd(costs, true);
						        AchievementManager.instance.IncrementEconomyAchievement("Spent", costs);

						        success();
					        };

					        // Wraps cancel so that a null cancel is safe to call.
					        dialog.onCancel = delegate {
						        if (cancel != null) cancel();
					        };
				        }
			        } else
                        PresentIAPOption(premiumCostForMissingAmounts, success, cancel);
                } else
                    DialogHelper.DisplayAlert("NotEnoughResources");

			}
		}

        /// <summary>
        /// Calls cancel first, so the caller's cancel runs before the player answers. The message
        /// shows only the premium shortfall: 50 required with 20 held shows 30. If nothing is
        /// missing, TryGetValue leaves 0. Accepting opens the shop's resource view, and success is
        /// never called from here, so the original purchase does not resume.
        /// </summary>
        static void PresentIAPOption(int requiredPremium, UnityAction success, UnityAction cancel=null) {
            if (cancel != null)
                cancel();

            Dictionary<string, int> premiumCost = new Dictionary<string, int> { { "Premium", requiredPremium } };
            Dictionary<string, int> missingAmounts = ResourceHelper.instance.GetMissingAmounts(premiumCost);
            int premiumAmount = 0;
            missingAmounts.TryGetValue("Premium", out premiumAmount);

            string confirmMessage = LocalizationHelper.Instance.GetText("Purchase_Premium", new Dictionary<string, string> { { "amount", premiumAmount.ToString() } });
            string confirmText = LocalizationHelper.Instance.GetText("Purchase");
            string cancelText = LocalizationHelper.Instance.GetText("Cancel");
            string confirmTitle = LocalizationHelper.Instance.GetPrefixedText("PurchaseMissingResources", "ConfirmTitle_");

            DialogHelper.DisplayAsyncConfirm(confirmTitle, confirmMessage, (AsyncConfirmDialog dialog) => {
                dialog.Close();
                ShopDialog dialog2 = DialogManager.instance.StackDialog<ShopDialog>(true);
                if (dialog2)
                    dialog2.PopulateResources();
            }, null, null, null, confirmText, cancelText);
        }
    }
}
