using UnityEngine;
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using Jallatro.Helpers;

/// <summary>
/// Represents behavior of a panel on the home scene that displays a progress meter of the current campaign progress
/// </summary>
public class CampaignProgressPanel : MonoBehaviour {
    /// <summary>
    /// The star progress bar.
    /// </summary>
    public ProgressBarBehaviour starProgress;

    /// <summary>
    /// The energy bar.
    /// </summary>
    public EnergyBarBehaviour energyBar;

    /// <summary>
    /// A shortcut to a when battle level should start.
    /// </summary>
    public CampaignNode currentLevelShortcut;

    private string m_campaignName;
    private int m_recommendedLevel;
    private int m_recommendedStars;

    private void Awake() {
        if(starProgress) {
            starProgress.gameObject.SetActive(false);
        }

        if(energyBar) {
            energyBar.gameObject.SetActive(false);
        }

        if(currentLevelShortcut) {
            currentLevelShortcut.gameObject.SetActive(false);
        }
    }

    public void Populate(string campaignName) {
        m_campaignName = campaignName;

        if(starProgress) {
            starProgress.gameObject.SetActive(true);

            int totalStarsUnlocked = CampaignHelper.instance.GetTotalStarsUnlocked(campaignName);
            int totalStarsEarned = CampaignHelper.instance.GetTotalStarsEarned(campaignName);

            starProgress.wholeNumbers = true;
            starProgress.maxValue = totalStarsUnlocked;
            starProgress.currentValue = totalStarsEarned;
        }

        if(energyBar) {
            energyBar.gameObject.SetActive(true);
            string energyType = CampaignHelper.instance.GetEnergyType(campaignName);
            energyBar.maxValue = EnergyHelper.instance.GetMaxAmount(energyType);
            energyBar.currentValue = EnergyHelper.instance.GetAmount(energyType);

            energyBar.iconSprite = SpriteHelper.instance.GetResourceIconSprite(energyType);
        }

        // shortcut to battle
        try {
            if(currentLevelShortcut) {
                currentLevelShortcut.gameObject.SetActive(true);

                m_recommendedLevel = CampaignHelper.instance.GetRecommendedLevelBasedOnProgress(campaignName);
                m_recommendedStars = CampaignHelper.instance.GetRecommendedStarOnLevel(campaignName, m_recommendedLevel);

                currentLevelShortcut.levelLabel.text = m_recommendedLevel.ToString();
                currentLevelShortcut.ShowStars(m_recommendedStars - 1);
            }
        }
        catch(Exception e) {
            Debug.LogError("Screwed up with the short cut " + e);
        }
    }

    /// <summary>
    /// Raises the click level shortcut event.
    /// </summary>
    public void OnClickLevelShortcut() {

        // hold off on battles until all basic FTUEs are complete
        if(!MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone()) {
            OnClick();
            return;
        }

        BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
        if(dialog) {
            dialog.PopulateDefaultCampaignLevel(m_campaignName, m_recommendedLevel, m_recommendedStars);
        }
        
    }

    /// <summary>
    /// Raises the click event.
    /// </summary>
    public void OnClick() {
        CampaignDialog dialog = DialogManager.instance.StackDialog<CampaignDialog>();
        if(dialog) {
            dialog.Populate("campaign_default");
        }
    }
}
