/*
 * Holds one research bonus entry for a building. Populate stores the building and bonus and passes
 * them to the optional panel, and OnClick stacks a research info dialog filled with those same
 * values.
 */
using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Data.Config;

public class BuildingResearchMenuItem : MonoBehaviour
{
    public BuildingResearchPanel buildingResearchPanel;

    public BuildingItemModel buildingModel { get; private set; }
    public ResearchBonusConfig bonusConfig { get; private set; }

    public void OnClick()
    {
        BuildingResearchInfoDialog buildingResearchDialog 
            = DialogManager.instance.StackDialog<BuildingResearchInfoDialog>();

        // Skips filling when the dialog manager returns no dialog.
        if(buildingResearchDialog)
        {
            buildingResearchDialog.Populate(buildingModel, bonusConfig);
        }
    }

    public void Populate(BuildingItemModel buildingModel, ResearchBonusConfig bonusConfig)
    {
        this.buildingModel = buildingModel;
        this.bonusConfig = bonusConfig;

        if(buildingResearchPanel)
        {
            buildingResearchPanel.Populate(buildingModel, bonusConfig);
        }
    }
}
