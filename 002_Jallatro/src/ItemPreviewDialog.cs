/*
 * Shows a read-only preview of a named item at a chosen rank, with the rank kept between limits
 * set by the item's rarity. Populate clamps the rank, and Refresh builds a fresh model from a JSON
 * object of name and rank, then updates the preview, the ability list, the stats and description,
 * and the school display in that order. The rank buttons call OnRankUp and OnRankDown, which move
 * the rank by one inside the limits and run Refresh again.
 */
using System.Collections.Generic;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class ItemPreviewDialog : BaseDialog
{   
    public UnitItemPreviewPanel unitPreviewPanel;
    public EquipmentItemPreviewPanel equipmentPreviewPanel;
    public GameObject unitBackground;
    public GameObject equipmentBackground;
    public RankStarsBehaviour rankPanel;
    public Button rankDownButton;
    public Button rankUpButton;
    public Text nameText;
    public GameObject schoolContainer;
    public GameObject abilityGrid;
    public GameObject abilityPrefab;
    public ItemStatsPanel statsPanel;
    public Text descriptionText;

    /// <summary>
    /// Current name and rank; m_itemModel is rebuilt only when either differs from the cached
    /// model.
    /// </summary>
    private string m_itemName;
    private int m_itemRank;
    /// <summary>
    /// Rank limits from the item's rarity, set in Populate and used both to clamp the rank and to
    /// show the rank buttons.
    /// </summary>
    private int m_minRank;
    private int m_maxRank;
    private ExperientialItemModel m_itemModel;

    protected override void Awake()
    {
        base.Awake();

        // The school display stays hidden unless RefreshSchoolAffinity finds schools enabled.
        if(schoolContainer)
        {
            schoolContainer.SetActive(false);
        }
    }

    public void Populate(string itemName, int itemRank)
    {
        m_itemName = itemName;
        m_itemRank = itemRank;

        ItemRarity rarity = ItemUtil.GetItemRarity(m_itemName);
        m_minRank = ExperientialItemUtil.GetMinRank(rarity);
        m_maxRank = ExperientialItemUtil.GetMaxRank(rarity);

        // Clamps into range, e.g. with limits 1 to 5, rank 7 becomes 5 and rank 0 becomes 1.
        m_itemRank = (m_itemRank > m_maxRank) ? m_maxRank : m_itemRank;
        m_itemRank = (m_itemRank < m_minRank) ? m_minRank : m_itemRank;

        Refresh();
    }

    private void Refresh()
    {
        // Skips all work when the cached model already has this name and rank, so a repeated
        // Populate with the same values leaves the panels as they are.
        if(m_itemModel != null && m_itemModel.name == m_itemName && m_itemModel.rank == m_itemRank) return;
     
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("name", m_itemName);
        parameters.Add("rank", m_itemRank);
        // The model is built by deserializing a JSON object holding just the name and rank.
        m_itemModel = ItemUtil.DeserializeItemModel(m_itemName, Newtonsoft.Json.JsonConvert.SerializeObject(parameters)) as ExperientialItemModel;

        // RefreshAbilityPanel and RefreshInfoPanel read previewObject from the preview panels, so
        // the preview panel is refreshed first.
        RefreshPreviewPanel();
        RefreshAbilityPanel();
        RefreshInfoPanel();
        RefreshSchoolAffinity();
    }

    private void RefreshSchoolAffinity() 
    {
        if(SchoolUtil.AreSchoolsEnabled() && schoolContainer != null) 
        {
            schoolContainer.SetActive(true);
            SchoolDisplayWidget schoolDisplay = schoolContainer.GetComponentInChildren<SchoolDisplayWidget>();
            if(schoolDisplay && m_itemModel != null) 
            {
                var isUnit = m_itemModel is UnitItemModel;
                schoolDisplay.Populate(m_itemModel.name, isUnit);
            }
        }
    }

    private void RefreshPreviewPanel()
    {
        // Everything is hidden first, so a null model leaves the dialog blank, with no rank
        // buttons.
        unitBackground.SetActive(false);
        equipmentBackground.SetActive(false);
        nameText.text = string.Empty;
        if(rankDownButton)
        {
            rankDownButton.gameObject.SetActive(false);
        }
        if(rankUpButton)
        {
            rankUpButton.gameObject.SetActive(false);
        }

        if(m_itemModel == null) return;
       
        if(m_itemModel is UnitItemModel)
        {
            equipmentPreviewPanel.gameObject.SetActive(false);
            equipmentBackground.gameObject.SetActive(false);

            // The Emote clip is passed only when the unit panel has no preview object yet, and
            // null otherwise.
            string animationClip = (unitPreviewPanel.previewObject == null) ? "Emote" : null;

            unitPreviewPanel.gameObject.SetActive(true);
            unitPreviewPanel.Populate(m_itemModel as UnitItemModel, true, animationClip);
            unitBackground.SetActive(true);
        }
        else if(m_itemModel is EquipmentItemModel)
        {
            bool doAnimate = true;
            // Equipment animates in unless the unit panel was showing just before.
            if(unitPreviewPanel.gameObject.activeInHierarchy)
            {
                doAnimate = false;
            }

            unitPreviewPanel.gameObject.SetActive(false);
            unitBackground.gameObject.SetActive(false);

            equipmentPreviewPanel.gameObject.SetActive(true);
            equipmentPreviewPanel.Populate(m_itemModel as EquipmentItemModel, doAnimate);
            equipmentBackground.SetActive(true);
        }

        nameText.text = LocalizationHelper.Instance.GetItemName(m_itemModel.name);

        rankPanel.Initialize(m_itemModel, true);

        if(rankDownButton)
        {
            // Rank buttons appear only where a step is possible, e.g. limits 1 to 5 at rank 1 show
            // only the up button.
            rankDownButton.gameObject.SetActive(m_itemRank > m_minRank);
        }

        if(rankUpButton)
        {
            rankUpButton.gameObject.SetActive(m_itemRank < m_maxRank);
        }
    }

    private void RefreshAbilityPanel() 
    {
        GameObjectUtil.DestroyChildren(abilityGrid);
        
        if(m_itemModel == null) return;

        if(m_itemModel is UnitItemModel)
        {
            abilityGrid.SetActive(true);
            AbilitySet abilitySet = GameObjectUtil.GetComponent<AbilitySet>(unitPreviewPanel.previewObject, false);
            if(abilitySet != null && abilitySet.abilities.Length > 0) 
            {
                // One ability per rank, capped by the ability count: rank 3 with five abilities
                // lists the first three, and rank 4 with two lists both.
                for(int i = 0; i < m_itemRank; i++) 
                {
                    if(i >= abilitySet.abilities.Length) continue;

                    AbilitySet.Ability ability = abilitySet.abilities[i];
                    GameObject go = UIUtil.AddChild(abilityGrid, abilityPrefab);
                    go.name = "ItemPreviewAbilityGridItem_" + i;

                    ItemPreviewAbilityGridItem abilityGridItem = GameObjectUtil.GetComponent<ItemPreviewAbilityGridItem>(go);
                    if(abilityGridItem != null) 
                    {
                        abilityGridItem.Populate(ability);
                    }
                }
            }
        }
        else if(m_itemModel is EquipmentItemModel)
        {
            abilityGrid.SetActive(false);
        }
    }

    private void RefreshInfoPanel()
    {
        if(descriptionText) 
        {
            descriptionText.text = string.Empty;
        }
        statsPanel.gameObject.SetActive(false);

        if(m_itemModel == null) return;

        if(m_itemModel is UnitItemModel)
        {
            statsPanel.gameObject.SetActive(true);
            // Stats come from the panel's previewObject, not from m_itemModel.
            statsPanel.Populate(ItemUtil.GetItemStats(unitPreviewPanel.previewObject));
            statsPanel.ShowMaxStats(unitPreviewPanel.previewObject);
        }
        else if(m_itemModel is EquipmentItemModel)
        {
            statsPanel.gameObject.SetActive(true);
            statsPanel.Populate(ItemUtil.GetItemStats(equipmentPreviewPanel.previewObject));
            statsPanel.ShowMaxStats(equipmentPreviewPanel.previewObject);
        }

        if(descriptionText) 
        {
            string key = "ItemDescription_" + m_itemModel.name;
            // The description stays empty unless a localized ItemDescription_ key exists for the
            // name.
            if(LocalizationHelper.Instance.HasText(key)) 
            {
                descriptionText.text = LocalizationHelper.Instance.GetText(key);
            }
        }
    }

    public void OnRankUp() 
    {
        // The bound checks match the button visibility, so the rank never leaves the clamped
        // range; Refresh then rebuilds the model for the new rank.
        if(m_itemRank < m_maxRank) 
        {
            m_itemRank += 1;
            Refresh();
        }
    }

    public void OnRankDown() 
    {
        if(m_itemRank > m_minRank) 
        {
            m_itemRank -= 1;
            Refresh();
        }
    }
}
