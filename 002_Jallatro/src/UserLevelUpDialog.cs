using System;
using System.Collections.Generic;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UserLevelUpDialog : BaseDialog
{
    //Public Members
    public Text messageText;
    public LayoutGroup conditionalUnlocksContainer;
    public UserLevelUpGridItem userLevelGridItem;
    public UserLevelUpGridItem maxItemLevelGridItem;
    public UserLevelUpGridItem maxKeepLevelGridItem;
    public UserLevelUpGridItem levelFusionGridItem;
    public UserLevelUpGridItem rankFusionGridItem;

    //Protected Methods
    protected override void Start()
    {
        base.Start();

        // Make click through panel fully opaque
        if (DialogManager.instance && DialogManager.instance.clickThroughPanel)
        {
            var image = DialogManager.instance.clickThroughPanel.GetComponent<Image>();
            if (image != null)
            {
                var color = image.color;
                color.a = 1.0f;
                image.color = color;
            }
        }
    }

    public void Populate(int previousLevel, int newLevel)
    {
        // Message text
        var parameters = new Dictionary<string, string>
        {
            { "level", newLevel.ToString() }
        };
        var message = LocalizationHelper.Instance.GetText("UserLevelUpDialog_Message", parameters);
        messageText.text = message;

        // User level
        if (userLevelGridItem)
        {
            userLevelGridItem.Populate(previousLevel, newLevel);
        }

        // Max upgrade level
        if (maxItemLevelGridItem)
        {
            maxItemLevelGridItem.Populate(previousLevel, newLevel);
        }

        var hasConditionalUnlockToDisplay = false;

        // Max keep level
        if (maxKeepLevelGridItem)
        {
            // Calculate min level, previous max level, and new max level
            // to determine if there's a level up event for keep upgrades
            var minLevel = 1;
            var previousMaxLevel = minLevel;
            var newMaxLevel = minLevel;
            for (int i = minLevel; i <= 20; i++)
            {
                // Get name for upgradable object level
                var itemName = BuildingItemUtil.GetItemNameForLevel(
                    "keep",
                    i);

                // Get building upgrade requirements
                var config = ItemUtil.GetComponentConfig(
                    itemName,
                    typeof(UpgradableObjectBehaviour).ToString());
                if (config != null)
                {
                    object requiredUserLevel;
                    config.TryGetValue("RequiredUserLevel", out requiredUserLevel);
                    var level = Math.Max(Convert.ToInt32(requiredUserLevel), 1);

                    // Check if this matches previous level
                    if (level <= previousLevel)
                    {
                        previousMaxLevel = i + 1;
                    }

                    // Check if this matches new level
                    if (level > previousLevel && level <= newLevel)
                    {
                        newMaxLevel = i + 1;
                    }
                    // Else if it exceeds (i.e. we've set all of our "new" levels), stop
                    else if (level > newLevel)
                    {
                        break;
                    }
                }
            }

            // Show grid item if old and new max levels are different
            if (newMaxLevel > previousMaxLevel)
            {
                maxKeepLevelGridItem.Populate(previousMaxLevel, newMaxLevel);
                maxKeepLevelGridItem.gameObject.SetActive(true);

                hasConditionalUnlockToDisplay = true;
            }
            else
            {
                maxKeepLevelGridItem.gameObject.SetActive(false);
            }
        }

        // Level Fusion
        if (levelFusionGridItem)
        {
            var requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForLevelFusion(ItemType.UnitItem);
            var hasUnlock = (requiredUserLevel > previousLevel) && (requiredUserLevel <= newLevel);
            if (hasUnlock)
            {
                levelFusionGridItem.gameObject.SetActive(true);

                hasConditionalUnlockToDisplay = true;
            }
            else
            {
                levelFusionGridItem.gameObject.SetActive(false);
            }
        }

        // Rank Fusion
        if (rankFusionGridItem)
        {
            var requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForRankFusion(ItemType.UnitItem);
            var hasUnlock = (requiredUserLevel > previousLevel) && (requiredUserLevel <= newLevel);
            if (hasUnlock)
            {
                rankFusionGridItem.gameObject.SetActive(true);

                hasConditionalUnlockToDisplay = true;
            }
            else
            {
                rankFusionGridItem.gameObject.SetActive(false);
            }
        }
        
        // Display container of conditional lock grid items if any unlocks were displayed
        if (conditionalUnlocksContainer)
        {
            conditionalUnlocksContainer.gameObject.SetActive(hasConditionalUnlockToDisplay);
        }
    }
}
