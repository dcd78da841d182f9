/*
 * Rebuilds a building's recipe list on every Populate. It clears the layout, adds an item for each
 * available recipe, and adds an extra item for the recipe in progress when that recipe is not
 * among them. It then appends up to maxLockedRecipes locked items and moves the in-progress item
 * to the top. OnUnstack repopulates when asked, and at the end a contextual tutorial may be
 * triggered if recipes are available.
 */
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class BuildingCraftingMenuDialog : BaseDialog
{
	public BuildingItemModel buildingModel { get; private set; }

	public List<CraftingRecipeConfig> availableRecipes { get; private set; }

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);
		if (refreshDialog)
		{
			this.Populate(this.buildingModel);
		}
	}

	public void Populate(BuildingItemModel model)
	{
		this.availableRecipes = BuildingCraftingManager.GetCraftingRecipes(model);
		this.buildingModel = model;
		if (this.buildingIconImage)
		{
			this.buildingIconImage.sprite = SpriteHelper.instance.GetItemIcon(this.buildingModel);
		}
		if (this.buildingNameText)
		{
			this.buildingNameText.text = LocalizationHelper.Instance.GetItemName(this.buildingModel.name);
		}
		if (this.buildingLevelText)
		{
			int itemLevelFromName = BuildingItemUtil.GetItemLevelFromName(this.buildingModel.name);
			this.buildingLevelText.text = LocalizationHelper.Instance.GetText("Level", new Dictionary<string, string> { 
			{
				"level",
				itemLevelFromName.ToString()
			} });
		}
		// runningItemTransform holds the item for the running recipe, and isRunningRecipeAvailable records whether that item came
		// from the available list.
		Transform runningItemTransform = null;
		bool isRunningRecipeAvailable = false;
		if (this.itemLayout)
		{
			GameObjectUtil.DestroyChildren(this.itemLayout.gameObject);
			if (this.itemPrefab && this.availableRecipes != null)
			{
				foreach (CraftingRecipeConfig recipeConfig in this.availableRecipes)
				{
					GameObject recipeItemObject = UIUtil.AddChild(this.itemLayout.gameObject, this.itemPrefab, false);
					BuildingCraftingMenuItem recipeItem = GameObjectUtil.GetComponent<BuildingCraftingMenuItem>(recipeItemObject, false);
					if (recipeItem)
					{
						recipeItem.Populate(this.buildingModel, recipeConfig);
					}
					// Matches on the model's craftingRecipe name; an idle building has no match,
					// so no item is marked.
					if (recipeConfig.name == model.craftingRecipe)
					{
						isRunningRecipeAvailable = true;
						runningItemTransform = recipeItemObject.transform;
					}
				}
			}
		}
		// A running recipe that is no longer in the available list still gets an item, so its
		// progress stays visible.
		if (!isRunningRecipeAvailable && BuildingCraftingManager.IsCrafting(this.buildingModel))
		{
			GameObject runningItemObject = UIUtil.AddChild(this.itemLayout.gameObject, this.itemPrefab, false);
			BuildingCraftingMenuItem runningItem = GameObjectUtil.GetComponent<BuildingCraftingMenuItem>(runningItemObject, false);
			CraftingRecipeConfig runningRecipeConfig = BuildingCraftingManager.GetRecipeConfig(this.buildingModel.craftingRecipe);
			if (runningItem)
			{
				runningItem.Populate(this.buildingModel, runningRecipeConfig);
			}
			runningItemTransform = runningItemObject.transform;
		}
		// maxLockedRecipes caps how many locked entries the manager returns.
		List<CraftingRecipeUnlock> lockedCraftingRecipes = BuildingCraftingManager.GetLockedCraftingRecipes(this.buildingModel, this.maxLockedRecipes);
		if (lockedCraftingRecipes != null)
		{
			foreach (CraftingRecipeUnlock recipeUnlock in lockedCraftingRecipes)
			{
				GameObject lockedItemObject = UIUtil.AddChild(this.itemLayout.gameObject, this.lockedItemPrefab, false);
				BuildingCraftingMenuItem lockedItem = GameObjectUtil.GetComponent<BuildingCraftingMenuItem>(lockedItemObject, false);
				if (lockedItem)
				{
					lockedItem.Populate(this.buildingModel, recipeUnlock);
				}
			}
		}
		// Sibling index 0 places the running recipe first in the layout order, ahead of the
		// available and locked items.
		if (runningItemTransform != null)
		{
			runningItemTransform.SetSiblingIndex(0);
		}
		if (BuildingCraftingManager.HasRecipesAvailable(model))
		{
			MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEBuildingCrafting();
		}
	}

	public Image buildingIconImage;

	public Text buildingNameText;

	public Text buildingLevelText;

	public LayoutGroup itemLayout;

	public GameObject itemPrefab;

	public GameObject lockedItemPrefab;

	/// <summary>
	/// Inspector-set limit on locked entries; defaults to 5.
	/// </summary>
	public int maxLockedRecipes = 5;
}
