/*
 * Answers questions about the player's items: lookups by object id, the keep and its level, the
 * boss and the defenders held by buildings, a unit's equipment per slot, summed stat buffs from
 * placed buildings, and whether an item counts as new. Many queries take an optional ItemModelList
 * that replaces the user's live inventory when given. Without any list they return null, an empty
 * collection or a default value. Buildings, units and equipment refer to each other through object
 * id fields, so each relation is resolved by looking ids up in a list. Seen flags live in
 * LocalStorage, keyed by item name.
 */
using Jallatro.Data.Models;
using Jallatro.Utils;
using UnityEngine;
using Jallatro.Constants;
using System.Collections.Generic;
using Jallatro.Data.Config;

namespace Jallatro.Helpers
{
	public class ItemHelper
	{
		private static readonly ItemHelper m_instance = new ItemHelper();
		public static ItemHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		public ItemModelList GetItems()
		{
			ItemModelList itemModelList = null;
			// Returns null with a warning until UserManager is initialized; the id lookups below
			// then return null as well.
			if (UserManager.instance.initialized)
			{
				itemModelList = UserManager.instance.items;
			}
			else
			{
				Debug.LogWarning("User has not been initialized yet.");
			}
			return itemModelList;
		}

		public ItemModel FindItemByObjectId(string objectId)
		{
			ItemModel item = null;
			ItemModelList items = GetItems();
			if (items != null)
			{
				item = items.FindItemByObjectId(objectId);
			}
			return item;
		}

		public T FindItemByObjectId<T>(string objectId) where T : ItemModel
		{
			T item = null;
			ItemModelList items = GetItems();
			if (items != null)
			{
				item = items.FindItemByObjectId<T>(objectId);
			}
			return item;
		}

		public List<ItemModel> FindItemsByObjectIds(IList<string> objectIds)
		{
			List<ItemModel> items = null;
			ItemModelList itemModels = GetItems();
			if (itemModels != null)
			{
				items = itemModels.FindItemsByObjectIds(objectIds);
			}
			return items;
		}

		public List<T> FindItemsByObjectIds<T>(IList<string> objectIds) where T : ItemModel
		{
			List<T> items = null;
			ItemModelList itemModels = GetItems();
			if (itemModels != null)
			{
				items = itemModels.FindItemsByObjectIds<T>(objectIds);
			}
			return items;
		}
		
		/// <summary>
		/// A list supplied by the caller takes precedence over the user's items, so the same
		/// queries can run against another list.
		/// </summary>
		private ItemModelList GetItemModelList(ItemModelList optionalList)
		{
			ItemModelList itemModelList = null;
			if (optionalList != null)
			{
				itemModelList = optionalList;
			}
			else
			{
				itemModelList = GetItems();
			}
			return itemModelList;
		}

		/// <summary>
		/// Returns the first item that BuildingItemUtil.IsKeep accepts, cast to BuildingItemModel;
		/// with no list available it warns and returns null.
		/// </summary>
		public BuildingItemModel GetKeep(ItemModelList optionalList = null)
		{
			BuildingItemModel keep = null;
			ItemModelList itemModelList = GetItemModelList(optionalList);
			if (itemModelList != null)
			{
				foreach (ItemModel item in itemModelList)
				{
					if (BuildingItemUtil.IsKeep(item))
					{
						keep = item as BuildingItemModel;
						break;
					}
				}
			}
			else
			{
				Debug.LogWarning("Failed to find itemModelList");
			}
			return keep;
		}

		/// <summary>
		/// Defaults to 1 and keeps that value when the keep, its config or a UnitStats component is
		/// missing; otherwise it takes FixedLevel from the first UnitStats component, converted
		/// with Convert.ToInt32.
		/// </summary>
		public int GetKeepLevel(ItemModelList optionalList = null)
		{
			int level = 1;
			BuildingItemModel keepItemModel = GetKeep(optionalList);
			if (keepItemModel != null)
			{
				ItemConfig keepItemConfig = ItemUtil.GetItemConfig(keepItemModel.name);
				if (keepItemConfig != null)
				{
					foreach (Dictionary<string, object> component in keepItemConfig.Components)
					{
						if ((component["Name"] as string) == "UnitStats")
						{
							level = System.Convert.ToInt32(component["FixedLevel"]);
							break;
						}
					}
				}
				else
				{
					Debug.LogWarning("Failed to find keep item config.");
				}
			}
			else
			{
				Debug.LogWarning("Failed to find keep item model.");
			}
			return level;
		}

