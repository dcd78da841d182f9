using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Transactions;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Dialog to change the equipped gear on a unit
/// </summary>
public class EquipmentChangeDialog : BaseDialog
{
	/// <summary>
	/// UI Element to display name of the selected item
	/// </summary>
	public Text nameText;

	/// <summary>
	/// UI Element to display selected item and attached to unit
	/// </summary>
	public UnitItemPreviewPanel unitPreviewPanel;

	/// <summary>
	/// UI Element to display star rating of selected item
	/// </summary>
	public RankStarsBehaviour rankStars;

	/// <summary>
	/// UI Element to display xp progress of selected item
	/// </summary>
	public XPBarBehaviour xpBar;

	/// <summary>
	/// UI Element to display attribute stats of selected item
	/// </summary>
	public ItemStatsPanel statsPanel;

	/// <summary>
	/// UI Element to display available items of the same equipment slot
	/// </summary>
	public GridLayoutGroup availableItemsGrid;

	/// <summary>
	/// Prefab for a single grid tem of available items grid
	/// </summary>
	public GameObject gridItemPrefab;

	/// <summary>
	/// Equipment slot
	/// </summary>
	protected EquipmentSlot m_equipmentSlot;

	/// <summary>
	/// Equipment item model
	/// </summary>
	protected EquipmentItemModel m_model;

	/// <summary>
	/// Grid item of the currently equipped item
	/// </summary>
	protected ExperientialItemGridItem m_currentGridItem;

	/// <summary>
	/// Selected grid item
	/// </summary>
	protected ExperientialItemGridItem m_selectedGridItem;

	/// <summary>
	/// Equipment slot associated with this dialog
	/// </summary>
	public EquipmentSlot equipmentSlot { get { return m_equipmentSlot; } }

	/// <summary>
	/// Equipment item model associated with this dialog
	/// </summary>
	public EquipmentItemModel model { get { return m_model; } }

	/// <summary>
	/// UI Start event handler
	/// </summary>
	protected override void Start()
	{
		base.Start();
		SetAcceptButtonText(LocalizationHelper.Instance.GetPrefixedText("Equip", "DialogLabel_"));
		SetAcceptButtonInteractable(false);
	}

	/// <summary>
	/// Accept button click event handler
	/// </summary>
	public override void OnAcceptButtonClick()
	{
		if (m_model != null && m_selectedGridItem != null)
		{
			var selectedModel = m_selectedGridItem.model as EquipmentItemModel;
			if (selectedModel != null && selectedModel.objectId != m_model.objectId)
			{
				string selectedModelUnitObjectId = selectedModel.unitObjectId;
				if (!string.IsNullOrEmpty(selectedModelUnitObjectId) && UserManager.instance.items.FindItemByObjectId(selectedModelUnitObjectId) != null)
				{
					DialogHelper.DisplayConfirm(
						LocalizationHelper.Instance.GetText("ConfirmTitle_EquipmentAlreadyEquipped"),
						LocalizationHelper.Instance.GetText("ConfirmMessage_EquipmentAlreadyEquipped"),
						EquipSelectedItem);
				}
				else
				{
					EquipSelectedItem();
				}
			}
		}
	}

