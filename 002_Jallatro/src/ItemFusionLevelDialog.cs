/*
 * Levels up the target by consuming the selected items for XP. On every selection change it adds
 * up the fuse XP and bonus XP and applies any active bonus. It then animates deltaXPBar to the
 * total clamped to the cap and prices the non-bonus part in resources. Accept runs a chain of
 * steps: ConfirmItemFusion warns about Epic-or-higher fodder, ConfirmMaxXPFusion warns when XP
 * would reach the cap, and DoFusion logs analytics and pays. PerformFusion then queues the
 * LevelUpItem transaction, removes the consumed items locally, and either opens the reveal dialog
 * or plays the effects at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class ItemFusionLevelDialog : ItemFusionDialog
{
		/// <summary>
		/// Bonus-XP thresholds for the candidate labels, checked from highest to lowest.
		/// </summary>
		private const int BONUS_XP_MEDIUM = 2000;
		private const int BONUS_XP_LARGE = 4000;
		private const int BONUS_XP_MEGA = 8000;
		private const int BONUS_XP_ULTRA = 16000;
		
		public Text deltaXPLabel;
		public XPBarBehaviour deltaXPBar;
		public Text messageText;

		/// <summary>
		/// Set by RefreshPreviewValues. While it is true, no more items can be added and accepting
		/// asks for the max-XP confirmation.
		/// </summary>
		private bool m_isXPMaxed;
		/// <summary>
		/// XP worked out when the fusion is sent, and applied locally later in DoUnitFusionEffects.
		/// </summary>
		private int m_lastXPGained;

		// Unity
		protected override void Awake()
		{
				base.Awake();
				
				// Raised in Awake, so it applies before any selection is made.
				m_selectedItemLimit = 20;

				if (deltaXPBar)
				{
						// As the delta bar animates across levels and XP, these handlers copy its
						// values onto currentXPBar and the stats preview.
						deltaXPBar.LevelChangeListeners += OnDeltaXPBarLevelChange;
						deltaXPBar.XPChangeListeners += OnDeltaXPBarXPChange;
				}
				
				if (messageText)
				{
						messageText.text = LocalizationHelper.Instance.GetText("ItemFusionLevelDialog_UserLevelCap");
				}
		}
		
		//  Callbacks
		public override void OnUnstack(bool refreshDialog = false)
		{
				base.OnUnstack(refreshDialog);
				
				if (refreshDialog)
				{
						// Effects are deferred to here when the reveal dialog was shown and it
						// unstacks with a refresh requested.
						DoUnitFusionEffects();
				}
		}

		protected void DoUnitFusionEffects()
		{
				bool doEmote = false;

				int previousLevel = m_model.level;
				ExperientialItemHelper.instance.GrantXP(m_model, m_lastXPGained, true);
				// For example, level 5 before GrantXP and 7 after gives 2, which triggers the
				// emote, the level-up sound and the analytics event.
				int levelsGained = m_model.level - previousLevel;
				if (levelsGained > 0)
				{
						doEmote = true;
						MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.ItemLevelUp);

						TrackResources();
				}

				// The candidate grid is not rebuilt, because PerformFusion already destroyed the
				// consumed entries.
				Populate(m_model, doEmote, false);

				ShowFusionEffect();

				MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.FusionLevelUp);
		}
		
		protected void DoFusion()
		{
				// m_costToCombine is null when the preview found nothing to charge, and then the
				// fusion runs without a purchase.
				if (m_costToCombine != null)
				{					
						string category = "Level Up Fusion";
						string flow = "Level Fusion Dialog";
						
						// suffix category with either Hero or Item
						// suffix flow with either Hero or Item
						if (m_model is UnitItemModel)
						{
								category += " - Hero";
								flow += " - Hero";
						}
						else if (m_model is EquipmentItemModel)
						{
								category += " - Item";
								flow += " - Item";
						}

						// For example, a delta bar at level 7, a target at level 5 named A and
						// fodder B and C give "+2 level A, -1 B, -1 C".
						string metadata = string.Concat("+", deltaXPBar.currentLevel - m_model.level, " level ", m_model.name);
						foreach (ExperientialItemGridItem gridItem in m_selectedGridItems.Keys)
						{
								metadata += ", -1 " + gridItem.model.name;
						}
						
						m_statsTransactionId = AnalyticsHelper.TrackEconomyEventStart(category, flow, metadata);

						// PerformFusion is the callback on a successful purchase.
						PurchaseHelper.Purchase(m_costToCombine, PerformFusion, null);
				}
				else
				{
						PerformFusion();
				}
		}
		
		public override void OnAcceptButtonClick()
		{
				if (m_model != null)
				{
						// Chains the rare-item check first, then the max-XP check as its accept
						// callback.
						ConfirmItemFusion(ConfirmMaxXPFusion);
				}
				else
				{
						Debug.LogWarning("model is not set.");
				}
		}
		
		public override void Populate(ExperientialItemModel model, bool doEmote = false, bool refreshAvailableItems = true)
		{
				// The delta bar is initialised before base.Populate, because that calls
				// RefreshPreviewValues, which sets the bar's target XP.
				m_model = model;

				if (m_model != null && deltaXPBar)
				{
						deltaXPBar.Initialize(m_model);
				}
				
				base.Populate(model, doEmote, refreshAvailableItems);
		}

		protected override bool IsAvailableItemAddable(ExperientialItemGridItem availableGridItem)
		{
				bool isAddable = base.IsAvailableItemAddable(availableGridItem);

				// Once the XP preview reaches the cap, no further items can be added.
				if (isAddable && m_isXPMaxed)
				{
						isAddable = false;
				}
				return isAddable;
		}

		protected override void RefreshAvailableItemInteractable(ExperientialItemGridItem availableGridItem)
		{
				base.RefreshAvailableItemInteractable(availableGridItem);

				// The label picks the highest threshold reached; for example, a bonus of 5000 gets
				// the Large label (at least 4000, below 8000). Zero bonus keeps the empty message
				// set by the base.
				if (availableGridItem.interactable)
				{
						int fuseBonusXP = ExperientialItemUtil.GetFuseBonusXP(availableGridItem.model);
						if (fuseBonusXP >= BONUS_XP_ULTRA)
						{
								availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_UltraXPBonus"), Color.green);
						}
						else if (fuseBonusXP >= BONUS_XP_MEGA)
						{
								availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_MegaXPBonus"), Color.green);
						}
						else if (fuseBonusXP >= BONUS_XP_LARGE)
						{
								availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_LargeXPBonus"), Color.green);
						}
						else if (fuseBonusXP >= BONUS_XP_MEDIUM)
						{
								availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_MediumXPBonus"), Color.green);
						}
						else if (fuseBonusXP > 0)
						{
								availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_SmallXPBonus"), Color.green);
						}
				}
		}

		//  Refresh Calls
		protected override void RefreshAcceptButton()
		{
				// Enabled only with a selection, a target and level-fusion eligibility. When
				// disabled, the shown cost and m_costToCombine are cleared.
				bool isAcceptInteractable = ((m_selectedGridItems.Count > 0) &&
												(m_model != null) &&
												(ExperientialItemHelper.instance.IsEligibleForLevelFusion(m_model)));
				
				SetAcceptButtonInteractable(isAcceptInteractable);

				if (!isAcceptInteractable)
				{
						if (resourceCostGrid != null)
						{
								GameObjectUtil.DestroyChildren(resourceCostGrid);
						}
						m_costToCombine = null;
				}
		}

		protected override void RefreshPreviewValues()
		{
		if (m_model != null)
		{
				int possibleFuseXP = 0;
				int bonusFuseXP = 0;
				foreach (ExperientialItemGridItem gridItem in m_selectedGridItems.Keys)
				{
						possibleFuseXP += ExperientialItemUtil.CalculatePossibleXPFromFuse(gridItem.model);
						bonusFuseXP += ExperientialItemUtil.GetFuseBonusXP(gridItem.model);
				}

				int totalFuseXP = possibleFuseXP + bonusFuseXP;
				// The active bonus is applied to the whole total, and the extra is credited to the
				// bonus part so it is not charged. For example, 1000 base plus 200 bonus gives
				// 1200; if the bonus raises it to 1800, bonusFuseXP becomes 800.
				int bonusTotalFuseXP = (int)BonusHelper.instance.ApplyActiveBonus("ItemXPFromFusion", totalFuseXP);
				if (totalFuseXP != bonusTotalFuseXP)
				{
						bonusFuseXP += bonusTotalFuseXP - totalFuseXP;
				}
				
				int currentTotalXP = ExperientialItemUtil.GetXPTotal(m_model);
				int newTotalXP = currentTotalXP + bonusTotalFuseXP;

                int maxXPTotal = ExperientialItemHelper.instance.GetMaxXPTotal(m_model);

                // For example, a current 9000, new 12000 and cap 10000 give 10000; the bar only
                // animates forward.
                int clampedNewTotalXP = Mathf.Min(newTotalXP, maxXPTotal);

                if (clampedNewTotalXP >= currentTotalXP && deltaXPBar)
                {
						deltaXPBar.tweenTotalXPValue = clampedNewTotalXP;
				}

				// Uses the unclamped total, so landing exactly on the cap also counts as maxed.
				m_isXPMaxed = (newTotalXP >= maxXPTotal);

				if (m_isXPMaxed)
				{
						if (messageText)
						{
								messageText.gameObject.SetActive(true);
						}
				}
				else
				{
						if (messageText)
						{
								messageText.gameObject.SetActive(false);
						}
				}


				if (resourceCostGrid != null)
				{
						GameObjectUtil.DestroyChildren(resourceCostGrid);
				}
				
				// Only gained XP beyond the bonus part is charged, floored at 0. For example,
				// 10000 − 9000 = 1000 gained minus 800 bonus leaves 200 to price. When the bonus
				// covers everything, a single "Free" entry is shown instead.
				int deltaXP = (clampedNewTotalXP - currentTotalXP);
				if (deltaXP > 0)
				{
						deltaXP -= bonusFuseXP;
						deltaXP = Mathf.Max(0, deltaXP);
		
						if (deltaXP > 0)
						{
								m_costToCombine = ExperientialItemUtil.GetResourceCostsForLevelFusion(m_model, deltaXP);
								foreach (KeyValuePair<string, int> costEntry in m_costToCombine)
								{
										GameObject resourceGridItemGO = UIUtil.AddChild(resourceCostGrid, resourceGridItemPrefab);
										IconAndLabelBehaviour iconAndLabel = GameObjectUtil.GetComponent<IconAndLabelBehaviour>(resourceGridItemGO, false);
										if (iconAndLabel)
										{
												iconAndLabel.icon.sprite = SpriteHelper.instance.GetResourceIconSprite(costEntry.Key);
												// Formatted with thousands separators.
												iconAndLabel.labelText = string.Format("{0:n0}", (double)costEntry.Value);
										}
								}
						}
						else
						{
								m_costToCombine = null;

								GameObject resourceGridItemGO = UIUtil.AddChild(resourceCostGrid, resourceGridItemPrefab);
								IconAndLabelBehaviour iconAndLabel = GameObjectUtil.GetComponent<IconAndLabelBehaviour>(resourceGridItemGO, false);
								if (iconAndLabel)
								{
										iconAndLabel.icon.enabled = false;
										iconAndLabel.labelText = LocalizationHelper.Instance.GetText("Free");
								}
						}
				}
		}
	}

		/// <summary>
		/// Shows the previewed level, tinted green and with the current slider hidden when it is
		/// above the real level, and previews the stats at that level.
		/// </summary>
		protected void OnDeltaXPBarLevelChange(XPBarBehaviour xpBar)
		{
				if (currentXPBar)
				{
						if (currentXPBar.levelLabel)
						{
								currentXPBar.levelLabel.text = deltaXPBar.currentLevel.ToString();
								currentXPBar.levelLabel.color = (deltaXPBar.currentLevel > m_model.level ? new Color(0f, 1f, 0.2f) : Color.white);
						}

						if (deltaXPBar.currentLevel > m_model.level)
						{
								currentXPBar.slider.gameObject.SetActive(false);
						}
						else
						{
								currentXPBar.slider.gameObject.SetActive(true);
						}

						if (statsPanel)
						{
								statsPanel.PreviewLevel(deltaXPBar.currentLevel);
						}
				}
		}

		protected void OnDeltaXPBarXPChange(XPBarBehaviour xpBar)
		{
				if (currentXPBar)
				{
						if (currentXPBar.xpLabel)
						{
								currentXPBar.xpLabel.text = deltaXPBar.FormatDefaultText();
						}
						
						if (deltaXPLabel)
						{
								// The gap between the two bars' totals; 1000 shows "+1000 XP", and
								// zero or less hides the label.
								int deltaXP = deltaXPBar.currentTotalXP - currentXPBar.currentTotalXP;
								if (deltaXP > 0)
								{
										deltaXPLabel.text = "+" + deltaXP + " XP";
										deltaXPLabel.gameObject.SetActive(true);
								}
								else
								{
										deltaXPLabel.gameObject.SetActive(false);
								}
						}
				}
		}
		// Internal
		protected void ConfirmMaxXPFusion()
		{
				if (m_selectedGridItems.Count > 0)
				{
						// A fusion that reaches the cap asks for confirmation, since XP beyond the
						// cap is clamped in the preview.
						if (m_isXPMaxed)
						{
                                DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("MaxXPFusion", "ConfirmTitle_"), LocalizationHelper.Instance.GetPrefixedText("MaxXPFusion", "ConfirmMessage_"), DoFusion);
						}
						else
						{
								DoFusion();
						}
				}
		}

		protected void ConfirmItemFusion(UnityAction acceptCallback)
		{
				if (m_selectedGridItems.Count > 0)
				{
						// Any selected item of Epic rarity or higher triggers a confirmation
						// naming the target.
						bool isRare = false;
						foreach (ExperientialItemGridItem gridItem in m_selectedGridItems.Keys)
						{
								ItemRarity itemRarity = ItemUtil.GetItemRarity(gridItem.model.name);
								if (itemRarity >= ItemRarity.Epic)
								{
										isRare = true;
										break;
								}
						}

						if (isRare)
						{
								Dictionary<string, string> replaceDict = new Dictionary<string, string>()
												{
														{ "itemName", LocalizationHelper.Instance.GetItemName(m_model.name) }
												};
								DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("RareItemFusion", "ConfirmTitle_", replaceDict), LocalizationHelper.Instance.GetPrefixedText("RareItemFusion", "ConfirmMessage_", replaceDict), acceptCallback);
						}
						else
						{
								acceptCallback();
						}
				}
		}

		protected void PerformFusion()
		{
				if (resourceCostGrid != null)
				{
						GameObjectUtil.DestroyChildren(resourceCostGrid);
				}

				if ((m_selectedGridItems.Count > 0) &&
						(ExperientialItemHelper.instance.IsEligibleForLevelFusion(m_model)))
				{
						// Recomputed with the same formula as the preview but not clamped to the
						// cap; the value goes to GrantXP later.
						m_lastXPGained = 0;
						
						List<string> objectIds = new List<string>();
						foreach (ExperientialItemGridItem gridItem in m_selectedGridItems.Keys)
						{
								objectIds.Add(gridItem.model.objectId);
								
								m_lastXPGained += ExperientialItemUtil.CalculatePossibleXPFromFuse(gridItem.model);
								m_lastXPGained += ExperientialItemUtil.GetFuseBonusXP(gridItem.model);
						}
						
						m_lastXPGained = (int)BonusHelper.instance.ApplyActiveBonus("ItemXPFromFusion", m_lastXPGained);
						
						Dictionary<string, object> transactionParams = new Dictionary<string, object>()
						{
								{ "objectIds", objectIds }
						};

						ItemTransaction itemTransaction = new ItemTransaction("LevelUpItem", m_model, transactionParams, OnFusionComplete);
						itemTransaction.metadataValidationType = Transaction.MetadataValidationType.AfterSuccess;

						// Consumed items leave the user's items, and both their copy and original
						// grid objects are destroyed, before the transaction is queued.
						foreach (KeyValuePair<ExperientialItemGridItem, ExperientialItemGridItem> pair in m_selectedGridItems)
						{
								MonoBehaviourSingleton<UserManager>.instance.items.Remove(pair.Key.model);
								Destroy(pair.Key.gameObject);
								Destroy(pair.Value.gameObject);
						}
						m_selectedGridItems.Clear();

						MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(itemTransaction);
						m_refreshDialogOnBack = true;
						
						// With promotion enabled, effects wait until the reveal dialog unstacks;
						// otherwise they play now.
						if(ItemPromotionManager.IsEnabled(m_model))
						{
								DisplayRevealDialog();
						}
						else
						{
								DoUnitFusionEffects();
						}
				}
		}
}
