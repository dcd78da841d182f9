/*
 * Reads squad-slot unlock levels, the per-level ability bonus and ability level-up costs from the
 * "unit_items" game config, and combines them with a unit model's stored ability levels and its
 * own level. Most helpers fetch the config on every call and fall back to a fixed value (0, 1,
 * None or Int32.MinValue) when it is missing or the model is null. Ability levels are read through
 * GetAbilityLevel, so a missing entry or a stored value below 1 counts as level 1 everywhere. The
 * level-up checks tie these together: an ability may rise while its level is below the unit's own
 * level.
 */
using System;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using UnityEngine;

namespace Jallatro.Utils
{
	public class UnitItemUtil
	{
		public static UnitItemsConfig GetConfig()
		{
			var gameConfigManager = GameConfigManager.instance;
			return gameConfigManager.GetGameConfig<UnitItemsConfig>("config", "unit_items");
		}
		
		/// <summary>
		/// Runs the same config lookup the other helpers use and discards the result.
		/// </summary>
		public static void WarmUp()
		{
			GetConfig();
		}
		
		/// <summary>
		/// Counts only the leading run of configured levels the player has reached, stopping at the
		/// first one above it. With levels [1, 5, 10] and player level 7, the count is 2; with [1,
		/// 10, 5] it is 1.
		/// </summary>
		public static int GetSquadPositionsUnlocked()
		{
			var level = UserHelper.instance.GetLevel();
			var unlockedPositions = 0;

			var unitItemsConfig = GetConfig();
			if(unitItemsConfig != null)
			{
				var squadPositionRequiredUserLevels = unitItemsConfig.squadPositionRequiredUserLevels;
				foreach(var requiredLevel in squadPositionRequiredUserLevels)
				{
					if(requiredLevel <= level)
					{
						unlockedPositions++;
					}
					else
					{
						break;
					}
				}
			}
			return unlockedPositions;
		}

		/// <summary>
		/// Positions are zero-based: negative positions clamp to 0, and positions past the
		/// configured list take its last entry. With [1, 5, 10], position 4 returns 10. Without
		/// config the result is 0.
		/// </summary>
		public static int GetSquadPositionRequiredUserLevel(int squadPosition)
		{
			var requiredUserLevel = 0;

			var unitItemsConfig = GetConfig();
			if(unitItemsConfig != null)
			{
				var squadPositionRequiredUserLevels = unitItemsConfig.squadPositionRequiredUserLevels;
				var cappedSquadPosition = Math.Max(squadPosition, 0);
				if(cappedSquadPosition < squadPositionRequiredUserLevels.Length)
				{
					requiredUserLevel = squadPositionRequiredUserLevels[cappedSquadPosition];
				}
				else
				{
					// If the squadPosition is greater or equal to the number of configured squad positions, return the highest configured squad position.
					requiredUserLevel = squadPositionRequiredUserLevels[squadPositionRequiredUserLevels.Length - 1];
				}
			}
			return requiredUserLevel;
		}
		
		public static int GetAbsoluteMaxAbilityLevel()
		{
			return UserHelper.instance.GetMaxLevel();
		}
		
		public static float GetPerLevelAbilityBonus()
		{
			var multiplier = 0.0f;
			
			var unitItemsConfig = GetConfig();
			if(unitItemsConfig != null)
			{
				multiplier = unitItemsConfig.perLevelAbilityBonus;
			}
			return multiplier;
		}

		/// <summary>
		/// The level is raised to at least 1 before scaling. With a per-level bonus of 0.1, level 3
		/// gives 0.3, and level 0 gives 0.1.
		/// </summary>
		public static float GetAbilityBonus(int abilityLevel)
		{
			return Math.Max(abilityLevel, 1) * GetPerLevelAbilityBonus();
		}
		
		public static float GetAbilityBonus(UnitItemModel model, int abilityNumber)
		{
			return GetAbilityBonus(GetAbilityLevel(model, abilityNumber));
		}
		
		public static float GetAbilityBonusMultiplier(int abilityLevel)
		{
			return 1.0f + GetAbilityBonus(abilityLevel);
		}
			
		/// <summary>
		/// Scales a percentage by the ability multiplier and turns it into a fraction. With base 20
		/// and a multiplier of 1.3, the result is 20 × 1.3 / 100 = 0.26, and the multiplier form
		/// below is 1.26.
		/// </summary>
		public static float GetPassiveStatAbilityBonus(int abilityLevel, float baseBonusPercentage)
		{
			float abilityBonusMultiplier = GetAbilityBonusMultiplier(abilityLevel);
			return (baseBonusPercentage * abilityBonusMultiplier) / 100;
		}

		public static float GetPassiveStatAbilityBonusMultiplier(int abilityLevel, float baseBonusPercentage)
		{
			return 1.0f + GetPassiveStatAbilityBonus(abilityLevel, baseBonusPercentage);
		}

		public static int GetAbilityLevel(UnitItemModel model, int abilityNumber)
		{
			// Default to 1
			int level = 1;
			if(model != null)
			{
				if(model.abilityLevels != null)
				{
					if(model.abilityLevels.ContainsKey(abilityNumber))
					{
						level = Math.Max(model.abilityLevels[abilityNumber], 1);
					}
				}
			}
			else
			{
				Debug.LogWarning("Model is not set.");
			}
			return level;
		}
		