		public UnitItemModel GetBoss(ItemModelList optionalList = null)
		{
			UnitItemModel boss = null;
			ItemModelList itemModelList = GetItemModelList(optionalList);
			if (itemModelList != null)
			{
				// The keep is searched in the same resolved list, so a supplied list is used for
				// both lookups.
				BuildingItemModel keep = GetKeep(itemModelList);
				if (keep != null && keep.defenderObjectIds != null && keep.defenderObjectIds.Count > 0)
				{
					// The boss is the keep's first defender id; a missing item, or a non-unit at
					// that id, yields null.
					string bossObjectId = keep.defenderObjectIds[0];
					boss = itemModelList.FindItemByObjectId(bossObjectId) as UnitItemModel;
				}
			}
			return boss;
		}

		/// <summary>
		/// Resolves each defender id in order and drops ids that are missing or not units; it
		/// always returns a list, which is empty when the list, the building or its ids are null.
		/// </summary>
		public List<UnitItemModel> GetDefenders(BuildingItemModel buildingModel, ItemModelList optionalList = null)
		{
			List<UnitItemModel> defenders = new List<UnitItemModel>();
			ItemModelList itemModelList = GetItemModelList(optionalList);
			if (itemModelList != null && buildingModel != null && buildingModel.defenderObjectIds != null)
			{
				foreach (string defenderObjectId in buildingModel.defenderObjectIds)
				{
					UnitItemModel defender = itemModelList.FindItemByObjectId(defenderObjectId) as UnitItemModel;
					if (defender != null)
					{
						defenders.Add(defender);
					}
				}
			}
			return defenders;
		}

		public List<UnitItemModel> GetDefenders(ItemModelList optionalList = null)
		{
			List<UnitItemModel> defenders = new List<UnitItemModel>();
			ItemModelList itemModelList = GetItemModelList(optionalList);
			if (itemModelList != null)
			{
				foreach (ItemModel item in itemModelList)
				{
					if (item is BuildingItemModel)
					{
						// Passes the resolved list on so every building is searched in the same
						// list; defenders of all buildings are concatenated in list order.
						defenders.AddRange(GetDefenders(item as BuildingItemModel, itemModelList));
					}
				}
			}
			return defenders;
		}

		public BuildingItemModel GetBuilding(UnitItemModel unitModel, ItemModelList optionalList = null)
		{
			BuildingItemModel buildingItemModel = null;
			ItemModelList itemModelList = GetItemModelList(optionalList);
			if (itemModelList != null && unitModel != null)
			{
				// Resolves the unit's buildingObjectId; null if that id names no building in the
				// list.
				buildingItemModel = itemModelList.FindItemByObjectId(unitModel.buildingObjectId) as BuildingItemModel;
			}
			return buildingItemModel;
		}

		public bool HasBetterEquipmentAvailable(UnitItemModel unitModel)
		{
			// Slots are checked in the order Weapon, Amulet, LeftRing, RightRing, and the first
			// true ends the check.
			return HasBetterEquipmentAvailable(unitModel, EquipmentSlot.Weapon) ||
				HasBetterEquipmentAvailable(unitModel, EquipmentSlot.Amulet) ||
				HasBetterEquipmentAvailable(unitModel, EquipmentSlot.LeftRing) ||
				HasBetterEquipmentAvailable(unitModel, EquipmentSlot.RightRing);
		}

