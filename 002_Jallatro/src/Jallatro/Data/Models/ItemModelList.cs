/*
 * Keeps items in an ordered list and, alongside it, in a dictionary keyed by objectId, so that
 * lookups by id need no scan of the list. Add, Insert, the indexer setter, Remove, RemoveAt and
 * Clear update both stores. Items with a null or empty objectId go into the list but never into
 * the dictionary, so Find and Contains never see them. Removing an item also clears the links that
 * other items in the same list hold to it.
 */
using System;
using System.Collections.Generic;
using Jallatro.Serialization;
using Newtonsoft.Json; 

namespace Jallatro.Data.Models
{
	[Serializable]
	public class ItemModelList: System.Collections.IEnumerable, IList<ItemModel>
	{
		/// <summary>
		/// Holds the order of the items and any null or id-less entries; Count, the indexer and
		/// enumeration read from here.
		/// </summary>
		private List<ItemModel> m_items = new List<ItemModel>();
		/// <summary>
		/// Maps each non-empty objectId to its item; with two items of one id, the last one added
		/// or inserted wins.
		/// </summary>
		private Dictionary<string, ItemModel> m_itemsByObjectId = new Dictionary<string, ItemModel>();
		
		public ItemModelList()
		{
		}

		/// <summary>
		/// The list passed in must not be null; each entry goes through Add, so null entries and
		/// repeated ids are skipped.
		/// </summary>
		public ItemModelList(IList<ItemModel> items)
		{
			AddItems(items);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void AddToDictionary(ItemModel item)
		{
			if (item != null && !String.IsNullOrEmpty(item.objectId))
			{
				m_itemsByObjectId[item.objectId] = item;
			}
		}

		/// <summary>
		/// Removes the entry by id alone, even when the stored entry is a different instance that
		/// has the same id.
		/// </summary>
		private void RemoveFromDictionary(ItemModel item)
		{
			if (item != null && !String.IsNullOrEmpty(item.objectId) && m_itemsByObjectId.ContainsKey(item.objectId))
			{
				m_itemsByObjectId.Remove(item.objectId);
			}
		}

		/// <summary>
		/// Runs after the item has left both stores; the items it looks up are found by their own
		/// ids, which are still indexed.
		/// </summary>
		private void RemoveObjectIdReferences(ItemModel itemModel)
		{
			if (itemModel is EquipmentItemModel)
			{
				// Remove the equipment item from the equipment slots of its unit
				EquipmentItemModel equipmentItemModel = itemModel as EquipmentItemModel;
				if (!String.IsNullOrEmpty(equipmentItemModel.unitObjectId))
				{				
					UnitItemModel unitItemModel = this.FindItemByObjectId<UnitItemModel>(equipmentItemModel.unitObjectId);
					// Drops every slot that points at this equipment, not only the first one.
					if (unitItemModel != null && unitItemModel.equipmentObjectIds != null)
					{
						// copy because we are modifying while iterating
						foreach (EquipmentSlot key in new List<EquipmentSlot>(unitItemModel.equipmentObjectIds.Keys))
						{
							string id = unitItemModel.equipmentObjectIds[key];
							if (id == equipmentItemModel.objectId)
							{
								unitItemModel.equipmentObjectIds.Remove(key);
							}
						}
					}
				}
			}
			else if (itemModel is UnitItemModel)
			{
				// Remove the unit from the defenders of its building
				UnitItemModel unitItemModel = itemModel as UnitItemModel;
				if (!String.IsNullOrEmpty(unitItemModel.buildingObjectId))
				{
					BuildingItemModel buildingItemModel = this.FindItemByObjectId<BuildingItemModel>(unitItemModel.buildingObjectId);
					if (buildingItemModel != null && buildingItemModel.defenderObjectIds != null)
					{
						// Removes only the first occurrence of the unit's id from the defenders.
						int index = buildingItemModel.defenderObjectIds.IndexOf(unitItemModel.objectId);
						if (index >= 0)
						{
							buildingItemModel.defenderObjectIds.RemoveAt(index);
						}
					}
				}

				// Unequip all equipment items of the unit
				if (unitItemModel.equipmentObjectIds != null)
				{
					// Iterates the keys directly, because this loop changes only the equipment
					// items and leaves this dictionary alone.
					foreach (EquipmentSlot key in unitItemModel.equipmentObjectIds.Keys)
					{
						string id = unitItemModel.equipmentObjectIds[key];
						if (!String.IsNullOrEmpty(id))
						{
							EquipmentItemModel equipmentItemModel = this.FindItemByObjectId<EquipmentItemModel>(id);
							if (equipmentItemModel != null)
							{
								equipmentItemModel.unitObjectId = String.Empty;
							}
						}
					}
				}
			}
		}
		
		public ItemModel FindItemByObjectId(string objectId)
		{
			ItemModel item = null;
			// Null and empty ids return null without a lookup, because a Dictionary throws on a
			// null key.
			if (!String.IsNullOrEmpty(objectId))
			{
				m_itemsByObjectId.TryGetValue(objectId, out item);
			}
			return item;
		}

		public T FindItemByObjectId<T>(string objectId) where T : ItemModel
		{
			T item = null;
			ItemModel baseItem = FindItemByObjectId(objectId);
			if (baseItem != null)
			{
				item = baseItem as T;
				// A hit of the wrong type is logged and treated as not found.
				if (item == null)
				{
					UnityEngine.Debug.LogWarning("Found object with id " + objectId + ", but it was not of type " + typeof(T).ToString());
				}
			}
			return item;
		}

		/// <summary>
		/// Unknown ids are skipped, so the result keeps the input order but may be shorter; a null
		/// list gives an empty result.
		/// </summary>
		public List<ItemModel> FindItemsByObjectIds(IList<string> objectIds)
		{
			List<ItemModel> itemModelList = new List<ItemModel>();
			if (objectIds != null)
			{
				foreach (string objectId in objectIds)
				{
					ItemModel item = FindItemByObjectId(objectId);
					if (item != null)
					{
						itemModelList.Add(item);
					}
				}
			}
			return itemModelList;
		}

		/// <summary>
		/// Like the untyped version, but also drops hits of the wrong type, each with a logged
		/// warning.
		/// </summary>
		public List<T> FindItemsByObjectIds<T>(IList<string> objectIds) where T : ItemModel
		{
			List<T> itemModelList = new List<T>();
			if (objectIds != null)
			{
				foreach (string objectId in objectIds)
				{
					T item = FindItemByObjectId<T>(objectId);
					if (item != null)
					{
						itemModelList.Add(item);
					}
				}
			}
			return itemModelList;
		}
		
		public List<ItemModel> ToList()
		{
			// Returns the internal list itself, so changes made through it bypass the id
			// dictionary.
			return m_items;
		}
		
		public ItemModel this[int index]
		{
			get
			{
				return m_items[index];
			}

			set
			{
				// An out-of-range index throws here, before anything is changed; the old item's id
				// is dropped before the new item's id is added.
				RemoveFromDictionary(m_items[index]);
				m_items[index] = value;
				AddToDictionary(value);
			}
		}
		
		public void Clear()
		{
			m_items.Clear();
			m_itemsByObjectId.Clear();
		}
		
		public bool Contains(ItemModel item)
		{
			// Matches by objectId, not by reference: a different instance with the same id counts
			// as contained, and an item with no id never does.
			return item != null && this.FindItemByObjectId(item.objectId) != null;
		}
		
		public void Add(ItemModel item)
		{
			if (item != null)
			{
				// A second item with an already stored id is logged and not added.
				if (!Contains(item))
				{
					m_items.Add(item);
					AddToDictionary(item);
				}
				else
				{
					UnityEngine.Debug.LogWarning("Item list already contains item. " + item.ToString());
				}
			}
		}

		public void AddItems(IList<ItemModel> items)
		{
			foreach (ItemModel item in items)
			{
				this.Add(item);
			}
		}
		
		public int IndexOf(ItemModel item)
		{
			return m_items.IndexOf(item);
		}
		
		public void Insert(int index, ItemModel item)
		{
			// Unlike Add, this does no duplicate check, so an item with the same id replaces the
			// dictionary entry while both stay in the list.
			if (item != null)
			{
				m_items.Insert(index, item);
				AddToDictionary(item);
			}
		}
		
		public bool IsFixedSize
		{
			get {return false;}
		}
		
		public bool IsReadOnly
		{
			get {return false;}
		}
		
		public bool Remove(ItemModel item)
		{
			bool success = false;
			if (item != null)
			{
				// Only when the list really dropped the item are the dictionary and the
				// cross-links updated.
				success = m_items.Remove(item);
				if (success)
				{
					RemoveFromDictionary(item);

					RemoveObjectIdReferences(item);
				}
			}
			return success;
		}
		
		public void RemoveAt(int index)
		{
			// An index out of range is ignored instead of throwing.
			if (index >= 0 && index < this.Count)
			{
				// The item is read before removal so that it can still be passed to the cleanup
				// steps.
				ItemModel item = this[index];
				m_items.RemoveAt(index);
				RemoveFromDictionary(item);

				RemoveObjectIdReferences(item);
			}
		}
		
		public void CopyTo(ItemModel[] array, int index)
		{
			m_items.CopyTo(array, index);
		}
		
		public int Count {
			get {
				return m_items.Count;
			}
		}
		
		public bool IsSynchronized {
			get {
				return false;
			}
		}
		
		public IEnumerator<ItemModel> GetEnumerator()
		{
			return m_items.GetEnumerator() as IEnumerator<ItemModel>;
		}
	}
}
