using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Grid item for selecting a defender.  Will show either selection notice or details and add button
/// </summary>
public class DefenderUnitGridItem : ExperientialItemGridItem
{
    /// <summary>
    /// Shows an appropriate unit unit select message or the unit's name
    /// </summary>
    public Text title;

    /// <summary>
    /// Shows add how to button OR the boss class
    /// </summary>
    public Text instructions;

    /// <summary>
    /// Preview display
    /// </summary>
    public UnitItemPreviewPanel previewPanel;

    /// <summary>
    /// Stats display
    /// </summary>
    public ItemStatsPanel attributesPanel;

    /// <summary>
    /// XP Bar display
    /// </summary>
    public XPBarBehaviour xpBar;

    /// <summary>
    /// Get the selected unit model
    /// </summary>
    /// <value>The model.</value>
    public new UnitItemModel model
    {
        get { return m_model as UnitItemModel; }
    }

    private void OnPreviewPanelClick(UnitItemModel inModel)
    {
        if (model == null)
        {
            return;
        }

        UnitItemInfoDialog info = DialogManager.instance.StackDialog<UnitItemInfoDialog>();

        if (info != null)
        {
            info.Populate(model);
        }
    }

    /// <summary>
    /// Specific boss setup
    /// </summary>
    public void MakeBoss()
    {
        instructions.text = LocalizationHelper.Instance.GetText("Add_Boss");
    }

    /// <summary>
    /// Locks a unit from being selectable if the user doesn't have the minimum plot required to use the unit
    /// </summary>
    public void MakePlotLevelRequirement(int minimumPlotLevelRequired)
    {
        string notEnoughPlotsMessage = LocalizationHelper.Instance.GetText("AssignDefender_MinimumPlotRequirementNotMet", new Dictionary<string, string>(){
            { "level", minimumPlotLevelRequired.ToString()}
        });

        instructions.resizeTextMaxSize = 50;
        instructions.text = notEnoughPlotsMessage;
    }

    /// <summary>
    /// Prepare Combat Unit
    /// </summary>
    /// <param name="model">Game Object</param>
    public new void Populate(ExperientialItemModel model)
    {
        base.Populate(model);

        // xp bar
        if(xpBar)
        {
            if(m_model != null)
            {
                xpBar.Initialize(m_model);
                xpBar.gameObject.SetActive(true);
            }
            else
            {
                xpBar.gameObject.SetActive(false);
            }
        }

        // preview
        if (previewPanel)
        {
            previewPanel.gameObject.SetActive(m_model != null);
            previewPanel.Populate(m_model as UnitItemModel, false, null, OnPreviewPanelClick, 0);

            // attributes
            if (attributesPanel)
            {
                if (m_model != null)
                {
                    attributesPanel.Populate(ItemUtil.GetItemStats(previewPanel.previewObject), false);
                    attributesPanel.gameObject.SetActive(true);
                }
                else
                {
                    attributesPanel.gameObject.SetActive(false);
                }
            }
        }

        // name
        if (title)
        {
            if(m_model != null)
            {
                title.text = LocalizationHelper.Instance.GetItemName(m_model.name);
            }
            title.gameObject.SetActive(m_model != null);
        }

        // instructions
        if (instructions)
        {
            instructions.text = LocalizationHelper.Instance.GetPrefixedText("AddUnit", "DialogLabel_");
            instructions.gameObject.SetActive(m_model == null);
        }
    }
}
