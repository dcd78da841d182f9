using UnityEngine;

using UI = UnityEngine.UI;

using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class ExperientialItemPanel : MonoBehaviour
{
	//Public vars
	public UI.Image iconImage;
	public UI.Text nameText;
	public RankStarsBehaviour rankStars;
	public XPBarBehaviour xpBar;

	//Protected vars
	protected ExperientialItemModel m_model;

	/// <summary>
	/// Gets the model.
	/// </summary>
	public ExperientialItemModel model
	{
		get
		{
			return m_model;
		}
	}

	/// <summary>
	/// This function populates the panel with data stored in the given model.
	/// </summary>
	/// <param name="model">ExperientialItemModel that stores the data to display</param>
	public virtual void Populate(ExperientialItemModel model)
	{
		m_model = model;

		// Set icon
		if (iconImage)
		{
			if(m_model != null)
			{
				iconImage.gameObject.SetActive(true);
				iconImage.sprite = SpriteHelper.instance.GetItemIcon (m_model);
			}
			else
			{
				iconImage.gameObject.SetActive(false);
			}
		}

		// Set name
		if (nameText)
		{
			if(m_model != null)
			{
				nameText.gameObject.SetActive(true);
				nameText.text = LocalizationHelper.Instance.GetItemName(m_model.name);
			}
			else
			{
				nameText.gameObject.SetActive(false);
			}
		}

		// Set the rank bars and xp bars
		if (rankStars) 
		{
			if(m_model != null)
			{
				rankStars.gameObject.SetActive(true);
				rankStars.Initialize(m_model, true);
			} 
			else 
			{
				rankStars.gameObject.SetActive(false);
			}
		}

		if (xpBar) 
		{
			if(m_model != null)
			{
				xpBar.gameObject.SetActive(true);
				xpBar.Initialize(m_model);
			} 
			else 
			{
				xpBar.gameObject.SetActive(false);
			}
		}
	}
}
