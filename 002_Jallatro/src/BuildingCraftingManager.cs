/*
 * Works out which crafting recipes a building can use, which ones it unlocks at higher levels, and
 * whether a running craft has finished, all from the game's "crafting" config. Every method reads
 * that config through GetConfig, and recipe lookups go through GetRecipeConfig. A building's name
 * carries its level, so it is split into a base name and a level number. The base name selects a
 * per-level list of recipe-name lists, and the level selects an entry in it. Crafting state lives
 * on the BuildingItemModel as a recipe name plus a start time, so nothing is kept on the manager.
 */
using Jallatro.Data.Models;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using System;
using System.Collections.Generic;

public class BuildingCraftingManager
{
	public BuildingCraftingManager()
	{
	}

	public static CraftingConfig GetConfig()
	{
		GameConfigManager configManager = MonoBehaviourSingleton<GameConfigManager>.instance;
		CraftingConfig craftingConfig = configManager.GetGameConfig<CraftingConfig>("config", "crafting");

		return craftingConfig;
	}

	/// <summary>
	/// Crafting is off when the config is absent; otherwise the config's prerequisites decide.
	/// </summary>
	public static bool IsEnabled()
	{
		bool isEnabled = false;

		CraftingConfig config = BuildingCraftingManager.GetConfig();
		if (config != null)
		{
			isEnabled = PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs);
		}

		return isEnabled;
	}

	/// <summary>
	/// Copies the dictionary key into the returned config's name field, because the recipe entries
	/// are keyed by name and callers such as the unlock list need to identify the recipe from the
	/// object alone. Returns null for unknown names.
	/// </summary>
	public static CraftingRecipeConfig GetRecipeConfig(string recipeName)
	{
		CraftingRecipeConfig recipeConfig = null;

		BuildingCraftingManager.GetConfig().recipes.TryGetValue(recipeName, out recipeConfig);
		if (recipeConfig != null)
		{
			recipeConfig.name = recipeName;
		}

		return recipeConfig;
	}

	/// <summary>
	/// A building is crafting exactly when a recipe name is stored on it; an empty string counts as
	/// idle.
	/// </summary>
	public static bool IsCrafting(BuildingItemModel model)
	{
		return !string.IsNullOrEmpty(model.craftingRecipe);
	}

	public static bool IsRecipeFinished(BuildingItemModel model)
	{
		if (!IsCrafting(model))
		{
			return false;
		}

		CraftingRecipeConfig recipeConfig = BuildingCraftingManager.GetRecipeConfig(model.craftingRecipe);

		// Finished once the server time elapsed since the start reaches the recipe's period; an
		// elapsed time equal to the period already counts as done.
		if (TimeHelper.instance.serverTime - model.craftingStartTime >= recipeConfig.period)
		{
			return true;
		}

		return false;
	}

	public static bool HasRecipesAvailable(BuildingItemModel buildingItemModel)
	{
		bool result = false;

		List<CraftingRecipeConfig> recipeConfigs = GetCraftingRecipes(buildingItemModel);

		if (recipeConfigs.Count > 0)
		{
			result = true;
		}

		return result;
	}

	/// <summary>
	/// Returns an empty list when the building has no entry in the config, so callers can always
	/// test Count.
	/// </summary>
	public static List<CraftingRecipeConfig> GetCraftingRecipes(BuildingItemModel buildingItemModel)
	{
		CraftingConfig config = BuildingCraftingManager.GetConfig();

		List<CraftingRecipeConfig> recipeConfigs = new List<CraftingRecipeConfig>();

		string strippedBuildingName = BuildingItemUtil.StripItemLevel(buildingItemModel.name);
		int buildingLevel = BuildingItemUtil.GetItemLevelFromName(buildingItemModel.name);

		List<List<string>> unlockRecipes = null;
		config.buildings.TryGetValue(strippedBuildingName, out unlockRecipes);

		if (unlockRecipes != null)
		{
			List<string> recipes = null;
			if (unlockRecipes.Count > 0)
			{
				// Levels are 1-based and the list 0-based. With three level lists, level 2 reads
				// index 1, and any level from 3 up reads the last list, so levels beyond the
				// config keep the top tier.
				if (buildingLevel < unlockRecipes.Count)
				{
					recipes = unlockRecipes[buildingLevel - 1];
				}
				else
				{
					recipes = unlockRecipes[unlockRecipes.Count - 1];
				}
			}

			if (recipes != null)
			{
				foreach (string recipeName in recipes)
				{
					CraftingRecipeConfig recipeConfig = BuildingCraftingManager.GetRecipeConfig(recipeName);
					// Names with no recipe config are dropped silently rather than added as nulls.
					if (recipeConfig != null)
					{
						recipeConfigs.Add(recipeConfig);
					}
				}
			}
		}

		return recipeConfigs;
	}

	/// <summary>
	/// Lists recipes that higher levels of this building would add, tagged with the level that
	/// unlocks each. A limit of 0 means no cap; otherwise the method returns as soon as that many
	/// are collected.
	/// </summary>
	public static List<CraftingRecipeUnlock> GetLockedCraftingRecipes(BuildingItemModel buildingItemModel, int limit = 0)
	{
		List<string> addedRecipes = new List<string>();
		CraftingConfig config = BuildingCraftingManager.GetConfig();

		List<CraftingRecipeUnlock> recipeConfigs = new List<CraftingRecipeUnlock>();

		string strippedBuildingName = BuildingItemUtil.StripItemLevel(buildingItemModel.name);
		int buildingLevel = BuildingItemUtil.GetItemLevelFromName(buildingItemModel.name);

		List<List<string>> unlockRecipes = null;
		config.buildings.TryGetValue(strippedBuildingName, out unlockRecipes);

		if (unlockRecipes != null)
		{
			// Get the recipes unlocked for the current level
			List<string> recipes = unlockRecipes.Count > 0 ? unlockRecipes[Math.Min(buildingLevel, unlockRecipes.Count) - 1] : null;

			// Loop through levels above the current level
			for (int level = buildingLevel; level < unlockRecipes.Count; level++)
			{
				List<string> unlocks = unlockRecipes[level];
				if (unlocks != null)
				{
					foreach (string recipeName in unlocks)
					{
						CraftingRecipeConfig recipeConfig = BuildingCraftingManager.GetRecipeConfig(recipeName);
						if (!recipes.Contains(recipeName) && !addedRecipes.Contains(recipeName))
						{
							CraftingRecipeUnlock unlock = new CraftingRecipeUnlock();
							unlock.recipeConfig = recipeConfig;
							unlock.levelUnlock = level + 1;

							recipeConfigs.Add(unlock);
							addedRecipes.Add(recipeName);

							if (limit != 0 && recipeConfigs.Count >= limit)
							{
								return recipeConfigs;
							}
						}
					}
				}
			}
		}

		return recipeConfigs;
	}
}
