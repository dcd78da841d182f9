/*
 * Adds crafting to a building. A context menu button opens the crafting dialog for the building's
 * model, and the once-per-second tick keeps an attached progress bar in step with the current
 * recipe. The bar is created lazily in the building's progress grid the first time crafting is
 * seen. It is filled from the server time since crafting started against the recipe's period, and
 * destroyed once crafting stops. Pooled init is the base class's, exposed through explicit
 * interface forwards.
 */
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Serialization;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Data.Transactions;

public class CraftingBuildingBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{
    #region Data

    public const string CRAFTING_BUTTON_NAME = "CraftingButton";

    /// <summary>
    /// Separate from MonoBehaviour.enabled; the tick acts only when both are true.
    /// </summary>
    public bool Enabled = true;

    public string attachableProgressBarPrefab = "AttachableProgressBar";

    private AttachableProgressBar m_progressBar;

    #endregion

    #region Getters / Setters

    public AttachableProgressBar progressBar
    {
        get
        {
            return m_progressBar;
        }
    }

    #endregion

    #region IHudContextMenuButtonHelper

    public override bool IsContextMenuButtonEnabled(string buttonName)
    {
        return true;
    }

    /// <summary>
    /// Every button name gets the same icon.
    /// </summary>
    public override string GetContextMenuButtonIconName(string buttonName)
    {
        return "CraftingIcon";
    }

    public override void OnContextMenuButtonClick(string buttonName)
    {
        BuildingCraftingMenuDialog dialog = DialogManager.instance.StackDialog<BuildingCraftingMenuDialog>();
        if (dialog)
        {
			dialog.Populate(m_model as BuildingItemModel);

            AnalyticsHelper.TrackNavAction("city", "building_context_menu", string.Empty, "crafting");
        }
    }

    #endregion

    #region Update

    protected override void UpdateOncePerSecond()
    {
        base.UpdateOncePerSecond();
        if (enabled && Enabled)
        {
            BuildingItemModel buildingModel = m_model as BuildingItemModel;
			if (buildingModel != null && BuildingCraftingManager.IsCrafting(buildingModel))
            {
                // Created only once. A failed instantiation leaves the field null, so creation is
                // retried on the next tick.
                if (m_progressBar == null && !string.IsNullOrEmpty(attachableProgressBarPrefab))
                {
                    GameObject bar = GameObjectUtil.InstantiateGameObject(attachableProgressBarPrefab);
                    if (bar != null)
                    {
                        UIUtil.AttachChild(buildingProgressGrid.gameObject, bar, false);
                        m_progressBar = bar.GetComponent<AttachableProgressBar>();
                        if (m_progressBar != null)
                        {
                            m_progressBar.progressBar.textFormatter = GetTimeRemainingText;
							m_progressBar.progressBar.iconSprite = SpriteHelper.instance.GetButtonIcon("CraftingIcon");
                        }
                    }
                }

                if (m_progressBar != null)
                {
					CraftingRecipeConfig recipeConfig = BuildingCraftingManager.GetRecipeConfig(buildingModel.craftingRecipe);
					// Example: crafting started at 5000, a server time of 5030 and a recipe period
					// of 120 put the bar at 30 of 120.
					m_progressBar.progressBar.currentValue = TimeHelper.instance.serverTime - buildingModel.craftingStartTime;
					m_progressBar.progressBar.maxValue = recipeConfig.period;
					
					if (m_model != null && BuildingCraftingManager.IsRecipeFinished(m_model as BuildingItemModel))
					{
					}
                }
            }
            else if (m_progressBar != null)
            {
                // The field isn't reset, but Unity's null comparison treats the destroyed bar as
                // null, so a later craft creates a fresh one.
                Destroy(m_progressBar.gameObject);
            }
        }
    }

	public string GetTimeRemainingText(ProgressBarBehaviour progressBar)
	{
		// Remaining seconds are clamped to 0..max. With a max of 120, a current value of 150 gives
		// 0 and the Claim text, while a current value of 30 gives 90 formatted as time.
		int secondsRemaining = Mathf.Clamp((int)progressBar.maxValue - (int)progressBar.currentValue, 0, (int)progressBar.maxValue);
		if (secondsRemaining > 0)
		{
			return TimeUtil.FormatTimeRemaining(secondsRemaining, int.MinValue, true);
		}
		else
		{
			return LocalizationHelper.Instance.GetText("Claim");
		}
	}

    #endregion

    #region IObjectPool

    /// <summary>
    /// Explicit interface implementations that forward to the inherited pooled-init methods.
    /// </summary>
    bool IObjectPoolable.ObjectPoolInitComplete()
    {
        return ObjectPoolInitComplete();
    }

    void IObjectPoolable.RequestObjectPoolInit()
    {
        RequestObjectPoolInit();
    }

    #endregion
}
