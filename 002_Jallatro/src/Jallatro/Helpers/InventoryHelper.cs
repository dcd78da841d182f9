/*
 * Tracks how many unit and equipment items the player may hold, and sells more room. Capacity is
 * the configured default plus the slots of every upgrade level bought, and the bought level lives
 * in a per-type user metadata counter. UpgradeInventory shows a confirm dialog, then runs a
 * purchase, and raises the counter and queues a transaction only when the purchase succeeds. Only
 * UnitItemModel and EquipmentItemModel are recognized; any other type gets level 0, capacity 0, no
 * upgrades and empty text keys.
 */
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Utils;
using Jallatro.Data.Config;
using System.Collections.Generic;
using Jallatro.Data.Transactions;
using System;

namespace Jallatro.Helpers
{
	public class InventoryHelper
	{
		private InventoryConfig m_inventoryConfig;

		private static readonly InventoryHelper m_instance = new InventoryHelper();
		public static InventoryHelper instance
		{
			get
			{
				return m_instance;
			}
		}
		/// <summary>
		/// Loads the inventory config on first access and caches it; a null result is not cached,
		/// so the lookup repeats on the next access.
		/// </summary>
		private InventoryConfig inventoryConfig
		{
			get
			{
				if (m_inventoryConfig == null)
				{
					m_inventoryConfig = GameConfigManager.instance.GetGameConfig<InventoryConfig>("config", "inventory");
				}
				return m_inventoryConfig;
			}
		}

		/// <summary>
		/// Nothing changes until the player accepts and the purchase succeeds, so cancelling or a
		/// failed purchase leaves the level as it was.
		/// </summary>
		public void UpgradeInventory(Type type)
		{
			SlotUpgradeConfig upgrade = GetNextUpgrade(type);
			// Null once the stored level reaches the number of configured upgrades, so only the
			// maxed alert is shown.
			if (upgrade == null)
			{
				// max was reached
				string maxedText = GetMaxedMessageOfType(type);
				DialogHelper.DisplayAlert(maxedText);
				return;
			}

			Dictionary<string, int> costs = upgrade.resourceCosts;
			Dictionary<string, string> replacements = new Dictionary<string, string>();

			string amount = string.Empty;
			// Fills {{amount}}: costs of gold 100 and gems 5 give "100 gold 5 gems ", in
			// dictionary order with a trailing space.
			foreach (KeyValuePair<string, int> pair in costs)
			{
				amount = amount + pair.Value + " " + pair.Key + " ";
			}
			replacements["amount"] = amount;
			replacements["slots"] = upgrade.slots.ToString();

			// One base key yields both lookups, e.g. AlertTitle_UnitInventoryUpgrade and
			// AlertMessage_UnitInventoryUpgrade; only the message gets the replacements.
			string upgradeKey = GetUpgradeMessageOfType(type);
			string title = LocalizationHelper.Instance.GetPrefixedText(upgradeKey, "AlertTitle_");
			string message = LocalizationHelper.Instance.GetPrefixedText(upgradeKey, "AlertMessage_", replacements);

			DialogHelper.DisplayConfirm(title, message, new UnityEngine.Events.UnityAction(delegate ()
			{
				AnalyticsHelper.TrackEconomyEventStart("Upgrade Inventory", "Upgrade Inventory Flow", "+" + upgrade.slots + " " + GetEconomyTrackingOfType(type) + " slots", null, string.Empty);
				// Runs only after a successful purchase of costs; the level is raised before the
				// transaction is queued.
				PurchaseHelper.Purchase(costs, new UnityEngine.Events.UnityAction(delegate ()
				{
					// apply the upgrade
					UpgradeInventoryLevelOfType(type);

					// add the transaction
					Dictionary<string, object> metadata = new Dictionary<string, object>();
					metadata["type"] = type.Name;
					Transaction transaction = new Transaction("UpgradeInventory", metadata, null);
					transaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
					TransactionManager.instance.AddTransaction(transaction);
				}), null);
			}), null, null, null, "Accept", "Cancel");
		}

		/// <summary>
		/// The current level indexes the upgrade list: level 0 offers configs[0], and with three
		/// configs level 3 gives null.
		/// </summary>
		private SlotUpgradeConfig GetNextUpgrade(Type type)
		{
			SlotUpgradeConfig upgrade = null;
			int level = GetInventoryLevelOfType(type);
			List<SlotUpgradeConfig> upgradeConfigs = GetSlotUpgradeConfigsOfType(type);
			if (upgradeConfigs != null && level < upgradeConfigs.Count)
			{
				upgrade = upgradeConfigs[level];
			}
			return upgrade;
		}

