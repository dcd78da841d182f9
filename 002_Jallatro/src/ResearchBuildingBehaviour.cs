/*
 * Adds a research button to a building's context menu that opens the research dialog for the
 * building's model. The button gets a red dot when some research bonus can take an investment now.
 * The red-dot check is skipped on low-end devices; otherwise HasEnoughResourcesToInvest answers
 * it, reading levels, costs and investments from BuildingResearchHelper and resource amounts from
 * ResourceHelper.
 */
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;

public class ResearchBuildingBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{
    public const string RESEARCH_BUTTON_NAME = "ResearchButton";

    public bool Enabled = true;

    public override bool IsContextMenuButtonEnabled(string buttonName)
    {
        return true;
    }

    public override string GetContextMenuButtonIconName(string buttonName)
    {
        return "ResearchIcon";
    }

    public override void OnContextMenuButtonClick(string buttonName)
    {
        BuildingResearchMenuDialog dialog = DialogManager.instance.DisplayDialog<BuildingResearchMenuDialog>();
        if (dialog)
        {
            dialog.Populate(Model as BuildingItemModel);
        }
    }

    public override bool ShouldShowRedDot(string buttonName)
    {
        bool result = false;

        // Low-end devices always get false here, so the resource scan never runs on them.
        if (!QualitySettingsUtil.IsLowEndDevice())
        {
            result = HasEnoughResourcesToInvest();
        }

        return result;
    }

    public bool HasEnoughResourcesToInvest()
    {
        bool result = false;

        // We have enough resources to research
        BuildingItemModel model = Model as BuildingItemModel;

        if (model != null)
        {
            List<ResearchBonusConfig> allBonusConfigs = BuildingResearchHelper.instance.GetActiveBonusConfigs(model.name);

            if (allBonusConfigs != null)
            {
                BuildingResearchConfig researchConfig = BuildingResearchHelper.instance.GetConfig();
                List<int> investAmounts = researchConfig.investAmounts;
                // Only the first configured investment step is used; with none configured it is 0.
                int investAmount = (investAmounts != null) && (investAmounts.Count > 0) ? investAmounts[0] : 0;

                foreach (ResearchBonusConfig bonusConfig in allBonusConfigs)
                {
                    int currentLevel = BuildingResearchHelper.instance.GetLevel(model.name, bonusConfig.bonusType);
                    int maxLevel = BuildingResearchHelper.instance.GetMaxBonusLevel(model.name, bonusConfig.bonusType);

                    // A bonus is eligible only while it is below its own max level and below the
                    // building's level, which is parsed from the model name.
                    if (currentLevel < maxLevel)
                    {
                        int buildingLevel = BuildingItemUtil.GetItemLevelFromName(model.name);

                        if (currentLevel < buildingLevel)
                        {
                            ResearchBonusLevelConfig currentBonusLevelConfig = BuildingResearchHelper.instance.GetBonusLevelConfig(model.name, bonusConfig.bonusType, currentLevel + 1);
                            if (currentBonusLevelConfig != null)
                            {
                                int nextInvestmentAmount = currentBonusLevelConfig.resourceAmount;
                                int currentInvestmentAmount = BuildingResearchHelper.instance.GetInvestment(model.name, bonusConfig.bonusType);    

                                // Remaining cost is the next level's resourceAmount minus what is
                                // already invested; one affordable eligible bonus is enough to
                                // return true.
                                int howMuchIsNeeded = nextInvestmentAmount - currentInvestmentAmount;
                                if (howMuchIsNeeded > 0)
                                {
                                    // The threshold is the smaller of one investment step and the
                                    // remaining cost: with a step of 100, a next level of 250 and
                                    // 200 invested, 50 is needed, so 50 of that resource suffices.
                                    int investMixAmount = Mathf.Min(investAmount, howMuchIsNeeded);
                                    if (ResourceHelper.instance.GetAmount(bonusConfig.resourceType) >= investMixAmount)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }        
            }
        }

        return result;
    }
}
