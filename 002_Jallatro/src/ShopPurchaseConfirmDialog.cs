/*
 * Fills a purchase-confirmation dialog for one shop item pack, showing its cost, title,
 * description and art, one row per rarity the pack can roll, and a grid of every item the pack can
 * yield. Populate stores the config, stops any refresh still running, clears both grids and starts
 * the Refresh coroutine. Refresh reads the pack and set lists from the game config and adds grid
 * children, yielding once more than 45 ms have passed so that large packs are spread over frames.
 * OnBuyClick passes the stored config to the shop helper, so Populate must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using Jallatro.Data.Models;

public class ShopPurchaseConfirmDialog : BaseDialog
{
    /// <summary>
    /// Highest rarity first. This order fixes both the order of the pull-type rows and the order of
    /// the preview items. It is rebuilt on every Populate.
    /// </summary>
    List<ItemRarity> rarities;

    public GridLayoutGroup previewGrid;
    public GridLayoutGroup pullTypesGrid;
    public Image purchaseCostIcon;
    public Text purchaseCostLabel;
    public Text itemMessage;
    public Image itemImage;
    public Image itemIcon;

    public GameObject previewItemPrefab;
    public GameObject cardInfoPrefab;

    [HideInInspector]
    public UnityEngine.Events.UnityAction onAccept = null;

    /// <summary>
    /// Set by Populate and read by Refresh and OnBuyClick. It stays null until Populate is called.
    /// </summary>
    private ShopItemConfig m_shopItemConfig = null;

    /// <summary>
    /// Kept so that a second Populate can stop a refresh that is still running before the grids are
    /// cleared. Otherwise two routines would add children to the same grids.
    /// </summary>
    private Coroutine m_refreshRoutine = null;

    public void Populate(ShopItemConfig itemConfig)
    {
        m_shopItemConfig = itemConfig;

        rarities = new List<ItemRarity> { ItemRarity.Mythic,
                                          ItemRarity.Legendary,
                                          ItemRarity.Epic,
                                          ItemRarity.Rare,
                                          ItemRarity.Uncommon,
                                          ItemRarity.Common };

        // The old routine is stopped before the children are destroyed, so it cannot add items to
        // a grid that has just been emptied.
        if (m_refreshRoutine != null)
        {
            StopCoroutine(m_refreshRoutine);
        }
        if (previewGrid)
        {
            GameObjectUtil.DestroyChildren(previewGrid.gameObject);
        }
        if (pullTypesGrid)
        {
            GameObjectUtil.DestroyChildren(pullTypesGrid.gameObject);
        }
        m_refreshRoutine = StartCoroutine(Refresh());
    }

    private IEnumerator Refresh()
    {
        // Time budget for the item loop below. The routine keeps building until this moment
        // passes, then yields and starts a new 45 ms window.
        DateTime timeForNextYield = DateTime.UtcNow.AddMilliseconds(45);

        string itemPackName = m_shopItemConfig.GetItemPackName();

        if(itemIcon)
        {
            itemIcon.sprite = SpriteHelper.instance.GetItemIcon(itemPackName, string.Empty);
        }

        // Costs of zero or less are skipped. Each positive cost overwrites the label and icon, so
        // if several are positive, the last one in enumeration order is the one shown.
        foreach(KeyValuePair<string, int> kvp in m_shopItemConfig.resourceCosts)
        {
            if(kvp.Value > 0)
            {
                purchaseCostLabel.text = StringUtil.AddCommasAtThousands(kvp.Value);
                purchaseCostIcon.sprite = SpriteHelper.instance.GetResourceIconSprite(kvp.Key);
            }
        }

        SetTitleText(LocalizationHelper.Instance.GetItemName(itemPackName));

        // The confirm-specific description is preferred, with the plain market text as fallback.
        // For a pack named P, the code tries "ItemDescriptionMarket_P_confirm" and then
        // "ItemDescriptionMarket_P".
        string desciptionKey = "ItemDescriptionMarket_" + itemPackName + "_confirm";
        if(!LocalizationHelper.Instance.HasText(desciptionKey))
        {
            desciptionKey = "ItemDescriptionMarket_" + itemPackName;
        }

        if (itemMessage)
        {
            itemMessage.text = LocalizationHelper.Instance.GetText(desciptionKey, null);
        }

        if(itemImage)
        {
            itemImage.sprite = SpriteHelper.instance.GetItemIcon(itemPackName, "_confirm");
        }

        // Stays null when no configured pack has a matching name. In that case no rows are added
        // and the preview list stays empty.
        ItemPackConfig itemPack = null;
        if (previewGrid)
        {
            List<string> previewItems = new List<string>();

            List<ItemSetConfig> setConfigs = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<List<ItemSetConfig>>("config", "item_sets");
            List<ItemPackConfig> packConfigs = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<List<ItemPackConfig>>("config", "item_packs");

            // Every pack is scanned without breaking out of the loop, so if several share the
            // name, the last match is kept.
            foreach (ItemPackConfig packConfig in packConfigs)
            {
                if (packConfig.name == m_shopItemConfig.GetItemPackName())
                {
                    itemPack = packConfig;
                }
            }

            if (itemPack != null)
            {
                // Rows are added only when both the row prefab and its grid are assigned. There is
                // one row per rarity present in the pack's rolls, in Mythic-to-Common order.
                if(cardInfoPrefab && pullTypesGrid && itemPack != null)
                {
                    foreach(ItemRarity rarity in rarities)
                    {
                        if(itemPack.rolls.ContainsKey(rarity))
                        {
                            GameObject pullGridItem = UIUtil.AddChild(pullTypesGrid.gameObject, cardInfoPrefab, false);

                            ShopConfirmPullGridItem pullGridItemBehavior = pullGridItem.GetComponent<ShopConfirmPullGridItem>();
                            if (pullGridItemBehavior)
                            {
                                pullGridItemBehavior.Populate(rarity, itemPack.rolls[rarity]);
                            }

                            RankStarsBehaviour rankStars = pullGridItem.GetComponent<RankStarsBehaviour>();
                            if(rankStars)
                            {
                                // The star display spans the rank range that the rarity allows,
                                // starting at its minimum rank.
                                rankStars.currentRank = ExperientialItemUtil.GetMinRank(rarity);
                                rankStars.maxRank = ExperientialItemUtil.GetMaxRank(rarity);
                            }
                        }
                    }
                }

                // Rarity is the outer loop, so every Mythic item from all of the pack's sets comes
                // before any Legendary one. The Contains check drops repeats, so an item listed in
                // several sets or rarities keeps its first, highest-rarity position.
                foreach (ItemRarity rarity in rarities)
                {
                    foreach (string setName in itemPack.sets)
                    {
                        foreach (ItemSetConfig setConfig in setConfigs)
                        {
                            if (setName == setConfig.name && setConfig.items.ContainsKey(rarity))
                            {
                                List<string> items = setConfig.items[rarity];
                                foreach (string item in items)
                                {
                                    if (!previewItems.Contains(item))
                                    {
                                        previewItems.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Four items are treated as visible without resizing. The excess is passed on: for
            // example, 10 items pass 6, and fewer than 4 items pass a negative number.
            int numViewable = 4;
            UIUtil.FitGridToContents(previewGrid, previewItems.Count - numViewable);

            foreach (string item in previewItems)
            {
                GameObject gridItem = UIUtil.AddChild(previewGrid.gameObject, previewItemPrefab, false);

                // Populate it
                ExperientialItemModel itemModel = ItemUtil.DeserializeItemModel(item, "{}") as ExperientialItemModel;
                // A child is added even when the item string does not deserialize to an
                // ExperientialItemModel. Such a child is simply left unpopulated.
                ExperientialItemGridItem itemBehaviour = GameObjectUtil.GetComponent<ExperientialItemGridItem>(gridItem, false);
                if (itemModel != null && itemBehaviour != null)
                {
                    // The model is built from an empty JSON object, so its name and rank are
                    // filled in here. The rank is set to the minimum for the item.
                    itemModel.name = item;
                    itemModel.rank = ExperientialItemUtil.GetMinRank(itemModel);
                    itemBehaviour.Populate(itemModel);
                    // Preview items are display-only: they cannot be added or removed, and a click
                    // opens the item preview.
                    itemBehaviour.isAddable = false;
                    itemBehaviour.isRemoveable = false;
                    itemBehaviour.clickAction = ExperientialItemGridItem.Action.Preview;
                }

                // Checked after each child. Once the 45 ms window has passed, control is handed
                // back until the end of the frame and the budget restarts.
                if (DateTime.UtcNow > timeForNextYield)
                {
                    timeForNextYield = DateTime.UtcNow.AddMilliseconds(45);
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    /// <summary>
    /// Left empty because Refresh sets the real title from the pack's localized name.
    /// </summary>
    public override string GetDefaultTitleText()
    {
        return string.Empty;
    }

    #region Widget Callbacks

    public void OnBuyClick()
    {
        // Flagged before the purchase so that the dialog underneath refreshes when this one is
        // backed out of.
        m_refreshDialogOnBack = true;
        ShopHelper.instance.BuyItemPack(m_shopItemConfig);
    }

    /// <summary>
    /// Closing follows the same path as the back button.
    /// </summary>
    public void OnCloseClick()
    {
        OnBackButtonClick();
    }

    #endregion
}
