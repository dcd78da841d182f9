/*
 * Fills one arena wave card with a numbered title, up to four unit previews, the schools of those
 * units and running totals of their attack damage, armor and hit points. Populate stores the
 * context, wave index and edit callback, then clears every preview and the school icons. It then
 * hands each unit item of the wave to its preview panel with a staggered delay. Stats are not
 * known until each preview has loaded its unit, so the totals and their texts grow one unit at a
 * time through OnUnitPreviewPopulated. The edit button reports the stored wave index back through
 * the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Utils;

public class AssignArenaWavePanel : MonoBehaviour
{
    /// <summary>
    /// Receives the wave index that was passed to Populate, so one handler can tell several cards
    /// apart.
    /// </summary>
    public delegate void OnEditWaveDelegate(int waveIndex);

    public Text nameText;
    public System.Collections.Generic.List<UnitItemPreviewPanel> previewPanels;
    public GameObject attributesPanel;
    public Text attackDamageText;
    public Text armorText;
    public Text hitPointsText;
    public SchoolIconPanel schoolIconPanel;
    
    public ArenaContext context
    {
        get;
        private set;
    }

    public int waveIndex
    {
        get;
        private set;
    }

    public OnEditWaveDelegate editCallback
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Running sums that Populate resets to zero and that grow once for each loaded unit carrying
    /// UnitStats.
    /// </summary>
    public float totalAttackDamage
    {
        get;
        private set;
    }

    public float totalArmor
    {
        get;
        private set;
    }

    public float totalHitPoints
    {
        get;
        private set;
    }
    
    // ------------------------------------------------------------------------
    
    public void OnEditButtonClick()
    {
        // Clicks before Populate has supplied a callback do nothing.
        if (editCallback != null)
        {
            editCallback(waveIndex);    
        }
    }

    private void OnUnitPreviewPopulated(UnitItemPreviewPanel previewPanel)
    {
        if (previewPanel.unit != null)
        {
            UnitStats unitStats = previewPanel.unit.GetComponent<UnitStats>();
            if (unitStats != null)
            {
                totalAttackDamage += unitStats.AttackDamage;
                totalArmor += unitStats.Armor;
                totalHitPoints += unitStats.MaxHitPoints;

                // The stats block stays hidden until the summed attack damage is non-zero, so a
                // wave whose loaded units have no attack keeps it hidden.
                attributesPanel.SetActive(totalAttackDamage != 0);

                if (attackDamageText != null)
                {
                    // Values are rounded up for display, so a total of 12.3 shows as 13.
                    attackDamageText.text = Mathf.Ceil(totalAttackDamage).ToString();
                }
                if (armorText != null)
                {
                    armorText.text = Mathf.Ceil(totalArmor).ToString();
                }
                if (hitPointsText != null)
                {
                    hitPointsText.text = Mathf.Ceil(totalHitPoints).ToString();
                }
            }
        }
    }

    public void Populate(ArenaContext context, int waveIndex, OnEditWaveDelegate editCallback, float delay = 0.1f)
    {
        this.context = context;
        this.waveIndex = waveIndex;
        this.editCallback = editCallback;

        if (nameText)
        {
            // The index is zero-based, so wave 0 is titled with the localized text followed by 1.
            nameText.text = LocalizationHelper.Instance.GetText("DialogTitle_ArenaTeamSelectDialog") + " " + (waveIndex + 1);
        }

        // Totals must be cleared before any preview loads, because the load callbacks only add to
        // them.
        totalAttackDamage = 0.0f;
        totalArmor = 0.0f;
        totalHitPoints = 0.0f;
        
        if (attributesPanel)
        {
            attributesPanel.SetActive(false);
        }
        
        if (schoolIconPanel)
        {
            schoolIconPanel.Clear();
        }
        
        if (previewPanels != null)
        {
            foreach (var previewPanel in previewPanels)
            {
                if (previewPanel != null)
                {
                    previewPanel.Clear();
                }
            }
        }

        var unitItemModels = ArenaHelper.instance.GetWave(context, waveIndex);

        // At most four previews are filled, and never more than the wave has units or the card has
        // panels; a wave of 6 units with 5 panels fills 4.
        var numUnitItemModels = Mathf.Min(new int[] { unitItemModels.Count, 4, previewPanels.Count });
        for (var i = 0; i < numUnitItemModels; i++)
        {
            var itemModel = unitItemModels[i];
            if (itemModel != null)
            {
                // Declared inside the loop, so each delegate below captures its own panel rather
                // than the last one.
                var previewPanel = previewPanels[i];
                if (previewPanel)
                {
                    previewPanel.gameObject.SetActive(true);
                    previewPanel.onUnitGameObjectLoadCallback = delegate { OnUnitPreviewPopulated(previewPanel); };
                    // Staggers the previews 0.2 seconds apart: with the default delay of 0.1, the
                    // third unit (i = 2) starts at 0.5.
                    float itemDelay = delay + (i * 0.2f);
                    previewPanel.Populate(itemModel, false, "SwapIn", null, itemDelay);

                    if (schoolIconPanel)
                    {
                        schoolIconPanel.AddSchools(ItemUtil.GetItemSchools(itemModel.name));
                    }
                }
            }
        }
    }
}
