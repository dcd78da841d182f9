/*
 * Shows one squad slot. A filled slot shows a unit preview, its stats and an XP bar; an empty slot
 * shows an add button or a lock icon, depending on the user's level. Initialize stores the slot
 * position and the owner's callbacks and sets isAddable and isRemoveable, then Populate restarts a
 * coroutine that fills the view. Add and swap each open a selection dialog whose clicks call back
 * here. The callback updates SquadManager, repopulates with the "Emote" animation and notifies the
 * owner. Remove updates SquadManager, clears the slot and notifies the owner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Models;

public class SquadUnitGridItem : ExperientialItemGridItem
{
	public GameObject populatedPanel;
	public UnitItemPreviewPanel previewPanel;
	public ItemStatsPanel attributesPanel;
	public XPBarBehaviour xpBar;

	public GameObject unpopulatedPanel;
	public Text instructionsText;
	public Image lockIcon;

	/// <summary>
	/// Slot index in the squad, set by Initialize; used both to place added units and to look up
	/// the user level the slot needs.
	/// </summary>
	private int m_position;
	/// <summary>
	/// Handle of the running PopulateAsync, kept so a newer Populate can stop it while it is still
	/// waiting for the preview object.
	/// </summary>
	private Coroutine m_populateCoroutine;

	public delegate void ItemAddedOrRemovedDelegate(SquadUnitGridItem gridItem);
	/// <summary>
	/// Owner callbacks; each one is assigned only when Initialize gets a non-null delegate, so
	/// every call site checks for null first.
	/// </summary>
	private event ItemAddedOrRemovedDelegate m_itemAddedCallback;
	private event ItemAddedOrRemovedDelegate m_itemRemovedCallback;
	private event ItemAddedOrRemovedDelegate m_itemSwappedCallback;

	/// <summary>
	/// Null when the slot is empty or when the base model is not a UnitItemModel.
	/// </summary>
	public UnitItemModel unitModel
	{
		get { return m_model as UnitItemModel; }
	}
	
	public override void OnAddButtonClick()
	{
		// Prompt dialog to set selected item
		ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
		if(dialog != null)
		{
			dialog.gridItemClickAction = ExperientialItemGridItem.Action.Callback;
			// Clicking a unit in the dialog now runs OnAddSelectedItem with the chosen grid item.
			dialog.gridItemClickListeners += new ButtonClickDelegate(OnAddSelectedItem);
			
			FilterOption filterOption = ExperientialItemSelectDialog.GetLocalFilter("SquadUnit");
			dialog.Populate(typeof(UnitItemModel), filterOption, ExperientialItemSelectDialog.InteractableOption.NotInSquad);
		}
	}

	public override void OnRemoveButtonClick()
	{
		// Remove from squad and refresh view
		SquadManager.instance.RemoveUnitFromSquad(unitModel, false);
		// Populating with null switches to the empty panel and works out the lock state and
		// add-button dot again.
		Populate(null);

		UIUtil.SetNotificationDotVisibility(gameObject, false, Color.green, true);
		
		if(m_itemRemovedCallback != null)
		{
			m_itemRemovedCallback(this);
		}
	}

	public void OnSwapButtonClick()
	{
		// Prompt dialog to select new item
		ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
		if(dialog != null)
		{
			dialog.gridItemClickAction = ExperientialItemGridItem.Action.Callback;
			dialog.gridItemClickListeners += new ButtonClickDelegate(OnSwapSelectedItem);
			
			dialog.Populate(typeof(UnitItemModel), "SquadDialog", ExperientialItemSelectDialog.InteractableOption.NotInSquad);
		}
	}

	private void OnPreviewPanelClick(UnitItemModel inModel)
	{
		if(model == null)
		{
			return;
		}

		// Stack another info dialog so we can stay where the user left off
		UnitItemInfoDialog dialog = DialogManager.instance.StackDialog<UnitItemInfoDialog>();
		if(dialog != null)
		{
			dialog.Populate(model);
		}
	}

	private void OnAddSelectedItem(ExperientialItemGridItem gridItem)
	{
		// The callback replaces our current dialog, so we need to go back before it's really useful
		DialogManager.instance.currentDialog.Back();

		UnitItemModel inModel = gridItem.model as UnitItemModel;
		if(inModel != null)
		{
			// The unit is stored at this slot's position, then shown with the "Emote" load
			// animation.
			SquadManager.instance.AddUnitToSquad(inModel, m_position);
			Populate(inModel, "Emote");

			if(m_itemAddedCallback != null)
			{
				m_itemAddedCallback(this);
			}
		}
	}

	private void OnSwapSelectedItem(ExperientialItemGridItem gridItem)
	{
		// The callback replaces our current dialog, so we need to go back before it's really useful
		DialogManager.instance.currentDialog.Back();

		UnitItemModel inModel = gridItem.model as UnitItemModel;
		// Both the current unit and the chosen one must exist; otherwise the squad is left
		// unchanged and no callback fires, although the dialog was already closed.
		if(model != null && inModel != null)
		{
			// unitModel still refers to the old unit here, because Populate has not yet replaced
			// the model.
			SquadManager.instance.ReplaceUnitInSquad(unitModel, inModel);
			Populate(inModel, "Emote");

			if(m_itemSwappedCallback != null)
			{
				m_itemSwappedCallback(this);
			}
		}
	}

	public void Initialize(int position, ItemAddedOrRemovedDelegate itemAddedCallback, ItemAddedOrRemovedDelegate itemRemovedCallback, ItemAddedOrRemovedDelegate itemSwappedCallback)
	{
		// Keep track of which position we are in
		m_position = position;

		if(itemAddedCallback != null)
		{
			m_itemAddedCallback = itemAddedCallback;
			isAddable = true;
		}
		if(itemRemovedCallback != null)
		{
			m_itemRemovedCallback = itemRemovedCallback;
			isRemoveable = true;
		}
		if(itemSwappedCallback != null)
		{
			m_itemSwappedCallback = itemSwappedCallback;
		}

		clickAction = Action.None;
	}

	public void Populate(UnitItemModel popModel, string onLoadAnimationName = "", float delay = 0.25f)
	{
		// Stopping the older coroutine keeps it from finishing later and overwriting the stats of
		// the newer model.
		if(m_populateCoroutine != null)
		{
			StopCoroutine(m_populateCoroutine);
		}
		m_populateCoroutine = StartCoroutine(PopulateAsync(popModel, onLoadAnimationName, delay));
	}
	
	public IEnumerator PopulateAsync(UnitItemModel popModel, string onLoadAnimationName = "", float delay = 0.25f)
	{
		// Populate ExperientialItemGridItem with a UnitItemModel 
		base.Populate(popModel);

		bool isPopulated = (unitModel != null);
		
		
		// Show relevant panel depending on whether or not popModel is populated or not
		if(populatedPanel != null)
		{
			populatedPanel.SetActive(isPopulated);
		}
		if(unpopulatedPanel != null)
		{
			unpopulatedPanel.SetActive(!isPopulated);
		}

		if(isPopulated)
		{
			if(previewPanel != null)
			{
				previewPanel.Populate(unitModel, false, onLoadAnimationName, OnPreviewPanelClick, delay);
				if(attributesPanel != null)
				{
					attributesPanel.Clear();
				}
				
				
				// Stats are read from the spawned preview object, so the coroutine polls every 0.2
				// seconds until it exists; if it never appears, the coroutine waits until a later
				// Populate stops it.
				while(previewPanel.previewObject == null)
				{
					yield return new WaitForSeconds(0.2f);
				}
				if(attributesPanel != null)
				{
					attributesPanel.Populate(ItemUtil.GetItemStats(previewPanel.previewObject));
				}
			}
			
			if(xpBar != null)
			{
				xpBar.Initialize(model);
			}
		}
		else
		{
			// Example: a slot that needs level 10, with the user at level 9, is locked. Its add
			// button is hidden, the lock icon is shown and the text asks for level 10.
			int requiredUserLevel = UnitItemUtil.GetSquadPositionRequiredUserLevel(m_position);
			bool isPositionUnlocked = UserHelper.instance.GetLevel() >= requiredUserLevel;

			if(addButton != null)
			{
				addButton.gameObject.SetActive(isPositionUnlocked);

				// Only show the grid item as available if there is an open slot to fill somewhere in the squad
				if(isPositionUnlocked)
				{
					// The green-free dot on the add button appears only while the squad still has
					// slots that can be filled.
					UIUtil.SetNotificationDotVisibility(addButton.gameObject, SquadManager.instance.HasAvailableSlotsThatCanBeFilled());
				}
			}
			if(lockIcon != null)
			{
				lockIcon.gameObject.SetActive(!isPositionUnlocked);
			}
			if(instructionsText != null)
			{
				instructionsText.text = isPositionUnlocked ? LocalizationHelper.Instance.GetPrefixedText("AddUnit", "DialogLabel_") : LocalizationHelper.Instance.GetText("DialogLabel_RequiresUserLevel", new System.Collections.Generic.Dictionary<string, string> {{"requiredLevel", requiredUserLevel.ToString()}});
			}
		}
	}
}