	/// <summary>
	/// Available item grid item click event handler
	/// </summary>
	/// <param name="gridItem">Clicked *ExperientialItemGridItem*</param>
	public void OnAvailableItemClick(ExperientialItemGridItem gridItem)
	{
		if (gridItem != m_selectedGridItem)
		{
			// Attach the new item to the preview unit
			if (unitPreviewPanel && unitPreviewPanel.previewObject)
			{
				var item = Provision.Attach(unitPreviewPanel.previewObject, m_equipmentSlot, gridItem.model as EquipmentItemModel);
				Jallatro.Utils.LayerUtil.SetLayer(item, 22, true);

				// Display the preview item stats
				if (statsPanel && item)
				{
					ItemStats compareTo = ItemUtil.GetItemStats(item);
					statsPanel.PreviewStats(compareTo);
				}
			}

			// Update the text for the new selected item
			if (nameText)
			{
				nameText.text = LocalizationHelper.Instance.GetItemName(gridItem.model.name);
			}

			// Update the rank display for the new selected item
			if (rankStars)
			{
				rankStars.Initialize(gridItem.model, true);
			}

			// Update the xp display for the new selected item
			if (xpBar)
			{
				xpBar.Initialize(gridItem.model);
			}

			// Deselect the previously selected grid item, set the newly selected grid item as selected
			m_selectedGridItem.isSelected = false;
			m_selectedGridItem = gridItem;
			m_selectedGridItem.isSelected = true;

			// Enable the confirm button if the item is not equipped to the unit already, otherwise disable it
			SetAcceptButtonInteractable(m_selectedGridItem.model != m_model);

			PlayMakerUtil.SendGlobalEvent("EQUIPMENT_SELECT");
		}
	}

	/// <summary>
	/// Populate this dialog
	/// </summary>
	/// <param name="equipmentSlot">Equipment slot associated with this dialog</param>
	/// <param name="model">Equipment item model associated with this dialog</param>
	public void Populate(EquipmentSlot equipmentSlot, EquipmentItemModel model)
	{
		m_equipmentSlot = equipmentSlot;
		m_model = model;

		if (m_model != null)
		{
			// Display the item name
			if (nameText)
			{
				nameText.text = LocalizationHelper.Instance.GetItemName(m_model.name);
			}

			// Display the item rank
			if (rankStars)
			{
				rankStars.Initialize(m_model, true);
			}

			// Display the item xp
			if (xpBar)
			{
				xpBar.Initialize(m_model);
			}

			// Display unit with associated item attached
			if (unitPreviewPanel)
			{
				UnitItemModel unit = ItemHelper.instance.GetUnit(m_model);
				if (unit != null)
				{
					unitPreviewPanel.Populate(unit, false);

					if (statsPanel && unitPreviewPanel.previewObject)
					{
						var attachedEquipment = GameObjectUtil.GetComponent<AttachedEquipment>(unitPreviewPanel.previewObject);
						
						if (attachedEquipment)
						{
							var attachedItem = attachedEquipment.GetAttachedItem(m_equipmentSlot);
							ItemStats itemStats = ItemUtil.GetItemStats(attachedItem);
							statsPanel.Populate(itemStats, false);
						}
					}
				}
			}

			// Get a list of available items of the same equipment type and list them in a grid
			if (availableItemsGrid)
			{
				GameObjectUtil.DestroyChildren(availableItemsGrid.gameObject);
				if (gridItemPrefab)
				{
					List<ItemModel> availableItemModels = null;
					if (model is WeaponItemModel)
					{
						var weaponType = WeaponType.Melee;
						var itemConfig = ItemUtil.GetItemConfig(model.name);

						if (itemConfig != null)
						{
							weaponType = itemConfig.WeaponType;
						}

						availableItemModels = ItemUtil.FilterWeaponsOfType(UserManager.instance.items, weaponType);
					}
					else
					{
						availableItemModels = ItemUtil.FilterItemsOfType(UserManager.instance.items, EquipmentItemUtil.GetEquipmentModelType(m_equipmentSlot));
					}
					
					if (availableItemModels != null)
					{
						availableItemModels.Sort();
						if (string.IsNullOrEmpty(m_model.objectId))
						{
							// If this is an example item, add it at the beginning of the list, so it's always visible
							availableItemModels.Insert(0, m_model);
						}
						else
						{
							UnitItemModel unit = ItemHelper.instance.GetUnit(m_model);
							if (unit != null)
							{
								EquipmentItemModel defaultEquipment = EquipmentItemUtil.GetDefaultEquipment(unit.name, m_equipmentSlot);
								if (defaultEquipment != null)
								{
									// If this is a user item, add the example item at the beginning of the list, so it's always visible
									availableItemModels.Insert(0, defaultEquipment);
								}
							}
						}

						int childCount = 0;
						foreach (ItemModel itemModel in availableItemModels)
						{
							EquipmentItemModel equipmentModel = itemModel as EquipmentItemModel;
							if (equipmentModel != null)
							{
								var child = UIUtil.AddChild(availableItemsGrid.gameObject, gridItemPrefab);
								child.name = "ExperientialItemGridItem_" + equipmentModel.name;
								var gridItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(child);
								if (gridItem != null)
								{
									gridItem.Populate(equipmentModel);
									gridItem.clickAction = ExperientialItemGridItem.Action.Callback;
									gridItem.clickListeners += OnAvailableItemClick;
									gridItem.isAddable = false;
									gridItem.isRemoveable = false;
									childCount++;

									// Set selected grid item if model matches
									if (equipmentModel == m_model)
									{
										gridItem.isSelected = true;
										m_currentGridItem = gridItem;
										m_selectedGridItem = gridItem;
									}
								}
							}
						}

						UIUtil.FitGridToContents(availableItemsGrid, childCount);
					}
				}
			}
		}
	}

