using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Jallatro.Serialization;
using Jallatro.Utils;
using Jallatro.Data.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Jallatro.Helpers
{

	public class RewardHelper
	{

		#region Singleton

		private static readonly RewardHelper m_instance = new RewardHelper();

		public static RewardHelper instance {
			get {
				return m_instance;
			}
		}

		#endregion

		#region Gets

		// Gets all resources that were rewarded
		public Dictionary<string, int> GetResourcesReward(IDictionary<string, object> rewards)
		{
			Dictionary<string, int> resources = null;

			// Get reward value
			object resourcesObject = RewardUtil.GetReward(rewards, "resources");
			if (resourcesObject != null)
			{
				DictionaryTypeConverter<string, int> dictionaryConverter = new DictionaryTypeConverter<string, int>();
				resources = dictionaryConverter.ConvertFrom(resourcesObject) as Dictionary<string, int>;
			}

			return resources;
		}

		// Gets all energy that was rewarded
		public Dictionary<string, int> GetEnergyReward(IDictionary<string, object> rewards)
		{
			Dictionary<string, int> energy = null;

			// Get reward value
			object energyObject = RewardUtil.GetReward(rewards, "energy");
			if (energyObject != null)
			{
				DictionaryTypeConverter<string, int> dictionaryConverter = new DictionaryTypeConverter<string, int>();
				energy = dictionaryConverter.ConvertFrom(energyObject) as Dictionary<string, int>;
			}

			return energy;
		}

		// Gets all energy refills that was rewarded
		public Dictionary<string, int> GetEnergyRefillsReward(IDictionary<string, object> rewards)
		{
			Dictionary<string, int> energyRefills = null;

			// Get reward value
			object energyRefillsObject = RewardUtil.GetReward(rewards, "energyRefills");
			if (energyRefillsObject != null)
			{
				DictionaryTypeConverter<string, int> dictionaryConverter = new DictionaryTypeConverter<string, int>();
				energyRefills = dictionaryConverter.ConvertFrom(energyRefillsObject) as Dictionary<string, int>;
			}

			return energyRefills;
		}

		// Gets all user xp that was rewarded
		public int GetPlayerXPReward(IDictionary<string, object> rewards, bool applyBonus = true)
		{
			int xp = 0;

			// Get reward value
			object xpObject = RewardUtil.GetReward(rewards, "playerXP");
			if (xpObject != null)
			{
				string xpString = xpObject.ToString();
				if (xpString != null)
				{
					int.TryParse(xpString, out xp);
				}

				// Apply bonus if desired
				if (xp > 0 && applyBonus)
				{
					xp = (int)BonusHelper.instance.ApplyActiveBonus("UserXP", xp);
				}
			}

			return xp;
		}

		// Gets all the items that were rewarded
		public List<ExperientialItemModel> GetItemsReward(IDictionary<string, object> rewards)
		{
			List<ExperientialItemModel> items = null;

			// Get reward value
			JArray itemsArray = RewardUtil.GetReward(rewards, "items") as JArray;
			if (itemsArray == null)
			{
				// JSON doesn't exist for this reward... that's ok.
				return items;
			}

			// Convert the JSON array to an array of dictionaries
			object[] itemObjects = JSONUtil.ConvertJArray(itemsArray);
			if (itemObjects == null)
			{
				return items;
			}

			// There's at least one item...
			items = new List<ExperientialItemModel>();

			// For each plain old object item in our array of dictionaries...
			foreach (Dictionary<string, object> itemObject in itemObjects)
			{
				// The item better not be null.  This should never happen framework-side anyway.
				if (itemObject == null)
				{
					_warn("GetItemsReward - reward item is empty.");
					continue;
				}

				// Try to convert it to an item model.
				ItemModel itemModel = ItemUtil.ConvertItem(itemObject, true);
				if (itemModel == null)
				{
					_warn("GetItemsReward - unable to convert reward item to item model.");
					continue;
				}

				// Only permit items that are experiential.
				ExperientialItemModel experientialItemModel = itemModel as ExperientialItemModel;
				if (experientialItemModel == null)
				{
					_warn("GetItemsReward - reward item is not an experiential item.");
					continue;
				}

				// Add the item reward to our collection.
				items.Add(experientialItemModel);
			}

			// Done.  Return the item collection.
			return items;
		}

		// Gets an item pack that was rewarded
		public string GetItemPackReward(IDictionary<string, object> rewards)
		{
			return (string)RewardUtil.GetReward(rewards, "itemPack");
		}

		// Gets the amount of time the user's VIP status should last, if awarded
		public int GetVIPReward(IDictionary<string, object> rewards)
		{
			int vip = 0;

			// Get reward value
			object vipObject = RewardUtil.GetReward(rewards, "vip");
			if (vipObject != null)
			{
				string vipString = vipObject.ToString();
				if (vipString != null)
				{
					int.TryParse(vipString, out vip);
				}
			}

			return vip;
		}

		#endregion

		#region Applies

		// Applies resource amount to user's account from a reward
		public bool ApplyResourcesReward(IDictionary<string, object> rewards, bool isBought, bool enforceMaxAmounts = true)
		{
			Dictionary<string, int> resources = GetResourcesReward(rewards);
			if (resources != null)
			{
				// Add resources and refresh hud
				ResourceHelper.instance.AddAmounts(resources, enforceMaxAmounts, true);

				// Track economy - for analytics purposes only
				AnalyticsHelper.TrackEconomyEventEnd(resources, false);

				// Increment economy achievements
				string economyModifier = isBought ? "Bought" : "Earned";
				MonoBehaviourSingleton<AchievementManager>.instance.IncrementEconomyAchievement(economyModifier, resources);

				return true;
			}
			return false;
		}

		// Applies energy amount to user's account from a reward
		public bool ApplyEnergyReward(IDictionary<string, object> rewards, bool isBought)
		{
			Dictionary<string, int> energy = GetEnergyReward(rewards);
			if (energy != null)
			{
				// Add energy and automatically refresh hud
				EnergyHelper.instance.AddAmounts(energy);

				// Track economy - for analytics purposes only
				AnalyticsHelper.TrackEconomyEventEnd(energy, false);

				// Increment economy achievements
				string economyModifier = isBought ? "Bought" : "Earned";
				MonoBehaviourSingleton<AchievementManager>.instance.IncrementEconomyAchievement(economyModifier, energy);

				return true;
			}
			return false;
		}

		// Refills energy from a reward
		public bool ApplyEnergyRefillsReward(IDictionary<string, object> rewards)
		{
			Dictionary<string, int> energyRefills = GetEnergyRefillsReward(rewards);
			if (energyRefills != null)
			{
				foreach (string key in energyRefills.Keys)
				{
					EnergyHelper.instance.Refill(key);
				}
				return true;
			}
			return false;
		}

		// Applies user xp amount to user's account from a reward
		public bool ApplyPlayerXPReward(IDictionary<string, object> rewards)
		{
			bool applied = false;

			// Get XP
			int xp = GetPlayerXPReward(rewards);
			if (xp > 0)
			{
				// Add XP
				UserHelper.instance.GrantXP(xp);
				applied = true;
			}

			return applied;
		}

		// Applies the amount of time the user's VIP status should last, if awarded
		public bool ApplyVIPReward(IDictionary<string, object> rewards)
		{
			bool applied = false;

			// Get VIP
			int vip = GetVIPReward(rewards);
			if (vip > 0)
			{
				// Apply timestamp
				MonoBehaviourSingleton<UserManager>.instance.metadata.vipTimestamp = TimeHelper.instance.serverTime + vip;

				applied = true;
			}

			return applied;
		}

		#endregion

		#region Has

		// Indicates if the rewards contain an item reward
		public bool HasItemsReward(IDictionary<string, object> rewards)
		{
			List<ExperientialItemModel> items = GetItemsReward(rewards);
			if (items != null && items.Count > 0)
			{
				return true;
			}
			return false;
		}

		// Indicates if the rewards contain an item pack reward
		public bool HasItemPackReward(IDictionary<string, object> rewards)
		{
			string itemPack = GetItemPackReward(rewards);
			if (itemPack != null)
			{
				return true;
			}
			return false;
		}

		#endregion

		// Applies rewards (resources, energy, XP)
		public bool ApplyRewards(IDictionary<string, object> rewards, bool isBought, bool enforceResourceMaxAmounts = true)
		{
			bool applied = false;

			// Don't apply items or item packs here (it's an async call)

			applied = ApplyResourcesReward(rewards, isBought, enforceResourceMaxAmounts) || applied;
			applied = ApplyEnergyReward(rewards, isBought) || applied;
			applied = ApplyEnergyRefillsReward(rewards) || applied;
			applied = ApplyPlayerXPReward(rewards) || applied;
			applied = ApplyVIPReward(rewards) || applied;

			return applied;
		}

		public void PopulateRewardsLayout(LayoutGroup layout, GameObject layoutItemPrefab, IDictionary<string, object> rewards, bool isClaimable = false, bool dontShowItemName = false, bool showItemPackName = false)
		{
			// If layout was found
			if (layout != null)
			{
				// Remove any existing items in layout
				GameObjectUtil.DestroyChildren(layout.gameObject);

				// If each prefab was found
				if (layoutItemPrefab != null)
				{
					// If rewards were set
					if (rewards != null)
					{
						// Determine color
						Color color = isClaimable ? Color.green : Color.white;

						// For each item in inventory
						List<ExperientialItemModel> itemsReward = GetItemsReward(rewards);
						if (itemsReward != null)
						{
							foreach (ExperientialItemModel itemModel in itemsReward)
							{
								// Add new item to layout
								GameObject alert = UIUtil.AddChild(layout.gameObject, layoutItemPrefab);
								IconAndLabelBehaviour iconAndLabel = alert.GetComponent<IconAndLabelBehaviour>();
								if (iconAndLabel != null)
								{
									iconAndLabel.iconSprite = SpriteHelper.instance.GetItemIcon(itemModel.name);
									iconAndLabel.labelText = dontShowItemName ? "x1" : LocalizationHelper.Instance.GetItemName(itemModel.name);
									iconAndLabel.labelColor = color;
								}
							}
						}

						// Just show pack name becuase we don't want to spam certain reward classes with too many rows (such as in daily or achievement cards)
						string itemPackReward = GetItemPackReward(rewards);
						if (itemPackReward != null)
						{
							// Add new item to layout
							GameObject alert = UIUtil.AddChild(layout.gameObject, layoutItemPrefab);
							IconAndLabelBehaviour iconAndLabel = alert.GetComponent<IconAndLabelBehaviour>();
							if (iconAndLabel != null)
							{
								iconAndLabel.iconSprite = SpriteHelper.instance.GetItemIcon(itemPackReward);
								iconAndLabel.labelText = showItemPackName ? LocalizationHelper.Instance.GetItemName(itemPackReward) : "x1";
								iconAndLabel.labelColor = color;
							}
						}

						// For each energy refills in inventory
						Dictionary<string, int> refills = GetEnergyRefillsReward(rewards);
						if (refills != null)
						{
							foreach (string type in refills.Keys)
							{
								// Add new refill label
								GameObject alert = UIUtil.AddChild(layout.gameObject, layoutItemPrefab);
								IconAndLabelBehaviour iconAndLabel = alert.GetComponent<IconAndLabelBehaviour>();
								if (iconAndLabel != null)
								{
									iconAndLabel.iconSprite = SpriteHelper.instance.GetLargeResourceIconSprite(type);
									iconAndLabel.labelText = LocalizationHelper.Instance.GetText("DialogLabel_Refill");
									iconAndLabel.labelColor = color;
								}
							}
						}

						// For each energy in inventory
						Dictionary<string, int> energy = GetEnergyReward(rewards);
						if (energy != null)
						{
							foreach (string type in energy.Keys)
							{
								// Add new energy label
								GameObject alert = UIUtil.AddChild(layout.gameObject, layoutItemPrefab);
								IconAndLabelBehaviour iconAndLabel = alert.GetComponent<IconAndLabelBehaviour>();
								if (iconAndLabel != null)
								{
									iconAndLabel.iconSprite = SpriteHelper.instance.GetLargeResourceIconSprite(type);
									iconAndLabel.labelText = StringUtil.AbbreviateNumber(energy[type]);
									iconAndLabel.labelColor = color;
								}
							}
						}

						// For each resource in inventory
						Dictionary<string, int> resources = GetResourcesReward(rewards);
						if (resources != null)
						{
							foreach (string type in resources.Keys)
							{
								// Add new resource label
								GameObject alert = UIUtil.AddChild(layout.gameObject, layoutItemPrefab);
								IconAndLabelBehaviour iconAndLabel = alert.GetComponent<IconAndLabelBehaviour>();
								if (iconAndLabel != null)
								{
									iconAndLabel.iconSprite = SpriteHelper.instance.GetLargeResourceIconSprite(type);
									iconAndLabel.labelText = StringUtil.AbbreviateNumber(resources[type]);
									iconAndLabel.labelColor = color;
								}
							}
						}

						// Show any xp
						int xp = GetPlayerXPReward(rewards);
						if (xp > 0)
						{
							// Add new item to layout
							GameObject alert = UIUtil.AddChild(layout.gameObject, layoutItemPrefab);
							IconAndLabelBehaviour iconAndLabel = alert.GetComponent<IconAndLabelBehaviour>();
							if (iconAndLabel != null)
							{
								iconAndLabel.iconSprite = SpriteHelper.instance.GetXPIcon();
								iconAndLabel.labelText = "+" + StringUtil.AbbreviateNumber(xp);
								iconAndLabel.labelColor = color;
							}
						}
					}
				}
			}
		}

		private void _warn(string message)
		{
			Debug.LogWarning("RewardHelper WARN: " + message);
		}

	}
}
