using UnityEngine;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Small rectangular grid item to have a fixed amount of grid items in view at a time on a dialog
/// </summary>
public class ExperientialItemSummaryGridItem : MonoBehaviour
{
    /// <summary>
    /// Container to hide if the item is empty
    /// </summary>
    public GameObject filledContainer;

    /// <summary>
    /// Container that has rarity icons, shown/hidden from the class
    /// </summary>
    public GameObject itemBackgroundContainer;

    /// <summary>
    /// Item icon display
    /// </summary>
    public Image itemIcon;

    /// <summary>
    /// Rank display
    /// </summary>
    public RankStarsBehaviour itemRankStars;

    /// <summary>
    /// Empty container to show when there is no item
    /// </summary>
    public GameObject emptyContainer;

    protected virtual void Awake()
    {
        if (itemBackgroundContainer == null)
        {
            Transform backgroundTransform = TransformUtil.FindInChildren(transform, "Background");

            if (backgroundTransform != null)
            {
                itemBackgroundContainer = backgroundTransform.gameObject;
            }
        }
    }

    /// <summary>
    /// Populate the summary grid item with the item and rank/level info
    /// </summary>
    /// <param name="name">Name.  Used to get the item icon and rarity</param>
    /// <param name="rank">Rank.  Used to get the item icon</param>
    /// <param name="level">Level used to get the current level of the skill</param>
    public void Populate(string name, int rank, int level)
    {
        //has the item, show it
        if (string.IsNullOrEmpty(name) == false)
        {
            
            ItemRarity rarity = ItemUtil.GetItemRarity(name);
            for (int j = 0; j < itemBackgroundContainer.transform.childCount; j++)
            {
                GameObject backgroundChild = itemBackgroundContainer.transform.GetChild(j).gameObject;
                backgroundChild.SetActive(backgroundChild.name == rarity.ToString());
            }
            // icon
            itemIcon.sprite = SpriteHelper.instance.GetExperientialItemIcon(name, rank);

            // rank
            itemRankStars.currentLevel = level;
            itemRankStars.currentRank = rank;
            itemRankStars.maxRank = ExperientialItemUtil.GetMaxRank(rarity);

            //root container
            filledContainer.SetActive(true);
            emptyContainer.SetActive(false);
        }
        //no item, show the empty state
        else
        {
            filledContainer.SetActive(false);
            emptyContainer.SetActive(true);
        }
    }
}
