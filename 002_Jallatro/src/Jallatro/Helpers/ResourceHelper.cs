using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Data;
using Jallatro.Utils;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Serialization;

namespace Jallatro.Helpers
{

	public class ResourceHelper
	{

		#region Singleton

		private static readonly ResourceHelper m_instance = new ResourceHelper();

		public static ResourceHelper instance {
			get {
				return m_instance;
			}
		}

		#endregion

		// Resources stored in buildings array
		private List<string> m_resourceTypesStoredInBuildings;
		public List<string> resourceTypesStoredInBuildings {
			get {

				// If list not yet initialized
				if (m_resourceTypesStoredInBuildings == null) {

					// Create new list of storable resource types
					m_resourceTypesStoredInBuildings = new List<string>();

					// Get resource types
					Dictionary<string, ResourceTypeConfig> resourceTypes = GetResourceTypeConfigs();
					if (resourceTypes != null)
					{
						// For each resource type
						foreach (KeyValuePair<string, ResourceTypeConfig> kvp in resourceTypes)
						{
							// If it can be stored
							if (kvp.Value.isStoredInBuildings)
							{
								m_resourceTypesStoredInBuildings.Add(kvp.Key);
							}
						}
					}
				}

				return m_resourceTypesStoredInBuildings;
			}
		}

		// The comparison list of resource types
		private List<string> m_comparisonList = new List<string>() { "Gold", "Wood", "Stone", "Essence", "Shards", "Premium" };

		// Compares two resource types using comparison rules
		public int Compare(string resourceType1, string resourceType2)
		{
			int index1 = m_comparisonList.IndexOf(resourceType1);
			int index2 = m_comparisonList.IndexOf(resourceType2);
			return index1.CompareTo(index2);
		}

		#region Max Amounts

		// Max amounts dictionary
		private Dictionary<string, int> m_maxAmounts = new Dictionary<string, int>();

