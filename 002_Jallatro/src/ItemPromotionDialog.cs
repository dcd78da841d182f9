/*
 * Shows one unit or equipment item with its stats, school affinity and the dust needed for its
 * next promotion, and lets the player promote it. Populate stores the model, and every refresh
 * reads it; OnPromoteItemClick assumes Populate has already run. Refresh rebuilds the preview, the
 * stats panel, the school widget and the cost grid in that order. The stats step reads the preview
 * object that the preview step has just populated. A promotion asks ItemPromotionManager to
 * promote the item, raises the rank panel's promotion locally, plays a particle effect and
 * refreshes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class ItemPromotionDialog : BaseDialog //The dialog for promoting an item with dust resources
{
	//---------------------------------------------
	// Serialized Attributes
	//---------------------------------------------
	public UnitItemPreviewPanel unitPreviewPanel;
	public EquipmentItemPreviewPanel equipmentPreviewPanel;
	public GameObject unitBackground;
	public GameObject equipmentBackground;
	public RankStarsBehaviour rankPanel;
	public Text nameText;
	public ItemStatsPanel statsPanel;
	public GridLayoutGroup dustGridLayoutGroup;
	public MaterialGridItem dustResourceGridItem;
	public Button promoteButton;
	public GameObject promotionUpPFXPrefab;
	public Text nextPromotionalLevelText;
	public Image arrowPromotionButton;
	public Text promotionLevel;
	public GameObject schoolContainer;

	//---------------------------------------------
	// Attributes
	//---------------------------------------------
	private ExperientialItemModel m_itemModel;

	//---------------------------------------------
	// Lifetime
	//---------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		// Starts hidden; RefreshSchoolAffinity shows it again only when schools are enabled.
		if ( schoolContainer )
		{
			schoolContainer.SetActive( false );
		}
	}
	//---------------------------------------------
	// Populate
	//---------------------------------------------
	public void Populate( ExperientialItemModel itemModel )
	{
		m_itemModel = itemModel;
		Refresh();

		// Runs after Refresh, so any contextual tutorial step appears over an already filled
		// dialog.
		MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEPromotion();
	}

	//---------------------------------------------
	// Callbacks
	//---------------------------------------------
	public void OnPromoteItemClick()
	{
		// Tracks the economy event before the promotion request is made.
		AnalyticsHelper.TrackEconomyEventStart( "Item Promotion", "Item Promotion Dialog", "+1 promotion " + m_itemModel.name, null, String.Empty );

		ItemPromotionManager.PromoteItem( m_itemModel );
		m_refreshDialogOnBack = true;

		// Need to explicitly change the promotion because
		// promoting an item has no effect on the client side
		// profile database until the next data sync
		rankPanel.promotion++;

		// Plays the effect on the rank panel whose promotion value was just raised.
		ShowEffect( rankPanel.gameObject );

		Refresh();
	}

	//---------------------------------------------
	// Helpers
	//---------------------------------------------
	private void Refresh()
	{
		RefreshPreviewPanel();
		RefreshInfoPanel();
		RefreshSchoolAffinity();
		RefreshPromotionData();
	}

	/// <summary>
	/// Does nothing when the target is null. Otherwise it spawns the prefab at the target's
	/// position, shifted 100 units toward negative z, then parents it to the target and gives it
	/// the target's layer. The copy is removed after 5 seconds.
	/// </summary>
	protected void ShowEffect( GameObject target )
	{
		if ( target != null )
		{
			var pfx = Instantiate( promotionUpPFXPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
			pfx.transform.position = target.transform.position + new Vector3( 0, 0, -100 );
			pfx.transform.localScale = Vector3.one;
			pfx.transform.parent = target.gameObject.transform;
			LayerUtil.SetLayer( pfx, target.gameObject.layer, true );

			Destroy( pfx, 5.0f );
		}
	}

	private void RefreshPromotionData()
	{
		// Hides the level label and arrow and disables the button first, so they stay off when
		// promotion is disabled or nothing is affordable.
		if ( nextPromotionalLevelText != null )
		{
			nextPromotionalLevelText.gameObject.SetActive( false );
		}

		if ( arrowPromotionButton != null )
		{
			arrowPromotionButton.gameObject.SetActive( false );
		}

		promoteButton.interactable = false;

		if ( ItemPromotionManager.IsEnabled( m_itemModel ) )
		{
			var config = ItemPromotionManager.GetItemPromotionConfig( m_itemModel );
			var itemConfig = ItemUtil.GetItemConfig( m_itemModel.name );

			if ( promotionLevel != null )
			{
				promotionLevel.text = ( m_itemModel.promotion ).ToString();
			}

			int nextPromotion = m_itemModel.promotion + 1;
			// A null cost is treated as already being at the top promotion, which takes the
			// MaxPromotion branch below.
			RecipeCost promotionCost = config.GetCost( itemConfig.Rarity, nextPromotion );
			
			// Clears the old cost cells so repeated refreshes don't stack duplicates in the grid.
			GameObjectUtil.DestroyChildren( dustGridLayoutGroup.gameObject );

			if ( promotionCost != null )
			{
				if ( nextPromotionalLevelText != null )
				{
					nextPromotionalLevelText.gameObject.SetActive( true );
					nextPromotionalLevelText.text = "+" + nextPromotion;
				}

				foreach ( ItemRarity rarity in promotionCost.dusts.Keys )
				{
					string[] itemSchools = ItemUtil.GetItemSchools( m_itemModel.name );
					var promotionDustCost = promotionCost.dusts[rarity];
					// Splits each rarity's dust cost evenly across the item's schools, rounding
					// up. For example, a cost of 10 with 3 schools gives ceil(10 / 3.0) = 4 per
					// school. With no schools the divisor is 1, but no cells are added.
					var neededPromotionDustCost = (int)Mathf.Ceil( (float)promotionDustCost / (float)( itemSchools != null ? itemSchools.Length : 1 ) );

					if ( itemSchools != null )
					{
						foreach ( string school in itemSchools )
						{
							GameObject itemResourceObject = UIUtil.AddChild( dustGridLayoutGroup.gameObject, dustResourceGridItem.gameObject );
							MaterialGridItem materialGridItem = itemResourceObject.GetComponent<MaterialGridItem>();

							if ( materialGridItem != null )
							{
								var resourceName = ItemPromotionManager.GetDustResourceName( rarity, school );
								var userResourceAmount = MonoBehaviourSingleton<UserManager>.instance.metadata.GetResourceAmount( resourceName );

								materialGridItem.Populate( resourceName, neededPromotionDustCost, userResourceAmount );

								// The eligibility check doesn't depend on the school. The button
								// is enabled once any cell with a MaterialGridItem is built and
								// the user's resources make the item eligible.
								if ( ItemPromotionManager.PromotionEligible( m_itemModel, MonoBehaviourSingleton<UserManager>.instance.metadata ) )
								{
									promoteButton.interactable = true;

									if ( arrowPromotionButton != null )
									{
										arrowPromotionButton.gameObject.SetActive( true );
									}
								}
							}
						}
					}
				}
			}
			else
			{
				if ( nextPromotionalLevelText != null )
				{
					nextPromotionalLevelText.gameObject.SetActive( true );
					nextPromotionalLevelText.text = LocalizationHelper.Instance.GetText( "MaxPromotion" );
				}
			}
		}
	}

	private void RefreshSchoolAffinity()
	{
		if ( SchoolUtil.AreSchoolsEnabled() && schoolContainer != null )
		{
			schoolContainer.SetActive( true );

			var schoolDisplayWidget = schoolContainer.GetComponentInChildren<SchoolDisplayWidget>();

			if ( schoolDisplayWidget )
			{
				// Tells the widget whether the name refers to a unit or to equipment.
				bool isUnitItem = m_itemModel is UnitItemModel;
				schoolDisplayWidget.Populate( m_itemModel.name, isUnitItem );
			}
		}
	}

	private void RefreshPreviewPanel()
	{
		//Set to default state
		if ( unitBackground != null )
		{
			unitBackground.SetActive( false );
		}

		if ( equipmentBackground != null )
		{
			equipmentBackground.SetActive( false );
		}

		if ( nameText != null )
		{
			nameText.text = String.Empty;
		}

		//Validate data
		if ( m_itemModel == null )
		{
			return;
		}

		if ( m_itemModel is UnitItemModel )
		{
			// Passes this trigger to the unit preview, which presumably plays it as the unit's
			// animation.
			string animationTriggerString = "Emote";
			unitPreviewPanel.Populate( ( m_itemModel as UnitItemModel ), true, animationTriggerString );
			unitBackground.SetActive( true );
		}
		else if ( m_itemModel is EquipmentItemModel )
		{
			equipmentPreviewPanel.Populate( ( m_itemModel as EquipmentItemModel ), true );
			equipmentBackground.SetActive( true );
		}

		if ( nameText != null )
		{
			nameText.text = LocalizationHelper.Instance.GetItemName( m_itemModel.name );
		}

		if ( rankPanel != null )
		{
			// The rank stars are rebuilt from the model on each refresh.
			rankPanel.Initialize( m_itemModel, true );
		}
	}

	private void RefreshInfoPanel()
	{
		// The panel stays hidden for a null model or one that is neither a unit nor equipment.
		statsPanel.gameObject.SetActive( false );

		if ( m_itemModel == null )
		{
			return;
		}

		if ( m_itemModel is UnitItemModel )
		{
			statsPanel.gameObject.SetActive( true );
			// Reads the preview object that RefreshPreviewPanel just populated, so this must run
			// after it. DisplayNextPromotionLevel then adds the boosted next-promotion values to
			// each stat's text.
			statsPanel.Populate( ItemUtil.GetItemStats( unitPreviewPanel.previewObject ), showPerLevelStats: true );
			statsPanel.DisplayNextPromotionLevel();
		}
		else if ( m_itemModel is EquipmentItemModel )
		{
			statsPanel.gameObject.SetActive( true );
			statsPanel.Populate( ItemUtil.GetItemStats( equipmentPreviewPanel.previewObject ), showPerLevelStats: true );
			statsPanel.DisplayNextPromotionLevel();
		}
	}
}
