/*
 * Shows either the unit or the equipment background image for a preview panel, chosen by the
 * runtime type of the item model. Both images are hidden first, so a null model or any other model
 * type leaves both hidden.
 */
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Data.Models;
using Jallatro.Utils;

public class PreviewPanelBackgroundBehaviour : MonoBehaviour
{
    public Image unitBackground;
    public Image equipmentBackground;

    public void Initialize(ExperientialItemModel model)
    {
        UpdateUnitBackground(false);
        UpdateEquipmentBackground(false);

        if (model == null)
        {
            return;
        }

        // A unit model is tested first, so a model that matched both types would show only the
        // unit background.
        if (model is UnitItemModel)
        {
            UpdateUnitBackground(true);
        }
        else if (model is EquipmentItemModel)
        {
            UpdateEquipmentBackground(true);
        }
    }

    protected void UpdateUnitBackground(bool isActive)
    {
        if (unitBackground)
        {
            unitBackground.gameObject.SetActive(isActive);
        }
    }

    protected void UpdateEquipmentBackground(bool isActive)
    {
        if (equipmentBackground)
        {
            equipmentBackground.gameObject.SetActive(isActive);
        }
    }
}
