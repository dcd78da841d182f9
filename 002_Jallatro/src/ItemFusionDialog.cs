/*
 * Runs a dialog where the player picks a target item and then picks other owned items to fuse into
 * it. Populate stores the target, shows a unit or equipment preview with its stats, rank and XP,
 * and then rebuilds the grid of candidate items of the same type over several frames. Clicking a
 * candidate puts a copy of it in the selected grid. m_selectedGridItems maps each copy back to its
 * candidate, so a click in either grid can undo the choice. Every add or remove calls the virtual
 * RefreshAcceptButton, RefreshPreviewValues and RefreshAvailableItemInteractable hooks, which
 * subclasses fill in. When the server answers, OnFusionComplete applies the returned loot and
 * hands it to the reveal dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class ItemFusionDialog : BaseDialog
{
		public UnitItemPreviewPanel unitPreviewPanel;
		public EquipmentItemPreviewPanel equipmentPreviewPanel;
		public PreviewPanelBackgroundBehaviour previewPanelBackground;
		public Text nameText;
		public RankStarsBehaviour rankStars;
		public XPBarBehaviour currentXPBar;
		public ItemStatsPanel statsPanel;
		public GameObject fusionPFX;

		public GridLayoutGroup selectedItemsGrid;
		public GridLayoutGroup availableItemsGrid;
		public GameObject gridItemPrefab;

		public GameObject resourceCostGrid;
		public GameObject resourceGridItemPrefab;

		/// <summary>
		/// Read-only view of the target item that Populate stores; it is null until Populate runs.
		/// </summary>
		public ExperientialItemModel model
		{
				get { return m_model; }
		}

		/// <summary>
		/// Analytics transaction id shared by TrackResources and OnFusionComplete, so both events
		/// report under one id; the level dialog sets it in DoFusion.
		/// </summary>
		protected string m_statsTransactionId;
		/// <summary>
		/// Set by DisplayRevealDialog. When it is null, OnFusionComplete still applies the loot but
		/// shows nothing.
		/// </summary>
		protected RevealFlowStartDialog m_revealFlowStartDialog;

		protected ExperientialItemModel m_model;

		/// <summary>
		/// AddAvailableItem ignores clicks once this many items are selected; the level dialog
		/// raises it to 20.
		/// </summary>
		protected int m_selectedItemLimit = 4;
		/// <summary>
		/// Resource name mapped to the amount charged for the fusion; subclasses fill it and may
		/// set it to null.
		/// </summary>
		protected Dictionary<string, int> m_costToCombine = new Dictionary<string, int>();
		/// <summary>
		/// Key is the copy in the selected grid and value is the original candidate in the
		/// available grid; removal uses the value to clear its isSelected flag.
		/// </summary>
		protected Dictionary<ExperientialItemGridItem, ExperientialItemGridItem> m_selectedGridItems = new Dictionary<ExperientialItemGridItem, ExperientialItemGridItem>();
		/// <summary>
		/// Candidate behaviours in the order they were built, so the interactable hook can be
		/// re-run on all of them; it is emptied at the start of each rebuild.
		/// </summary>
		protected List<ExperientialItemGridItem> m_availableGridItems = new List<ExperientialItemGridItem>();

		// Unity
		protected override void Start()
		{
				base.Start();

				// Accept stays disabled until a selection lets RefreshAcceptButton enable it.
				SetAcceptButtonInteractable(false);
		}

		//  Callbacks
		public virtual void OnAvailableItemClick(ExperientialItemGridItem gridItem)
		{
				// Grid cells without a model ignore clicks.
				if (gridItem.model != null)
				{
						// A second click on a selected candidate deselects it. The map is keyed by
						// copy, so the loop scans it for the entry whose value is this candidate.
						if (gridItem.isSelected)
						{
								// INEFFICIENT!
								foreach (ExperientialItemGridItem existingGridItem in m_selectedGridItems.Keys)
								{
										ExperientialItemGridItem availableGridItem = m_selectedGridItems[existingGridItem];

										if (availableGridItem == gridItem)
										{
												// RemoveSelectedItem removes the entry from the
												// dictionary being enumerated, so the break must
												// follow; taking another loop step would throw
												// InvalidOperationException.
												RemoveSelectedItem(existingGridItem);
												break;
										}
								}
						}
						else
						{
								// An unselected candidate is added only if the addability hook
								// allows it; AddAvailableItem still checks the selection limit.
								if (IsAvailableItemAddable(gridItem))
								{
										AddAvailableItem(gridItem);
								}
						}
				}
		}

		protected virtual void OnFusionComplete(TransactionResult result)
		{
				// The server reply is read as a dictionary whose "loots" entry is a list. Entries
				// that are not dictionaries, or that LootUtil cannot convert, are skipped.
				Dictionary<string, object> resultData = result.data as Dictionary<string, object>;
				List<LootModel> loots = new List<LootModel>();
				if (resultData.ContainsKey("loots"))
				{
						List<object> serverLoots = resultData["loots"] as List<object>;

						if (serverLoots != null && serverLoots.Count > 0)
						{
								foreach (object lootData in serverLoots)
								{
										if (lootData is Dictionary<string, object>)
										{
												LootModel lootModel = LootUtil.ConvertLoot(lootData as Dictionary<string, object>);
												if (lootModel != null)
												{
														loots.Add(lootModel);
												}
										}
								}

								LootHelper.instance.ApplyLoots(loots, true);

								// Totals the amount for each resource type; for example, two
								// resource loots of one type worth 50 and 30 give 80 under that
								// type.
								Dictionary<string, int> resourcesGained = new Dictionary<string, int>();
								foreach (LootModel loot in loots)
								{
										if (loot is ResourceLootModel)
										{
												ResourceLootModel resourceLoot = loot as ResourceLootModel;
												if (!resourcesGained.ContainsKey(resourceLoot.resourceType))
												{
														resourcesGained[resourceLoot.resourceType] = 0;
												}
												resourcesGained[resourceLoot.resourceType] += resourceLoot.amount;
										}
								}
								// Analytics are only sent when the server returned at least one
								// loot entry.
								AnalyticsHelper.TrackMaterialsFromResources(resourcesGained, m_statsTransactionId, false);
						}
				}

				// The reveal dialog gets the list even when it is empty, and the dust FTUE is
				// tried only while a reveal dialog exists.
				if (m_revealFlowStartDialog != null)
				{
						m_revealFlowStartDialog.RefreshDialogOnBack(true);
						m_revealFlowStartDialog.Populate(loots);
						
						//Load contextual ftue short code
						if(LootUtil.HasDustResourceLoot(loots))
						{
								MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEDustAwarded();
						}
				}
		}

		protected void TrackResources()
		{
				// Models that are neither unit nor equipment are reported as "unknown".
				string itemType = "unknown";
				if (m_model is UnitItemModel)
				{
						itemType = "unit";
				}
				else if (m_model is EquipmentItemModel)
				{
						itemType = "equipment";
				}

				ItemRarity itemRare = ItemUtil.GetItemRarity(m_model.name);

				// Reports the model's current rank, level and promotion with a count of 1. The
				// level dialog calls this after XP is granted, so these are the post-fusion
				// values.
				AnalyticsHelper.TrackResourcesEvent(
					"Fusion",
					this.GetType().Name,
					itemType,
					m_model.name,
					itemRare.ToString(),
					m_model.rank,
					m_model.level,
					1,
  					ItemUtil.GetItemSchools(m_model.name),
					m_model.promotion,
					m_statsTransactionId);

		}

		public virtual void OnSelectedItemClick(ExperientialItemGridItem gridItem)
		{
				RemoveSelectedItem(gridItem);
		}

		/// <summary>
		/// doEmote swaps the unit preview to its "Emote" animation. Passing false for
		/// refreshAvailableItems keeps the existing candidate grid, as happens when repopulating
		/// after a fusion.
		/// </summary>
		public virtual void Populate(ExperientialItemModel model, bool doEmote = false, bool refreshAvailableItems = true)
		{
				m_model = model;

				if (m_model != null)
				{
						// itemType decides which owned items become candidates. For models that
						// are neither units nor equipment, the model's runtime type is used and no
						// preview is shown.
						Type itemType = null;
						ItemStats stats = null;
						if (model is UnitItemModel)
						{
								if (statsPanel != null)
								{
										statsPanel.Clear();
								}
								
								string alternateAnim = doEmote ? "Emote" : null;
								unitPreviewPanel.Populate(model as UnitItemModel, false, alternateAnim);
								unitPreviewPanel.gameObject.SetActive(true);
								// Stats are read from the preview object, so this must follow
								// unitPreviewPanel.Populate. ignoreEquipment makes the stats
								// describe the unit alone.
								stats = ItemUtil.GetItemStats(unitPreviewPanel.previewObject, false);
								if (stats is UnitStats)
								{
										(stats as UnitStats).ignoreEquipment = true;
								}

								equipmentPreviewPanel.gameObject.SetActive(false);
								itemType = typeof(UnitItemModel);
						}
						else if (model is EquipmentItemModel)
						{
								equipmentPreviewPanel.gameObject.SetActive(true);
								equipmentPreviewPanel.Populate(model as EquipmentItemModel);
								stats = ItemUtil.GetItemStats(equipmentPreviewPanel.previewObject, false);

								unitPreviewPanel.gameObject.SetActive(false);
								itemType = typeof(EquipmentItemModel);
						}
						else
						{
								unitPreviewPanel.gameObject.SetActive(false);
								equipmentPreviewPanel.gameObject.SetActive(false);
								itemType = m_model.GetType();
						}

						if (previewPanelBackground)
						{
								previewPanelBackground.Initialize(m_model);
						}

						if (nameText)
						{
								nameText.text = LocalizationHelper.Instance.GetItemName(model.name);
						}

						// stats stays null for models that are neither units nor equipment, and
						// then the stats panel is left as it is.
						if (statsPanel && stats)
						{
								statsPanel.Populate(stats, true);
						}
						
						if (rankStars)
						{
								rankStars.Initialize(m_model, true);
						}

						if (currentXPBar)
						{
								currentXPBar.Initialize(m_model);
						}
						
						if (refreshAvailableItems)
						{
								RefreshAvailableItems(itemType);
						}

						// The hooks run right away, even while the candidate grid is still being
						// built by its coroutine.
						RefreshAcceptButton();
						RefreshPreviewValues();
				}
		}

		protected virtual bool IsItemAvailable(ItemModel itemModel)
		{
				bool isAvailable = false;
				
				// Excludes null models, the target itself (by reference) and units flagged as in
				// the squad.
				if (itemModel != null && itemModel != m_model)
				{
						bool isInSquad = (itemModel is UnitItemModel && (itemModel as UnitItemModel).isInSquad);
						if (!isInSquad)
						{
								isAvailable = true;
						}
				}

				return isAvailable;
		}

		protected virtual bool IsAvailableItemAddable(ExperientialItemGridItem availableGridItem)
		{
				bool isAddable = true;

				// Equipment that names an owner unit is blocked while that unit still exists in
				// the user's items. An empty owner id, or one that cannot be found, leaves it
				// addable.
				EquipmentItemModel equipmentItem = availableGridItem.model as EquipmentItemModel;
				if (equipmentItem != null && !string.IsNullOrEmpty(equipmentItem.unitObjectId))
				{
						if (MonoBehaviourSingleton<UserManager>.instance.items.FindItemByObjectId(equipmentItem.unitObjectId) != null)
						{
								isAddable = false;
						}
				}

				return isAddable;
		}

		protected virtual void RefreshAvailableItemInteractable(ExperientialItemGridItem availableGridItem)
		{
				// The base version makes each candidate clickable with no label; subclasses add
				// their own labels on top.
				availableGridItem.interactable = true;
				availableGridItem.ShowMessage(string.Empty);
		}

		//  Refresh Calls
		protected virtual void RefreshAcceptButton()
		{
		}

		protected virtual void RefreshPreviewValues()
		{
		}

		protected void RefreshAvailableItemsInteractable()
		{
				foreach (ExperientialItemGridItem availableGridItem in m_availableGridItems)
				{
						RefreshAvailableItemInteractable(availableGridItem);
				}
		}

		protected void RefreshAvailableItems(Type itemType)
		{
				// Built in a coroutine so a large inventory is spread over frames instead of
				// stalling one.
				StartCoroutine(RefreshAvailableItemsAsync(itemType));
		}

		protected IEnumerator RefreshAvailableItemsAsync(Type itemType)
		{
				// Frame budget of 45 ms. When it runs out, the grid is resized to the items built
				// so far, the coroutine waits for the end of the frame, and a new budget starts.
				DateTime timeForNextYield = DateTime.UtcNow.AddMilliseconds(45);

				// Cleared before the old children are destroyed, because those behaviours are no
				// longer valid candidates.
				m_availableGridItems.Clear();
				
				if (availableItemsGrid)
				{
						GameObjectUtil.DestroyChildren(availableItemsGrid.gameObject);
						
						if (gridItemPrefab)
						{
								List<ItemModel> itemModels = ItemUtil.FilterItemsOfType(MonoBehaviourSingleton<UserManager>.instance.items, itemType);
								
								if (itemModels != null)
								{
										// Sort followed by Reverse lists candidates in descending
										// order by ItemModel's own comparison.
										itemModels.Sort();
										itemModels.Reverse();
										
										int itemCount = 0;
										foreach (ItemModel itemModel in itemModels)
										{
												if (IsItemAvailable(itemModel))
												{
														GameObject itemGO = UIUtil.AddChild(availableItemsGrid.gameObject, gridItemPrefab);
														ExperientialItemGridItem itemBehaviour = GameObjectUtil.GetComponent<ExperientialItemGridItem>(itemGO, false);
														if (itemBehaviour != null)
														{
																m_availableGridItems.Add(itemBehaviour);

																itemBehaviour.Populate(itemModel as ExperientialItemModel);
																
																// With add and remove turned off and the action set
																// to Callback, a click only reaches
																// OnAvailableItemClick.
																itemBehaviour.isAddable = false;
																itemBehaviour.isRemoveable = false;
																itemBehaviour.clickAction = ExperientialItemGridItem.Action.Callback;
																itemBehaviour.clickListeners += OnAvailableItemClick;

																++itemCount;
														}

														RefreshAvailableItemInteractable(itemBehaviour);
												}

												if (DateTime.UtcNow > timeForNextYield)
												{
														timeForNextYield = DateTime.UtcNow.AddMilliseconds(45);

														UIUtil.FitGridToContents(availableItemsGrid, itemCount);
														yield return new WaitForEndOfFrame();
												}
										}

										// A final pass over the full list, since the interactable
										// hook can depend on the whole selection.
										RefreshAvailableItemsInteractable();

										UIUtil.FitGridToContents(availableItemsGrid, itemCount);
								}
						}
				}
		}
		
		protected void AddAvailableItem(ExperientialItemGridItem gridItem)
		{
				// The click is ignored without a model, without a selected grid, or at the limit;
				// with a limit of 4 and 4 selected, the candidate stays unselected.
				if (gridItem.model != null && selectedItemsGrid && m_selectedGridItems.Count < m_selectedItemLimit)
				{
						GameObject selectedGridItemGO = UIUtil.AddChild(selectedItemsGrid.gameObject, gridItemPrefab);
						ExperientialItemGridItem selectedGridItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(selectedGridItemGO, false);
						if (selectedGridItem != null)
						{
								selectedGridItem.Populate(gridItem.model);
								
								selectedGridItem.isAddable = false;
								selectedGridItem.isRemoveable = false;
								selectedGridItem.clickAction = ExperientialItemGridItem.Action.Callback;
								selectedGridItem.clickListeners += OnSelectedItemClick;
						}
						
						// Records copy → original so either grid can later remove the pair.
						m_selectedGridItems[selectedGridItem] = gridItem;
						
						// Marking the original selected makes its next click take the removal
						// branch.
						gridItem.isSelected = true;
						gridItem.isAddable = false;
						
						RefreshAcceptButton();
						RefreshPreviewValues();
						RefreshAvailableItemsInteractable();
				}
		}

		protected void RemoveSelectedItem(ExperientialItemGridItem gridItem)
		{
				if (gridItem.model != null)
				{
						// The copy must be a key in the map; its original is unmarked so it can be
						// picked again.
						ExperientialItemGridItem availableGridItem = m_selectedGridItems[gridItem];
						availableGridItem.isSelected = false;

						m_selectedGridItems.Remove(gridItem);

						// Only the copy is destroyed; the original stays in the available grid.
						Destroy(gridItem.gameObject);
						
						RefreshAcceptButton();
						RefreshPreviewValues();
						RefreshAvailableItemsInteractable();
				}
		}
		
		/// <summary>
		/// Prefers the unit panel when it holds a preview object and falls back to the equipment
		/// panel; with neither, no effect plays.
		/// </summary>
		protected void ShowFusionEffect()
		{
				if (fusionPFX)
				{
						GameObjectPreviewPanel previewPanel = null;

						if (unitPreviewPanel && unitPreviewPanel.previewObject)
						{
								previewPanel = unitPreviewPanel;
						}
						else if (equipmentPreviewPanel && equipmentPreviewPanel.previewObject)
						{
								previewPanel = equipmentPreviewPanel;
						}

						if (previewPanel)
						{
								GameObject pfxGO = Instantiate(fusionPFX, Vector3.zero, Quaternion.identity) as GameObject;
								pfxGO.transform.parent = previewPanel.gameObject.transform;
								// Moved -1000 on z in front of the preview and given the panel's
								// layer so it renders with it; destroyed after 5 seconds.
								pfxGO.transform.localPosition = Vector3.zero + new Vector3(0, 0, -1000f);
								pfxGO.transform.localScale = Vector3.one;
								LayerUtil.SetLayer(pfxGO, previewPanel.gameObject.layer);
								Destroy(pfxGO, 5f);
						}
				}
		}

		protected void DisplayRevealDialog()
		{
				// Stacked and kept so OnFusionComplete can fill it once the server replies.
				m_revealFlowStartDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>();
				m_revealFlowStartDialog.combineResources = true;
				
				m_revealFlowStartDialog.RegisterTracking("Item Fusion Level Up", "Fusion", string.Empty);
				m_revealFlowStartDialog.revealLocKey = "LootRevealItemFusion";
				m_revealFlowStartDialog.background.alpha = 0.8f;
				m_revealFlowStartDialog.backgroundCoins.gameObject.SetActive(false);
				RectTransform rectTransform = (RectTransform) m_revealFlowStartDialog.transform;
				// Moved forward 1000 on z like the fusion effect.
				rectTransform.localPosition += new Vector3(0, 0, -1000);
		}
}
