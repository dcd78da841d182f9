/*
 * Shows one crafting recipe for a building: its icon and texts, input costs, output rewards and a
 * live progress bar. Populate stores the building and recipe, rebuilds both grids from the
 * recipe's input and output payloads, and refreshes progress. Update then re-runs RefreshProgress
 * about once per real-time second with the stored pair. Every spawned grid item is tracked in
 * allGridItems so that a later Populate can destroy it.
 */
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
	/// <summary>
	/// Real time of the last progress refresh, used to throttle Update.
	/// </summary>
	private float m_lastUpdateTime;
	public List<IconAndLabelBehaviour> allGridItems = new List<IconAndLabelBehaviour>();

	public BuildingItemModel buildingModel { get; private set; }
	public CraftingRecipeConfig recipeConfig { get; private set; }

	private void Update()
	{
		float ts = Time.realtimeSinceStartup;
		// Example: after a refresh at 10.0, the next one happens once the time exceeds 11.0.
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
			// The bar is hidden first, so it shows only while this building is crafting this exact
			// recipe and the recipe has not finished.
			progressBar.gameObject.SetActive(false);
			if (BuildingCraftingManager.IsCrafting(buildingModel) && buildingModel.craftingRecipe == recipeConfig.name && !BuildingCraftingManager.IsRecipeFinished(buildingModel))
			{
				progressBar.gameObject.SetActive(true);
				progressBar.maxValue = recipeConfig.period;
				// Elapsed seconds are measured on the server clock. Example: a period of 600
				// started at 1000, with server time 1150, fills the bar to 150/600.
				progressBar.currentValue = TimeHelper.instance.serverTime - buildingModel.craftingStartTime;
				// The formatter makes the bar label show time remaining instead of elapsed time.
				progressBar.textFormatter = GetTimeRemainingText;
			}
		}
	}

	public void Populate(BuildingItemModel buildingModel, CraftingRecipeConfig recipeConfig)
	{
		this.buildingModel = buildingModel;
		this.recipeConfig = recipeConfig;
		// If either argument is null, the references are still stored but nothing is drawn.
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
			// Old tiles are destroyed before new ones are added, so populating again does not
			// stack the previous recipe's entries.
			ClearGridItems();
			PopulateInputGrid(inputGridLayout, recipeConfig.input);
			PopulateOutputGrid(outputGridLayout, recipeConfig.output);
			RefreshProgress();
		}
	}

	public string GetTimeRemainingText(ProgressBarBehaviour progressBar)
	{
		// Remaining time is max minus current, clamped to between 0 and max. Example: 600 − 150
		// gives 450 seconds; once server time passes the end, the negative result clamps to 0. The
		// int casts drop fractions.
		int seconds = Mathf.Clamp((int)progressBar.maxValue - (int)progressBar.currentValue, 0, (int)progressBar.maxValue);
		return TimeUtil.FormatTimeRemaining(seconds);
	}

	private void PopulateOutputGrid(GridLayoutGroup grid, Dictionary<string, object> payload)
	{
		if (!(grid != null))
		{
			return;
		}

		// Output tiles are added in a fixed order: items, then the item pack, then XP, then
		// resources. All of them use the material grid prefab.
		List<ExperientialItemModel> itemsReward = RewardHelper.instance.GetItemsReward(payload);
		if (itemsReward != null)
		{
			foreach (ExperientialItemModel item in itemsReward)
			{
				GameObject itemChild = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
				IconAndLabelBehaviour itemGridItem = itemChild.GetComponent<IconAndLabelBehaviour>();
				if (itemGridItem != null)
				{
					itemGridItem.iconSprite = SpriteHelper.instance.GetItemIcon(item.name);
					// Every item tile and the item pack tile show a count of x1.
					itemGridItem.labelText = "x1";
				}
				// The entry is added even if the component lookup returned null; ClearGridItems
				// skips such entries.
				allGridItems.Add(itemGridItem);
			}
		}

		string itemPackReward = RewardHelper.instance.GetItemPackReward(payload);
		if (itemPackReward != null)
		{
			GameObject itemPackChild = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
			IconAndLabelBehaviour itemPackGridItem = itemPackChild.GetComponent<IconAndLabelBehaviour>();
			if (itemPackGridItem != null)
			{
				itemPackGridItem.iconSprite = SpriteHelper.instance.GetItemIcon(itemPackReward);
				itemPackGridItem.labelText = "x1";
			}
			allGridItems.Add(itemPackGridItem);
		}
		int playerXPReward = RewardHelper.instance.GetPlayerXPReward(payload);
		// The XP tile appears only for a positive reward, labelled "+" with the abbreviated
		// number.
		if (playerXPReward > 0)
		{
			GameObject xpChild = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
			IconAndLabelBehaviour xpGridItem = xpChild.GetComponent<IconAndLabelBehaviour>();
			if (xpGridItem != null)
			{
				xpGridItem.iconSprite = SpriteHelper.instance.GetXPIcon();
				xpGridItem.labelText = "+" + Jallatro.Utils.StringUtil.AbbreviateNumber(playerXPReward);
			}
			allGridItems.Add(xpGridItem);
		}
		Dictionary<string, int> resourcesReward = RewardHelper.instance.GetResourcesReward(payload);
		foreach (KeyValuePair<string, int> resourceReward in resourcesReward)
		{
			string key = resourceReward.Key;
			int rewardValue = resourceReward.Value;
			GameObject resourceChild = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
			// This MaterialGridItem is stored in the IconAndLabelBehaviour list, so it must derive
			// from that type.
			MaterialGridItem resourceGridItem = resourceChild.GetComponent<MaterialGridItem>();
			if (resourceGridItem != null)
			{
				resourceGridItem.Populate(key, rewardValue);
			}
			allGridItems.Add(resourceGridItem);
		}
	}

	private void PopulateInputGrid(GridLayoutGroup grid, Dictionary<string, object> payload)
	{
		if (grid != null)
		{
			// Inputs are read with the same resource parsing used for rewards, so each cost is a
			// resource key with an amount.
			Dictionary<string, int> resourcesReward = RewardHelper.instance.GetResourcesReward(payload);
			foreach (KeyValuePair<string, int> resourceReward in resourcesReward)
			{
				string key = resourceReward.Key;
				int rewardValue = resourceReward.Value;
				GameObject resourceChild = UIUtil.AddChild(grid.gameObject, materialGridItemPrefab.gameObject);
				MaterialGridItem resourceGridItem = resourceChild.GetComponent<MaterialGridItem>();
				if (resourceGridItem != null)
				{
					resourceGridItem.Populate(key, rewardValue);
					// The label is white while this building is already crafting this recipe.
					// Otherwise it is green if the player holds the amount and red if not; for
					// example, a cost of 50 with 40 held shows red.
					if (BuildingCraftingManager.IsCrafting(buildingModel) && buildingModel.craftingRecipe == recipeConfig.name)
					{
						resourceGridItem.label.color = Color.white;
					}
					else if (ResourceHelper.instance.HasAmount(key, rewardValue))
					{
						resourceGridItem.label.color = Color.green;
					}
					else
					{
						resourceGridItem.label.color = Color.red;
					}
				}
				allGridItems.Add(resourceGridItem);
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
			// The gameObject is checked too, because a tile may already have been destroyed
			// elsewhere.
			if (allGridItem != null && allGridItem.gameObject != null)
			{
				UnityEngine.Object.Destroy(allGridItem.gameObject);
			}
		}
	}
}
