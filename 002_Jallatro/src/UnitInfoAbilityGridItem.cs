/*
 * An ability of the unit info dialog: the ability's icon (as ItemPreviewAbilityGridItem shows it),
 * locked while the unit's rank is below the ability's number, and a tap opens the ability's info
 * for this unit.
 */
using UnityEngine;
using Jallatro.Data.Models;

public class UnitInfoAbilityGridItem : ItemPreviewAbilityGridItem
{
	public GameObject lockedIcon;

	private UnitItemModel m_model;
	private AbilitySet.Ability m_unitAbility;
	private int m_abilityNumber;

	public void Populate(UnitItemModel model, AbilitySet.Ability ability, int abilityNumber)
	{
		m_model = model;
		m_unitAbility = ability;
		m_abilityNumber = abilityNumber;

		Populate(ability);

		if (lockedIcon != null)
		{
			lockedIcon.SetActive(model == null || model.rank < abilityNumber);
		}
	}

	public new void OnClick()
	{
		UnitAbilityInfoDialog dialog = DialogManager.instance.StackDialog<UnitAbilityInfoDialog>();
		if (dialog != null)
		{
			dialog.Populate(m_model, m_unitAbility, m_abilityNumber);
		}
	}
}
