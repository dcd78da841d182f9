using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class BuildingCraftingPanel : MonoBehaviour
{
	public Image backgroundImage;
	public Image iconImage;
	public Text nameText;
	public Text descriptionText;
	public Text recipePeriodText;
	public ProgressBarBehaviour progressBar;
	public GridLayoutGroup inputGridLayout;
	public GridLayoutGroup outputGridLayout;
	public MaterialGridItem materialGridItemPrefab;
	private float m_lastUpdateTime;
	public List<IconAndLabelBehaviour> allGridItems = new List<IconAndLabelBehaviour>();

	public BuildingItemModel buildingModel { get; private set; }
	public CraftingRecipeConfig recipeConfig { get; private set; }

	private void Update()
	{
		float ts = Time.realtimeSinceStartup;
		if (ts > m_lastUpdateTime + 1f)
		{
			m_lastUpdateTime = ts;
			RefreshProgress();
		}
	}

	public void RefreshProgress()
	{
		if ((bool)progressBar)
		{
			progressBar.gameObject.SetActive(false);
			if (BuildingCraftingManager.IsCrafting(buildingModel) && buildingModel.craftingRecipe == recipeConfig.name && !BuildingCraftingManager.IsRecipeFinished(buildingModel))
			{
				progressBar.gameObject.SetActive(true);
				progressBar.maxValue = recipeConfig.period;
				progressBar.currentValue = TimeHelper.instance.serverTime - buildingModel.craftingStartTime;
				progressBar.textFormatter = GetTimeRemainingText;
			}
		}
	}

	public void Populate(BuildingItemModel buildingModel, CraftingRecipeConfig recipeConfig)
	{
		this.buildingModel = buildingModel;
		this.recipeConfig = recipeConfig;
		if (buildingModel != null && recipeConfig != null)
		{
			if ((bool)iconImage)
			{
				iconImage.sprite = SpriteHelper.instance.GetRecipeIcon(recipeConfig);
			}
			if ((bool)nameText)
			{
				nameText.text = LocalizationHelper.Instance.GetText("BuildingCraftingTitle_" + recipeConfig.name);
			}
			if ((bool)descriptionText)
			{
				descriptionText.text = LocalizationHelper.Instance.GetText("BuildingCraftingDesc_" + recipeConfig.name);
			}
			if ((bool)recipePeriodText)
			{
				recipePeriodText.text = TimeUtil.FormatTimeRemainingAbbrevated(recipeConfig.period);
			}
			ClearGridItems();
			PopulateInputGrid(inputGridLayout, recipeConfig.input);
			PopulateOutputGrid(outputGridLayout, recipeConfig.output);
			RefreshProgress();
		}
	}

	public string GetTimeRemainingText(ProgressBarBehaviour progressBar)
	{
		int seconds = Mathf.Clamp((int)progressBar.maxValue - (int)progressBar.currentValue, 0, (int)progressBar.maxValue);
		return TimeUtil.FormatTimeRemaining(seconds);
	}

	private void PopulateOutputGrid(GridLayoutGroup grid, Dictionary<string, object> payload)
	{
		if (!(grid != null))
		{
			return;
		}

		List<ExperientialItemModel> itemsReward = RewardHelper.instance.GetItemsReward(payload);
		if (itemsReward != null)
		{
			foreach (ExperientialItemModel item in itemsReward)
			{
				GameObject child = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
				IconAndLabelBehaviour component = child.GetComponent<IconAndLabelBehaviour>();
				if (component != null)
				{
					component.iconSprite = SpriteHelper.instance.GetItemIcon(item.name);
					component.labelText = "x1";
				}
				allGridItems.Add(component);
			}
		}

		string itemPackReward = RewardHelper.instance.GetItemPackReward(payload);
		if (itemPackReward != null)
		{
			GameObject child2 = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
			IconAndLabelBehaviour component2 = child2.GetComponent<IconAndLabelBehaviour>();
			if (component2 != null)
			{
				component2.iconSprite = SpriteHelper.instance.GetItemIcon(itemPackReward);
				component2.labelText = "x1";
			}
			allGridItems.Add(component2);
		}
		int playerXPReward = RewardHelper.instance.GetPlayerXPReward(payload);
		if (playerXPReward > 0)
		{
			GameObject child3 = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
			IconAndLabelBehaviour component3 = child3.GetComponent<IconAndLabelBehaviour>();
			if (component3 != null)
			{
				component3.iconSprite = SpriteHelper.instance.GetXPIcon();
				component3.labelText = "+" + Jallatro.Utils.StringUtil.AbbreviateNumber(playerXPReward);
			}
			allGridItems.Add(component3);
		}
		Dictionary<string, int> resourcesReward = RewardHelper.instance.GetResourcesReward(payload);
		foreach (KeyValuePair<string, int> item2 in resourcesReward)
		{
			string key = item2.Key;
			int rewardValue = item2.Value;
			GameObject child4 = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
			MaterialGridItem component4 = child4.GetComponent<MaterialGridItem>();
			if (component4 != null)
			{
				component4.Populate(key, rewardValue);
			}
			allGridItems.Add(component4);
		}
	}

	private void PopulateInputGrid(GridLayoutGroup grid, Dictionary<string, object> payload)
	{
		if (grid != null)
		{
			Dictionary<string, int> resourcesReward = RewardHelper.instance.GetResourcesReward(payload);
			foreach (KeyValuePair<string, int> item in resourcesReward)
			{
				string key = item.Key;
				int rewardValue = item.Value;
				GameObject child = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
				MaterialGridItem component = child.GetComponent<MaterialGridItem>();
				if (component != null)
				{
					component.Populate(key, rewardValue);
					if (BuildingCraftingManager.IsCrafting(buildingModel) && buildingModel.craftingRecipe == recipeConfig.name)
					{
						component.label.color = Color.white;
					}
					else if (ResourceHelper.instance.HasAmount(key, rewardValue))
					{
						component.label.color = Color.green;
					}
					else
					{
						component.label.color = Color.red;
					}
				}
				allGridItems.Add(component);
			}
		}
	}

	private void ClearGridItems()
	{
		if (allGridItems == null)
		{
			return;
		}
		foreach (IconAndLabelBehaviour allGridItem in allGridItems)
		{
			if (allGridItem != null && allGridItem.gameObject != null)
			{
				UnityEngine.Object.Destroy(allGridItem.gameObject);
			}
		}
	}
}
