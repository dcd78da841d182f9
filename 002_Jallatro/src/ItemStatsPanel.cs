using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Simple class for showing current item stats and comparing them to hypothetical, future/preview stats.
/// 
/// This class is designed to be extended to include panel-specific items, such as skill lists.
/// </summary>
public class ItemStatsPanel : MonoBehaviour
{
	//---------------------------------------------
	// Serialized Attributes
	//---------------------------------------------
	public Text attackDamageText;
	public Text attackDamageDeltaText;
	public Text attackDamagePerLevelText;
	public Text attackDamageMaxLevelText;

	public Text armorText;
	public Text armorDeltaText;
	public Text armorPerLevelText;
	public Text armorMaxLevelText;

	public Text hitPointsText;
	public Text hitPointsDeltaText;
	public Text hitPointsPerLevelText;
	public Text hitPointsMaxLevelText;

	//---------------------------------------------
	// Attributes
	//---------------------------------------------
	/// <summary>
	/// flag to hide the max stat when it equals the shown stat
	/// </summary>
	public bool hideMaxIfZero = true;

	/// <summary>
	/// list of stats to display
	/// </summary>
	protected List<ItemStat> m_statsWhitelist = new List<ItemStat>
	{
		ItemStat.Armor,
		ItemStat.AttackDamage,
		ItemStat.MaxHitPoints
	};

	protected Dictionary<ItemStat, Text> m_currentValueTexts = new Dictionary<ItemStat, Text>();
	protected Dictionary<ItemStat, Text> m_deltaValueTexts = new Dictionary<ItemStat, Text>();
	protected Dictionary<ItemStat, Text> m_perLevelValueTexts = new Dictionary<ItemStat, Text>();
	protected Dictionary<ItemStat, Text> m_maxLevelValueTexts = new Dictionary<ItemStat, Text>();

	/// <summary>
	/// flag to show per level stats
	/// </summary>
	protected bool m_showPerLevelStats;

	/// <summary>
	/// current stats
	/// </summary>
	protected ItemStats m_currentStats;

	/// <summary>
	/// preview copy based on different rank/level preview
	/// </summary>
	protected ItemStats m_previewStats;

	/// <summary>
	/// holder for max stats
	/// </summary>
	protected GameObject m_maxHolder;

	/// <summary>
	/// max stats copy
	/// </summary>
	protected ItemStats m_maxStats;

	/// <summary>
	/// flag to display next promotion level stats
	/// </summary>
	private bool m_displayNextPromotionLevel;

	/// <summary>
	/// source unit stats being listened to
	/// </summary>
	private UnitStats m_subscribedStats;

	//---------------------------------------------
	// Getters/Setters
	//---------------------------------------------
    public ItemStats currentStats { get { return m_currentStats; } }
    public ItemStats previewStats { get { return m_previewStats; } }

	//---------------------------------------------
	// Lifetime
	//---------------------------------------------

	void Awake()
	{
		// set up stat to text mapping for current stats + deltas
		if ( attackDamageText )
		{
			m_currentValueTexts[ItemStat.AttackDamage] = attackDamageText;
		}
		if ( attackDamageDeltaText )
		{
			m_deltaValueTexts[ItemStat.AttackDamage] = attackDamageDeltaText;
		}
		if ( attackDamagePerLevelText )
		{
			m_perLevelValueTexts[ItemStat.AttackDamage] = attackDamagePerLevelText;
		}
		if ( attackDamageMaxLevelText )
		{
			m_maxLevelValueTexts[ItemStat.AttackDamage] = attackDamageMaxLevelText;
		}

		if ( armorText )
		{
			m_currentValueTexts[ItemStat.Armor] = armorText;
		}
		if ( armorDeltaText )
		{
			m_deltaValueTexts[ItemStat.Armor] = armorDeltaText;
		}
		if ( armorPerLevelText )
		{
			m_perLevelValueTexts[ItemStat.Armor] = armorPerLevelText;
		}
		if ( armorMaxLevelText )
		{
			m_maxLevelValueTexts[ItemStat.Armor] = armorMaxLevelText;
		}

		if ( hitPointsText )
		{
			m_currentValueTexts[ItemStat.MaxHitPoints] = hitPointsText;
		}
		if ( hitPointsDeltaText )
		{
			m_deltaValueTexts[ItemStat.MaxHitPoints] = hitPointsDeltaText;
		}
		if ( hitPointsPerLevelText )
		{
			m_perLevelValueTexts[ItemStat.MaxHitPoints] = hitPointsPerLevelText;
		}
		if ( hitPointsMaxLevelText )
		{
			m_maxLevelValueTexts[ItemStat.MaxHitPoints] = hitPointsMaxLevelText;
		}

		// start invisible
		gameObject.SetActive( false );
	}

