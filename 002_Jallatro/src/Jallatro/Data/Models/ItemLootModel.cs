/*
 * Models a loot entry that awards one item, with a count that defaults to one and a flag for a
 * newly gained item. It reports its loot type as Item and sorts by the awarded item.
 */
using System;

using Jallatro.Constants;

namespace Jallatro.Data.Models
{
    [Serializable]
	public class ItemLootModel : LootModel
	{
		public ItemModel item;
		public bool wasNew;
		public int count = 1;

		public ItemLootModel() { }

		public override LootType type
        {
			get
            {
				return LootType.Item;
            }
        }

		/// <summary>
		/// Two item loot entries sort by their items' names. Any other object goes to the base
		/// LootModel comparison.
		/// </summary>
		public override int CompareTo(object obj)
        {
			int result = 0;
			ItemLootModel itemLootModel = obj as ItemLootModel;
			if (itemLootModel != null)
            {
				if (result == 0)
				{
					result = item.CompareTo(itemLootModel.item);
				}
			}
			else
			{
				result = base.CompareTo(obj);
			}
			return result;
		}

		public override string ToString()
		{
			return GetType().Name + "(id=" + id + ", item=" + item + ")";
		}
	}
}