	/// <summary>
	/// Equip the item represented by the currently selected grid item UI element
	/// </summary>
	private void EquipSelectedItem()
	{
		if (m_model != null && m_selectedGridItem != null && !string.IsNullOrEmpty(m_model.unitObjectId))
		{
			var selectedModel = m_selectedGridItem.model as EquipmentItemModel;
			if (selectedModel != null && selectedModel.objectId != m_model.objectId)
			{
				// Add a transaction that updates the user's unit with the selected equipment item
				Dictionary<string, object> args = new Dictionary<string, object>();
				if (!string.IsNullOrEmpty(selectedModel.objectId))
				{
					args.Add("unitObjectId", m_model.unitObjectId);
					args.Add("equipmentObjectId", selectedModel.objectId);
					args.Add("equipmentSlot", m_equipmentSlot.ToString());
					TransactionManager.instance.AddTransaction(new Transaction("EquipItem", args));
				}
				else
				{
					args.Add("unitObjectId", m_model.unitObjectId);
					args.Add("equipmentObjectId", m_model.objectId);
					TransactionManager.instance.AddTransaction(new Transaction("UnequipItem", args));
				}

				// Clear the objectId reference to the item loaned to this unit, if another unit had it equipped
				//  so equipmentObjectIds dictionary is "loaned" to 1 unit at a time, e.g. same item can't be equipped to more than 1 unit at a time
				UnitItemModel selectedModelUnit = ItemHelper.instance.GetUnit(selectedModel);
				if (selectedModelUnit != null)
				{
					foreach (var kvp in selectedModelUnit.equipmentObjectIds)
					{
						if (kvp.Value == selectedModel.objectId)
						{
							selectedModelUnit.equipmentObjectIds.Remove(kvp.Key);
							break;
						}
					}
				}

				// Set the objectId reference to the item loaned to this unit
				//  so equipmentObjectIds dictionary is "loaned" to 1 unit at a time, e.g. same item can't be equipped to more than 1 unit at a time
				selectedModel.unitObjectId = m_model.unitObjectId;
				m_model.unitObjectId = null;

				UnitItemModel unit = ItemHelper.instance.GetUnit(selectedModel);
				if (unit != null)
				{
					unit.equipmentObjectIds[m_equipmentSlot] = selectedModel.objectId;
				}

				// Update model and UI
				m_model = selectedModel;
				m_currentGridItem.Populate(m_currentGridItem.model);
				m_selectedGridItem.Populate(m_selectedGridItem.model);
				m_selectedGridItem.isSelected = true;
				m_currentGridItem = m_selectedGridItem;
				if (statsPanel)
				{
					statsPanel.Populate(statsPanel.previewStats, false);
				}

				// Refresh the dialog stack to update unit stats
				m_refreshDialogOnBack = true;
			}
		}

		SetAcceptButtonInteractable(false);
		PlayMakerUtil.SendGlobalEvent("EQUIP_BUTTON_CLICK");
	}
}
