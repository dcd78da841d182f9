/*
 * Read-only preview of an ability with no unit attached. Populate stores the ability and fills the
 * name, icon, stats and description, or clears them all when the ability is null.
 */
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Utils;

public class UnitAbilityPreviewDialog : UnitAbilityDialog
{
	public Text abilityName;
	public Image abilityIcon;
	public Text statName;
	public Text currLevelStat;
	public Text maxLevelStat;
	public Text descriptionText;

	private AbilitySet.Ability m_ability;

	public void Populate(AbilitySet.Ability ability)
	{
        m_ability = ability;
        
		Refresh();
	}

	private void Refresh()
	{
		RefreshNamePanel();
		RefreshLeftPanel();
		RefreshRightPanel();
		RefreshBottomPanel();
	}

	private void RefreshNamePanel()
	{
		if (m_ability != null)
		{
            abilityName.text = Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText(m_ability.abilityTemplate.name, "AbilityName_");
		}
		else
		{
			abilityName.text = string.Empty;
		}
	}

	private void RefreshLeftPanel()
	{
		if (m_ability != null)
		{
            abilityIcon.sprite = Jallatro.Helpers.SpriteHelper.instance.GetAbilityIcon(m_ability);
        }
		else
		{
			abilityIcon.sprite = null;
		}
	}

	private void RefreshRightPanel()
	{
		statName.text = string.Empty;
		currLevelStat.text = string.Empty;
		maxLevelStat.text = string.Empty;

		if (m_ability != null)
		{
			// With no unit, stats are always taken at level 1. The max-level column is filled from
			// the same lookup instead of a next-level value.
			AbilityStatInfo info = GetAbilityStatInfo(m_ability.abilityTemplate, 1);

			if (info != null)
			{
				statName.text = info.statName;
				currLevelStat.text = info.currLevelStat;
				maxLevelStat.text = info.maxLevelStat;
			}
		}
	}

	private void RefreshBottomPanel()
	{
		if (m_ability != null)
		{
            descriptionText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText(m_ability.abilityTemplate.name, "AbilityDescription_");
		}
		else
		{
			descriptionText.text = string.Empty;
		}
	}
}
