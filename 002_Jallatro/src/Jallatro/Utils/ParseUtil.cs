/*
 * Builds item models from the server's Parse item objects: the object's fields that the item's
 * model class declares, with its object id, go through ItemUtil.ConvertItem.
 */
using System.Collections.Generic;
using System.Reflection;
using Parse;
using Jallatro.Data.Models;

namespace Jallatro.Utils
{
	public static class ParseUtil
	{
		public static ItemModel GetItemModel(ParseObject parseObject)
		{
			if (parseObject == null || !parseObject.ContainsKey("name"))
			{
				return null;
			}

			string name = parseObject.Get<string>("name");
			Dictionary<string, object> item = new Dictionary<string, object>();
			foreach (FieldInfo field in ItemUtil.GetItemModelType(ItemUtil.GetItemType(name)).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (parseObject.ContainsKey(field.Name))
				{
					item[field.Name] = parseObject[field.Name];
				}
			}
			item["objectId"] = parseObject.ObjectId;
			return ItemUtil.ConvertItem(item, false);
		}

		/// <summary>
		/// Takes Parse item objects, or item dictionaries, and skips what converts to no model.
		/// </summary>
		public static List<ItemModel> GetItemModels(List<object> parseObjects)
		{
			List<ItemModel> items = new List<ItemModel>();
			if (parseObjects != null)
			{
				foreach (object parseObject in parseObjects)
				{
					Dictionary<string, object> dictionary = parseObject as Dictionary<string, object>;
					ItemModel item = (dictionary != null) ? ItemUtil.ConvertItem(dictionary, false) : GetItemModel(parseObject as ParseObject);
					if (item != null)
					{
						items.Add(item);
					}
				}
			}
			return items;
		}
	}
}
