using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Utils;

/// <summary>
/// Item displaying character information (i.e. item preview and rank panel)
/// </summary>
public class CharacterSummaryGridItem : ExperientialItemGridItem
{
    /// <summary>
    /// Rank panel.
    /// </summary>
    public RankStarsBehaviour rankPanel;

    /// <summary>
    /// XP panel, can be toggled with showXPGain set to false.
    /// </summary>
    public XPBarBehaviour xpGainedPanel;

    /// <summary>
    /// Anything extra to be toggled on in population.
    /// </summary>
    public GameObject mvpDecal,
                      defeatedDecal;

    /// <summary>
    /// Prepare the character display with simple information.
    /// </summary>
    /// <param name="unitModel">Model.</param>
    public void Populate(UnitItemModel unitModel, int xpGained, bool showXPGained = true)
    {
        Populate(unitModel);

        if(m_model != null)
        {
            if (rankPanel != null)
            {
                rankPanel.Initialize(m_model, true);
            }

            if(xpGainedPanel != null)
            {
                if(showXPGained)
                {
                    xpGainedPanel.gameObject.SetActive(true);
                    xpGainedPanel.Initialize(m_model);

                    if(xpGained > 0)
                    {
                        xpGainedPanel.tweenTotalXPValue = ExperientialItemUtil.GetXPTotal(m_model) + xpGained;
                    } 
                }
                else
                {
                    xpGainedPanel.gameObject.SetActive(false);
                }
            }

            if(mvpDecal != null)
            {
                mvpDecal.SetActive(false);
            }

            if (defeatedDecal != null)
            {
                defeatedDecal.SetActive(false);
            }
        }
    }
}
