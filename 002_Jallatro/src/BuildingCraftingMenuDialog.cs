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
		// transform holds the item for the running recipe, and flag records whether that item came
		// from the available list.
		Transform transform = null;
		bool flag = false;
		if (this.itemLayout)
		{
			GameObjectUtil.DestroyChildren(this.itemLayout.gameObject);
			if (this.itemPrefab && this.availableRecipes != null)
			{
				foreach (CraftingRecipeConfig recipeConfig in this.availableRecipes)
				{
					GameObject gameObject = UIUtil.AddChild(this.itemLayout.gameObject, this.itemPrefab, false);
					BuildingCraftingMenuItem component = GameObjectUtil.GetComponent<BuildingCraftingMenuItem>(gameObject, false);
					if (component)
					{
						component.Populate(this.buildingModel, recipeConfig);
					}
					// Matches on the model's craftingRecipe name; an idle building has no match,
					// so no item is marked.
					if (recipeConfig.name == model.craftingRecipe)
					{
						flag = true;
						transform = gameObject.transform;
					}
				}
			}
		}
		// A running recipe that is no longer in the available list still gets an item, so its
		// progress stays visible.
		if (!flag && BuildingCraftingManager.IsCrafting(this.buildingModel))
		{
			GameObject gameObject2 = UIUtil.AddChild(this.itemLayout.gameObject, this.itemPrefab, false);
			BuildingCraftingMenuItem component2 = GameObjectUtil.GetComponent<BuildingCraftingMenuItem>(gameObject2, false);
			CraftingRecipeConfig recipeConfig2 = BuildingCraftingManager.GetRecipeConfig(this.buildingModel.craftingRecipe);
			if (component2)
			{
				component2.Populate(this.buildingModel, recipeConfig2);
			}
			transform = gameObject2.transform;
		}
		// maxLockedRecipes caps how many locked entries the manager returns.
		List<CraftingRecipeUnlock> lockedCraftingRecipes = BuildingCraftingManager.GetLockedCraftingRecipes(this.buildingModel, this.maxLockedRecipes);
		if (lockedCraftingRecipes != null)
		{
			foreach (CraftingRecipeUnlock recipeUnlock in lockedCraftingRecipes)
			{
				GameObject gameObject3 = UIUtil.AddChild(this.itemLayout.gameObject, this.lockedItemPrefab, false);
				BuildingCraftingMenuItem component3 = GameObjectUtil.GetComponent<BuildingCraftingMenuItem>(gameObject3, false);
				if (component3)
				{
					component3.Populate(this.buildingModel, recipeUnlock);
				}
			}
		}
		// Sibling index 0 places the running recipe first in the layout order, ahead of the
		// available and locked items.
		if (transform != null)
		{
			transform.SetSiblingIndex(0);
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
