/*
 * Runs the rank-up fusion screen, where one item is consumed to raise another item of the same
 * name by one rank. Populate builds the target's tile and a tile preview of the level it needs.
 * RefreshAvailableItemInteractable filters candidates by rank, squad and level, and
 * RefreshPreviewValues derives the resulting rank, level and resource cost from the single
 * selection. Accepting starts analytics tracking and a purchase of that cost. OnPurchaseComplete
 * then queues the server transaction and applies the same changes to the local model, and
 * OnUnstack with a refresh plays the effect and updates objectives and achievements.
 */
using System;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;

public class ItemFusionRankDialog : ItemFusionDialog
{
    /// <summary>
    /// Container that Populate clears and refills with a non-interactive copy of the target, set to
    /// the level GetRequiredLevelForRankUp gives; it is shown and hidden together with
    /// requiredItemOverlay as selections change.
    /// </summary>
    public GameObject requiredItem;
    /// <summary>
    /// Overlay whose child Text gets the max-rank alert when the target is not eligible for rank
    /// fusion.
    /// </summary>
    public GameObject requiredItemOverlay;

    protected override void Awake()
    {
        base.Awake();
        // Only one fusion ingredient may be selected, which is why GetSelectedGridItem, the
        // preview and the purchase each read a single selection.
        m_selectedItemLimit = 1;
    }