	void OnDestroy()
	{
		Clear();

		if ( m_maxStats != null )
		{
			if ( m_maxStats is UnitStats )
			{
				( m_maxStats as UnitStats ).ModifierAddedOrRemovedListeners -= OnMaxUnitStatsModifierAddedOrRemoved;
			}
            
			Destroy( m_maxStats );
			m_maxStats = null;
		}

		if ( m_maxHolder != null )
		{
			Destroy( m_maxHolder );
			m_maxHolder = null;
		}
	}

	//---------------------------------------------
	// UnitStats helper functions
	//---------------------------------------------
	public void Clear()
	{
		// end listening to this unit's stats
		if ( m_currentStats != null )
		{
			if ( m_subscribedStats != null )
			{
				m_subscribedStats.ModifierAddedOrRemovedListeners -= OnCurrentUnitStatsModifierAddedOrRemoved;
				m_subscribedStats = null;
			}

			Destroy( m_currentStats );
			m_currentStats = null;
		}
	}

	private void OnCurrentUnitStatsModifierAddedOrRemoved( UnitStats unitStats, UnitStatsModifier modifier, bool removed = false )
	{
		// refresh when unit's stats have any modifier added or removed (ex. leveling up, gaining buffs)
		Populate( unitStats, m_showPerLevelStats );
	}

	/// <summary>
	/// Populate panel with stats from given target, if any. Auto-updates when target's model changes for now.
	/// </summary>
	/// <param name="currentStats">stats to show</param>
	public void Populate( ItemStats currentStats, bool showPerLevelStats = false )
	{
		// save flag
		m_showPerLevelStats = showPerLevelStats;

		Clear();

		// lose previous preview stats, if any
		if ( m_previewStats )
		{
			Destroy( m_previewStats );
			m_previewStats = null;
		}

		// clone stats onto this object
		if ( currentStats != null )
		{
			m_currentStats = GameObjectUtil.CopyComponent( currentStats, this.gameObject ) as ItemStats;
			m_currentStats.model = currentStats.model;

			// start listening to this unit's stats when wave progresses
			if ( currentStats is UnitStats )
			{
				m_subscribedStats = currentStats as UnitStats;
				m_subscribedStats.ModifierAddedOrRemovedListeners += OnCurrentUnitStatsModifierAddedOrRemoved;
			}
		}

		// refresh UI
		RefreshStats();

		// activate UI
		gameObject.SetActive( true );
	}

	public void DisplayNextPromotionLevel()
	{
		m_displayNextPromotionLevel = true;
		RefreshStats();
	}

