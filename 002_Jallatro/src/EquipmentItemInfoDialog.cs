using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Dialog to display information about an equipment item
/// </summary>
public class EquipmentItemInfoDialog : ExperientialItemInfoDialog
{	
	/// <summary>
	/// UI Element to display preview item
	/// </summary>
	public EquipmentItemPreviewPanel previewPanel;

	/// <summary>
	/// UI Element to display required user level
	/// </summary>
	public Text requiredLevelText;

	/// <summary>
	/// UI Element where unit button is parented
	/// </summary>
	public GameObject unitPanel;

	/// <summary>
	/// UI Element to display unit icon
	/// </summary>
	public Image unitIcon;

	/// <summary>
	/// UI Element to display star rating of unit
	/// </summary>
	public RankStarsBehaviour unitRankStars;

	/// <summary>
	/// UI Element where the school display widget is parented
	/// </summary>
	public GameObject schoolContainer;
 
	/// <summary>
	/// Equipment model instance
	/// </summary>
	public EquipmentItemModel model { get { return m_model as EquipmentItemModel; } }

	/// <summary>
	/// Populate this dialog
	/// </summary>
	/// <param name="model">Experiential item model instance</param>
	public override void Populate(ExperientialItemModel model)
	{
		base.Populate(model);

		SetTitleText(LocalizationHelper.Instance.GetItemName(model.name));

		if (m_model != null)
		{
			// Display the item among the unit in a preview panel
			EquipmentItemModel equipmentModel = m_model as EquipmentItemModel;
			if (model is EquipmentItemModel && previewPanel)
			{
				previewPanel.Populate(model as EquipmentItemModel, false);
                previewPanel.gameObject.SetActive(true);

				// Remove item icon because we are displaying the item among the unit
				if (iconImage)
				{
					iconImage.gameObject.SetActive(false);
				}

				// Populate stats panel with visible stats from item attached to unit in preview panel
				if (attributesPanel)
				{
					attributesPanel.Populate(ItemUtil.GetItemStats(previewPanel.previewObject), false);
				}
			}

			if (requiredLevelText)
			{
				requiredLevelText.text = string.Empty;
			}

            // If item is equipped to unit, then show a button in the bottom right corner to access the unit's dialog
            bool equippedToUnit = false;
			if (equipmentModel != null && !string.IsNullOrEmpty(equipmentModel.unitObjectId))
            {
				var unit = ItemHelper.instance.GetUnit(equipmentModel);
                if (unit != null)
                {
                    equippedToUnit = true;
                    if (unitIcon)
                    {
                        unitIcon.sprite = SpriteHelper.instance.GetItemIcon(unit);
                    }

                    if (unitRankStars)
                    {
                        unitRankStars.Initialize(unit, true);
                    }
                }
			}
			if (unitPanel)
			{
                unitPanel.SetActive(equippedToUnit);
			}

			if (SchoolUtil.AreSchoolsEnabled() && schoolContainer != null)
			{
				schoolContainer.SetActive(true);
				var schoolWidget = schoolContainer.GetComponentInChildren<SchoolDisplayWidget>();
				if (schoolWidget)
				{
					schoolWidget.Populate(m_model.name, false);
				}
			}
		}
	}
}
