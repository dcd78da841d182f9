using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jallatro.Data.Models;
using Jallatro.Utils;
using Jallatro.Helpers;

/// <summary>
/// Dialog to display information about an experiential item
/// </summary>
public class ExperientialItemInfoDialog : BaseDialog
{
	/// <summary>
	/// UI Element for item icon
	/// </summary>
	public Image iconImage;

	/// <summary>
	/// UI Element for item name
	/// </summary>
	public Text nameText;

	/// <summary>
	/// UI Element to display xp progress
	/// </summary>
	public XPBarBehaviour xpBar;

	/// <summary>
	/// UI Element to display star rating
	/// </summary>
	public RankStarsBehaviour rankStars;

	/// <summary>
	/// UI Element to display associated attribute stats
	/// </summary>
	public ItemStatsPanel attributesPanel;

	/// <summary>
	/// UI Element for button that takes user to level up item
	/// </summary>
	public Button levelUpButton;

	/// <summary>
	/// UI Element for button that takes user to rank up item
	/// </summary>
	public Button rankUpButton;

    /// <summary>
    /// UI Element to display that the active unit is eligible to level up the item
    /// </summary>
    public GameObject levelUpEligibleArrow;
    
    /// <summary>
    /// UI Element to display that the active unit is eligible to rank up the item
    /// </summary>
    public GameObject rankUpEligibleArrow;

	/// <summary>
	/// UI Element to display that the active unit is eligibnle to promote the item
	/// </summary>
	public GameObject promotionEligibleArrow;

	/// <summary>
	/// Reference to the promotion button
	/// </summary>
	public GameObject promotionButton; 


    /// <summary>
    /// Item model instance
    /// </summary>
    protected ExperientialItemModel m_model;

	public ExperientialItemModel model { get { return m_model; } }

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);
		
		if (refreshDialog)
		{
			Populate(m_model);
		}
	}

	/// <summary>
	/// Item promotion button click event handler
	/// </summary>
	public void OnItemPromotionButtonClick()
	{
		if (m_model != null)
		{
			bool noSchools = SchoolUtil.TotalSchools(model.name) <= 0;
			string logStatus = "not_eligible";
			if(!ItemPromotionManager.IsEnabled(m_model))
			{
				DialogHelper.DisplayAlert("PromotionNotEligible");
			}
			else if(noSchools == true)
			{
				DialogHelper.DisplayAlert("PromotionNoSchools");
			}
			else
			{
				logStatus = "eligible";
				ItemPromotionDialog dlg = DialogManager.instance.StackDialog<ItemPromotionDialog>(true);
				dlg.Populate(m_model);
			}
			AnalyticsHelper.TrackNavAction("city", "item_info", GetType().Name, "tap", logStatus);
		}
	}

	/// <summary>
	/// Item preview button click event handler
	/// </summary>
	public void OnInfoButtonClick()
	{
		if (m_model != null)
		{
			ItemPreviewDialog dlg = DialogManager.instance.StackDialog<ItemPreviewDialog>(true);
			dlg.Populate(m_model.name, m_model.rank);
		}
	}

	/// <summary>
	/// Level up item button click event handler
	/// </summary>
	public void OnLevelUpButtonClick()
	{
        ExperientialItemHelper.instance.ShowItemFusionLevelDialog(m_model);
	}

	/// <summary>
	/// Rank up item button click event handler
	/// </summary>
	public void OnRankUpButtonClick()
	{
        ExperientialItemHelper.instance.ShowItemFusionRankDialog(m_model);
	}

	/// <summary>
	/// Populate this dialog
	/// </summary>
	/// <param name="model">Experiential item model instance</param>
	public virtual void Populate(ExperientialItemModel model)
	{
		m_model = model;

		if (m_model != null)
		{
			// Display the item icon
			if (iconImage)
			{
				iconImage.sprite = SpriteHelper.instance.GetItemIcon(m_model);
			}

			// Display the item name
			if (nameText)
			{
				nameText.text = LocalizationHelper.Instance.GetItemName(m_model.name);
			}

			// Display the item xp or hide if the item has no rank
            if (xpBar)
            {
                if (m_model.rank > 0)
                {
                	xpBar.gameObject.SetActive(true);
                    xpBar.Initialize(m_model);
                }
                else
                {
                	xpBar.gameObject.SetActive(false);
                }
            }

			// Display the item rank
			if (rankStars)
			{
				rankStars.Initialize(m_model, true);
			}

			// Enable the item level up button if item is not an example item
			if (levelUpButton)
			{
				levelUpButton.interactable = !string.IsNullOrEmpty(m_model.objectId);
			}

			// Enable the item rank up button if item is not an example item
			if (rankUpButton)
			{
				rankUpButton.interactable = !string.IsNullOrEmpty(m_model.objectId);
			}
			
			// Check if the level fusion should be eligible (show green arrow)
            if (levelUpEligibleArrow)
            {
            	int unitLevelRequired = ExperientialItemUtil.GetRequiredUserLevelForLevelFusion(m_model.type);
                if (levelUpButton && levelUpButton.interactable
                    && UserHelper.instance.GetLevel() >= unitLevelRequired
                    && ExperientialItemHelper.instance.IsEligibleForLevelFusion(m_model))
                {
                    levelUpEligibleArrow.SetActive(true);
                }
                else
                {
                	levelUpEligibleArrow.SetActive(false);
                }
            }
			
			// Check if the rank fusion should be eligible (show green arrow)
            if (rankUpEligibleArrow)
            {
                int unitLevelRequired = ExperientialItemUtil.GetRequiredUserLevelForRankFusion(m_model.type);
                if (rankUpButton && rankUpButton.interactable
                    && UserHelper.instance.GetLevel() >= unitLevelRequired
                    && ExperientialItemHelper.instance.IsEligibleForRankFusion(m_model))
                {
                    rankUpEligibleArrow.SetActive(true);
                }
                else
                {
                	rankUpEligibleArrow.SetActive(false);
                }
            }

			if (promotionEligibleArrow != null)
			{
                bool isEligible = ItemPromotionManager.PromotionEligible(model, UserManager.instance.metadata);
				promotionEligibleArrow.SetActive(isEligible);
            }
		}
	}
}