		// Refreshes max amounts
		public void RefreshMaxAmounts()
		{
			// Clear dictionary
			m_maxAmounts.Clear();

			// If user manager is initialized
			if (MonoBehaviourSingleton<UserManager>.instance.initialized)
			{
				// Get all building items
				List<BuildingItemModel> buildingItems = ItemUtil.FilterItemsOfType<BuildingItemModel>(MonoBehaviourSingleton<UserManager>.instance.items);
				if (buildingItems != null)
				{
					// For each building item
					foreach (BuildingItemModel itemModel in buildingItems)
					{
						// Get the component, and its maximum amounts
						Dictionary<string, object> component = ItemUtil.GetComponentConfig(itemModel.name, "StorageObjectBehaviour");
						object maxAmountsObject;
						if (component != null && component.TryGetValue("MaxAmounts", out maxAmountsObject) && maxAmountsObject != null)
						{
							// Convert quantities to a dictionary
							DictionaryTypeConverter<string, int> dictionaryConverter = new DictionaryTypeConverter<string, int>();
							Dictionary<string, int> maxAmounts = dictionaryConverter.ConvertFrom(maxAmountsObject) as Dictionary<string, int>;
							if (maxAmounts != null)
							{
								// For each key in maxAmounts
								foreach (string key in maxAmounts.Keys)
								{
									// Make sure it can be stored in buildings
									if (IsResourceTypeStoredInBuildings(key))
									{
										// Get max amount
										int maxAmount = maxAmounts[key];

										// Add it to the total
										int currentMaxAmount = 0;
										m_maxAmounts.TryGetValue(key, out currentMaxAmount);
										m_maxAmounts[key] = currentMaxAmount + maxAmount;
									}
								}
							}
						}
					}

					// Get max amounts as a list so we can edit the dictionary while setting it
					List<string> keys = new List<string>(m_maxAmounts.Keys);

					// For each key
					foreach (string key in keys)
					{
						// Get its max amount
						int maxAmount = m_maxAmounts[key];

						// Apply active bonus
						string bonusType = "ResourceStorageLimit" + key;
						int bonuxedMaxAmount = (int)BonusHelper.instance.ApplyActiveBonus(bonusType, maxAmount);

						// Set it
						m_maxAmounts[key] = bonuxedMaxAmount;
					}
				}

				// Set max amounts for any un-storable resources to their own max amount
				Dictionary<string, ResourceTypeConfig> resourceTypes = GetResourceTypeConfigs();
				if (resourceTypes != null)
				{
					foreach (KeyValuePair<string, ResourceTypeConfig> kvp in resourceTypes)
					{
						if (!kvp.Value.isStoredInBuildings)
						{
							m_maxAmounts[kvp.Key] = kvp.Value.maxAmount;
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("UserManager has not been initialized yet.");
			}
		}

		// Gets the capped maximum amount for a resource
		public int GetMaxAmount(string resourceType)
		{
			int maxAmount = 0;

			// If energy, ask EnergyHelper for it
			if (EnergyHelper.instance.IsEnergyType(resourceType))
			{
				maxAmount = EnergyHelper.instance.GetMaxAmount(resourceType);
			}
			else
			{
				maxAmount = m_maxAmounts.ContainsKey(resourceType) ? m_maxAmounts[resourceType] : 0;
			}
			return maxAmount;
		}

		// Gets the space available for a resource
		public int GetSpaceAvailable(string resourceType)
		{
			int spaceAvailable = 0;

			// If has a max amount
			int maxAmount = GetMaxAmount(resourceType);
			if (maxAmount > 0)
			{
				int amount = GetAmount(resourceType);
				spaceAvailable = Mathf.Max(maxAmount - amount, 0);
			}

			return spaceAvailable;
		}

		// Indicates if has enough space for a resource amount
		public bool HasSpaceAvailable(string resourceType, int amount)
		{
			return GetSpaceAvailable(resourceType) >= amount;
		}

		// Gets if there's enough total space for a Dictionary of resource amounts
		public bool HasSpaceAvailable(Dictionary<string, int> amounts)
		{
			bool hasSpaceAvailable = true;
			if (amounts != null)
			{
				foreach (KeyValuePair<string, int> kvp in amounts)
				{
					if (!HasSpaceAvailable(kvp.Key, kvp.Value))
					{
						hasSpaceAvailable = false;
						break;
					}
				}
			}

			return hasSpaceAvailable;
		}

		#endregion

		#region Resources

		// Gets a resource amount
		public int GetAmount(string resourceType)
		{
			int amount = 0;

			// If energy, ask EnergyHelper for it
			if (EnergyHelper.instance.IsEnergyType(resourceType))
			{
				amount = EnergyHelper.instance.GetAmount(resourceType);
			}

			// Otherwise, ask model
			else
			{
				// If user manager not initialized, we can't return anything
				if (MonoBehaviourSingleton<UserManager>.instance.initialized)
				{
					amount = MonoBehaviourSingleton<UserManager>.instance.metadata.GetResourceAmount(resourceType);
				}
			}

			return amount;
		}

		// Sets a resource amount
		public void SetAmount(string resourceType, int amount, bool refreshHUD = true)
		{
			// Don't set energy
			if (EnergyHelper.instance.IsEnergyType(resourceType))
			{
				Debug.LogError("Do not set energy directly. Add or subtract it instead.");
			}

			// Otherwise, set it
			else
			{
				// If user manager not initialized, we can't set anything
				if (MonoBehaviourSingleton<UserManager>.instance.initialized)
				{
					MonoBehaviourSingleton<UserManager>.instance.metadata.SetResourceAmount(resourceType, amount);

					if (refreshHUD)
					{
						// Refresh hud if needed
						HUDManager.instance.RefreshResource(resourceType, true);

						// Refresh upgrade widgets as needed
						UpgradeHelper.instance.StartRefreshUpgradeWidgetsCoroutine();
					}
				}
			}
		}

		// Adds to a resource amount and returns the real amount that was added
		public int AddAmount(string resourceType, int amount, bool enforceMaxAmount = false, bool refreshHUD = true)
		{
			int amountAdded = 0;

			// If energy, ask EnergyHelper for it
			if (EnergyHelper.instance.IsEnergyType(resourceType))
			{
				amountAdded = EnergyHelper.instance.AddAmount(resourceType, amount);
			}
			else
			{
				// If needed, cap to available space
				int realAmount = enforceMaxAmount ? System.Math.Min(amount, instance.GetSpaceAvailable(resourceType)) : amount;

				// If any space is available, add it
				if (realAmount > 0)
				{
					SetAmount(resourceType, GetAmount(resourceType) + realAmount, refreshHUD);
					amountAdded = realAmount;
				}
			}

			return amountAdded;
		}

		// Adds to a Dictionary of resource amounts and returns the real amounts that were added
		public Dictionary<string, int> AddAmounts(IDictionary<string, int> amounts, bool enforceMaxAmounts = false, bool refreshHUD = true)
		{
			Dictionary<string, int> amountsAdded = new Dictionary<string, int>();
			foreach (string resourceType in amounts.Keys)
			{
				int amountAdded = AddAmount(resourceType, amounts[resourceType], enforceMaxAmounts, false);
				if (amountAdded > 0)
				{
					amountsAdded.Add(resourceType, amountAdded);
				}
			}

			// Refresh HUD as needed
			if (refreshHUD)
			{
				HUDManager.instance.RefreshResources(true);
				UpgradeHelper.instance.StartRefreshUpgradeWidgetsCoroutine();
			}

			return amountsAdded;
		}

		// Subtracts from a resource amount
		public void SubtractAmount(string resourceType, int amount, bool refreshHUD = true)
		{
			// If energy, ask EnergyHelper for it
			if (EnergyHelper.instance.IsEnergyType(resourceType))
			{
				EnergyHelper.instance.SubtractAmount(resourceType, amount);
			}
			else
			{
				SetAmount(resourceType, GetAmount(resourceType) - amount, refreshHUD);
			}
		}

		// Subtracts from a Dictionary of resource amounts
		public void SubtractAmounts(IDictionary<string, int> amounts, bool refreshHUD = true)
		{
			foreach (string resourceType in amounts.Keys)
			{
				SubtractAmount(resourceType, amounts[resourceType], false);
			}

			// Refresh HUD as needed
			if (refreshHUD)
			{
				HUDManager.instance.RefreshResources(true);
				UpgradeHelper.instance.StartRefreshUpgradeWidgetsCoroutine();
			}
		}

		// Indicates if the user has enough of a resource
		public bool HasAmount(string resourceType, int amount)
		{
			return GetAmount(resourceType) >= amount;
		}

		// Indicates if the user has enough of a Dictionary of resource amounts
		public bool HasAmounts(IDictionary<string, int> amounts)
		{
			// Start out with enough
			bool hasAmounts = true;

			// If amounts were set
			if (amounts != null && amounts.Count > 0)
			{
				foreach (string resourceType in amounts.Keys)
				{
					if (!HasAmount(resourceType, amounts[resourceType]))
					{
						hasAmounts = false;
						break;
					}
				}
			}

			// Amounts not set
			else
			{
				Debug.LogError("Amounts not set.");
			}

			return hasAmounts;
		}

		// Gets the amounts the user is missing from a Dictionary of resource amounts
		public Dictionary<string, int> GetMissingAmounts(IDictionary<string, int> amounts)
		{
			Dictionary<string, int> missingAmounts = new Dictionary<string, int>();

			// If amounts were set
			if (amounts != null && amounts.Count > 0)
			{
				foreach (string resourceType in amounts.Keys)
				{
					int maxAmount = GetAmount(resourceType);
					int amount = amounts[resourceType];
					int amountMissing = amount > maxAmount ? amount - maxAmount : 0;

					if (amountMissing > 0)
					{
						missingAmounts.Add(resourceType, amountMissing);
					}
				}
			}

			// Amounts not set
			else
			{
				Debug.LogError("Amounts not set.");
			}

			return missingAmounts;
		}

		#endregion

		#region Resource Types

		// Gets all of the resource type configs
		public Dictionary<string, ResourceTypeConfig> GetResourceTypeConfigs()
		{
			return GameConfigManager.instance.GetGameConfig<Dictionary<string, ResourceTypeConfig>>("config", "resources");
		}

		// Gets a resource type config value
		public ResourceTypeConfig GetResourceTypeConfig(string resourceType)
		{
			ResourceTypeConfig resourceTypeConfig = null;

			Dictionary<string, ResourceTypeConfig> resourceTypes = GetResourceTypeConfigs();
			if (resourceTypes != null)
			{
				resourceTypes.TryGetValue(resourceType, out resourceTypeConfig);
			}

			return resourceTypeConfig;
		}

		// Gets all the resource types
		public List<string> GetResourceTypes()
		{
			List<string> types = null;

			Dictionary<string, ResourceTypeConfig> resourceTypes = GetResourceTypeConfigs();
			if (resourceTypes != null)
			{
				types = new List<string>(resourceTypes.Keys);
			}

			return types;
		}

		// Indicates if a resource type is valid
		public bool IsResourceType(string resourceType)
		{
			// Make sure value exists
			return GetResourceTypeConfig(resourceType) != null;
		}

		// Indicates if a resource type can be stored in buildings
		public bool IsResourceTypeStoredInBuildings(string resourceType)
		{
			return resourceTypesStoredInBuildings.Contains(resourceType);
		}

		#endregion

		#region Harvest

		// Gets the config (as configured) settings for a harvest component.
		public Dictionary<string, object> GetHarvestComponentConfig(string buildingName)
		{
			return ItemUtil.GetComponentConfig(buildingName, "HarvestableObjectBehaviour");
		}

		// Gets the resource type created by a specific building upon harvest.
		public string GetHarvestResourceType(string buildingName)
		{
			string resourceType = null;

			// Get harvest component config
			Dictionary<string, object> harvestComponentConfig = GetHarvestComponentConfig(buildingName);
			if (harvestComponentConfig != null)
			{
				resourceType = harvestComponentConfig["Type"] as string;
			}

			return resourceType;
		}

		// Gets the amount of a specific resource a building creates per hour.
		public int GetHarvestAmountPerHour(string buildingName)
		{
			int amountPerHour = 0;

			// Get harvest component config
			Dictionary<string, object> harvestComponentConfig = GetHarvestComponentConfig(buildingName);
			if (harvestComponentConfig != null)
			{
				int configAmountPerHour = Convert.ToInt32(harvestComponentConfig["AmountPerHour"]);

				// Apply harvest amount per hour
				string itemNameWithoutLevel = BuildingItemUtil.StripItemLevel(buildingName);
				string bonusType = "HarvestAmountPerHour" + itemNameWithoutLevel;
				int bonusedAmountPerHour = (int)BonusHelper.instance.ApplyActiveBonus(bonusType, configAmountPerHour);
				amountPerHour = bonusedAmountPerHour;
			}

			return amountPerHour;
		}

		// Gets the maximum amount of a specific resource a building can have.
		public int GetHarvestMaxAmount(string buildingName)
		{
			int maxAmount = 0;

			// Get harvest component config
			Dictionary<string, object> harvestComponentConfig = GetHarvestComponentConfig(buildingName);
			if (harvestComponentConfig != null)
			{
				maxAmount = Convert.ToInt32(harvestComponentConfig["MaxAmount"]);
			}

			return maxAmount;
		}

		// Gets the total harvest amount per hour for all building types.
		public int GetTotalHarvestAmountPerHour(string resourceType)
		{
			int totalAmountPerHour = 0;

			// Loop through user's items
			ItemModelList items = ItemHelper.instance.GetItems();
			if (items != null)
			{
				foreach (ItemModel itemModel in items)
				{
					// Get building item
					BuildingItemModel buildingItemModel = itemModel as BuildingItemModel;
					if (buildingItemModel != null)
					{
						string harvestResourceType = GetHarvestResourceType(buildingItemModel.name);
						if (harvestResourceType == resourceType)
						{
							totalAmountPerHour += GetHarvestAmountPerHour(buildingItemModel.name);
						}
					}
				}
			}

			return totalAmountPerHour;
		}

		#endregion

	}
}
