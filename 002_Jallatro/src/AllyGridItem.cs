/*
 * Builds one selectable ally offer card from a loosely typed dictionary. The unit entry and its
 * weapon entry become two AllyItem records. The card shows the unit's icon, rarity colour, rank
 * stars and resource cost. A coroutine briefly instantiates the unit to read its abilities and
 * stats into the summary grid and stats panel, then destroys it. GridItemSelected returns the
 * stored items and cost through the callback given to Initialize, so Initialize must run first.
 */
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Utils;
using Jallatro.Serialization;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;

public class AllyGridItem : MonoBehaviour
{
	
    public Image iconImage;
    public Image rarityBackdrop;
    public Text nameText;
    public Text levelText;
    public RankStarsBehaviour rankStars;
    public GameObject abilitySummaryGrid;
    public GameObject equipmentSummaryGrid;
    public GameObject resourceCostGrid;
	
	public GameObject equipmentGridItemPrefab;
	public GameObject abilityGridItemPrefab;
	public GameObject resourceGridItemPrefab;


    private MercenarySelectCallback m_callback;
	private Dictionary<string, int> m_cost;
    private List<AllyItem> m_itemList = new List<AllyItem>();

    /// <summary>
    /// data must be a Dictionary&lt;string, object&gt; holding the keys Name, Rank, Level, Weapon,
    /// WeaponRank, WeaponLevel and Cost, and a missing key throws. Without a callback nothing is
    /// populated and only a warning is logged.
    /// </summary>
    public void Initialize(string unit, object data, MercenarySelectCallback callback) {
        if (callback != null) {
            m_callback = callback;

			Dictionary<string, System.Object> dataPropsValue = data as Dictionary<string, System.Object>;
			
			AllyItem info = new AllyItem();
			info.name = dataPropsValue["Name"].ToString();
			info.resource = unit;
			info.type = ItemType.UnitItem;
			// Values are converted through ToString and then Convert.ToInt32, so numeric strings
			// work as well as boxed numbers of any numeric type.
			info.rank = Convert.ToInt32(dataPropsValue["Rank"].ToString());
			info.level = Convert.ToInt32(dataPropsValue["Level"].ToString());
			
			// The unit item is added first and the weapon item second, and the callback receives
			// them in that order.
			m_itemList.Add(info);
			
			
			Sprite icon = SpriteHelper.instance.GetItemIcon(info.resource);
			iconImage.sprite = icon;
			
			nameText.text = info.name;
			
			ItemConfig itemConfig = ItemUtil.GetItemConfig(info.resource);

			rarityBackdrop.color = ItemUtil.GetColorForRarity(itemConfig.Rarity);
			
			rankStars.maxRank = ExperientialItemUtil.GetMaxRank(itemConfig.Rarity);
			rankStars.currentLevel = info.level;
			rankStars.currentRank = info.rank;
	
			AllyItem weaponInfo = new AllyItem();
			weaponInfo.name = dataPropsValue["Weapon"].ToString();
			weaponInfo.resource = dataPropsValue["Weapon"].ToString();
			weaponInfo.type = ItemType.WeaponItem;
			weaponInfo.rank = Convert.ToInt32(dataPropsValue["WeaponRank"].ToString());
			weaponInfo.level = Convert.ToInt32(dataPropsValue["WeaponLevel"].ToString());
			
			m_itemList.Add(weaponInfo);
			// The coroutine uses only the unit item, and it fills the ability grid and stats panel
			// a frame or more after Initialize returns.
			StartCoroutine(PollInstance(info));
			
			Dictionary<string, System.Object> costPropsValue = dataPropsValue["Cost"] as Dictionary<string, System.Object>;

			System.ComponentModel.TypeConverter typeConverter = new DictionaryTypeConverter<string, int>();
			// Turns the object-valued cost map into string-to-int, and this same dictionary is
			// what the callback later receives.
			m_cost = typeConverter.ConvertFrom(costPropsValue) as Dictionary<string, int>;
			
			foreach (KeyValuePair<string, int> resource in m_cost) 
    		{
    		    GameObject resourceItemGO = UIUtil.AddChild(resourceCostGrid, resourceGridItemPrefab, false);
    		
				IconAndLabelBehaviour gridItemBehavior = resourceItemGO.GetComponent<IconAndLabelBehaviour>(false);
    		
				if (gridItemBehavior != null){
    			    gridItemBehavior.icon.sprite = SpriteHelper.instance.GetResourceIconSprite(resource.Key);
    			    // Shows the amount with thousands separators, e.g. 1500 as 1,500.
    			    gridItemBehavior.labelText = StringUtil.AddCommasAtThousands(resource.Value);
    		    }
    		    
    		}
		} else {
            Debug.LogWarning("Must include a callback when using this grid item");
        }
    }

    public void GridItemSelected(){
        if (m_callback != null) {
            m_callback(m_itemList.ToArray(), m_cost);
        }
    }
    
    private IEnumerator PollInstance(AllyItem item){
		GameObject instance = ItemUtil.InstantiateItem(new UnitItemModel(){name = item.resource, rank = item.rank, level = item.level}, false, null);
		// We have to wait longer as we are loading an entire unit object
		yield return new WaitForEndOfFrame();	

		AbilitySet unitAbilities = null;
		if (instance!= null){
			unitAbilities = instance.GetComponent<AbilitySet>();
		}
			
		if (unitAbilities != null) {
			if (unitAbilities.abilities.Length > 0) {
				foreach (AbilitySet.Ability ability in unitAbilities.abilities) {
					
					GameObject abilityGO = UIUtil.AddChild(abilitySummaryGrid, abilityGridItemPrefab, false);
					// Ability icons are shrunk to 80% in x and y, with z left unchanged.
					abilityGO.transform.localScale = new Vector3(.8f, .8f, 1);
					
					IconAndLabelBehaviour gridItemBehavior = abilityGO.GetComponent<IconAndLabelBehaviour>(false);
					
					if (gridItemBehavior != null) {
						gridItemBehavior.icon.sprite = SpriteHelper.instance.GetAbilityIcon(ability);
					}
				}
			}
		}
		
		UnitStats stats = null;
		// Takes the first ItemStatsPanel among children, including inactive ones, and throws if
		// there is none.
		ItemStatsPanel unitStatsPanel = base.gameObject.GetComponentsInChildren<ItemStatsPanel>(true)[0];   // the panel starts hidden
    		
		if (instance != null) {
			stats = instance.GetComponent<UnitStats>();
		}
		else{
			Debug.LogWarning("Missing prefab for ally item " + item.PrefabName);	
		}
		 

		if (stats != null) {
			unitStatsPanel.attackDamageText.text = Mathf.RoundToInt(stats.AttackDamage).ToString();
			unitStatsPanel.armorText.text = Mathf.RoundToInt(stats.Armor).ToString();
			unitStatsPanel.hitPointsText.text = Mathf.RoundToInt(stats.HitPoints).ToString();
			// The stats panel is shown only when the temporary unit had a UnitStats component.
			unitStatsPanel.gameObject.SetActive(true);
		}
		
		yield return new WaitForEndOfFrame();	

		// The unit was created only to read its components, so it is removed after one more frame.
		Destroy(instance);
    }
    
	
}