		/// <summary>
		/// Only a slot whose current equipment is Common can report better gear; any other rarity
		/// returns false at once. The current equipment may be the slot's default item from
		/// GetEquipment.
		/// </summary>
		public bool HasBetterEquipmentAvailable(UnitItemModel unitModel, EquipmentSlot slot)
		{
			EquipmentItemModel currentEquipment = instance.GetEquipment(unitModel, slot);

			ItemRarity rarity = ItemUtil.GetItemRarity(currentEquipment.name);
			if (rarity != ItemRarity.Common)
			{
				return false;
			}

			bool hasBetter = false;

			// check if there are equipment available to equip
			List<ItemModel> allValidItems = null;

			// Weapons are filtered by the unit's weapon type, and other slots by the model type
			// that EquipmentItemUtil maps the slot to; candidates always come from the user's own
			// items.
			if (slot == EquipmentSlot.Weapon)
			{
				WeaponType weaponType = UnitItemUtil.GetWeaponType(unitModel.name);
				allValidItems = ItemUtil.FilterWeaponsOfType(UserManager.instance.items, weaponType);
			}
			else
			{
				allValidItems = ItemUtil.FilterItemsOfType(UserManager.instance.items, EquipmentItemUtil.GetEquipmentModelType(slot));
			}

			foreach (ItemModel item in allValidItems)
			{
				EquipmentItemModel equipmentItem = item as EquipmentItemModel;
				if (equipmentItem != null)
				{
					// Gear whose unitObjectId points at an item still in the inventory counts as
					// taken; an empty id, or one naming no present item, leaves it free.
					if (!string.IsNullOrEmpty(equipmentItem.unitObjectId) && UserManager.instance.items.FindItemByObjectId(equipmentItem.unitObjectId) != null)
					{
						continue;
					}
				}

				if (equipmentItem != null)
				{
					ItemRarity itemRarity = ItemUtil.GetItemRarity(equipmentItem.name);
					// Relies on the declaration order of ItemRarity: any free candidate ranked
					// above Common counts as better.
					if (itemRarity > rarity)
					{
						hasBetter = true;
						break;
					}
				}
			}

			return hasBetter;
		}

		public UnitItemModel GetUnit(EquipmentItemModel equipmentModel, ItemModelList optionalList = null)
		{
			UnitItemModel unitItemModel = null;
			ItemModelList itemModelList = GetItemModelList(optionalList);
			// Resolves the owning unit by unitObjectId; null when that id is empty or names no
			// UnitItemModel.
			if (itemModelList != null && equipmentModel != null && !string.IsNullOrEmpty(equipmentModel.unitObjectId))
			{
				unitItemModel = itemModelList.FindItemByObjectId<UnitItemModel>(equipmentModel.unitObjectId);
			}
			return unitItemModel;
		}

		public EquipmentItemModel GetEquipment(UnitItemModel unitModel, EquipmentSlot equipmentSlot, ItemModelList optionalList = null)
		{
			EquipmentItemModel equipmentItemModel = null;
			ItemModelList itemModelList = GetItemModelList(optionalList);
			if (itemModelList != null && unitModel != null)
			{
				if (unitModel.equipmentObjectIds != null)
				{
					string equipmentObjectId = null;
					// A slot with no entry leaves equipmentObjectId null, which leads to the
					// default item below.
					unitModel.equipmentObjectIds.TryGetValue(equipmentSlot, out equipmentObjectId);
					if (!string.IsNullOrEmpty(equipmentObjectId))
					{
						equipmentItemModel = itemModelList.FindItemByObjectId<EquipmentItemModel>(equipmentObjectId);
					}
				}
				// When the slot is empty or its id is not found, the default item for the unit's
				// name and slot is returned instead, tagged with the unit's objectId.
				if (equipmentItemModel == null)
				{
					// fetch the default version of an equipment item model based no equipmentSlot
					equipmentItemModel = EquipmentItemUtil.GetDefaultEquipment(unitModel.name, equipmentSlot);
					equipmentItemModel.unitObjectId = unitModel.objectId;
				}
			}
			return equipmentItemModel;
		}

		public T GetEquipment<T>(UnitItemModel unitModel, EquipmentSlot equipmentSlot, ItemModelList optionalList = null) where T : EquipmentItemModel
		{
			T equipment = null;
			EquipmentItemModel equipmentModel = GetEquipment(unitModel, equipmentSlot, optionalList);
			if (equipmentModel != null)
			{
				equipment = equipmentModel as T;
				// A found item of another subtype gives null plus a warning, not the base item.
				if (equipment == null)
				{
					Debug.LogWarning("Found equipment for " + unitModel + "-" + equipmentSlot + ", but it was not of type " + typeof(T).ToString());
				}
			}
			return equipment;
		}

		public WeaponItemModel GetWeapon(UnitItemModel unitModel, ItemModelList optionalList = null)
		{
			return GetEquipment<WeaponItemModel>(unitModel, EquipmentSlot.Weapon, optionalList);
		}

