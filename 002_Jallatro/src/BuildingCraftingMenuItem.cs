/*
 * Keeps one crafting recipe entry for a building in step with the crafting state, and opens an
 * info dialog when clicked. Populate stores the building and recipe and forwards them to the
 * panel. Update then calls Refresh about once a second. Refresh picks one of five displays:
 * locked, this recipe finished and claimable, this recipe still crafting, another recipe occupying
 * the building, or idle and ready to craft.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class BuildingCraftingMenuItem : MonoBehaviour
{
    public BuildingCraftingPanel buildingCraftingPanel;
    public Button button;
    public Sprite normalBackground;
    public Sprite finishedBackground;
    public Text actionText;
    public Text recipePeriodText;
    public Image background;
    public Text unlockText;

    /// <summary>
    /// When set, Refresh only disables the button and returns, leaving the texts and background as
    /// they last were.
    /// </summary>
    public bool locked;

    public BuildingItemModel buildingModel { get; private set; }
    public CraftingRecipeConfig recipeConfig { get; private set; }

    /// <summary>
    /// Real time of the last Refresh. Because it starts at 0, the first refresh happens once more
    /// than one second has passed since startup.
    /// </summary>
    private float m_lastUpdateTime;

    private void Update()
    {
        // realtimeSinceStartup ignores Time.timeScale, so the entry keeps refreshing while the
        // game is slowed or paused.
        float time = Time.realtimeSinceStartup;

        if(time > m_lastUpdateTime + 1f)
        {
            m_lastUpdateTime = time;

            Refresh();
        }
    }

    private void Refresh()
    {
        if(locked)
        {
            button.interactable = false;           
            return;
        }

        // Both checks are needed, because the building may be busy with a different recipe; that
        // case falls through to the disabled branch below.
        if(BuildingCraftingManager.IsCrafting(buildingModel)
            && buildingModel.craftingRecipe == recipeConfig.name)
        {
            if(BuildingCraftingManager.IsRecipeFinished(buildingModel))
            {
                if(button)
                {
                    button.interactable = true;
                }

                if(actionText)
                {
                    actionText.gameObject.SetActive(true);
                    actionText.text = LocalizationHelper.Instance.GetText("Claim");
                }

                if(recipePeriodText)
                {
                    recipePeriodText.gameObject.SetActive(true);
                    recipePeriodText.text = LocalizationHelper.Instance.GetText("Complete");
                }

                DisplayFinishedBackground();
            }
            else
            {
                // While this recipe is still running, the button stays clickable and both texts
                // are hidden.
                if(button)
                {
                    button.interactable = true;
                }

                if(actionText)
                {
                    actionText.gameObject.SetActive(false);
                }

                if(recipePeriodText)
                {
                    recipePeriodText.gameObject.SetActive(false);
                }

                DisplayNormalBackground();
            }
        }
        else if(BuildingCraftingManager.IsCrafting(buildingModel))
        {
            // Another recipe is using the building, so this entry cannot be picked.
            if(button)
            {
                button.interactable = false;
            }

            if(actionText)
            {
                actionText.gameObject.SetActive(false);
            }

            if(recipePeriodText)
            {
                recipePeriodText.gameObject.SetActive(false);
            }

            DisplayNormalBackground();
        }
        else
        {
            if(actionText)
            {
                actionText.gameObject.SetActive(true);
                actionText.text = LocalizationHelper.Instance.GetText("BuildingCraftingInfoDialog_CraftButton_Label");
            }

            if(button)
            {
                button.interactable = true;
            }

            if(recipePeriodText)
            {
                recipePeriodText.gameObject.SetActive(true);
                // Shows the full recipe duration rather than a countdown, because nothing is
                // crafting.
                recipePeriodText.text = TimeUtil.FormatTimeRemainingAbbrevated(recipeConfig.period);
            }

            DisplayNormalBackground();
        }
    }

    public void DisplayFinishedBackground()
    {
        // Assigns only on change, so the once-a-second refresh does not keep reassigning the same
        // sprite.
        if(background != null && background.sprite != finishedBackground)
        {
            background.sprite = finishedBackground;
        }
    }

    public void DisplayNormalBackground()
    {
        if(background != null && background.sprite != normalBackground)
        {
            background.sprite = normalBackground;
        }
    }

    public void OnClick()
    {
        BuildingCraftingInfoDialog buildingCraftingInfoDialog = DialogManager.instance.StackDialog<BuildingCraftingInfoDialog>();

        if(buildingCraftingInfoDialog)
        {
            buildingCraftingInfoDialog.Populate(buildingModel, recipeConfig);
        }
    }

    public void Populate(BuildingItemModel buildingModel, CraftingRecipeUnlock buildingCraftingUnlock)
    {
        // Passes the unlock's recipe on, then puts the unlock level into the "level" placeholder
        // of the unlock label.
        Populate(buildingModel, buildingCraftingUnlock.recipeConfig);

        if(unlockText != null)
        {
            unlockText.text = LocalizationHelper.Instance.GetText("Crafting_Unlock", new Dictionary<string, string> {
                { "level", buildingCraftingUnlock.levelUnlock.ToString() }
            });
        }
    }

    public void Populate(BuildingItemModel buildingModel, CraftingRecipeConfig recipeConfig)
    {
        // Refresh reads both values, so this must run before the first Refresh.
        this.buildingModel = buildingModel;
        this.recipeConfig = recipeConfig;

        if(buildingCraftingPanel)
        {
            buildingCraftingPanel.Populate(buildingModel, recipeConfig);
        }
    }
}
