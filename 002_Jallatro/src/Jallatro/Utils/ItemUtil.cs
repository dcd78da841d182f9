/*
 * The central item helpers. An item's config is kept by GameConfigManager under "items/<name>" and
 * gives its type, rarity, schools, weapon type and the configs of its components; the model class
 * of an item follows from its type (ItemType.UnitItem -> UnitItemModel). Item models are built from
 * the server's dictionaries or from JSON through a JSON round trip into that class, since packed
 * models carry no type. An item's GameObject is its prefab (GameUtil.LOCAL_RESOURCE_MAP folder +
 * name, "Buildings/" for buildings, "Grid/" for other grid items), with the components named in its
 * config added and set from the config, and its model held by its ItemStats component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Serialization;

namespace Jallatro.Utils
{
	public static class ItemUtil
	{
		private static Dictionary<ItemType, string> GRID_RESOURCE_MAP = new Dictionary<ItemType, string>()
		{
			{ ItemType.BuildingItem, "Buildings/" },
			{ ItemType.GridItem, "Grid/" }
		};

		#region Config

		public static ItemConfig GetItemConfig(string itemName)
		{
			ItemConfig config = null;
			if (!string.IsNullOrEmpty(itemName))
			{
				config = GameConfigManager.instance.GetGameConfig<ItemConfig>("items", itemName);
			}
			return config;
		}

		/// <summary>
		/// The config of the item's component whose "Name" is componentName, or null.
		/// </summary>
		public static Dictionary<string, object> GetComponentConfig(string itemName, string componentName)
		{
			ItemConfig config = GetItemConfig(itemName);
			if (config != null && config.Components != null)
			{
				foreach (Dictionary<string, object> component in config.Components)
				{
					object name;
					if (component.TryGetValue("Name", out name) && (name as string) == componentName)
					{
						return component;
					}
				}
			}
			return null;
		}

		public static ItemType GetItemType(string itemName)
		{
			ItemConfig config = GetItemConfig(itemName);
			return (config != null) ? config.Type : ItemType.Item;
		}

		public static ItemRarity GetItemRarity(string itemName)
		{
			ItemConfig config = GetItemConfig(itemName);
			return (config != null) ? config.Rarity : ItemRarity.Default;
		}

		/// <summary>
		/// Null when the item has no config or no schools.
		/// </summary>
		public static string[] GetItemSchools(string itemName)
		{
			ItemConfig config = GetItemConfig(itemName);
			return (config != null) ? config.Schools : null;
		}

		/// <summary>
		/// "Amulet" or "Ring" for those equipment types, the weapon type ("Melee", "Ranged", "Caster")
		/// for units and weapons, and null otherwise, as the category icons are named.
		/// </summary>
		public static string GetItemCategory(ExperientialItemModel model)
		{
			string category = null;
			switch (model.type)
			{
				case ItemType.AmuletItem:
					category = "Amulet";
					break;
				case ItemType.RingItem:
					category = "Ring";
					break;
				case ItemType.UnitItem:
				case ItemType.WeaponItem:
					ItemConfig config = GetItemConfig(model.name);
					if (config != null)
					{
						category = config.WeaponType.ToString();
					}
					break;
			}
			return category;
		}

		public static Color GetColorForRarity(ItemRarity rarity)
		{
			switch (rarity)
			{
				case ItemRarity.Uncommon:
					return new Color(0.12f, 1f, 0f, 1f);
				case ItemRarity.Rare:
					return new Color(0f, 0.6f, 1f, 1f);
				case ItemRarity.Epic:
					return new Color(0.63f, 0.42f, 1f, 1f);
				case ItemRarity.Legendary:
					return new Color(1f, 0.6f, 0f, 1f);
				case ItemRarity.Mythic:
					return new Color(1f, 0.2f, 0.2f, 1f);
				default:
					return Color.white;
			}
		}

		#endregion
		#region Models

		/// <summary>
		/// The model class named after the type (ItemType.RingItem -> RingItemModel), ItemModel when
		/// there is none.
		/// </summary>
		public static Type GetItemModelType(ItemType itemType)
		{
			Type type = typeof(ItemModel).Assembly.GetType(typeof(ItemModel).Namespace + "." + itemType + "Model");
			return (type != null) ? type : typeof(ItemModel);
		}

		/// <summary>
		/// Builds the model of the item named by the dictionary's "name", of the class its config
		/// gives. clampRank brings an experiential item's rank within the ranks of its rarity (a
		/// reward given by name gets its minimum rank).
		/// </summary>
		public static ItemModel ConvertItem(Dictionary<string, object> item, bool clampRank)
		{
			object name;
			item.TryGetValue("name", out name);
			if (name == null)
			{
				Debug.LogWarning("ItemUtil.ConvertItem: item has no name.");
				return null;
			}

			ItemModel model = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(item), GetItemModelType(GetItemType(name.ToString()))) as ItemModel;
			ExperientialItemModel experientialModel = model as ExperientialItemModel;
			if (clampRank && experientialModel != null)
			{
				ItemRarity rarity = GetItemRarity(model.name);
				experientialModel.rank = Mathf.Clamp(experientialModel.rank, ExperientialItemUtil.GetMinRank(rarity), ExperientialItemUtil.GetMaxRank(rarity));
			}
			return model;
		}

		public static List<ItemModel> ConvertItems(this IEnumerable<Dictionary<string, object>> items)
		{
			List<ItemModel> models = new List<ItemModel>();
			if (items != null)
			{
				foreach (Dictionary<string, object> item in items)
				{
					ItemModel model = (item != null) ? ConvertItem(item, false) : null;
					if (model != null)
					{
						models.Add(model);
					}
				}
			}
			return models;
		}

		/// <summary>
		/// Builds the model of the named item from its fields in JSON ("{}" gives the defaults).
		/// </summary>
		public static ItemModel DeserializeItemModel(string itemName, string json)
		{
			ItemModel model = JsonConvert.DeserializeObject(json, GetItemModelType(GetItemType(itemName))) as ItemModel;
			if (model != null)
			{
				model.name = itemName;
			}
			return model;
		}

		/// <summary>
		/// Builds the models of a JSON array of item dictionaries, such as a level's items.
		/// </summary>
		public static List<ItemModel> DeserializeItemModels(string json)
		{
			return ConvertItems(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(json));
		}

		#endregion
		#region Filters

		public static List<T> FilterItemsOfType<T>(IEnumerable<ItemModel> items) where T : ItemModel
		{
			List<T> result = new List<T>();
			foreach (ItemModel item in items)
			{
				T typedItem = item as T;
				if (typedItem != null)
				{
					result.Add(typedItem);
				}
			}
			return result;
		}

		/// <summary>
		/// The items that are of the model type or of a subclass of it.
		/// </summary>
		public static List<ItemModel> FilterItemsOfType(IEnumerable<ItemModel> items, Type type)
		{
			List<ItemModel> result = new List<ItemModel>();
			foreach (ItemModel item in items)
			{
				if (type.IsInstanceOfType(item))
				{
					result.Add(item);
				}
			}
			return result;
		}

		public static List<ItemModel> FilterWeaponsOfType(IEnumerable<ItemModel> items, WeaponType weaponType)
		{
			List<ItemModel> result = new List<ItemModel>();
			foreach (ItemModel item in items)
			{
				if (item is WeaponItemModel)
				{
					ItemConfig config = GetItemConfig(item.name);
					if (config != null && config.WeaponType == weaponType)
					{
						result.Add(item);
					}
				}
			}
			return result;
		}

		public static List<ItemModel> FilterItemsByName(IEnumerable<ItemModel> items, string itemName)
		{
			List<ItemModel> result = new List<ItemModel>();
			foreach (ItemModel item in items)
			{
				if (item.name == itemName)
				{
					result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// The first item with the name, or null.
		/// </summary>
		public static ItemModel FilterItemByName(IEnumerable<ItemModel> items, string itemName)
		{
			List<ItemModel> result = FilterItemsByName(items, itemName);
			return (result.Count > 0) ? result[0] : null;
		}

		/// <summary>
		/// The grid items placed in the world (isInWorld).
		/// </summary>
		public static List<GridItemModel> FilterGridItemsInWorld(this IEnumerable<ItemModel> items)
		{
			List<GridItemModel> result = new List<GridItemModel>();
			foreach (GridItemModel item in FilterItemsOfType<GridItemModel>(items))
			{
				if (item.isInWorld)
				{
					result.Add(item);
				}
			}
			return result;
		}

		/// <summary>
		/// The user's units for a brawl: the best first, as many as the army-versus-army deck holds.
		/// </summary>
		public static List<UnitItemModel> GetBrawlUnits()
		{
			List<UnitItemModel> units = FilterItemsOfType<UnitItemModel>(UserManager.instance.items);
			units.Sort();
			return units.GetRange(0, Mathf.Min(ArmyVersusArmyHelper.instance.GetDeckSize(), units.Count));
		}

		#endregion
		#region GameObjects

		public static ItemStats GetItemStats(this GameObject item, bool suppressDebugLog = false)
		{
			return GameObjectUtil.GetComponent<ItemStats>(item, suppressDebugLog);
		}

		public static ItemModel GetItemModel(GameObject item, bool suppressDebugLog = false)
		{
			ItemStats stats = GetItemStats(item, suppressDebugLog);
			return (stats != null) ? stats.model : null;
		}

		public static ItemType GetItemType(GameObject item, bool suppressDebugLog = false)
		{
			ItemModel model = GetItemModel(item, suppressDebugLog);
			return (model != null) ? model.type : ItemType.Item;
		}

		/// <summary>
		/// The prefab paths of the item, the first that loads being used: the item's resource folder
		/// plus its name.
		/// </summary>
		public static List<string> GetResourcePaths(ItemModel model)
		{
			string folder;
			if (!GameUtil.LOCAL_RESOURCE_MAP.TryGetValue(model.type, out folder) && !GRID_RESOURCE_MAP.TryGetValue(model.type, out folder))
			{
				folder = string.Empty;
			}
			return new List<string>() { folder + model.name };
		}

		public static void PreLoadItem(ItemModel model)
		{
			ObjectPoolManager.instance.CameraPreLoad(model);
		}

		public static GameObject InstantiateItem(string itemName, bool isEditMode = false)
		{
			return InstantiateItem(DeserializeItemModel(itemName, "{}"), isEditMode);
		}

		/// <summary>
		/// Instantiates the item's prefab (swapped by the theme's plot replacements outside the level
		/// editor's edit mode), adds and sets the components of its config, gives it the model and
		/// wakes its poolable components as the object pool does. Null when no prefab loads.
		/// </summary>
		public static GameObject InstantiateItem(ItemModel model, bool isEditMode = false, EnvironmentTheme theme = null)
		{
			GameObject prefab = null;
			foreach (string path in GetResourcePaths(model))
			{
				string prefabPath = (theme != null && !isEditMode) ? theme.ConvertPlotPrefabPath(path) : path;
				prefab = UltraAssetManager.Load(prefabPath) as GameObject;
				if (prefab != null)
				{
					break;
				}
			}
			if (prefab == null)
			{
				Debug.LogWarning("ItemUtil.InstantiateItem: no prefab for " + model.name);
				return null;
			}

			GameObject item = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			item.name = model.name;

			List<IInitializableFromJSON> initialized = new List<IInitializableFromJSON>();
			ItemConfig config = GetItemConfig(model.name);
			if (config != null && config.Components != null)
			{
				foreach (Dictionary<string, object> componentConfig in config.Components)
				{
					Component component = InitializeComponent(item, componentConfig);
					if (component is IInitializableFromJSON)
					{
						initialized.Add(component as IInitializableFromJSON);
					}
				}
			}

			GameObjectUtil.GetOrCreateComponent<ItemStats>(item).model = model;
			foreach (IInitializableFromJSON component in initialized)
			{
				component.PostInitFromJSON();
			}

			if (theme != null && !isEditMode)
			{
				theme.OnInstantiateGameObject(item);
			}

			foreach (IObjectPoolable2 poolable in item.GetComponentsInChildren<IObjectPoolable2>(true))
			{
				poolable.PoolAwake();
			}
			foreach (IObjectPoolable poolable in item.GetComponentsInChildren<IObjectPoolable>(true))
			{
				poolable.RequestObjectPoolInit();
			}
			foreach (IObjectPoolable2 poolable in item.GetComponentsInChildren<IObjectPoolable2>(true))
			{
				poolable.PoolStart();
			}
			return item;
		}

		/// <summary>
		/// Adds the component named by the config's "Name" if the item lacks it, hands collection
		/// values to InitializeCollectionFromJSON and sets the fields named by the other keys.
		/// </summary>
		private static Component InitializeComponent(GameObject item, Dictionary<string, object> componentConfig)
		{
			object name;
			componentConfig.TryGetValue("Name", out name);
			Type type = (name != null) ? (Type.GetType(name.ToString()) ?? typeof(Component).Assembly.GetType("UnityEngine." + name)) : null;
			if (type == null || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogWarning("ItemUtil: unknown component " + name + " in the config of " + item.name);
				return null;
			}

			Component component = GameObjectUtil.GetOrCreateComponent(item, type);
			foreach (KeyValuePair<string, object> entry in componentConfig)
			{
				if (entry.Key == "Name" || entry.Value == null)
				{
					continue;
				}
				if (entry.Value is IEnumerable && !(entry.Value is string) && component is IInitializableFromJSON)
				{
					(component as IInitializableFromJSON).InitializeCollectionFromJSON(entry.Key, entry.Value as IEnumerable);
					continue;
				}
				Type memberType = ReflectionUtil.GetFieldOrPropertyType(component, entry.Key);
				if (memberType != null)
				{
					ReflectionUtil.SetFieldOrPropertyValue(component, entry.Key, JToken.FromObject(entry.Value).ToObject(memberType));
				}
			}
			return component;
		}

		/// <summary>
		/// Turns the item to one of four quarter turns about the vertical axis (a grid item's
		/// rotation).
		/// </summary>
		public static void RotateItem(GameObject item, int rotation)
		{
			item.transform.localRotation = Quaternion.Euler(0f, rotation * 90f, 0f);
		}

		/// <summary>
		/// Copies the T components of each template, except its Transform and TemplateSet, onto the
		/// item.
		/// </summary>
		public static void InitializeItemFromTemplates<T>(GameObject item, GameObject[] templates) where T : Component
		{
			foreach (GameObject template in templates)
			{
				if (template != null)
				{
					foreach (T component in template.GetComponents<T>())
					{
						if (!(component is Transform) && !(component is TemplateSet))
						{
							GameObjectUtil.CopyComponent(component, item);
						}
					}
				}
			}
		}

		#endregion
	}
}