    public override void OnAcceptButtonClick()
    {
        if(m_model != null) 
        {
            string eventName = "Rank Up Fusion";
            string description = "Rank Fusion Dialog";
            // Analytics labels get a Hero or Item suffix by model type; any other type keeps the
            // bare label.
            if(m_model is UnitItemModel) 
            {
                eventName += " - Hero";
                description += " - Hero";
            }
            else if(m_model is EquipmentItemModel) 
            {
                eventName += " - Item";
                description += " - Item";
            }
            // Context lists the gain and each consumed item, e.g. a target named Knight with one
            // selection gives "+1 rank Knight, -1 Knight", since IsItemAvailable only offers items
            // of the same name.
            string context = "+1 rank " + m_model.name;
            foreach(ExperientialItemGridItem key in m_selectedGridItems.Keys)
            {
                context += ", -1 " + key.model.name;
            }

            // The tracking id is kept in m_statsTransactionId, and Purchase receives
            // m_costToCombine as computed by RefreshPreviewValues for the current selection, with
            // OnPurchaseComplete as its completion callback.
            m_statsTransactionId = AnalyticsHelper.TrackEconomyEventStart(eventName, description, context, null, string.Empty);
            PurchaseHelper.Purchase(m_costToCombine, OnPurchaseComplete, null);
        }
        else 
        {
            Debug.LogWarning("model is not set.");
        }
    }

    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        // Only a refreshing unstack counts as a finished fusion: it plays the effect and sound,
        // repopulates with an emote, and bumps objectives and achievements by model type.
        if(refreshDialog) 
        {
            ShowFusionEffect();
            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(Jallatro.Constants.AudioClipName.FusionRankUp);
            
            Populate(m_model, true);

            // objectives
            if(m_model is UnitItemModel) 
            {
                ObjectiveHelper.instance.IncrementTriggerObjectives("RankUpUnits", 1);

                // achievements
                AchievementManager.instance.IncrementUserAchievement("RankUnit", 1);
                AchievementManager.instance.SetMaxUserAchievement("MaxRankUnits", m_model.rank);
            }
            else if(m_model is EquipmentItemModel) 
            {
                ObjectiveHelper.instance.IncrementTriggerObjectives("RankUpEquipment", 1);

                // achievements
                if(m_model is WeaponItemModel) 
                {
                    AchievementManager.instance.IncrementUserAchievement("RankWeapon", 1);
                }
                AchievementManager.instance.SetMaxUserAchievement("MaxRankEquipment", m_model.rank);
            }
        }
    }
    
    public override void Populate(ExperientialItemModel model, bool doEmote = false, bool refreshAvailableItems = true)
    {
        m_model = model;

        if(m_model != null) 
        {
            // Changing the target drops any earlier selection, and the selected grid is rebuilt to
            // hold just the target itself.
            m_selectedGridItems.Clear();

            if(selectedItemsGrid) 
            {
                GameObjectUtil.DestroyChildren(selectedItemsGrid.gameObject);

                if(gridItemPrefab) 
                {
                    GameObject go = UIUtil.AddChild(selectedItemsGrid.gameObject, gridItemPrefab);
                    ExperientialItemGridItem gridItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(go);
                    if(gridItem != null) 
                    {
                        gridItem.Populate(m_model);
                        // The target tile can't be added or removed and does nothing on click.
                        gridItem.isAddable = false;
                        gridItem.isRemoveable = false;
                        gridItem.interactable = true;
                        gridItem.clickAction = ExperientialItemGridItem.Action.None;
                    }
                }
            }
        }

        if(requiredItem != null) 
        {
            requiredItem.gameObject.SetActive(true);

            // The required-item slot is emptied on every Populate so no tile from an earlier
            // target remains.
            GameObjectUtil.DestroyChildren(requiredItem);
            if(requiredItemOverlay != null) 
            {
                requiredItemOverlay.gameObject.SetActive(true);
            }
            
            // An ineligible target gets only the overlay message and no preview tile.
            if(!ExperientialItemHelper.instance.IsEligibleForRankFusion(m_model)) 
            {
                if(requiredItemOverlay != null) 
                {
                    Text label = requiredItemOverlay.GetComponentInChildren<Text>();
                    if(label != null) 
                    {
                        label.text = LocalizationHelper.Instance.GetText("AlertTitle_RankFusionMaxRank");
                    }
                }
            }
            else 
            {
                GameObject go = UIUtil.AddChild(requiredItem, gridItemPrefab);
                ExperientialItemGridItem gridItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(go);

                // A clone is shown so the real model's level is untouched; its level is the
                // requirement, e.g. rank 3 shows level 30.
                ExperientialItemModel tempModel = m_model.Clone() as ExperientialItemModel;
                tempModel.level = GetRequiredLevelForRankUp(m_model);
                if(gridItem != null) 
                {
                    UnityEngine.UI.Button button = gridItem.GetComponentInChildren<UnityEngine.UI.Button>();
                    if(button != null) 
                    {
                        button.transition = UnityEngine.UI.Selectable.Transition.None;
                    }
                    gridItem.Populate(tempModel);
                    gridItem.isAddable = false;
                    gridItem.isRemoveable = false;
                    gridItem.interactable = false;
                    gridItem.clickAction = ExperientialItemGridItem.Action.None;
                }
            }
        }

        // Base population runs after the rank-specific grids are built, and then the contextual
        // rank-up tutorial is offered.
        base.Populate(model, doEmote, refreshAvailableItems);

        FTUEManager.instance.TryTriggerContextualFTUERankUp();
    }

    protected override bool IsItemAvailable(ItemModel itemModel) 
    {
        bool result = false;

        if(itemModel == null) return result;

        // Only other instances with the same name qualify, so the target can never be fused with
        // itself.
        if(itemModel != null && itemModel != m_model && itemModel.name == m_model.name) 
        {
            result = true;
        }

        return result;
    }

    private bool IsInSquad(ItemModel itemModel) 
    {
        if(itemModel != null && itemModel != m_model) 
        {
            // Only units can count as in a squad; equipment always returns false here.
            bool result = (itemModel is UnitItemModel && (itemModel as UnitItemModel).isInSquad);
            return result;
        }

        return false;
    }

    protected override void RefreshAvailableItemInteractable(ExperientialItemGridItem availableGridItem)
    {
        base.RefreshAvailableItemInteractable(availableGridItem);

        // These checks only narrow what the base left interactable, and the first rule that
        // matches disables the tile and supplies its message.
        if(availableGridItem.interactable)
        {
            // An ineligible target disables every candidate without any message.
            if(!ExperientialItemHelper.instance.IsEligibleForRankFusion(m_model)) 
            {
                availableGridItem.interactable = false;
            }
            else if(availableGridItem.model.rank > m_model.rank) 
            {
                availableGridItem.interactable = false;
                availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_RankTooHigh"), Color.red);
            }
            else if(availableGridItem.model.rank < m_model.rank) 
            {
                availableGridItem.interactable = false;
                availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_RankTooLow"), Color.red);
            }
            else if(IsInSquad(availableGridItem.model)) 
            {
                availableGridItem.interactable = false;
                availableGridItem.ShowMessage(LocalizationHelper.Instance.GetText("DialogLabel_InParty"), Color.red);
            }
            else if(!ExperientialItemHelper.instance.IsEligibleForRankFusion(availableGridItem.model)) 
            {
                int requiredLevel = GetRequiredLevelForRankUp(availableGridItem.model as ExperientialItemModel);
                string context = LocalizationHelper.Instance.GetText(
                    "DialogLabel_RequiresLevel", new Dictionary<string, string>() { {"requiredLevel", requiredLevel.ToString()} });
                availableGridItem.interactable = false;
                availableGridItem.ShowMessage(context, Color.red);
            }
        }
    }

    public override void OnAvailableItemClick(ExperientialItemGridItem gridItem)
    {
        bool selectedGridItemWasNull = false;
        // isSelected is read before the base handler runs. The required-item slot and overlay stay
        // visible only when the clicked tile had been selected, and are hidden when a candidate
        // that was not selected is clicked.
        if(gridItem.isSelected) 
        {
            selectedGridItemWasNull = true;
        }

        base.OnAvailableItemClick(gridItem);

        if(requiredItemOverlay != null) 
        {
            requiredItemOverlay.gameObject.SetActive(selectedGridItemWasNull);
        }

        if(requiredItem != null) 
        {
            requiredItem.gameObject.SetActive(selectedGridItemWasNull);
        }
    }

    public override void OnSelectedItemClick(ExperientialItemGridItem gridItem) 
    {
        base.OnSelectedItemClick(gridItem);

        // Clicking a selected tile always brings back the required-item slot and overlay.
        if(requiredItemOverlay != null) 
        {
            requiredItemOverlay.gameObject.SetActive(true);
        }

        if(requiredItem != null) 
        {
            requiredItem.gameObject.SetActive(true);
        }
    }

    private int GetRequiredLevelForRankUp(ExperientialItemModel model) 
    {
        // Ten levels per rank: rank 1 needs 10, rank 4 needs 40.
        int result = model.rank * 10;
        return result;
    }

    protected override void RefreshAcceptButton()
    {
        // Accept needs a selection, a target, and a target that is still eligible for rank fusion.
        bool acceptButtonInteractable = m_selectedGridItems.Count > 0 && m_model != null && ExperientialItemHelper.instance.IsEligibleForRankFusion(m_model);
        SetAcceptButtonInteractable(acceptButtonInteractable);
    }

    protected override void RefreshPreviewValues()
    {
        ExperientialItemGridItem selectedGridItem = GetSelectedGridItem();

        // With a selection the preview is one rank higher, e.g. rank 2 previews rank 3; with none,
        // resultRank is 0 and tempModel stays null.
        int resultRank = (selectedGridItem != null) ? m_model.rank + 1 : 0;
        ExperientialItemModel tempModel = null;
        if(resultRank > 0) 
        {
            tempModel = m_model.Clone() as ExperientialItemModel;
            tempModel.rank = resultRank;
            // The clone restarts at level 1 with no XP and is granted both items' total XP,
            // matching what OnPurchaseComplete does to the real model.
            tempModel.level = 1;
            tempModel.xp = 0;
            int xpTotal = ExperientialItemUtil.GetXPTotal(m_model) 
                            + ExperientialItemUtil.GetXPTotal(selectedGridItem.model);
            ExperientialItemHelper.instance.GrantXP(tempModel, xpTotal);
        }

        int resultLevel = (tempModel != null) ? tempModel.level : 0;

        if(rankStars) 
        {
            rankStars.previewRank = resultRank;
        }

        if(currentXPBar) 
        {
            if(tempModel != null) 
            {
                currentXPBar.Initialize(tempModel);
            }
            else 
            {
                currentXPBar.Initialize(m_model);
            }
            // The level label turns green only if the combined XP lands above the current level;
            // the XP label is green whenever there is a selection.
            currentXPBar.levelLabel.color = (tempModel != null && tempModel.level > m_model.level) ? new Color(0f, 1f, 0.2f) : Color.white;
            currentXPBar.xpLabel.color = (resultRank > 0) ? new Color(0f, 1f, 0.2f) : Color.white;
        }

        if(statsPanel) 
        {
            // With nothing selected the stats panel receives rank 0 and level 0.
            statsPanel.PreviewRankAndLevel(resultRank, resultLevel);
        }

        if(resourceCostGrid) 
        {
            GameObjectUtil.DestroyChildren(resourceCostGrid);
        }

        // A cost is built only when the preview rank is above 1; otherwise m_costToCombine becomes
        // null, and that is the value OnAcceptButtonClick hands to Purchase.
        if(resultRank > 1) 
        {
            m_costToCombine = ExperientialItemUtil.GetResourceCostsForRankFusion(m_model);

            if(resourceCostGrid && resourceGridItemPrefab) 
            { 
                foreach(string key in m_costToCombine.Keys)
                {
                    GameObject go = UIUtil.AddChild(resourceCostGrid, resourceGridItemPrefab);
                    IconAndLabelBehaviour iconAndLabel = GameObjectUtil.GetComponent<IconAndLabelBehaviour>(go);
                    if(iconAndLabel != null) 
                    {
                        iconAndLabel.icon.sprite = SpriteHelper.instance.GetResourceIconSprite(key);
                        // Each resource in the cost gets one tile showing its icon and abbreviated
                        // amount.
                        iconAndLabel.labelText = StringUtil.AbbreviateNumber(m_costToCombine[key]);
                    }
                }
            }
        }
        else 
        {
            m_costToCombine = null;
        }
    }

    private ExperientialItemGridItem GetSelectedGridItem() 
    {
        // Returns the first key the dictionary enumerates, or null when nothing is selected.
        ExperientialItemGridItem selectedGridItem = null;
        foreach(ExperientialItemGridItem key in m_selectedGridItems.Keys) 
        {
            selectedGridItem = key;
            break;
        }
        return selectedGridItem;
    }

    protected void OnPurchaseComplete() 
    {
        m_refreshDialogOnBack = true;

        ExperientialItemGridItem selectedGridItem = GetSelectedGridItem();

        // transaction
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "objectId2", selectedGridItem.model.objectId }
        };

        // The consumed item's objectId goes as objectId2 alongside the target model in the
        // RankUpItem transaction, whose result arrives in OnFusionComplete.
        Transaction transaction = new ItemTransaction("RankUpItem", m_model, parameters, OnFusionComplete)
        {
            metadataValidationType = Transaction.MetadataValidationType.AfterSuccess
        };
        TransactionManager.instance.AddTransaction(transaction);

        int modelPromotion = m_model.promotion;
        int selectedPromotion = selectedGridItem.model.promotion;
        // Promotion keeps the higher of the two, e.g. 2 and 4 gives 4.
        m_model.promotion = (modelPromotion > selectedPromotion) ? modelPromotion : selectedPromotion;

        // Process locally so that we can show the effect before the response has returned
        // Server will do the actual add xp logic
        m_model.rank++;

        // Merge Ability Levels (Hero Only)
        if(m_model is UnitItemModel && selectedGridItem.model is UnitItemModel) 
        {
            // Ability levels are merged with the target listed first and the consumed unit second;
            // a null merge result leaves the target's levels as they were.
            List<UnitItemModel> unitItemModels = new List<UnitItemModel>();
            UnitItemModel baseUnitModel = m_model as UnitItemModel;

            unitItemModels.Add(baseUnitModel);
            unitItemModels.Add(selectedGridItem.model as UnitItemModel);

            Dictionary<int, int> mergedAbilities = UnitItemUtil.GetMergedAbilityLevels(unitItemModels);

            if(baseUnitModel != null && mergedAbilities != null) 
            {
                baseUnitModel.abilityLevels = mergedAbilities;
            }
        }

        // Add XP
        int xpTotal = ExperientialItemUtil.GetXPTotal(m_model) + ExperientialItemUtil.GetXPTotal(selectedGridItem.model);
        // Both XP totals are read before the target is reset to level 1 with 0 XP, so its own
        // progress survives in xpTotal and GrantXP rebuilds the level from the sum.
        m_model.level = 1;
        m_model.xp = 0;
        ExperientialItemHelper.instance.GrantXP(m_model, xpTotal, true);

        // destroy children
        foreach(ExperientialItemGridItem key in m_selectedGridItems.Keys)
        {
            // Consumed items leave the user's item list at once, and both tiles of each entry are
            // destroyed; the dictionary is cleared only after the loop because it can't change
            // while being enumerated.
            MonoBehaviourSingleton<UserManager>.instance.items.Remove(key.model);
            Destroy(key.gameObject);
            Destroy(m_selectedGridItems[key].gameObject);
        }
        m_selectedGridItems.Clear();
        RefreshAcceptButton();

        // The reveal dialog appears only when item promotion is enabled for the target.
        if(ItemPromotionManager.IsEnabled(m_model)) 
        {
            DisplayRevealDialog();
        }

        TrackResources();
    }
}
