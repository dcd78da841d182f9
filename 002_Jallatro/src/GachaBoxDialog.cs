/*
 * Shows one gacha box: the player's balance of its resource, the featured reward, a grid of its
 * possible items, and the single and multi pull prices. The dialog registers itself with
 * GachaBoxManager as the active box dialog in Awake and clears that in Close. Populate stores the
 * box name, runs Refresh, then marks the box seen. Refresh looks up the box entry and redraws the
 * four panels in turn, and the purchase buttons hand the pull to GachaBoxManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Data.Models;
using Jallatro.Data.Entry;
using Jallatro.Utils;

public class GachaBoxDialog : BaseDialog
{
    //============================================================================================================//
    //===================================(                         )================================================//
    //===================================( VARIABLES & DECLARATIONS )================================================//
    //===================================(                         )================================================//
    //============================================================================================================//
    
    public GameObject resourcePanel;
    public Image resourceIcon;
    public Text resourceCountText;

    public Text rewardLabel;
    public Text rewardName;
    public GameObject rewardGridItem;
    public GameObject rewardPrefab;

    public GameObject scrollGrid;
    public GameObject scrollPrefab;

    public Text singlePurchasePrice;
    public Image singlePurchaseResourceIcon;

    public Text multiPurchasePrice;
    public Image multiPurchaseResourceIcon;

    public Text multiPurchaseLabel;
    public Button multiPurchaseButton;

    /// <summary>
    /// Set by Populate; Refresh uses it to fetch m_gachaBoxEntry.
    /// </summary>
    private string m_gachaBoxName;
    /// <summary>
    /// Fetched once and then kept, so later Refresh calls, and a Populate with a different name,
    /// reuse the cached entry.
    /// </summary>
    private GachaBoxEntry m_gachaBoxEntry;

    //============================================================================================================//
    //=====================================(                      )===============================================//
    //=====================================( UNITY BEHAVIOUR FUNCS )===============================================//
    //=====================================(                      )===============================================//
    //============================================================================================================//

    protected override void Awake()
    {
        base.Awake();

        // Lets the manager reach this dialog while it is open; Close resets it to null.
        MonoBehaviourSingleton<GachaBoxManager>.instance.activeGachaBoxDialog = this;
    }

    public override void Close()
    {
        MonoBehaviourSingleton<GachaBoxManager>.instance.activeGachaBoxDialog = null;

        base.Close();
    }

    public void Populate(string gachaBoxName)
    {
        m_gachaBoxName = gachaBoxName;

        Refresh();

        // Marked only after the first refresh has drawn the box.
        MonoBehaviourSingleton<GachaBoxManager>.instance.MarkGachaBoxSeen(gachaBoxName);
    }

    public void Refresh()
    {
        // The lookup runs only when no entry is cached. With no entry, the reward, scroll and
        // purchase panels are cleared and the resource panel is left as it was.
        if (!string.IsNullOrEmpty(m_gachaBoxName) && m_gachaBoxEntry == null)
        {
            m_gachaBoxEntry = MonoBehaviourSingleton<GachaBoxManager>.instance.GetGachaBoxEntryByName(m_gachaBoxName);
        }

        RefreshResourcePanel();
        RefreshRewardPanel();
        RefreshScrollPanel();
        RefreshPurchasePanel();
    }

    private void RefreshResourcePanel()
    {
        if (resourcePanel && m_gachaBoxEntry != null)
        {
            // Premium boxes hide the balance panel; other resource types show their icon and
            // current amount.
            if (m_gachaBoxEntry.resourceType != "Premium")
            {
                if (resourceIcon)
                {
                    resourceIcon.sprite = SpriteHelper.instance.GetResourceIconSprite(m_gachaBoxEntry.resourceType);
                }

                if (resourceCountText)
                {
                    resourceCountText.text = ResourceHelper.instance.GetAmount(m_gachaBoxEntry.resourceType).ToString();
                }

                resourcePanel.gameObject.SetActive(true);
            }
            else
            {
                resourcePanel.gameObject.SetActive(false);
            }
        }
    }

    private void RefreshRewardPanel()
    {
        // Cleared first so no earlier reward remains if the entry or its reward is missing.
        rewardLabel.text = string.Empty;
        rewardName.text = string.Empty;
        GameObjectUtil.DestroyChildren(this.rewardGridItem);

        if (m_gachaBoxEntry != null)
        {
            string boxName = LocalizationHelper.Instance.GetItemName(m_gachaBoxEntry.name);
            // Fills the gachaBox placeholder in the localized label with the box's display name.
            Dictionary<string, string> textReps = new Dictionary<string, string>()
            {
                { "gachaBox", boxName }
            };
            rewardLabel.text = LocalizationHelper.Instance.GetPrefixedText("GachaBoxRewardLabel", "DialogLabel_", textReps);

            ExperientialItemModel rewardModel = m_gachaBoxEntry.GetBoxRewardItem();
            if (rewardModel != null)
            {
                rewardName.text = LocalizationHelper.Instance.GetItemName(rewardModel.name);

                GameObject rewardGridItem = UIUtil.AddChild(this.rewardGridItem, rewardPrefab, false);
                rewardGridItem.name = "RewardGridItem_" + rewardModel.name;
                ExperientialItemGridItem itemBehaviour = GameObjectUtil.GetComponent<ExperientialItemGridItem>(rewardGridItem);
                if (itemBehaviour != null)
                {
                    itemBehaviour.Populate(rewardModel);
                    itemBehaviour.isAddable = false;
                    itemBehaviour.isRemoveable = false;
                    // The reward card only opens a preview and cannot be added or removed.
                    itemBehaviour.clickAction = ExperientialItemGridItem.Action.Preview;
                }
            }
        }
    }

    private void RefreshScrollPanel()
    {
        GameObjectUtil.DestroyChildren(this.scrollGrid);

        if (m_gachaBoxEntry != null && m_gachaBoxEntry.boxItems != null)
        {
            // One card per box item name, in the dictionary's enumeration order.
            foreach (string itemName in m_gachaBoxEntry.boxItems.Keys)
            {
                GameObject scrollGridItem = UIUtil.AddChild(scrollGrid.gameObject, scrollPrefab, false);
                scrollGridItem.name = "GachaBoxGridItem_" + itemName;

                GachaBoxItemEntry itemEntry = m_gachaBoxEntry.boxItems[itemName];

                GachaBoxGridItem gachaBoxItem = GameObjectUtil.GetComponent<GachaBoxGridItem>(scrollGridItem);
                if (gachaBoxItem != null)
                {
                    gachaBoxItem.Populate(itemEntry);
                }
            }

            GridLayoutGroup grid = GameObjectUtil.GetComponent<GridLayoutGroup>(scrollGrid);
            if (grid != null) {
                // Sizes the panel to fit every row, treating constraintCount as the column count.
                // Example: 7 items in 3 columns gives ceil(7/3) = 3 rows, and with cell height
                // 100, spacing 10 and padding 5 top and bottom the height is 300 + 20 + 10 = 330.
                // Float operands keep the division from truncating before Ceil.
                float itemCount = m_gachaBoxEntry.boxItems.Count;
                float gridConstraintCount = grid.constraintCount;
                int totalRows = (int)Mathf.Ceil(itemCount / gridConstraintCount);
                float yCellSize = (totalRows * grid.cellSize.y) + ((totalRows - 1) * grid.spacing.y) + grid.padding.top + grid.padding.bottom;
                RectTransform panelRectTransform = grid.gameObject.GetComponent<RectTransform>();
                // Only the height changes; the width in sizeDelta is kept.
                panelRectTransform.sizeDelta = new Vector2(panelRectTransform.sizeDelta.x, yCellSize);
            }
        }
    }

    private void RefreshPurchasePanel()
    {
        // Blanked first so a missing entry shows no earlier prices.
        singlePurchasePrice.text = string.Empty;
        multiPurchasePrice.text = string.Empty;
        multiPurchaseLabel.text = string.Empty;

        if (m_gachaBoxEntry != null)
        {
            singlePurchasePrice.text = StringUtil.AddCommasAtThousands(m_gachaBoxEntry.singlePullCost);
            multiPurchasePrice.text = StringUtil.AddCommasAtThousands(m_gachaBoxEntry.multiPullCost);

            // Both prices share the box's resource icon.
            Sprite resourceIconSprite = SpriteHelper.instance.GetResourceIconSprite(m_gachaBoxEntry.resourceType);
            singlePurchaseResourceIcon.sprite = resourceIconSprite;
            multiPurchaseResourceIcon.sprite = resourceIconSprite;

            Dictionary<string, string> textReps = new Dictionary<string, string>()
            {
                { "count", m_gachaBoxEntry.multiPullCount.ToString() }
            };
            multiPurchaseLabel.text = LocalizationHelper.Instance.GetPrefixedText("GachaBoxMultiPurchaseLabel", "DialogLabel_", textReps);
            // Enabled only when enough pulls remain; for example, 9 left against a 10-pull bundle
            // disables it. The single purchase button is not gated here.
            multiPurchaseButton.interactable = m_gachaBoxEntry.GetPullsLeft() >= m_gachaBoxEntry.multiPullCount;
        }
    }

    public void OnSinglePurchaseButtonClick()
    {
        if (m_gachaBoxEntry != null)
        {
            // False requests a single pull; the panels are not redrawn here, and
            // m_refreshDialogOnBack is set for the base dialog's back handling instead.
            MonoBehaviourSingleton<GachaBoxManager>.instance.PurchasePull(m_gachaBoxEntry.name, false);

            m_refreshDialogOnBack = true;
        }
    }

    public void OnMultiPurchaseButtonClick()
    {
        if (m_gachaBoxEntry != null)
        {
            // True requests the multi pull, with the same refresh flag as the single purchase.
            MonoBehaviourSingleton<GachaBoxManager>.instance.PurchasePull(m_gachaBoxEntry.name, true);

            m_refreshDialogOnBack = true;
        }
    }
}