		/// <summary>
		/// With a capacity of 35, owning 35 or more items returns true.
		/// </summary>
		public bool IsInventoryLimitReached(Type type)
		{
			int owned = GetItemOwnedOfType(type);
			int max = GetItemMaxOfType(type);

			return owned >= max;
		}

		public int GetItemOwnedOfType(Type type)
		{
			int owned = 0;
			List<ItemModel> items = ItemUtil.FilterItemsOfType(UserManager.instance.items, type);
			if (items != null)
			{
				owned = items.Count;
			}

			return owned;
		}

		/// <summary>
		/// With default 20, level 2 and upgrade slots 5, 10 and 15, the result is 20 + 5 + 10 = 35;
		/// levels past the end of the list add nothing.
		/// </summary>
		public int GetItemMaxOfType(Type type)
		{
			int max = GetInventoryDefaultOfType(type);
			int currentLevel = GetInventoryLevelOfType(type);
			List<SlotUpgradeConfig> upgradeConfigs = GetSlotUpgradeConfigsOfType(type);
			if (upgradeConfigs != null)
			{
				for (int i = 0; i < currentLevel; i++)
				{
					if (i < upgradeConfigs.Count)
					{
						max += upgradeConfigs[i].slots;
					}
				}
			}

			return max;
		}

		/// <summary>
		/// These counter names must match the ones raised in UpgradeInventoryLevelOfType, or bought
		/// levels would not count toward capacity.
		/// </summary>
		private int GetInventoryLevelOfType(Type type)
		{
			int level = 0;
			if (type == typeof(UnitItemModel))
			{
				level = UserHelper.instance.GetMetadataCounter("InventoryLevelUnits");
			}
			else if (type == typeof(EquipmentItemModel))
			{
				level = UserHelper.instance.GetMetadataCounter("InventoryLevelEquipment");
			}
			return level;
		}

		private bool UpgradeInventoryLevelOfType(Type type)
		{
			bool upgraded = false;
			if (type == typeof(UnitItemModel))
			{
				upgraded = UserHelper.instance.IncrementMetadataCounter("InventoryLevelUnits", 1, false);
			}
			else if (type == typeof(EquipmentItemModel))
			{
				upgraded = UserHelper.instance.IncrementMetadataCounter("InventoryLevelEquipment", 1, false);
			}
			return upgraded;
		}

		private int GetInventoryDefaultOfType(Type type)
		{
			int defaultVal = 0;
			if (type == typeof(UnitItemModel))
			{
				defaultVal = inventoryConfig.defaultMaxUnits;
			}
			else if (type == typeof(EquipmentItemModel))
			{
				defaultVal = inventoryConfig.defaultMaxEquipment;
			}
			return defaultVal;
		}

		private List<SlotUpgradeConfig> GetSlotUpgradeConfigsOfType(Type type)
		{
			List<SlotUpgradeConfig> upgrades = null;
			if (type == typeof(UnitItemModel))
			{
				upgrades = inventoryConfig.slotUpgradeUnits;
			}
			else if (type == typeof(EquipmentItemModel))
			{
				upgrades = inventoryConfig.slotUpgradeEquipment;
			}
			return upgrades;
		}

		/// <summary>
		/// These key lookups return an empty string for any type but the two recognized ones.
		/// </summary>
		private string GetMaxedMessageOfType(Type type)
		{
			string key = string.Empty;
			if (type == typeof(UnitItemModel))
			{
				key = "UnitInventoryMaxed";
			}
			else if (type == typeof(EquipmentItemModel))
			{
				key = "EquipmentInventoryMaxed";
			}
			return key;
		}

		private string GetUpgradeMessageOfType(Type type)
		{
			string key = string.Empty;
			if (type == typeof(UnitItemModel))
			{
				key = "UnitInventoryUpgrade";
			}
			else if (type == typeof(EquipmentItemModel))
			{
				key = "EquipmentInventoryUpgrade";
			}
			return key;
		}

		private string GetEconomyTrackingOfType(Type type)
		{
			string key = string.Empty;
			if (type == typeof(UnitItemModel))
			{
				key = "Unit";
			}
			else if (type == typeof(EquipmentItemModel))
			{
				key = "Equipment";
			}
			return key;
		}
	}
}
