/*
 * Applies earned loot to the player. Items join the user's inventory, resources go through
 * ResourceHelper and count toward the Earned economy achievement, and XP goes through UserHelper
 * with its bonus. ApplyLoot dispatches on loot.type, and ApplyLoots runs it for each entry. The
 * other two methods turn parsed item data into loot entries and merge resource loot of the same
 * type.
 */
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Utils;
using UnityEngine;

namespace Jallatro.Helpers
{
	public class LootHelper
	{
		private static readonly LootHelper m_instance = new LootHelper();
		public static LootHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		public void ApplyItemLoot(ItemLootModel loot)
		{
			if (loot != null)
			{
				if (loot.item != null)
				{
					// wasNew is measured against the inventory before the item is added.
					loot.wasNew = ItemHelper.instance.IsItemNew(loot.item);
					UserManager.instance.items.Add(loot.item);
				}
				else
				{
					Debug.LogWarning("Loot item is not set.");
				}
			}
			else
			{
				Debug.LogWarning("Loot is not set.");
			}
		}

		public void ApplyResourceLoot(ResourceLootModel loot, bool enforceMaxAmounts = true)
		{
			if (loot != null)
			{
				// The achievement counts the amount AddAmount returns, not loot.amount, and
				// nothing is counted when that amount is zero or less.
				int addedAmount = ResourceHelper.instance.AddAmount(loot.resourceType, loot.amount, enforceMaxAmounts, true);
				if (addedAmount > 0)
				{
					Dictionary<string, int> metrics = new Dictionary<string, int>();
					metrics[loot.resourceType] = addedAmount;
					AchievementManager.instance.IncrementEconomyAchievement("Earned", metrics);
				}
			}
			else
			{
				Debug.LogWarning("Loot is not set.");
			}
		}

		public void ApplyUserXPLoot(UserXPLootModel loot)
		{
			if (loot != null)
			{
				UserHelper.instance.GrantXPWithBonus(loot.amount);
			}
			else
			{
				Debug.LogWarning("Loot is not set.");
			}
		}

		public void ApplyLoot(LootModel loot, bool enforceResourceMaxAmounts = true)
		{
			if (loot != null)
			{
				// The cast follows loot.type; a model whose class does not match its type reaches
				// the handler as null and only logs a warning.
				switch (loot.type)
				{
					case LootType.Item:
						ApplyItemLoot(loot as ItemLootModel);
						break;
					case LootType.Resource:
						ApplyResourceLoot(loot as ResourceLootModel, enforceResourceMaxAmounts);
						break;
					case LootType.UserXP:
						ApplyUserXPLoot(loot as UserXPLootModel);
						break;
					default:
						Debug.LogWarning("Unsupported loot type. " + loot.type);
						break;
				}
			}
			else
			{
				Debug.LogWarning("Loot is not set.");
			}
		}

		public void ApplyLoots(IList<LootModel> loots, bool enforceResourceMaxAmounts = true)
		{
			if (loots != null)
			{
				foreach (LootModel loot in loots)
				{
					ApplyLoot(loot, enforceResourceMaxAmounts);
				}
			}
			else
			{
				Debug.LogWarning("Loots is not set.");
			}
		}

		public List<LootModel> ProcessParseLootItems(List<object> itemParseObjects)
		{
			List<LootModel> ItemLootModels = new List<LootModel>();
			List<ItemModel> items = ParseUtil.GetItemModels(itemParseObjects);
			if (items.Count > 0)
			{
				foreach (ItemModel item in items)
				{
					// Each parsed item is wrapped with a new flag taken before it joins the user's
					// items.
					ItemLootModel itemModel = new ItemLootModel();
					itemModel.item = item;
					itemModel.wasNew = ItemHelper.instance.IsItemNew(item);
					ItemLootModels.Add(itemModel);

					UserManager.instance.items.Add(item);
				}
			}

			return ItemLootModels;
		}

		public List<LootModel> ConsolidateLootModels(IList<LootModel> loots)
		{
			List<LootModel> processedLoots = new List<LootModel>();
			// Resource loots of the same type merge into the first such entry by raising its
			// amount, which changes that input object; other loots pass through unchanged. For
			// example, Gold 10, an item and Gold 5 give Gold 15 and the item.
			foreach (LootModel loot in loots)
			{
				bool consolidated = false;
				if (loot is ResourceLootModel)
				{
					foreach (LootModel existingLoot in processedLoots)
					{
						if (existingLoot is ResourceLootModel)
						{
							ResourceLootModel newResourceLoot = loot as ResourceLootModel;
							ResourceLootModel existingResourceLoot = existingLoot as ResourceLootModel;
							if (newResourceLoot.resourceType == existingResourceLoot.resourceType)
							{
								existingResourceLoot.amount += newResourceLoot.amount;
								consolidated = true;
							}
						}
					}
				}
				if (!consolidated)
				{
					processedLoots.Add(loot);
				}
			}
			return processedLoots;
		}
	}
}
