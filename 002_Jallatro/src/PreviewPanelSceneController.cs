/*
 * Builds rank-1 unit and weapon models from names typed into two input fields, which Start
 * prefills, and shows them in two preview panels. Any field or panel may be left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Models;
using Jallatro.Helpers;

public class PreviewPanelSceneController : MonoBehaviour
{
    public UnitItemPreviewPanel unitPreviewPanel;
    public EquipmentItemPreviewPanel weaponPreviewPanel;
    public InputField unitNameInputField;
    public InputField weaponNameInputField;

    void Start()
    {
        if (unitNameInputField)
        {
            unitNameInputField.text = "Order_Paladin";
        }

        if (weaponNameInputField)
        {
            weaponNameInputField.text = "LegendarySword";
        }
    }

    public void OnPreviewButtonClick()
    {
        string unitName = string.Empty;
        if (unitNameInputField)
        {
            unitName = unitNameInputField.text;
        }

        string weaponName = string.Empty;
        if (weaponNameInputField)
        {
            weaponName = weaponNameInputField.text;
        }

        UnitItemModel unit = null;
        WeaponItemModel weapon = null;

        // Without a unit name both models stay null, so each panel is populated with null even if
        // a weapon name was typed.
        if (!string.IsNullOrEmpty(unitName))
        {
            unit = new UnitItemModel();
            unit.name = unitName;
            unit.rank = 1;

            if (!string.IsNullOrEmpty(weaponName))
            {
                weapon = new WeaponItemModel();
                weapon.name = weaponName;
                weapon.rank = 1;
            }
            else
            {
                // With a unit but no weapon name, ItemHelper picks the weapon for that unit.
                weapon = ItemHelper.instance.GetWeapon(unit, null);
            }
        }

        if (unitPreviewPanel)
        {
            unitPreviewPanel.Populate(unit);
        }

        if (weaponPreviewPanel)
        {
            weaponPreviewPanel.Populate(weapon);
        }
    }
}
