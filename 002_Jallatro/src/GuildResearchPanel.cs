/*
 * Shows one guild research bonus: its icon, name, description, level, current bonus, next-level
 * bonus and progress toward the next level. Populate stores the config and then reads the guild's
 * level and investment for that bonus type from GuildResearchHelper. It looks up the level configs
 * for the current level and the level after it. Whether a next-level config exists decides if the
 * progress bar is shown and if the next bonus reads as a value or as "Max". Each UI reference is
 * optional and is skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildResearchPanel : MonoBehaviour
{
    public Image iconImage;
    public Text nameText;
    public Text descriptionText;
    public Text levelText;
    public Text bonusText;
    public Text currentBonusText;
    public Text nextBonusText;
    public ProgressBarBehaviour progressBar;

    /// <summary>
    /// Stored before the null checks, so a caller can read back the config last passed in, even
    /// null.
    /// </summary>
    public ResearchBonusConfig bonusConfig { get; private set; }

    public void Populate(ResearchBonusConfig bonusConfig)
    {
        // Assigned even when the guild is missing, in which case the panel's text and images keep
        // whatever they showed before.
        this.bonusConfig = bonusConfig;

        if (bonusConfig != null)
        {
            GuildModel guild = GuildHelper.instance.GetGuild();

            if (guild != null)
            {
                int currentLevel = GuildResearchHelper.instance.GetLevel(guild, bonusConfig.bonusType);
                ResearchBonusLevelConfig currentLevelConfig = GuildResearchHelper.instance.GetBonusLevelConfig(bonusConfig.bonusType, currentLevel);
                // Looks up the config one level above the current one. For example, at level 3
                // this asks for level 4. If none exists, the research is treated as maxed out
                // further down.
                ResearchBonusLevelConfig nextLevelConfig = GuildResearchHelper.instance.GetBonusLevelConfig(bonusConfig.bonusType, currentLevel + 1);

                // Let's fill out our text and make sure that we're doing that well
                if (iconImage)
                    iconImage.sprite = SpriteHelper.instance.GetBonusIcon(bonusConfig.bonusType);

                if (nameText)
                    nameText.text = LocalizationHelper.Instance.GetText("GuildResearchTitle_" + bonusConfig.bonusType);
                
                if (descriptionText)
                    descriptionText.text = LocalizationHelper.Instance.GetText("GuildResearchDesc_" + bonusConfig.bonusType);
                
                if (levelText)
                {
                    // Level 0 means nothing has been researched yet, so the level label is hidden
                    // instead of reading "Level 0".
                    if (currentLevel > 0)
                    {
                        levelText.text = LocalizationHelper.Instance.GetText("Level", new Dictionary<string, string>() { {"level", currentLevel.ToString()} });
                        levelText.gameObject.SetActive(true);
                    }
                    else
                        levelText.gameObject.SetActive(false);
                }
                
                if (bonusText)
                    bonusText.text = BonusHelper.instance.LocalizeBonusType(bonusConfig.bonusType);
                
                if (progressBar)
                {
                    if (nextLevelConfig != null)
                    {
                        progressBar.iconSprite = SpriteHelper.instance.GetResourceIconSprite(bonusConfig.resourceType);
                        // The bar fills from the guild's total investment in this bonus toward the
                        // resource amount the next level requires. For example, 250 invested
                        // against a next-level cost of 1000 shows a quarter-filled bar.
                        progressBar.maxValue = nextLevelConfig.resourceAmount;
                        progressBar.currentValue = GuildResearchHelper.instance.GetInvestment(guild, bonusConfig.bonusType);
                        progressBar.gameObject.SetActive(true);
                    }
                    else
                        progressBar.gameObject.SetActive(false);
                }
                
                if (currentBonusText)
                {
                    // Without a config for the current level, such as an unresearched bonus with
                    // no level-0 entry, the bonus is shown as 0 formatted for this bonus type.
                    float currentBonusAmount = (currentLevelConfig != null) ? currentLevelConfig.bonusValue : 0;
                    currentBonusText.text = LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_CurrentAbilityLevelBonus", new Dictionary<string, string>() { {"bonus", BonusHelper.instance.GetDisplayValue(bonusConfig.bonusType, currentBonusAmount)} });
                }
                
                if (nextBonusText)
                {
                    // If the next bonus is not null then let's fill it out and color it green, otherwise, it's the last bonus, color it white
                    if (nextLevelConfig != null)
                    {
                        nextBonusText.text = LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_NextAbilityLevelBonus", new Dictionary<string, string>() { {"bonus", BonusHelper.instance.GetDisplayValue(bonusConfig.bonusType, nextLevelConfig.bonusValue)} });
                        // Green marks a bonus the player can still gain. White with the "Max" text
                        // marks that no higher level is configured.
                        nextBonusText.color = Color.green;
                    }
                    else
                    {
                        nextBonusText.text = LocalizationHelper.Instance.GetText("Max");
                        nextBonusText.color = Color.white;
                    }
                }
            }
        }
    }
}
