/*
 * Decides whether an item may be promoted to its next level, and carries out the promotion. The
 * item's type picks one of two promotion configs, unit or equipment. That config's per-rarity list
 * of recipe costs gives both the price of each level and the number of levels. Dust costs are
 * split evenly, rounded up, across the item's schools, and each school draws on its own resource
 * named from rarity and school. PromoteItem checks eligibility against the user's metadata,
 * records a transaction, pays the split costs and raises the promotion level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class ItemPromotionManager
{
    #region Calls

    /// <summary>
    /// Unit items are judged by the unit config; every other item type falls back to the equipment
    /// config.
    /// </summary>
    public static bool IsEnabled(ExperientialItemModel model)
    {
        if (model.type == ItemType.UnitItem)
        {
            return IsUnitPromotionEnabled();
        }

        return IsEquipmentPromotionEnabled();
    }

    /// <summary>
    /// Returns false when the config is absent; otherwise the result is whatever its prerequisites
    /// evaluate to, checked with null as the second argument.
    /// </summary>
    public static bool IsEquipmentPromotionEnabled()
    {
        bool enabled = false;

        ItemPromotionConfig config = GetEquipmentPromotionConfig();

        if (config != null)
        {
            enabled = PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs, null);
        }

        return enabled;
    }

    public static bool IsUnitPromotionEnabled()
    {
        bool enabled = false;

        ItemPromotionConfig config = GetUnitPromotionConfig();

        if (config != null)
        {
            enabled = PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs, null);
        }

        return enabled;
    }

    /// <summary>
    /// Returns false without doing anything when the item is not eligible. The cost is looked up
    /// for promotion + 1 before the level is raised, so it prices the level being reached; raising
    /// first would charge for the level after. The purchase callback does nothing, and the level is
    /// raised and the PromoteItem objective advanced by one right after Purchase is called.
    /// </summary>
    public static bool PromoteItem(ExperientialItemModel model)
    {
        bool success = false;

        if (PromotionEligible(model, MonoBehaviourSingleton<UserManager>.instance.metadata))
        {
            // Add Item Transaction
            ItemTransaction itemTransaction = new ItemTransaction("PromoteItem", model, null, null);
            
            MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(itemTransaction);

            ItemConfig itemConfig = ItemUtil.GetItemConfig(model.name);

            int nextPromotionLevel = model.promotion + 1;

            ItemPromotionConfig itemPromoConfig = GetItemPromotionConfig(model);

            RecipeCost cost = itemPromoConfig.GetCost(itemConfig.Rarity, nextPromotionLevel);

            Dictionary<string, int> costResources = GetResourceCosts(cost, model);

            PurchaseHelper.Purchase(
                costResources,
                new UnityAction(() =>
                {
                }),
                null
            );

            model.promotion = model.promotion + 1;

            ObjectiveHelper.instance.IncrementTriggerObjectives("PromoteItem", 1);
            
            success = true;
        }

        return success;
    }

    /// <summary>
    /// Every check must pass: the item is below its maximum level, it has at least one school, a
    /// cost exists for the next level, and the user holds enough of each dust and each other
    /// resource. Each school must hold its own share of every dust rarity, not the pooled total.
    /// </summary>
    public static bool PromotionEligible(ExperientialItemModel model, UserMetadataModel metadata)
    {
        if (model.promotion >= GetMaxPromotionLevels(model.name))
        {
            return false;
        }

        int schoolCount = SchoolUtil.TotalSchools(model.name);

        if (schoolCount <= 0)
        {
            return false;
        }

        ItemPromotionConfig itemPromoConfig = GetItemPromotionConfig(model);
        ItemConfig itemConfig = ItemUtil.GetItemConfig(model.name);
        int nextPromotionLevel = model.promotion + 1;
        RecipeCost cost = itemPromoConfig.GetCost(itemConfig.Rarity, nextPromotionLevel);

        if (cost != null)
        {
            // Check dust requirements
            //   - Check both the rarirty of the item and the pool of dust required by the school(s) of the item
            string[] itemSchools = ItemUtil.GetItemSchools(model.name);

            if (itemSchools != null && itemSchools.Length > 0)
            {
                foreach (ItemRarity rarity in cost.dusts.Keys)
                {
                    int dustAmount = cost.dusts[rarity];

                    int schoolPoolSize = itemSchools.Length;

                    foreach (string school in itemSchools)
                    {
                        string dustResource = ItemPromotionManager.GetDustResourceName(rarity, school);

                        int dustCurrencyAmount = metadata.GetResourceAmount(dustResource);

                        // Rounds up, so a dust cost of 5 across 2 schools needs 3 from each
                        // school, matching what GetResourceCosts charges.
                        int dustCostPerSchool = (int)Mathf.Ceil((float)dustAmount / schoolPoolSize);

                        if (dustCurrencyAmount < dustCostPerSchool)
                        {
                            return false;
                        }
                    }
                }

                // Check other resource requirements
                if (cost.resourceCosts != null)
                {
                    foreach (string resourceName in cost.resourceCosts.Keys)
                    {
                        if (metadata.GetResourceAmount(resourceName) < cost.resourceCosts[resourceName])
                        {
                            return false;
                        }
                    }
                }

                // Reached only when the item has schools; a null cost or an empty school list
                // falls through to false.
                return true;
            }
        }

        return false;
    }

    public static ItemPromotionConfig GetItemPromotionConfig(ExperientialItemModel model)
    {
        return GetItemPromotionConfig(model.type);
    }

    public static ItemPromotionConfig GetItemPromotionConfig(ItemType itemType)
    {
        if (itemType == ItemType.UnitItem)
        {
            return GetUnitPromotionConfig();
        }
        else
        {
            return GetEquipmentPromotionConfig();
        }
    }

    public static ItemPromotionConfig GetUnitPromotionConfig()
    {
        return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<ItemPromotionConfig>("config", "promotion_unit");
    }

    public static ItemPromotionConfig GetEquipmentPromotionConfig()
    {
        return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<ItemPromotionConfig>("config", "promotion_equipment");
    }

    /// <summary>
    /// Builds names by plain concatenation of the rarity's enum name and the school, e.g. rarity
    /// Default and school Fire give DustDefaultFire; GetDustRarity and GetDustSchool parse this
    /// form back.
    /// </summary>
    public static string GetDustResourceName(ItemRarity rarity, string school)
    {
        return "Dust" + rarity + school;
    }

    /// <summary>
    /// Turns a recipe cost into resource name to amount pairs for Purchase. Each dust rarity yields
    /// one entry per school holding the rounded-up share, so 5 dust over 2 schools charges 3 to
    /// each, 6 in total. Other resources are copied after the dust, so a same-named key would
    /// overwrite a dust entry. With no schools, only the other resources are returned.
    /// </summary>
    public static Dictionary<string, int> GetResourceCosts(RecipeCost recipeCost, ExperientialItemModel model)
    {
        Dictionary<string, int> costResources = new Dictionary<string, int>();

        // Dust costs
        string[] itemSchools = ItemUtil.GetItemSchools(model.name);

        int schoolCount = itemSchools != null ? itemSchools.Length : 0;

        if (itemSchools != null && schoolCount > 0)
        {
            // For each school
            foreach (string school in itemSchools)
            {
                // For each dust cost
                foreach (ItemRarity rarity in recipeCost.dusts.Keys)
                {
                    // Divide the dust cost by the number of schools and round up
                    string dustResource = GetDustResourceName(rarity, school);

                    int dustAmount = (int)Mathf.Ceil((float)recipeCost.dusts[rarity] / schoolCount);

                    // Add the dust cost to the resulting list
                    costResources[dustResource] = dustAmount;
                }
            }
        }

        // Other resource costs
        if (recipeCost.resourceCosts != null)
        {
            foreach (string resourceName in recipeCost.resourceCosts.Keys)
            {
                costResources[resourceName] = recipeCost.resourceCosts[resourceName];
            }
        }

        return costResources;
    }

    /// <summary>
    /// The level count equals the number of recipe costs listed for the item's rarity in the config
    /// chosen by its type.
    /// </summary>
    public static int GetMaxPromotionLevels(string modelName)
    {
        ItemRarity rarity = ItemUtil.GetItemRarity(modelName);
        ItemType itemType = ItemUtil.GetItemType(modelName);

        ItemPromotionConfig config = GetItemPromotionConfig(itemType);

        List<RecipeCost> recipeCost = config.recipeCosts[rarity];

        return recipeCost.Count;
    }

    public static bool IsDustResource(string resource)
    {
        return resource.StartsWith("Dust");
    }

    /// <summary>
    /// Returns the first enum value, in declaration order, whose name appears anywhere in the
    /// string. Returns Default when none does or the string lacks the Dust prefix.
    /// </summary>
    public static ItemRarity GetDustRarity(string dustResource)
    {
        ItemRarity rarity = ItemRarity.Default;

        if (IsDustResource(dustResource))
        {
            foreach (ItemRarity availableRarity in Enum.GetValues(typeof(ItemRarity)))
            {
                if (dustResource.Contains(availableRarity.ToString()))
                {
                    rarity = availableRarity;
                    break;
                }
            }
        }

        return rarity;
    }

    /// <summary>
    /// Strips the Dust plus rarity token found by GetDustRarity and returns what is left; non-dust
    /// names give an empty string.
    /// </summary>
    public static string GetDustSchool(string dustResource)
    {
        string school = string.Empty;

        if (IsDustResource(dustResource))
        {
            ItemRarity rarity = GetDustRarity(dustResource);

            string rarityToken = "Dust" + rarity.ToString();

            school = dustResource.Replace(rarityToken, string.Empty);
        }

        return school;
    }

    #endregion
}