		/// <summary>
		/// Keeps the highest level seen for each ability number across all models, skipping null
		/// models and models without levels. With {1:2, 2:1} and {1:1, 2:4}, the result is {1:2,
		/// 2:4}. Returns null, not an empty dictionary, when no model contributes levels.
		/// </summary>
		public static Dictionary<int, int> GetMergedAbilityLevels(List<UnitItemModel> models)
		{
			Dictionary<int, int> mergedLevels = null;
			if(models != null && models.Count > 0)
			{
				for(int i = 0; i < models.Count; i++)
				{
					var model = models[i];
					if(model == null)
					{
						continue;
					}
					
					var levels = model.abilityLevels;
					if(levels == null)
					{
						continue;
					}
					
					if(mergedLevels == null)
					{
						mergedLevels = new Dictionary<int, int>();
					}
					
					foreach(var entry in levels)
					{
						if(!mergedLevels.ContainsKey(entry.Key))
						{
							mergedLevels.Add(entry.Key, entry.Value);
						}
						else if(mergedLevels.ContainsKey(entry.Key) && entry.Value > mergedLevels[entry.Key])
						{
							mergedLevels[entry.Key] = entry.Value;
						}
					}
				}
			}
			return mergedLevels;
		}
		
		/// <summary>
		/// Creates the level dictionary on first use and stores the level unclamped;
		/// GetAbilityLevel raises values below 1 when they are read back.
		/// </summary>
		public static void SetAbilityLevel(UnitItemModel model, int abilityNumber, int level)
		{
			if(model != null)
			{
				if(model.abilityLevels == null)
				{
					model.abilityLevels = new Dictionary<int, int>();
				}
				model.abilityLevels[abilityNumber] = level;
			}
			else
			{
				Debug.LogWarning("Model is not set.");
			}
		}
		
		/// <summary>
		/// The cap is the unit's own level for every ability number.
		/// </summary>
		public static int GetMaxAbilityLevel(UnitItemModel model, int abilityNumber)
		{
			// Default to 0
			int levelMax = 0;
			if(model != null)
			{
				levelMax = model.level;
			}
			else
			{
				Debug.LogWarning("Model is not set.");
			}
			return levelMax;
		}
		
		public static bool IsAbilityEligibleForLevelUp(UnitItemModel model, int abilityNumber)
		{
			var isEligible = false;
			if(model != null)
			{
				if(GetAbilityLevel(model, abilityNumber) < GetMaxAbilityLevel(model, abilityNumber))
				{
					isEligible = true;
				}
			}
			else
			{
				Debug.LogWarning("Model is not set.");
			}
			return isEligible;
		}
		
		/// <summary>
		/// Ability numbers are treated as 1-based, so it checks 1 through the count of unlocked
		/// abilities.
		/// </summary>
		public static bool HasAnyAbilityEligibleForLevelUp(UnitItemModel model)
		{
			if(model == null)
			{
				Debug.LogWarning("HasAnyAbilityEligibleForLevelUp: Model is not set.");
				return false;
			}

			var abilities = GetUnlockedAbilities(model);
			if(abilities == null)
			{
				Debug.LogWarning("HasAnyAbilityEligibleForLevelUp: unable to get available abilities for " + model.name);
				return false;
			}
			
			for(int i = 1; i <= abilities.Length; i++)
			{
				if(IsAbilityEligibleForLevelUp(model, i))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The cost list is indexed directly by the current ability level, and the last entry is
		/// reused past its end. With costs [0, 100, 200], level 1 costs 100 and level 5 costs 200.
		/// Returns Int32.MinValue when config is missing.
		/// </summary>
		public static int GetAbilityLevelUpCost(UnitItemModel model, int abilityNumber)
		{
			var cost = Int32.MinValue;

			var unitItemsConfig = GetConfig();
			if(unitItemsConfig != null)
			{
				var currentLevel = GetAbilityLevel(model, abilityNumber);
				var nextLevel = currentLevel;
			 
				var abilityLevelUpCosts = unitItemsConfig.abilityLevelUpCosts;
				if(abilityLevelUpCosts.Length > nextLevel)
				{
					cost = abilityLevelUpCosts[nextLevel];
				}
				else
				{
					// If the next ability level is greater or equal to the number of configured ability level up costs, return the highest configured ability level up cost.
					cost = abilityLevelUpCosts[abilityLevelUpCosts.Length - 1];
				}
			}
			return cost;
		}
		
		/// <summary>
		/// Uses the first resource path whose prefab carries an AbilitySet, and returns null when
		/// none does.
		/// </summary>
		public static AbilitySet.Ability[] GetUnlockedAbilities(UnitItemModel model)
		{
			AbilitySet.Ability[] unlockedAbilities = null;
			if(model != null)
			{
				List<string> resourcePaths = ItemUtil.GetResourcePaths(model);
				foreach(string resourcePath in resourcePaths)
				{
					GameObject prefab = UltraAssetManager.Load(resourcePath) as GameObject;
					if(prefab != null)
					{
						AbilitySet abilitySet = prefab.GetComponent<AbilitySet>();
						if(abilitySet != null)
						{
							unlockedAbilities = abilitySet.GetUnlockedAbilities(model);
							break;
						}
					}
				}
			}
			return unlockedAbilities;
		}
		
		public static WeaponType GetWeaponType(string unitName)
		{
			// Default to none
			WeaponType weaponType = WeaponType.None;

			ItemConfig itemConfig = ItemUtil.GetItemConfig(unitName);
			if(itemConfig != null)
			{
				weaponType = itemConfig.WeaponType;
			}
			return weaponType;
		}
		
		public static WeaponType GetWeaponType(UnitItemModel model)
		{
			// Default to none
			WeaponType weaponType = WeaponType.None;

			if(model != null)
			{
				return GetWeaponType(model.name);
			}
			return weaponType;
		}
	}
}
