/*
 * Fills a research bonus card for one building. It shows a title and description keyed by the
 * level-stripped building name and bonus type, the current level, the current and next bonus
 * values, and investment progress toward the next level. The current level is looked up once, then
 * the level configs for that level and the next one are fetched. A missing next config marks the
 * bonus as maxed, which hides the progress bar and shows "Max".
 */
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class BuildingResearchPanel : MonoBehaviour
{
	public Image iconImage;
	public Text nameText;
	public Text descriptionText;
	public Text levelText;
	public Text bonusText;
	public Text currentBonusText;
	public Text nextBonusText;
	public ProgressBarBehaviour progressBar;

	public BuildingItemModel buildingModel { get; private set; }
	public ResearchBonusConfig bonusConfig { get; private set; }

	public void Populate(BuildingItemModel buildingModel, ResearchBonusConfig bonusConfig)
	{
		this.buildingModel = buildingModel;
		this.bonusConfig = bonusConfig;
		if (buildingModel != null && bonusConfig != null)
		{
			// The stripped name is used only for the localization keys; the helper lookups use the
			// full building name.
			string name = BuildingItemUtil.StripItemLevel(buildingModel.name);
			int currentLevel = BuildingResearchHelper.instance.GetLevel(buildingModel.name, bonusConfig.bonusType);
			ResearchBonusLevelConfig levelConfigCurrent = BuildingResearchHelper.instance.GetBonusLevelConfig(buildingModel.name, bonusConfig.bonusType, currentLevel);
			// A null result here means no further level exists.
			ResearchBonusLevelConfig levelConfigNext = BuildingResearchHelper.instance.GetBonusLevelConfig(buildingModel.name, bonusConfig.bonusType, currentLevel + 1);
			if ((bool)iconImage)
			{
				iconImage.sprite = SpriteHelper.instance.GetBonusIcon(bonusConfig.bonusType);
			}
			if ((bool)nameText)
			{
				nameText.text = LocalizationHelper.Instance.GetText("BuildingResearchTitle_" + name + "_" + bonusConfig.bonusType);
			}
			if ((bool)descriptionText)
			{
				descriptionText.text = LocalizationHelper.Instance.GetText("BuildingResearchDesc_" + name + "_" + bonusConfig.bonusType);
			}
			if ((bool)levelText)
			{
				// At level 0 the level label is hidden rather than showing "0".
				if (currentLevel > 0)
				{
					levelText.text = LocalizationHelper.Instance.GetText("Level", new Dictionary<string, string>
					{
						{
							"level",
							currentLevel.ToString()
						}
					});
					levelText.gameObject.SetActive(true);
				}
				else
				{
					levelText.gameObject.SetActive(false);
				}
			}
			if ((bool)bonusText)
			{
				bonusText.text = BonusHelper.instance.LocalizeBonusType(bonusConfig.bonusType);
			}
			if ((bool)progressBar)
			{
				if (levelConfigNext != null)
				{
					progressBar.iconSprite = SpriteHelper.instance.GetResourceIconSprite(bonusConfig.resourceType);
					// The bar tracks resources invested toward the next level's required amount,
					// for example 300 of 1000.
					progressBar.maxValue = levelConfigNext.resourceAmount;
					progressBar.currentValue = BuildingResearchHelper.instance.GetInvestment(buildingModel.name, bonusConfig.bonusType);
					progressBar.gameObject.SetActive(true);
				}
				else
				{
					progressBar.gameObject.SetActive(false);
				}
			}
			if ((bool)currentBonusText)
			{
				// With no config for the current level, the current bonus is shown as 0.
				float bonusValue = levelConfigCurrent != null ? levelConfigCurrent.bonusValue : 0f;
				currentBonusText.text = LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_CurrentAbilityLevelBonus", new Dictionary<string, string>
				{
					{
						"bonus",
						BonusHelper.instance.GetDisplayValue(bonusConfig.bonusType, bonusValue)
					}
				});
			}
			if ((bool)nextBonusText)
			{
				if (levelConfigNext != null)
				{
					nextBonusText.text = LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_NextAbilityLevelBonus", new Dictionary<string, string>
					{
						{
							"bonus",
							BonusHelper.instance.GetDisplayValue(bonusConfig.bonusType, levelConfigNext.bonusValue)
						}
					});
					// Green marks an available upgrade; white with "Max" marks the last level.
					nextBonusText.color = Color.green;
				}
				else
				{
					nextBonusText.text = LocalizationHelper.Instance.GetText("Max");
					nextBonusText.color = Color.white;
				}
			}
		}
	}
}