	protected void RefreshStats()
	{
		// set to true if the item is already at max promotion level
		bool itemAtMaxPromotion = false;

		if ( m_displayNextPromotionLevel )
		{
			var itemModel = ( ExperientialItemModel )currentStats.model;
			itemAtMaxPromotion = itemModel.promotion >= ItemPromotionManager.GetMaxPromotionLevels( itemModel.name );
		}

		ItemStats statsToDisplay = ( bool )m_previewStats ? m_previewStats : m_currentStats;

		// set the values of the texts for each stat
		if ( ( bool )statsToDisplay )
		{
			foreach ( ItemStat stat in m_statsWhitelist )
			{
				Text currentValueText = null;
				float statValue;
				float maxStatValue;

				// update current stat
				m_currentValueTexts.TryGetValue( stat, out currentValueText );
				if ( currentValueText != null )
				{
					statValue = Mathf.Floor( GetStatValue<float>( statsToDisplay, stat ) );
					currentValueText.text = statValue.ToString();

					if ( m_displayNextPromotionLevel )
					{
						if ( itemAtMaxPromotion )
						{
							currentValueText.text += " <color='#00FF00FF'>" + LocalizationHelper.Instance.GetText( "MaxPromotion" ) + "</color>\n";
						}
						else
						{
							currentValueText.text += " <color='#00FF00FF'>" + Mathf.Floor( statValue + ( statValue * ExperientialItemUtil.GetPromotionStatBoost() ) ) + "</color>\n";
						}
					}

					currentValueText.color = Color.white;
					// update per level stat, if needed
					if ( m_showPerLevelStats )
					{
						string perLevelStr = string.Empty;
						float perLevelStat = ( float )ReflectionUtil.GetFieldOrPropertyValue( m_currentStats, "TotalPerLevel" + stat.ToString() );

						if ( !Mathf.Approximately( perLevelStat, 0 ) )
						{
							perLevelStr = "+" + perLevelStat.ToString( "0.00" ) + "/lvl";
						}

						Text perLevelValueText = null;
						m_perLevelValueTexts.TryGetValue( stat, out perLevelValueText );

						if ( perLevelValueText != null )
						{
							// only set text if an action is needed
							perLevelValueText.text = perLevelStr;
						}
						else if ( !string.IsNullOrEmpty( perLevelStr ) )
						{
							// otherwise, append per level value to current value
							string nextLevelValueString = string.Empty;

							if ( m_displayNextPromotionLevel )
							{
								if ( itemAtMaxPromotion )
								{
									nextLevelValueString = " <color='#00FF00FF'>" + LocalizationHelper.Instance.GetText( "MaxPromotion" ) + "</color>";
								}
								else
								{
									nextLevelValueString = " <color='#00FF00FF'>+" + ( perLevelStat + ( perLevelStat * ExperientialItemUtil.GetPromotionStatBoost() ) ).ToString( "0.00" ) + "</color>";
								}
							}

							currentValueText.supportRichText = true;
							currentValueText.text += " <color='white'>" + "(" + perLevelStr + ")" + "</color>" + nextLevelValueString;
						}
					}

					// update max stat, if needed
					if ( m_maxStats != null )
					{
						Text maxValueText = null;

						// stat values are truncated
						maxStatValue = Mathf.Floor( GetStatValue<float>( m_maxStats, stat ) );

						// get stat's max value text
						m_maxLevelValueTexts.TryGetValue( stat, out maxValueText );
						if ( maxValueText != null )
						{
							if ( hideMaxIfZero && Mathf.Approximately( statValue, maxStatValue ) )
							{
								// HACK: text renderer's enabled flag doesn't work for some reason?
								maxValueText.text = string.Empty;
							}
							else
							{
								Dictionary<string, string> tokens = new Dictionary<string, string> { { "stat", maxStatValue.ToString() } };
								maxValueText.text = LocalizationHelper.Instance.GetText( "StatsPanel_MaxStat", tokens );
							}
						}
					}
				}
			}
		}

		// update deltas
		if ( m_currentStats && m_previewStats )
		{
			CompareStat( ItemStat.Armor );
			CompareStat( ItemStat.AttackDamage );
			CompareStat( ItemStat.MaxHitPoints );
		}
		else
		{
			foreach ( ItemStat stat in m_statsWhitelist )
			{
				Text deltaValueText = null;
				m_deltaValueTexts.TryGetValue( stat, out deltaValueText );
				if ( deltaValueText != null )
				{
					deltaValueText.text = string.Empty;
				}
			}
		}
	}

	protected void CompareStat( ItemStat itemStat )
	{
		if ( m_currentStats && m_previewStats )
		{
			Text currentValueText = null;
			m_currentValueTexts.TryGetValue( itemStat, out currentValueText );

			Text deltaValueText = null;
			m_deltaValueTexts.TryGetValue( itemStat, out deltaValueText );

			float valueToCompare = Mathf.Floor( GetStatValue<float>( m_currentStats, itemStat ) );
			float previewValue = Mathf.Floor( GetStatValue<float>( m_previewStats, itemStat ) );
			float delta = previewValue - valueToCompare;

			string deltaStr = string.Empty;
			Color color = Color.white;
			if ( delta > 0 )
			{
				deltaStr = "+" + delta;
				color = new Color( 0, 1, 0.2f );
			}
			else if ( delta < 0 )
			{
				deltaStr = delta.ToString();
				color = new Color( 1, 0, 0.2f );
			}

			// update current value text's color
			if ( currentValueText )
			{
				currentValueText.color = color;
			}

			// update delta value text
			if ( deltaValueText )
			{
				deltaValueText.color = color;
				deltaValueText.text = deltaStr;
			}
		}
	}

