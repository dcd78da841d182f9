/*
 * Detail screen for a unit item. Populate lets the base class store the model, then starts a
 * coroutine. The coroutine sets the title, clears the attributes and loads the 3D preview, then
 * waits until the preview object exists. Only then can it read stats and the AbilitySet from that
 * object. After that it rebuilds the ability grid, the four equipment slots and the optional
 * school widget. Clicking an equipment slot stacks an EquipmentChangeDialog for that slot.
 * Unstacking with refresh repopulates everything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using Jallatro.Utils;

public class UnitItemInfoDialog : ExperientialItemInfoDialog
{
	public UnitItemPreviewPanel previewPanel;

    [Header("School")]
    public GameObject schoolContainer;

	[Header("Equipment Panel")]
	public GameObject equipmentItemPrefab;
    public GameObject weaponEquipmentContainer;
    public GameObject amuletEquipmentContainer;
    public GameObject rightRingEquipmentContainer;
    public GameObject leftRingEquipmentContainer;

	[Header("Ability Panel")]
	public GameObject abilityGrid;
	public GameObject abilityPrefab;

	/// <summary>
	/// Kept so that a new Populate stops the running coroutine, and two runs never fill the same
	/// containers at once.
	/// </summary>
	private Coroutine m_populateRoutine;

	/// <summary>
	/// Yields null when the stored model is not a unit item.
	/// </summary>
	public Jallatro.Data.Models.UnitItemModel model
	{
		get { return m_model as Jallatro.Data.Models.UnitItemModel; }
	}
    
    protected override void Awake()
    {
        base.Awake();

        // Hidden by default. It becomes visible only when schools are enabled during
        // PopulateAsync.
        schoolContainer.SetActive(false);
    }

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);

		if (refreshDialog)
		{
			// Repopulates from the already stored m_model, rebuilding every panel.
			Populate(m_model);
		}
	}

    public void OnWeaponButtonClick(ExperientialItemGridItem gridItem)
    {
        DisplayEquipmentChangeDialog(EquipmentSlot.Weapon);
    }

    public void OnAmuletButtonClick(ExperientialItemGridItem gridItem)
    {
        DisplayEquipmentChangeDialog(EquipmentSlot.Amulet);
    }

    public void OnRightRingButtonClick(ExperientialItemGridItem gridItem)
    {
        DisplayEquipmentChangeDialog(EquipmentSlot.RightRing);
    }

    public void OnLeftRingButtonClick(ExperientialItemGridItem gridItem)
    {
        DisplayEquipmentChangeDialog(EquipmentSlot.LeftRing);
    }

    private void DisplayEquipmentChangeDialog(EquipmentSlot equipmentSlot)
    {
        if (m_model != null && m_model is Jallatro.Data.Models.UnitItemModel)
        {
            // The equipment currently in the chosen slot is passed so the change dialog can show
            // it.
            EquipmentChangeDialog dialog = DialogManager.instance.StackDialog<EquipmentChangeDialog>(true);
            dialog.Populate(equipmentSlot, Jallatro.Helpers.ItemHelper.instance.GetEquipment(m_model as Jallatro.Data.Models.UnitItemModel, equipmentSlot));
        }
    }

	public override void Populate(Jallatro.Data.Models.ExperientialItemModel model)
	{
		base.Populate(model);
		
		if (m_populateRoutine != null)
		{
			StopCoroutine(m_populateRoutine);
		}
		m_populateRoutine = StartCoroutine(PopulateAsync(model));
	}
	
	/// <summary>
	/// Works from m_model, which base.Populate has just set, not from the parameter. unitModel
	/// stays null if the model is not a unit item.
	/// </summary>
	public IEnumerator PopulateAsync(Jallatro.Data.Models.ExperientialItemModel model)
	{
		if (m_model != null)
		{
			Jallatro.Data.Models.UnitItemModel unitModel = m_model as Jallatro.Data.Models.UnitItemModel;

            SetTitleText(Jallatro.Helpers.LocalizationHelper.Instance.GetItemName(m_model.name));

			if (previewPanel)
			{   
                // Clear the attributes so it doesn't retain data if it doesn't have the configuration to
                // populate the data i.e.: population of a unit item with rank but not rank config.
                if (attributesPanel)
                {
                    attributesPanel.Clear();
                }

                previewPanel.Populate(unitModel);

				// Polls once per frame, and nothing below runs until the preview object exists.
				// Stats and abilities are both read from that object.
				while (previewPanel.previewObject == null)
				{
					yield return new WaitForEndOfFrame();
				}
                // Fix bug when trying to update the equipment and power when going back and fourth
                // from this screen to a unit selection screen with empty slots.
                RefreshStats();
                
				if (abilityGrid && abilityPrefab)
				{
					GameObjectUtil.DestroyChildren(abilityGrid.gameObject);
					AbilitySet abilitySet = GameObjectUtil.GetComponent<AbilitySet>(previewPanel.previewObject);

					if (abilitySet)
					{
						// Caps the grid at the item's max rank. Example: 4 abilities with max rank
						// 3 gives 3 grid items.
						int numAbilities = Mathf.Min(abilitySet.abilities.Length, Jallatro.Utils.ExperientialItemUtil.GetMaxRank(m_model));
                        
						for (int i = 0; i < numAbilities; i++)
						{
							AbilitySet.Ability ability = abilitySet.abilities[i];
							GameObject gridItem = UIUtil.AddChild(abilityGrid, abilityPrefab);
							gridItem.name = "UnitInfoAbilityGridItem_" + i;

							UnitInfoAbilityGridItem abilityGridItem = GameObjectUtil.GetComponent<UnitInfoAbilityGridItem>(gridItem);

							if (abilityGridItem != null)
							{
								// Passes i + 1 so the first ability is number 1. This matches the
								// rank comparison in UnitAbilityInfoDialog.
								abilityGridItem.Populate(unitModel, ability, i + 1);
							}
						}
					}
				}
			}
		
			// Populate the equipment panel
			if (equipmentItemPrefab)
			{
				// Each slot is emptied before a new prefab is added. Repeated populates therefore
				// never stack duplicate items or duplicate click listeners.
				GameObjectUtil.DestroyChildren(weaponEquipmentContainer);
				GameObject weaponEquipment = UIUtil.AddChild(weaponEquipmentContainer, equipmentItemPrefab);
                
                ExperientialItemGridItem weaponPanel = weaponEquipment.GetComponentInChildren<ExperientialItemGridItem>();

                if (weaponPanel)
				{
                    CreateEquipmentButton(weaponPanel, unitModel, EquipmentSlot.Weapon, OnWeaponButtonClick);
				}
                
				GameObjectUtil.DestroyChildren(amuletEquipmentContainer);
				GameObject amuletEquipment = UIUtil.AddChild(amuletEquipmentContainer, equipmentItemPrefab);

                ExperientialItemGridItem amuletPanel = amuletEquipment.GetComponentInChildren<ExperientialItemGridItem>();

                if (amuletPanel)
                {
                    CreateEquipmentButton(amuletPanel, unitModel, EquipmentSlot.Amulet, OnAmuletButtonClick);
                }

				GameObjectUtil.DestroyChildren(rightRingEquipmentContainer);
                GameObject rightRingEquipment = UIUtil.AddChild(rightRingEquipmentContainer, equipmentItemPrefab);
                
                ExperientialItemGridItem rightRingPanel = rightRingEquipment.GetComponentInChildren<ExperientialItemGridItem>();
                
                if (rightRingPanel)
                {
                    CreateEquipmentButton(rightRingPanel, unitModel, EquipmentSlot.RightRing, OnRightRingButtonClick);
                }
                
				GameObjectUtil.DestroyChildren(leftRingEquipmentContainer);
                GameObject leftRightEquipment = UIUtil.AddChild(leftRingEquipmentContainer, equipmentItemPrefab);
                
                ExperientialItemGridItem leftRingPanel = leftRightEquipment.GetComponentInChildren<ExperientialItemGridItem>();
                
                if (leftRingPanel)
                {
                    CreateEquipmentButton(leftRingPanel, unitModel, EquipmentSlot.LeftRing, OnLeftRingButtonClick);
                }
			}

            // The widget is shown and filled only when schools are enabled. Otherwise it stays
            // hidden as set in Awake.
            if (Jallatro.Utils.SchoolUtil.AreSchoolsEnabled() && schoolContainer != null)
            {
                schoolContainer.SetActive(true);
                SchoolDisplayWidget displayWidget = schoolContainer.GetComponentInChildren<SchoolDisplayWidget>();

                if (displayWidget)
                {
                    displayWidget.Populate(m_model.name, false);
                }
            }
		}
	}

	private void RefreshStats()
	{
		if (attributesPanel)
		{
			attributesPanel.Populate(ItemUtil.GetItemStats(previewPanel.previewObject));
		}
	}

    /// <summary>
    /// Fills the slot with the equipped item, marks possible upgrades, hides the small icon and
    /// routes clicks to the given handler instead of the item's default action.
    /// </summary>
    private void CreateEquipmentButton(ExperientialItemGridItem item, Jallatro.Data.Models.UnitItemModel unitModel, EquipmentSlot slot, ExperientialItemGridItem.ButtonClickDelegate listener)
    {
        item.Populate(Jallatro.Helpers.ItemHelper.instance.GetEquipment(unitModel, slot));
        CheckForGreenDot(item, slot);
        item.iconSmall.gameObject.SetActive(false);
        item.clickAction = ExperientialItemGridItem.Action.Callback;
        item.clickListeners += listener;
    }

    /// <summary>
    /// Shows a green notification dot when the helper finds better equipment for this slot.
    /// </summary>
    private void CheckForGreenDot(ExperientialItemGridItem panel, EquipmentSlot slot)
    {
        if (m_model == null)
        {
            return;
        }

        bool displayDot = Jallatro.Helpers.ItemHelper.instance.HasBetterEquipmentAvailable(m_model as Jallatro.Data.Models.UnitItemModel, slot);
        UIUtil.SetNotificationDotVisibility(panel.gameObject, displayDot, Color.green, true);
    }
}
