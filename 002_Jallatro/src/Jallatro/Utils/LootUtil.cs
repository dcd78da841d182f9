/*
 * Builds loot models from the server's loot dictionaries, which have the JSON form of the loot
 * models (as BattleManifest.collectedLoots is sent): "type" (a LootType, by number or name), "id",
 * and the fields of the loot's class, an item loot's "item" being an item dictionary or a Parse
 * item object. Reward dictionaries (see RewardHelper) become resource, user XP and item loots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Parse;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;

namespace Jallatro.Utils
{
	public static class LootUtil
	{
		/// <summary>
		/// Null, with a warning, for a loot type without a model (energy, energy refills).
		/// </summary>
		public static LootModel ConvertLoot(Dictionary<string, object> loot)
		{
			object type;
			loot.TryGetValue("type", out type);
			LootType lootType = LootType.None;
			if (type is string)
			{
				lootType = (LootType)Enum.Parse(typeof(LootType), (string)type, true);
			}
			else if (type != null)
			{
				lootType = (LootType)Convert.ToInt32(type);
			}

			Type modelType = null;
			switch (lootType)
			{
				case LootType.Item:
				case LootType.ItemDrop:
					modelType = typeof(ItemLootModel);
					break;
				case LootType.Resource:
					modelType = typeof(ResourceLootModel);
					break;
				case LootType.UserXP:
					modelType = typeof(UserXPLootModel);
					break;
				default:
					Debug.LogWarning("LootUtil.ConvertLoot: unsupported loot type " + type);
					return null;
			}

			Dictionary<string, object> fields = new Dictionary<string, object>(loot);
			fields.Remove("item");
			LootModel model = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(fields), modelType) as LootModel;
			ItemLootModel itemLoot = model as ItemLootModel;
			if (itemLoot != null)
			{
				object item;
				loot.TryGetValue("item", out item);
				if (item is ParseObject)
				{
					itemLoot.item = ParseUtil.GetItemModel(item as ParseObject);
				}
				else if (item != null)
				{
					itemLoot.item = ItemUtil.ConvertItem(item as Dictionary<string, object> ?? JObject.FromObject(item).ToObject<Dictionary<string, object>>(), false);
				}
				if (itemLoot.item == null)
				{
					Debug.LogWarning("LootUtil.ConvertLoot: item loot without an item.");
					return null;
				}
			}
			return model;
		}

		/// <summary>
		/// Takes a list of loot dictionaries and skips what converts to no loot.
		/// </summary>
		public static List<LootModel> ConvertLoots(IEnumerable loots)
		{
			List<LootModel> models = new List<LootModel>();
			if (loots != null)
			{
				foreach (object loot in loots)
				{
					LootModel model = (loot is Dictionary<string, object>) ? ConvertLoot(loot as Dictionary<string, object>) : null;
					if (model != null)
					{
						models.Add(model);
					}
				}
			}
			return models;
		}

		/// <summary>
		/// One resource loot per rewarded resource, a user XP loot for the player XP (with the active
		/// bonus if applyBonus) and one item loot per rewarded item.
		/// </summary>
		public static List<LootModel> ConvertRewardsToLoot(IDictionary<string, object> rewards, bool applyBonus = true)
		{
			List<LootModel> loots = new List<LootModel>();

			Dictionary<string, int> resources = RewardHelper.instance.GetResourcesReward(rewards);
			if (resources != null)
			{
				foreach (KeyValuePair<string, int> resource in resources)
				{
					loots.Add(new ResourceLootModel() { resourceType = resource.Key, amount = resource.Value });
				}
			}

			int xp = RewardHelper.instance.GetPlayerXPReward(rewards, applyBonus);
			if (xp > 0)
			{
				loots.Add(new UserXPLootModel() { amount = xp });
			}

			List<ExperientialItemModel> items = RewardHelper.instance.GetItemsReward(rewards);
			if (items != null)
			{
				foreach (ExperientialItemModel item in items)
				{
					loots.Add(new ItemLootModel() { item = item });
				}
			}
			return loots;
		}

		/// <summary>
		/// Folds item loots of the same item name into the first of them, adding up their counts.
		/// </summary>
		public static List<LootModel> ConsolidateItemLoots(List<LootModel> loots)
		{
			List<LootModel> consolidated = new List<LootModel>();
			Dictionary<string, ItemLootModel> itemLoots = new Dictionary<string, ItemLootModel>();
			foreach (LootModel loot in loots)
			{
				ItemLootModel itemLoot = loot as ItemLootModel;
				if (itemLoot != null && itemLoot.item != null)
				{
					ItemLootModel existing;
					if (itemLoots.TryGetValue(itemLoot.item.name, out existing))
					{
						existing.count += itemLoot.count;
						continue;
					}
					itemLoots[itemLoot.item.name] = itemLoot;
				}
				consolidated.Add(loot);
			}
			return consolidated;
		}

		public static bool HasResourceLoot(List<LootModel> loots, string resourceType)
		{
			foreach (LootModel loot in loots)
			{
				ResourceLootModel resourceLoot = loot as ResourceLootModel;
				if (resourceLoot != null && resourceLoot.resourceType == resourceType)
				{
					return true;
				}
			}
			return false;
		}

		public static bool HasDustResourceLoot(List<LootModel> loots)
		{
			foreach (LootModel loot in loots)
			{
				ResourceLootModel resourceLoot = loot as ResourceLootModel;
				if (resourceLoot != null && ItemPromotionManager.IsDustResource(resourceLoot.resourceType))
				{
					return true;
				}
			}
			return false;
		}
	}
}