	protected T GetStatValue<T>( ItemStats stats, ItemStat stat )
	{
		T value = default( T );

		if ( stats != null )
		{
			object fieldOrPropertyValue = ReflectionUtil.GetFieldOrPropertyValue( stats, stat.ToString() );
			if ( fieldOrPropertyValue != null )
			{
				value = ( T )fieldOrPropertyValue;
			}
		}

		return value;
	}

	protected ItemStats CopyCurrentStatsForPreview( ItemModel model )
	{
		ItemStats preview = null;

		if ( model != null )
		{
			// copy over ability model
			preview = GameObjectUtil.CopyComponent( m_currentStats, this.gameObject ) as ItemStats;

			if ( preview )
			{
				preview.model = model;
			}
		}

		return preview;
	}

	public void PreviewStats( ItemStats previewStats )
	{
		// lose previous preview stats, if any
		if ( m_previewStats )
		{
            Destroy( m_previewStats );
			m_previewStats = null;
		}

		// start copying preview stats onto this object, if any
		if ( previewStats != null )
		{
			m_previewStats = GameObjectUtil.CopyComponent( previewStats, this.gameObject ) as ItemStats;
			m_previewStats.model = previewStats.model;
		}

		RefreshStats();
	}

	public void PreviewLevel( int level )
	{
		if ( m_currentStats )
		{
			ExperientialItemModel modelToUpdate = m_currentStats.model as ExperientialItemModel;

			if ( modelToUpdate != null )
			{
				// if the given level isn't an upgrade to the model level, reset preview stats and refresh
				if ( modelToUpdate.level != level )
				{
					// destroy current preview if it doesn't exist or it doesn't match the given level
					if ( m_previewStats == null || ( m_previewStats.model as ExperientialItemModel ).level != level )
					{
						// lose previous preview stats
						if ( m_previewStats )
						{
							Destroy( m_previewStats );
							m_previewStats = null;
						}

						// create new preview stats from copy of model data
						ExperientialItemModel previewModel = modelToUpdate.Clone() as ExperientialItemModel;
						previewModel.level = level;

						m_previewStats = CopyCurrentStatsForPreview( previewModel );
					}
				}
				else
				{
					// reset preview stats when chosen leveled is less than the current
					if ( m_previewStats )
					{
						Destroy( m_previewStats );
						m_previewStats = null;
					}
				}

				RefreshStats();
			}
		}
	}

	public void PreviewRank( int rank )
	{
		if ( m_currentStats )
		{
			ExperientialItemModel modelToUpdate = m_currentStats.model as ExperientialItemModel;

			if ( modelToUpdate != null )
			{
				// if the given level isn't an upgrade to the model level, reset preview stats and refresh
				if ( rank > modelToUpdate.rank )
				{
					// destroy current preview if it doesn't exist or it doesn't match the given level
					if ( m_previewStats == null || ( m_previewStats.model as ExperientialItemModel ).rank != rank )
					{
						// lose previous preview stats
						if ( m_previewStats )
						{
							Destroy( m_previewStats );
							m_previewStats = null;
						}

						// create new preview stats from copy of model data
						ExperientialItemModel previewModel = modelToUpdate.Clone() as ExperientialItemModel;
						previewModel.rank = rank;

						m_previewStats = CopyCurrentStatsForPreview( previewModel );
					}
				}
				else
				{
					// reset preview stats when chosen leveled is less than the current
					if ( m_previewStats )
					{
						Destroy( m_previewStats );
						m_previewStats = null;
					}
				}

				RefreshStats();
			}
		}
	}

