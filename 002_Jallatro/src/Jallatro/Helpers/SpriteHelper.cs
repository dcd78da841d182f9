/*
 * Resolves sprite assets for the UI. A table from sprite keys to asset names is read from a
 * two-column CSV: first from the "DefaultSprites" config at construction, and later replaceable
 * through UpdateConfig. Key-based getters build keys such as "ItemIcon_<name>" and look them up in
 * that table, while other getters build a path directly from a fixed folder and the given name.
 * Sprites are loaded through LoadSprite, which calls UltraAssetManager. Item, stat and quest key
 * misses fall back to the default item icon, while direct paths return null with a warning.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Utils;
using Jallatro.Data.Models;

namespace Jallatro.Helpers
{
	public class SpriteHelper
	{
		/// <summary>
		/// Built on first use of the type, which is when the constructor's CSV read runs.
		/// </summary>
		private static readonly SpriteHelper m_instance = new SpriteHelper();

		private const string DEFAULT_ITEM_ICON_PATH = "gui/icons/items/DefaultIcon";

		public const string ITEM_ICON_PREFIX = "ItemIcon_";
		private const string ITEM_STAT_ICON_PREFIX = "ItemStatIcon_";
		private const string QUEST_ICON_PREFIX = "QuestIcon_";

		/// <summary>
		/// Maps keys such as "ItemIcon_&lt;name&gt;" to asset names; the first occurrence of a key
		/// is kept.
		/// </summary>
		private Dictionary<string, string> m_spriteNames = new Dictionary<string, string>();

		private SpriteHelper()
		{
			// Rows are read only when the first row has exactly two fields, and that first row is
			// stored as well. Later rows of other sizes are skipped silently, and reading stops
			// when ReadCSV returns null.
			TextAsset txt = UltraAssetManager.LoadConfig("DefaultSprites", false);
			ByteReader reader = new ByteReader(txt);
			BetterList<string> csvValues = reader.ReadCSV();

            if(csvValues.size == 2)
			{
			    while(csvValues != null)
				{
				    if (csvValues.size == 2)
				    {
                        if (!m_spriteNames.ContainsKey(csvValues[0]))
                        {
                            m_spriteNames.Add(csvValues[0], csvValues[1]);
                        }
                    }
                    csvValues = reader.ReadCSV(); 
				}
			}
		}

		/// <summary>
		/// Singleton instance.
		/// </summary>
		public static SpriteHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		/// <summary>
		/// Updates sprite configuration via GameConfig
		/// </summary>
		public void UpdateConfig(TextAsset txt)
		{
			// The table is cleared only when the new file's first row has two fields; otherwise
			// the current mapping stays as it is. Duplicate keys and rows of the wrong size are
			// skipped with a warning.
			ByteReader reader = new ByteReader(txt);
			BetterList<string> csvValues = reader.ReadCSV();

			if (csvValues.size == 2) {
				m_spriteNames.Clear ();
				while (csvValues != null) {
					if (csvValues.size == 2) {
						if (!m_spriteNames.ContainsKey (csvValues [0])) {
							m_spriteNames.Add (csvValues [0], csvValues [1]); 
						} else {
                            UnityEngine.Debug.LogWarning("Duplicate key in sprites file: " + csvValues[0] + " - ignoring");
						}
					} else {
                        UnityEngine.Debug.LogWarning("reading sprite config, incorrect row size: " + csvValues.size);
					}
					csvValues = reader.ReadCSV ();
				}
			}
		}

		public Dictionary<string, string> SpriteNames
		{
			get
			{
				// Returns the live dictionary, so changes made by callers affect every later
				// lookup.
				return m_spriteNames;
			}
		}

		/// <summary>
		/// Load a sprite from the given path
		/// </summary>
		public Sprite LoadSprite(string spritePath, bool supressLog = false)
		{
			// Null or empty paths return null without calling the asset manager. supressLog
			// silences both the invalid-path log and the missing-sprite warning.
			if (spritePath == string.Empty || spritePath == null)
			{
				if (!supressLog)
				{
					UnityEngine.Debug.Log("Invalid sprite path");
				}
				return null;
			}

			Sprite sprite = UltraAssetManager.Load(spritePath, typeof(Sprite)) as Sprite;

			if (!supressLog && sprite == null)
			{
				UnityEngine.Debug.LogWarning("Could not load sprite \"" + spritePath + "\".");
			}

			return sprite;
		}

		/// <summary>
		/// Get a resource icon sprite by resource type.
		/// </summary>
		/// <param name="resourceType">Resource type.</param>
		public Sprite GetResourceIconSprite(string resourceType)
		{
			// Loads from the "UI/Icons/resource/" folder using the name from
			// GetResourceIconSpriteName.
			string spriteName = "UI/Icons/resource/" + GetResourceIconSpriteName(resourceType);
			
			return LoadSprite(spriteName);
		}

		public string GetResourceIconSpriteName(string resourceType)
		{
			string spriteName = null;
			
			// Nearly every case yields "<type>Icon", the same as the default. "PVEEnergy" is the
			// one that differs and maps to "EnergyIcon". An unlisted type such as "Food" becomes
			// "FoodIcon".
			switch (resourceType)
			{
			case "Gold":
				spriteName = "GoldIcon";
				break;
			case "Wood":
				spriteName = "WoodIcon";
				break;
			case "Stone":
				spriteName = "StoneIcon";
				break;
			case "Essence":
				spriteName = "EssenceIcon";
				break;
			case "Shards":
				spriteName = "ShardsIcon";
				break;
			case "Premium":
				spriteName = "PremiumIcon";
				break;
			case "RaidTickets":
				spriteName = "RaidTicketsIcon";
				break;
			case "UserResearchToken":
				spriteName = "UserResearchTokenIcon";
				break;
			case "GuildResearchToken":
				spriteName = "GuildResearchTokenIcon";
				break;
			case "PVEEnergy":
				spriteName = "EnergyIcon";
				break;
			case "PVPEnergy":
				spriteName = "PVPEnergyIcon";
				break;
			case "PVPArenaEnergy":
				spriteName = "PVPArenaEnergyIcon";
				break;
			case "UserEventEnergy":
				spriteName = "UserEventEnergyIcon";
				break;
			default:
				spriteName = resourceType + "Icon";
				break;
			}
			
			return spriteName;
		}

		/// <summary>
		/// Get a large resource icon sprite by resource type.
		/// </summary>
		/// <returns>The large resource icon sprite.</returns>
		public Sprite GetLargeResourceIconSprite(string resourceType)
		{
			string spriteName = "UI/Icons/resource/" + GetLargeResourceIconSpriteName(resourceType);

			return LoadSprite(spriteName);
		}

		public string GetLargeResourceIconSpriteName(string resourceType)
		{
			string spriteName = null;

			// Among the listed cases, only "Shards" and "Premium" get a "Large" prefix, and
			// "PVEEnergy" maps to "EnergyIcon". Unlisted types, including "PVPArenaEnergy" and
			// "UserEventEnergy", become "Large<type>Icon".
			switch (resourceType)
			{
			case "Gold":
				spriteName = "GoldIcon";
				break;
			case "Wood":
				spriteName = "WoodIcon";
				break;
			case "Stone":
				spriteName = "StoneIcon";
				break;
			case "Essence":
				spriteName = "EssenceIcon";
				break;
			case "Shards":
				spriteName = "LargeShardsIcon";
				break;
			case "Premium":
				spriteName = "LargePremiumIcon";
				break;
			case "RaidTickets":
				spriteName = "RaidTicketsIcon";
				break;
			case "UserResearchToken":
				spriteName = "UserResearchTokenIcon";
				break;
			case "GuildResearchToken":
				spriteName = "GuildResearchTokenIcon";
				break;
			case "PVEEnergy":
				spriteName = "EnergyIcon";
				break;
			case "PVPEnergy":
				spriteName = "PVPEnergyIcon";
				break;
			default:
				spriteName = "Large" + resourceType + "Icon";
				break;
			}

			return spriteName;
		}

		/// <summary>
		/// Get a button icon sprite by button type
		/// </summary>
		/// <param name="iconName">Icon name.</param>
		public Sprite GetButtonIcon(string iconName)
		{
			string spriteName = "gui/icons/buttons/" + iconName;

			return LoadSprite(spriteName);
		}
			
		/// <summary>
		/// Get the xp icon sprite.
		/// </summary>
		/// <returns>The xp icon sprite.</returns>
		public Sprite GetXPIcon()
		{
			string spriteName = "gui/icons/resources/XPIcon";
				
			return LoadSprite(spriteName);
		}

		/// <summary>
		/// Get an item icon sprite.
		/// </summary>
		public Sprite GetItemIcon(string itemName, string suffix="")
		{
			Sprite itemIcon = null;
			// The key is "ItemIcon_" plus the item name after BuildingItemUtil.StripItemLevel,
			// plus the suffix. A hit loads from "gui/icons/items/" plus the mapped asset name; a
			// miss logs a warning and loads DEFAULT_ITEM_ICON_PATH.
			string spriteName = ITEM_ICON_PREFIX + BuildingItemUtil.StripItemLevel(itemName) + suffix;

			if (m_spriteNames.ContainsKey(spriteName))
			{
				itemIcon = LoadSprite("gui/icons/items/" + m_spriteNames[spriteName]);
			}
			else
			{
				UnityEngine.Debug.LogWarning("Could not find sprite " + spriteName);
				itemIcon = LoadSprite(DEFAULT_ITEM_ICON_PATH);
			}

			return itemIcon;
		}

		/// <summary>
		/// Gets the item icon sprite (e.g. Ring, Hammer, etc.).
		/// </summary>
		public Sprite GetItemIcon(ItemModel itemModel)
		{
			string spriteName = itemModel.name;

            // Experiential items may have rank-specific icons; all other items use their plain
            // name.
            if (itemModel is ExperientialItemModel)
            {
                ExperientialItemModel eim = itemModel as ExperientialItemModel;

                return GetExperientialItemIcon(spriteName, eim.rank);
            }
            else
            {
                return GetItemIcon(spriteName);
            }
		}

		/// <summary>
		/// Gets an icon modified by item rank
		/// If the rank icon is not found for the item, then the default icon will be used.
		/// </summary>
		public Sprite GetExperientialItemIcon(string itemName, int itemRank)
		{
			// Ranks below 2 use the base icon. For "Sword" at rank 3, the key
			// "ItemIcon_Sword_rank3" is checked; if it is absent, "Sword" is used.
			if (itemRank >= 2)
			{
				string modifiedItemName = string.Format("{0}_rank{1}", itemName, itemRank);

				//if an item rank sprite exists, use it, otherwise use the default sprite
				if (m_spriteNames.ContainsKey(ITEM_ICON_PREFIX + modifiedItemName))
				{
					itemName = modifiedItemName;
				}
			}

			return GetItemIcon(itemName);
		}

		public Sprite GetRecipeIcon(CraftingRecipeConfig recipeConfig)
		{
			// The mapped value goes to LoadSprite as the full path, with no folder prefix. If the
			// recipe sprite is missing or fails to load, with logging silenced on that first
			// attempt, the "RecipeIcon_DefaultRecipe" entry is tried. If that key is absent too,
			// the result is null.
			string ICON_PREFIX = "RecipeIcon_";
			Sprite recipeSprite = null;
			string spriteName = recipeConfig != null ? ICON_PREFIX + recipeConfig.name : null;

			if(recipeConfig != null && m_spriteNames.ContainsKey(spriteName))
			{
				recipeSprite = LoadSprite(m_spriteNames[spriteName], true);
			}

			if(recipeSprite == null)
			{
				string defaultRecipeSpriteName = ICON_PREFIX + "DefaultRecipe";
				if(m_spriteNames.ContainsKey(defaultRecipeSpriteName))
				{
					recipeSprite = LoadSprite(m_spriteNames[defaultRecipeSpriteName]);
				}
			}
			
			return recipeSprite;
		}

		/// <summary>
		/// Gets the icon for a certain item type or weapon type.
		/// </summary>
		public Sprite GetItemCategoryIcon(ItemModel itemModel)
		{
			Sprite itemCategoryIcon = null;

			if (itemModel != null)
			{
				string itemCategoryIconName = null;

				// Units and weapons use their configured weapon type name, giving
				// "ItemCategory<WeaponType>". Types other than amulets, rings, units and weapons
				// get no name and take the default icon.
				switch (itemModel.type)
				{
				case ItemType.AmuletItem:
					itemCategoryIconName = "Amulet";
					break;
				case ItemType.RingItem:
					itemCategoryIconName = "Ring";
					break;
				case ItemType.UnitItem:
				case ItemType.WeaponItem:
					ItemConfig itemConfig = ItemUtil.GetItemConfig(itemModel.name);
					if (itemConfig != null)
					{
						itemCategoryIconName = itemConfig.WeaponType.ToString();
					}
					break;
				default:
					UnityEngine.Debug.LogWarning("Unsupported item type.");
					break;
				}

				if (!string.IsNullOrEmpty(itemCategoryIconName))
				{
					string path = "gui/icons/itemcategories/ItemCategory" + itemCategoryIconName;
					itemCategoryIcon = instance.LoadSprite(path);
					if (itemCategoryIcon == null)
					{
						//try to load default item icon
						itemCategoryIcon = LoadSprite(DEFAULT_ITEM_ICON_PATH);
						UnityEngine.Debug.LogWarning("Could not load sprite " + path);
					}
				}
				else
				{
					itemCategoryIcon = LoadSprite(DEFAULT_ITEM_ICON_PATH);
					UnityEngine.Debug.LogWarning("Could not determine icon name " + itemModel.type + " " + itemModel);
				}
			}

			return itemCategoryIcon;
		}

		public string GetItemStatIconPath(ItemStat itemStat)
		{
			string spritePath = null;
            // The ItemStat value is appended by its enum name, giving keys such as
            // "ItemStatIcon_<stat>".
            string spriteName = ITEM_STAT_ICON_PREFIX + itemStat;

			if (m_spriteNames.ContainsKey(spriteName))
			{
				spritePath = "gui/icons/attributes/" + m_spriteNames[spriteName];
			} 
			else
			{
				UnityEngine.Debug.LogWarning("Could not find sprite " + spriteName);
				spritePath = DEFAULT_ITEM_ICON_PATH;
			}

			return spritePath;
		}

		/// <summary>
		/// Gets the item stat icon sprite (e.g attackSpeed, movementSpeed, etc.).
		/// </summary>
		public Sprite GetItemStatIcon(ItemStat itemStat)
		{
			string spritePath = GetItemStatIconPath(itemStat);

			return LoadSprite(spritePath);
		}	

		/// <summary>
		/// Gets an ability icon or null if it's not loaded.
		/// </summary>
		public Sprite GetAbilityIcon(AbilitySet.Ability ability)
		{
			Sprite abilityIcon = null;

			if (ability != null && ability.abilityTemplate != null)
			{
				// Reads the JOYSTICK_ICON texture from the ability's own FSM variables. When it is
				// unset, the lookup moves to the PlayMakerFSM on the game object held in
				// ABILITY_TEMPLATE.
				HutongGames.PlayMaker.FsmTexture fsmTexture = ability.abilityTemplate.FsmVariables.GetFsmTexture(PlayMakerVariable.JOYSTICK_ICON);
				
				if (fsmTexture.Value == null)
				{
					GameObject abilityTemplate = ability.abilityTemplate.FsmVariables.GetFsmGameObject(PlayMakerVariable.ABILITY_TEMPLATE).Value;

					if (abilityTemplate != null)
					{
						PlayMakerFSM templateFsm = abilityTemplate.GetComponent<PlayMakerFSM>();
						
						if (templateFsm != null)
						{
							fsmTexture = templateFsm.FsmVariables.GetFsmTexture(PlayMakerVariable.JOYSTICK_ICON);
						}
					}
				}

				// A texture that is not a Texture2D gives null. Otherwise a new Sprite is created
				// on every call, covering the whole texture with its pivot at the bottom-left
				// corner.
				Texture2D texture = fsmTexture.Value as Texture2D;
			
				if (texture != null)
				{
					//2d textures need to be converted into a sprite
					abilityIcon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
				}
			}

			return abilityIcon;
		}

		/// <summary>
		/// Get a bonus icon sprite.
		/// </summary>
		public Sprite GetBonusIcon(string bonusType)
		{
			string spriteName = "UI/Icons/bonuses/" + bonusType + "BonusIcon";
			
			return LoadSprite(spriteName);
		}
			
		public Sprite GetQuestIcon(string questName)
		{
			Sprite questIcon = null;
			// As with recipes, the mapped value is used as the full load path; a missing key falls
			// back to the default item icon.
			string spriteName = QUEST_ICON_PREFIX + questName;

			if (m_spriteNames.ContainsKey(spriteName))
			{
				questIcon = LoadSprite(m_spriteNames[spriteName]);
			} 
			else
			{
				UnityEngine.Debug.LogWarning("Could not find sprite " + spriteName);
				questIcon = LoadSprite(DEFAULT_ITEM_ICON_PATH);
			}

			return questIcon;
		}	

		/// <summary>
		/// Gets a school icon sprite by school name.
		/// </summary>
		public Sprite GetSchoolIcon(string school)
		{
			string path = "UI/Icons/itemcategories/ItemCategorySchool" + school;
			
			return LoadSprite(path);
		}

		public static string SanitizedSpriteName(string name)
		{
			// Removes every "Icon" and "Large" substring, so "LargeShardsIcon" becomes "Shards";
			// null input throws.
			return name.Replace("Icon", string.Empty).Replace("Large", string.Empty);
		}
	}
}
