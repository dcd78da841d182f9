/*
 * Holds one research bonus config, passes it to an optional research panel for display, and opens
 * a stacked research info dialog for that config when clicked.
 */
using Jallatro.Data.Config;
using UnityEngine;

public class GuildResearchMenuItem : MonoBehaviour
{
    public GuildResearchPanel guildResearchPanel;

    #region Public getters
    public ResearchBonusConfig bonusConfig { get; private set; }
    #endregion

    public void OnClick()
    {
        GuildResearchInfoDialog dialog = DialogManager.instance.StackDialog<GuildResearchInfoDialog>();
        if (dialog) dialog.Populate(bonusConfig);
    }

    public void Populate(ResearchBonusConfig bonusConfig)
    {
        this.bonusConfig = bonusConfig;

        if (guildResearchPanel) guildResearchPanel.Populate(bonusConfig);
    }
}
