/*
 * Plain data holder pairing a crafting recipe config with an unlock level.
 */
using Jallatro.Data.Config;

public class CraftingRecipeUnlock
{
    public CraftingRecipeConfig recipeConfig;
    public int levelUnlock;
}