	public void PreviewRankAndLevel( int rank, int level )
	{
		if ( m_currentStats )
		{
			ExperientialItemModel modelToUpdate = m_currentStats.model as ExperientialItemModel;

			if ( modelToUpdate != null )
			{
				// if the given level isn't an upgrade to the model level, reset preview stats and refresh
				if ( rank > modelToUpdate.rank || level > modelToUpdate.level )
				{
					// destroy current preview if it doesn't exist or it doesn't match the given level
					if ( m_previewStats == null || ( m_previewStats.model as ExperientialItemModel ).rank != rank || ( m_previewStats.model as ExperientialItemModel ).level != level )
					{
						// lose previous preview stats
						if ( m_previewStats )
						{
							Destroy( m_previewStats );
							m_previewStats = null;
						}

						// create new preview stats from copy of model data
						ExperientialItemModel previewModel = modelToUpdate.Clone() as ExperientialItemModel;
						previewModel.rank = rank;
						previewModel.level = level;

						m_previewStats = CopyCurrentStatsForPreview( previewModel );
					}
				}
				else
				{
					// reset preview stats when chosen leveled is less than the current
					if ( m_previewStats )
					{
						Destroy( m_previewStats );
						m_previewStats = null;
					}
				}

				RefreshStats();
			}
		}
	}

	public void ShowMaxStats( GameObject itemToShow )
	{
		if ( itemToShow != null )
		{
			ItemStats itemStats = itemToShow.GetComponent<ItemStats>( true );
			if ( itemStats != null )
			{
				ExperientialItemModel itemStatsModel = itemStats.model as ExperientialItemModel;
				if ( itemStatsModel != null )
				{
					// copy model
					ExperientialItemModel maxItemModel = itemStatsModel.Clone() as ExperientialItemModel;

					// get max stats in this item's rarity
					ItemRarity itemRarity = ItemUtil.GetItemRarity( maxItemModel.name );

					// set max rank to model
					maxItemModel.rank = ExperientialItemUtil.GetMaxRank( itemRarity );

					maxItemModel.level = ExperientialItemUtil.GetAbsoluteMaxLevel();

					// set max ability levels to model, if needed
					UnitItemModel unitItemModel = maxItemModel as UnitItemModel;
					if ( unitItemModel != null )
					{
						int absMaxAbilityLevel = UnitItemUtil.GetAbsoluteMaxAbilityLevel();
						unitItemModel.abilityLevels = new Dictionary<int, int>
						{
							{ 1, absMaxAbilityLevel },
							{ 2, absMaxAbilityLevel },
							{ 3, absMaxAbilityLevel },
							{ 4, absMaxAbilityLevel },
							{ 5, absMaxAbilityLevel }
						};
					}

					// destroy current maxed out stats, if any
					if ( m_maxHolder != null )
					{
						GameObject.DestroyImmediate( m_maxHolder );
					}

					m_maxHolder = new GameObject();
					m_maxHolder.name = "MaxStats";
					m_maxHolder.transform.SetParent( this.gameObject.transform );

					// start copying max stats onto this object
					m_maxStats = GameObjectUtil.CopyComponent( m_currentStats, m_maxHolder ) as ItemStats;
					if ( m_maxStats != null )
					{
						// start listening to this unit's stats when wave progresses
						if ( m_maxStats is UnitStats )
						{
							( m_maxStats as UnitStats ).ModifierAddedOrRemovedListeners += OnMaxUnitStatsModifierAddedOrRemoved;
						}

						m_maxStats.model = maxItemModel;
					}

					// copy max abilities
					AbilitySet abilitySet = itemToShow.GetComponent<AbilitySet>( true );
					if ( abilitySet != null )
					{
						AbilitySet maxAbilitySet = GameObjectUtil.CopyComponent( abilitySet, m_maxHolder ) as AbilitySet;
						if ( maxAbilitySet != null )
						{
							maxAbilitySet.AttachAbilities();
						}
					}

					// refresh UI
					RefreshStats();
				}
			}
		}
	}

	private void OnMaxUnitStatsModifierAddedOrRemoved( UnitStats unitStats, UnitStatsModifier modifier, bool removed = false )
	{
		// refresh when unit's stats have any modifier added or removed (ex. leveling up, gaining buffs)
		RefreshStats();
	}
}
