using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Models;

// Manages a unit grid so that the player can review and edit their active squad of units
public class SquadDialog : BaseDialog 
{
	// Widgets
	public GridLayoutGroup activeUnitsGrid;

	// Prefabs
	public GameObject activeUnitPrefab;

	// Multiple instances can exist since there's no drag-and-drop
	private SquadUnitGridItem[] m_activeGridItems = new SquadUnitGridItem[4];

	#region Lifecycle

    protected override void Start()
    {
        base.Start();

        Populate();
    }

	public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if(refreshDialog)
        {
            Populate();
            m_refreshDialogOnBack = true;
        }
    }

	// Populates the dialog
	public void Populate()
	{
		// Stop any existing routines
		StopCoroutine("PopulateAsync");
		StartCoroutine("PopulateAsync");
	}

	private IEnumerator PopulateAsync()
	{
		// Wait a frame so that things are laid out properly
		yield return new WaitForEndOfFrame();

		if (activeUnitsGrid != null && activeUnitPrefab != null)
		{
			GameObjectUtil.DestroyChildren(activeUnitsGrid.gameObject);

			UnitItemModel[] squadModels = MonoBehaviourSingleton<SquadManager>.instance.GetSquadUnitModels();

			for(int i = 0; i < squadModels.Length; ++i)
			{
				UnitItemModel currSquadModel = squadModels[i];

				// Add the grid item
				GameObject itemGO = UIUtil.AddChild(activeUnitsGrid.gameObject, activeUnitPrefab, false);
				GameObjectUtil.StripCloneFromGameObjectName(itemGO);
				itemGO.name += "_" + i;

				// Populate the item behavior
				SquadUnitGridItem itemBehaviour = GameObjectUtil.GetComponent<SquadUnitGridItem>(itemGO, false);
				if (itemBehaviour != null)
				{
					itemBehaviour.Initialize(i, OnItemAdded, OnItemRemoved, OnItemSwapped);
					itemBehaviour.Populate(currSquadModel, "SwapIn", 1f);
		
					m_activeGridItems[i] = itemBehaviour;

					if(ItemHelper.instance != null && currSquadModel != null)
					{
						bool hasBetterItem = ItemHelper.instance.HasBetterEquipmentAvailable(currSquadModel);
						UIUtil.SetNotificationDotVisibility(itemGO, hasBetterItem, Color.green, true);
					}
				}
			}

			RefreshInteractabilityOfItems();
		}
	}

	#endregion

	#region Widget Callbacks

	public void OnItemSwapped(SquadUnitGridItem gridItem)
	{
		m_refreshDialogOnBack = true;
	}

	public void OnItemAdded(SquadUnitGridItem gridItem)
	{
		m_refreshDialogOnBack = true;
		RefreshInteractabilityOfItems();
	}

	public void OnItemRemoved(SquadUnitGridItem gridItem)
	{
		m_refreshDialogOnBack = true;
		RefreshInteractabilityOfItems();
	}

	#endregion

	#region Private Utility

	private void RefreshInteractabilityOfItems()
	{
		int numOfPopulatedItems = 0;

		// Need to determine if we are down to a single unit
		foreach(SquadUnitGridItem gridItem in m_activeGridItems)
		{
			if(gridItem.model != null)
			{
				++numOfPopulatedItems;
			}
		}

		// If only one unit remains, only the empty slots are interactable
		foreach(SquadUnitGridItem gridItem in m_activeGridItems)
		{
			gridItem.interactable = (numOfPopulatedItems > 1 || gridItem.model == null);

			if(ItemHelper.instance != null && gridItem.model != null)
			{
				bool hasBetterItem = ItemHelper.instance.HasBetterEquipmentAvailable(gridItem.model as UnitItemModel);
				UIUtil.SetNotificationDotVisibility(gridItem.gameObject, hasBetterItem, Color.green, true);
			}
		}
	}

	#endregion
}
