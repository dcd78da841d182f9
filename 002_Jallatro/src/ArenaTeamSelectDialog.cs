using System.Collections;
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class ArenaTeamSelectDialog : BaseDialog
{
	public Text waveText;
	public GameObject missingGridItemPrefab;
	public GameObject gridItemPrefab;
	public ItemFilterPanel filterPanel;
	public GridLayoutGroup itemsLayoutGroup;
	public LayoutGroup teamLayoutGroup;

	public ArenaContext context { get; private set; }
	public int wave { get; private set; }

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);
		if (refreshDialog)
		{
			RefreshUnits();
		}
	}

	private void OnTeamGridItemClick(ExperientialItemGridItem gridItem)
	{
		m_refreshDialogOnBack = true;
		ArenaHelper.instance.RemoveUnitFromWave(context, wave, gridItem.model as UnitItemModel);
		Populate(context, wave, false);
		UpdateGridInteractibility();
	}

	private void OnListGridItemClick(ExperientialItemGridItem gridItem)
	{
		m_refreshDialogOnBack = true;
		ArenaHelper.instance.AddUnitToWave(context, wave, gridItem.model as UnitItemModel);
		gridItem.interactable = false;
		gridItem.textLarge.text = LocalizationHelper.Instance.GetText("ArenaWave", new Dictionary<string, string>{{ "waveNumber", (wave + 1).ToString() }});
		Populate(context, wave, false);
		UpdateGridInteractibility();
	}

	public void Populate(ArenaContext context, int wave, bool refreshUnits = true)
	{
		this.context = context;
		this.wave = wave;

		string title = LocalizationHelper.Instance.GetText("DialogTitle_ArenaTeamSelectDialog", null);
		string separator = " ";
		SetTitleText(title + separator + (wave + 1));
		if (waveText)
		{
			waveText.text = LocalizationHelper.Instance.GetText("ArenaWave", new Dictionary<string, string>{{ "waveNumber", (wave + 1).ToString() }});
		}

		// Destroy previous children.
		GameObjectUtil.DestroyChildren(teamLayoutGroup.gameObject);

		// Get the wave.
		List<UnitItemModel> models = ArenaHelper.instance.GetWave(context, wave);

		// Create the grid items. ALWAYS 4 of them.
		for (int i = 0; i < 4; i++)
		{
			UnitItemModel model = i < models.Count ? models[i] : null;
			GameObject gridItemPrefabToUse = model != null ? gridItemPrefab : missingGridItemPrefab;

			// Create the grid item object.
			GameObject gridItemObject = UIUtil.AddChild(teamLayoutGroup.gameObject, gridItemPrefabToUse, false);
			ExperientialItemGridItem gridItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(gridItemObject, false);
			if (gridItem != null)
			{
				if (model != null)
				{
					// Close buttons for team units.
					gridItem.closeButton.SetActive(true);

					// Prepare the grid item.
					gridItem.Populate(model);
					gridItem.interactable = true;
					gridItem.isAddable = false;
					gridItem.isRemoveable = false;
					gridItem.isSelected = false;

					// Only the lead should have the leader icon attached.
					if (i == 0)
					{
						gridItem.iconSmall.gameObject.SetActive(true);
					}

					// Add the remove unit listener.
					gridItem.clickListeners += OnTeamGridItemClick;
				}

				// Display a request to the user of which unit is required here.
				else
				{
					gridItem.textLarge.gameObject.SetActive(true);
				}
			}
		}

		// Populate the unit list.
		if (refreshUnits)
		{
			RefreshUnits();
		}
	}

	public void RefreshUnits()
	{
		StopAllCoroutines();
		StartCoroutine(RefreshUnitsAsync());
	}

	public string filterId
	{
		get { return "Filter" + GetType().Name; }
	}

	public IEnumerator RefreshUnitsAsync()
	{
		// Destroy currently loaded children.
		GameObjectUtil.DestroyChildren(itemsLayoutGroup.gameObject);

		int gridItemCount = 0;
		FilterOption filterOptions = ExperientialItemSelectDialog.GetLocalFilter(filterId);

		// Filter out disallowed items.
		List<ItemModel> unfilteredModels = ItemUtil.FilterItemsOfType(MonoBehaviourSingleton<UserManager>.instance.items, typeof (UnitItemModel));
		if (unfilteredModels != null)
		{
			unfilteredModels.Sort();

			List<ExperientialItemSelectEntry> filteredEntries = new List<ExperientialItemSelectEntry>();
			foreach (ItemModel currModel in unfilteredModels)
			{
				ExperientialItemModel itemModel = currModel as ExperientialItemModel;

				// Keep only experiential items that pass the active filter.
				if (itemModel != null)
				{
					if (filterOptions == FilterOption.None || ExperientialItemSelectDialog.IsExperientialItemFiltered(itemModel, filterOptions))
					{
						ExperientialItemSelectEntry entry = new ExperientialItemSelectEntry();
						entry.model = itemModel;
						filteredEntries.Add(entry);
					}
				}
			}

			// Fit the grid to contents.
			UIUtil.FitGridToContents(itemsLayoutGroup, filteredEntries.Count);

			// Refresh the item filter list.
			if (filterPanel != null && filterPanel.gameObject.activeInHierarchy)
			{
				filterPanel.filterId = filterId;
				filterPanel.Refresh(filterOptions, filteredEntries.Count);
			}

			float approximateItemDelay = 0f;

			// Instantiate the grid items per model.
			if (itemsLayoutGroup && gridItemPrefab)
			{
				foreach (ExperientialItemSelectEntry currEntry in filteredEntries)
				{
					// Create the grid item object.
					GameObject itemGO = UIUtil.AddChild(itemsLayoutGroup.gameObject, gridItemPrefab, false);

					// Rename it (helps with debugging in the editor).
					GameObjectUtil.StripCloneFromGameObjectName(itemGO);
					itemGO.name += "_" + gridItemCount;

					// Load each item with a slight delay.
					float loadDelay = gridItemCount * approximateItemDelay;
					ExperientialItemGridItem itemBehaviour = GameObjectUtil.GetComponent<ExperientialItemGridItem>(itemGO, false);
					if (itemBehaviour != null)
					{
						System.DateTime timeItTookToPopulate = System.DateTime.UtcNow;
						itemBehaviour.Populate(currEntry.model, loadDelay);
						float secondsToLoad = (float)System.DateTime.UtcNow.Subtract(timeItTookToPopulate).TotalSeconds;
						if (approximateItemDelay == 0 && secondsToLoad > 0)
						{
							approximateItemDelay = secondsToLoad;
						}
						itemBehaviour.interactable = currEntry.isInteractable;
						itemBehaviour.ShowMessage(currEntry.messageText, currEntry.messageColor);
						itemBehaviour.isAddable = false;
						itemBehaviour.isRemoveable = false;
						itemBehaviour.isSelected = false;
						itemBehaviour.clickListeners += OnListGridItemClick;
						itemBehaviour.interactable = false;
					}

					gridItemCount++;
					if (gridItemCount % 4 == 0)
					{
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}

		UpdateGridInteractibility();
	}

	private void UpdateGridInteractibility()
	{
		// Check for an open slot.
		bool hasOpenSlot = ArenaHelper.instance.GetNumEmptySlots(context, wave) > 0;

		// Update each grid item.
		ExperientialItemGridItem[] gridItems = itemsLayoutGroup.GetComponentsInChildren<ExperientialItemGridItem>();
		foreach (ExperientialItemGridItem gridItem in gridItems)
		{
			// Determine if it's interactable.
			bool interactable = false;

			// If it's already on this team.
			UnitItemModel model = (UnitItemModel)gridItem.model;
			int index = ArenaHelper.instance.GetWaveIndexByUnit(context, model);
			if (index >= 0)
			{
				// Don't let the user select the same unit onto a wave twice.
				gridItem.textLarge.text = LocalizationHelper.Instance.GetText("ArenaWave", new Dictionary<string, string>{{ "waveNumber", (index + 1).ToString() }});
			}

			// If the unit is allowed in the wave.
			else
			{
				// And if the team has room for a slot.
				if (hasOpenSlot)
				{
					// Then they should be able to select the unit.
					interactable = true;
				}
				gridItem.textLarge.text = string.Empty;
			}

			// Update the state.
			gridItem.interactable = interactable;
		}
	}
}
