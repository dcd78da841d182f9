/*
 * Fills a reward grid for one guild boss entry and reports whether the player has room for the
 * resources it grants. Whether this level has been claimed before picks both the reward set (first
 * or repeat) and the header style. The grid is emptied and then rebuilt in a fixed order: one item
 * pack tile, one combined loot tile, then one tile per positive resource. Only the resource
 * dictionary affects the returned flag, so an entry with no resources, or a null entry, returns
 * true.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Data;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildBossRewardsPanel : MonoBehaviour
{
    public Text headerText;
    public TextGradient headerTextGradient;
    public LayoutGroup rewardsLayout;
    public GameObject rewardsGridItemPrefab;

    public bool Populate(GuildBossBaseEntry entry)
    {
        // Starts as true and changes only when the chosen rewards have a resource dictionary, so
        // callers treat "no resources" as "space available".
        bool hasSpaceAvailable = true;

        if (entry != null)
        {
            bool isFirstClaim = GuildBossHelper.instance.IsFirstClaim(entry.levelName);

            // The first-claim check decides which config is shown. For example, a level that has
            // never been cleared shows firstRewards, and every later visit shows repeatRewards.
            GuildBossRewardsConfig rewards = (isFirstClaim ? entry.firstRewards : entry.repeatRewards);

            if (headerText != null)
            {
                if (isFirstClaim)
                    headerText.text = LocalizationHelper.Instance.GetText("DialogLabel_FirstTimeRewards");
                else
                    headerText.text = LocalizationHelper.Instance.GetText("DialogLabel_Rewards");
            }

            if (headerTextGradient != null)
                headerTextGradient.enabled = isFirstClaim;

            if (rewards != null && rewardsLayout != null && rewardsGridItemPrefab != null)
            {
                // Removes the tiles from any earlier Populate call, so showing a new entry
                // replaces the old rewards instead of adding to them.
                GameObjectUtil.DestroyChildren(rewardsLayout.gameObject);

                // Add item packs
                string itemPack = rewards.itemPack;
                if (string.IsNullOrEmpty(itemPack) == false)
                {
                    GameObject gridItem = UIUtil.AddChild(rewardsLayout.gameObject, rewardsGridItemPrefab);

                    IconAndLabelBehaviour iconAndLabel = gridItem.GetComponent<IconAndLabelBehaviour>();
                    iconAndLabel.iconSprite = SpriteHelper.instance.GetItemIcon(itemPack);
                    iconAndLabel.labelText = LocalizationHelper.Instance.GetItemName(itemPack);
                    // Rich text is turned on for this tile only, because its label comes from the
                    // localized item name and may contain markup.
                    iconAndLabel.label.supportRichText = true;
                }

                // Add loot rolls
                Dictionary<string, int> lootRolls = rewards.lootRolls;
                if (lootRolls != null)
                {
                    // All loot rolls are summed into one tile. For example, {"a": 2, "b": 3} gives
                    // one loot icon labelled "5". An empty dictionary still adds a tile, labelled
                    // "0".
                    int totalRolls = 0;
                    foreach (int rollCount in lootRolls.Values)
                    {
                        totalRolls += rollCount;
                    }

                    GameObject gridItem = UIUtil.AddChild(rewardsLayout.gameObject, rewardsGridItemPrefab);

                    // Get the loot icon and the total rolls as the label
                    IconAndLabelBehaviour iconAndLabel = gridItem.GetComponent<IconAndLabelBehaviour>();
                    iconAndLabel.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/resources/LootIcon");
                    iconAndLabel.labelText = totalRolls.ToString();
                }

                // Add resources
                Dictionary<string, int> resources = rewards.resources;
                if (resources != null)
                {
                    foreach (string resourceType in resources.Keys)
                    {
                        int resourceAmount = resources[resourceType];
                        // Amounts of zero or less get no tile, but the whole dictionary, including
                        // those entries, is still passed to the space check below.
                        if (resourceAmount > 0)
                        {
                            GameObject gridItem = UIUtil.AddChild(rewardsLayout.gameObject, rewardsGridItemPrefab);

                            // Get the resource icon
                            IconAndLabelBehaviour iconAndLabel = gridItem.GetComponent<IconAndLabelBehaviour>();
                            iconAndLabel.iconSprite = SpriteHelper.instance.GetResourceIconSprite(resourceType);
                            // The label is the amount passed through StringUtil.AbbreviateNumber
                            // with an argument of 2, not the raw integer.
                            iconAndLabel.labelText = StringUtil.AbbreviateNumber(resourceAmount, 2);
                        }
                    }

                    // Do we have space available for the rewards?
                    hasSpaceAvailable = ResourceHelper.instance.HasSpaceAvailable(resources);
                }
            }
        }

        return hasSpaceAvailable;
    }
}