		public Dictionary<WeaponType, Dictionary<ItemStat, float>> GetStatMultipliersFromBuildings(ItemModelList optionalList = null)
		{
			Dictionary<WeaponType, Dictionary<ItemStat, float>> multipliers = new Dictionary<WeaponType, Dictionary<ItemStat, float>>();
			ItemModelList itemModelList = GetItemModelList(optionalList);
			if (itemModelList != null)
			{
				// Only grid items that FilterGridItemsInWorld keeps contribute buffs.
				List<GridItemModel> gridItems = itemModelList.ToList().FilterGridItemsInWorld();
				foreach (GridItemModel item in gridItems)
				{
					Dictionary<string, object> component = ItemUtil.GetComponentConfig(item.name, "BuffBuildingBehaviour");
					if (component != null)
					{
						object unitTypeVal = null;
						component.TryGetValue("UnitType", out unitTypeVal);
						// The component's UnitType is parsed into a WeaponType, which becomes the
						// key in the result.
						WeaponType weaponType = EnumUtil.Parse<WeaponType>(unitTypeVal.ToString());

						if (!multipliers.ContainsKey(weaponType))
						{
							multipliers[weaponType] = new Dictionary<ItemStat, float>();
						}
						Dictionary<ItemStat, float> currMultipliers = multipliers[weaponType];

						System.ComponentModel.TypeConverter dictConverter = new Serialization.EnumDictionaryTypeConverter<ItemStat, float>();
						Dictionary<ItemStat, float> newMultipliers = null;
						object multipliersVal = null;
						component.TryGetValue("StatMultipliers", out multipliersVal);
						if (multipliersVal != null)
						{
							if (dictConverter != null)
							{
								// StatMultipliers is converted into an ItemStat-to-float
								// dictionary; a missing entry leaves newMultipliers null, and that
								// building adds nothing.
								newMultipliers = dictConverter.ConvertFrom(multipliersVal) as Dictionary<ItemStat, float>;
							}
						}
						if (newMultipliers != null)
						{
							foreach (ItemStat key in newMultipliers.Keys)
							{
								// Buffs from several buildings add up per stat, starting from 0
								// for a new stat: 0.1 and 0.2 for the same weapon type and stat
								// give 0.3.
								float currMultiplier = 0f;
								currMultipliers.TryGetValue(key, out currMultiplier);
								currMultiplier += newMultipliers[key];

								currMultipliers[key] = currMultiplier;
							}
						}
					}
				}
			}
			return multipliers;
		}

		public bool HasItemWithSameName(ItemModel item)
		{
			bool found = false;
			ItemModelList itemModelList = GetItemModelList(null);
			if (itemModelList != null)
			{
				foreach (ItemModel i in itemModelList)
				{
					// Matches another item with the same name but a different objectId, so the
					// item itself never matches; the search always runs over the user's items.
					if (i.name == item.name && i.objectId != item.objectId)
					{
						found = true;
						break;
					}
				}
			}
			return found;
		}

		public string GetItemSeenLocalStorageKey(string itemName)
		{
			// Seen flags are keyed by name, e.g. Sword gives Sword_seen, so marking one item seen
			// marks every item of that name.
			return itemName + "_seen";
		}

		public bool GetItemSeen(ItemModel item)
		{
			bool seen = false;
			if (item != null)
			{
				// A flag that was never set reads as false.
				seen = LocalStorage.Get(GetItemSeenLocalStorageKey(item.name), false);
			}
			else
			{
				Debug.LogWarning("Item is null.");
			}
			return seen;
		}

		public void SetItemSeen(ItemModel item)
		{
			if (item != null)
			{
				LocalStorage.Set(GetItemSeenLocalStorageKey(item.name), true, true);
			}
			else
			{
				Debug.LogWarning("Item is null.");
			}
		}

		public void SetItemsSeen(IList<ItemModel> items)
		{
			if (items != null)
			{
				foreach (ItemModel item in items)
				{
					SetItemSeen(item);
				}
			}
		}

		public bool IsItemNew(ItemModel item)
		{
			// An item is new only when no other owned item shares its name and that name has never
			// been marked seen.
			return !HasItemWithSameName(item) && !GetItemSeen(item);
		}
	}
}
