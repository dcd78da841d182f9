using UnityEngine;

using UI = UnityEngine.UI;

using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class UnitAbilityPanel : MonoBehaviour
{
	//Public vars
	public UI.Image iconImage;
	public UI.Text nameText;
	public GameObject levelPanel;
	public UI.Text levelText;
	public UI.Image lockIcon;

	//Private vars
	private UnitItemModel m_model;
	private AbilitySet.Ability m_ability;
	private int m_abilityNumber;

	/// <summary>
	/// This function populates the panel with data stored in the given model.
	/// </summary>
	/// <param name="model">UnitItemModel that stores the data to display</param>
	/// <param name="ability">AbilitySet.Ability that is the ability to populate with</param>
	/// <param name="abilityNumber">int that is the number of the ability for use with the model</param>
	public virtual void Populate(UnitItemModel model, AbilitySet.Ability ability, int abilityNumber)
	{
		m_model = model;
		m_ability = ability;
		m_abilityNumber = abilityNumber;

		// Set icon
		if (iconImage) 
		{
			if(m_ability != null)
			{
				iconImage.sprite = SpriteHelper.instance.GetAbilityIcon(m_ability);
			}
			else
			{
				iconImage.gameObject.SetActive(false);
			}
		}

		// Set name
		if (nameText)
		{
			if(m_ability != null)
			{
				nameText.text = LocalizationHelper.Instance.GetPrefixedText(m_ability.abilityTemplate.name, "AbilityName_");
			}
			else
			{
				nameText.gameObject.SetActive(false);
			}
		}

		// Set the level and lock status
		if(m_model != null)
		{
			bool unlocked = (m_abilityNumber <= m_model.rank);

			if(unlocked && levelText)
			{
				levelText.text = UnitItemUtil.GetAbilityLevel(m_model, m_abilityNumber).ToString();
			}

			if(levelPanel)
			{
				levelPanel.gameObject.SetActive(unlocked);
			}

			if(lockIcon)
			{
				lockIcon.gameObject.SetActive(!unlocked);
			}
		}
	}
}
