/*
 * Tracks one battle from setup to payout: its type, setting flags and result flags, the enemy
 * units and the squad units. Subclasses fill in the type, settings and available resources and
 * loot, then register units one at a time and call RegistrationCompleted. That call splits the
 * resource pool into per-unit percentage shares and gives each loot item to a unit. As enemy units
 * fall, CollectResources and CollectLoot move their share into the collected totals. EndBattle
 * sets the result, clears loot on a loss and grants unit XP, and ApplyCollectedResources then
 * credits the player with what was collected.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using Constants = Jallatro.Constants;

/// <summary>
/// The protected constructor and protected setters mean only subclasses create an instance and set
/// the battle's kind, settings and pools.
/// </summary>
public class BattleManifest
{
	protected BattleManifest()
	{
	}

	public string battleId
	{
		get { return m_battleId; }
	}

	public Dictionary<string, Dictionary<string, int>> defenderResearchLevels { get; protected set; }

	public bool isPVPBattle
	{
		get { return m_battleType == Constants.BattleType.PVP; }
	}

	public bool isCampaignBattle
	{
		get { return m_battleType == Constants.BattleType.Campaign; }
	}

	public bool isGuildBossBattle
	{
		get { return m_battleType == Constants.BattleType.GuildBoss; }
	}

	public bool isSelfAttackBattle
	{
		get { return m_battleType == Constants.BattleType.SelfAttack; }
	}

	public bool isGuildMemberMockBattle
	{
		get { return m_battleType == Constants.BattleType.GuildMemberMockAttack; }
	}

	public bool isOfflineBattle
	{
		get { return m_battleType == Constants.BattleType.Offline; }
	}

	public bool isMock
	{
		get { return (m_battleSettings & Constants.BattleSettings.Mock) == Constants.BattleSettings.Mock; }
	}

	public bool hasNoTimeLimit
	{
		get { return (m_battleSettings & Constants.BattleSettings.NoTimeLimit) == Constants.BattleSettings.NoTimeLimit; }
	}

	public bool isArenaBattle
	{
		get { return (m_battleSettings & Constants.BattleSettings.Arena) == Constants.BattleSettings.Arena; }
	}

	public bool isBrawlBattle
	{
		get { return (m_battleSettings & Constants.BattleSettings.Brawl) == Constants.BattleSettings.Brawl; }
	}

	public bool isVictory
	{
		get { return (m_battleStatus & Constants.BattleStatus.Victory) == Constants.BattleStatus.Victory; }
	}

	public bool hasBattleEnded
	{
		get { return (m_battleStatus & Constants.BattleStatus.BattleEnded) == Constants.BattleStatus.BattleEnded; }
	}

	public bool isBattleTimeUp
	{
		get { return (m_battleStatus & Constants.BattleStatus.BattleTimeUp) == Constants.BattleStatus.BattleTimeUp; }
	}

	public bool isSurrender
	{
		get { return (m_battleStatus & Constants.BattleStatus.Surrender) == Constants.BattleStatus.Surrender; }
	}

	public ItemModelList defenderItems
	{
		get { return m_defenderItems; }
	}

	public List<List<UnitItemModel>> defenderWaves { get; protected set; }

	public Dictionary<string, int> availableResources
	{
		get { return m_availableResources; }
	}

	public Dictionary<string, int> collectedResources
	{
		get { return m_collectedResources; }
	}

	public List<LootModel> collectedLoots
	{
		get { return m_collectedLoots; }
	}

	public List<LootModel> appliedLoots
	{
		get { return m_appliedLoots; }
	}

	public string campaignName
	{
		get { return m_campaignName; }
	}

	public int campaignLevel
	{
		get { return m_campaignLevel; }
	}

	public int campaignStars
	{
		get { return m_campaignStars; }
	}

	public int unitXPGained
	{
		get { return m_unitXPGained; }
	}

	public int unitXPMultiplier
	{
		get { return m_unitXPMultiplier; }
	}

	public UnitItemModel[] clonedSquadUnits
	{
		get { return m_clonedSquadUnits; }
	}

	public string tileSetTheme
	{
		get { return m_tileSetTheme; }
	}

	public int keepBossLevelBuff
	{
		get { return m_keepBossLevelBuff; }
	}

	public float chanceOfHealthPotion
	{
		get { return m_chanceOfHealthPotion; }
	}

	public float chanceOfCritPotion
	{
		get { return m_chanceOfCritPotion; }
	}

	public List<GameObject> registeredSquadMembers
	{
		get { return m_registeredSquadMembers; }
	}

	/// <summary>
	/// Seeds a zero collected amount for every available resource id, so each id shows up in the
	/// collected totals even if nothing is earned. A null pool leaves the collected totals
	/// untouched. Ids seeded by an earlier call are not removed.
	/// </summary>
	protected void SetAvailableResources(Dictionary<string, int> availableResources)
	{
		m_availableResources = availableResources;
		if (m_availableResources != null)
		{
			foreach (var keyValuePair in m_availableResources)
			{
				m_collectedResources[keyValuePair.Key] = 0;
			}
		}
	}

	protected void SetAvailableLoots(List<LootModel> availableLoots)
	{
		m_availableLoots = availableLoots;
	}

	/// <summary>
	/// Overwrites any partial collection with the full available amounts. GetRange gives a new list
	/// holding the same loot objects, so later changes to the collected list leave the available
	/// list alone.
	/// </summary>
	public void CollectAllRewards()
	{
		if (m_availableResources != null)
		{
			foreach (var keyValuePair in m_availableResources)
			{
				m_collectedResources[keyValuePair.Key] = m_availableResources[keyValuePair.Key];
			}
		}
		if (m_availableLoots != null)
		{
			m_collectedLoots = m_availableLoots.GetRange(0, m_availableLoots.Count);
		}
	}

	/// <summary>
	/// Returns Default when the unit was never given loot or has already dropped it. The assignment
	/// is removed on the first call, so a second call for the same unit finds nothing and cannot
	/// collect the loot twice. Loot that is not an item, or is an item model with no item, reports
	/// Common.
	/// </summary>
	public ItemRarity CollectLoot(GameObject unit)
	{
		var rarity = ItemRarity.Default;
		LootModel lootModel = null;
		if (m_lootAssignments != null)
		{
			m_lootAssignments.TryGetValue(unit, out lootModel);
			if (lootModel != null)
			{
				m_collectedLoots.Add(lootModel);
				m_lootAssignments.Remove(unit);
				ObjectiveHelper.instance.IncrementTriggerObjectives("CollectTreasureChest", 1);
			}
		}
		if (lootModel != null)
		{
			var lootItemModel = lootModel as ItemLootModel;
			if (lootItemModel != null && lootItemModel.item != null)
			{
				rarity = ItemUtil.GetItemRarity(lootItemModel.item.name);
			}
			else
			{
				rarity = ItemRarity.Common;
			}
		}
		return rarity;
	}

	/// <summary>
	/// Adds the unit's share of every available resource to a running fractional total and reports
	/// which ids crossed a whole-number boundary. Example: 10 gold and three minions with no
	/// lieutenants gives each minion 0.50/3 ≈ 0.167. The first kill brings the total to 1.67, the
	/// collected amount to 2 (rounded up) and the floor from 0 to 1, so gold is reported. The
	/// second kill brings the total to 3.33, collected to 4 and the floor to 3.
	/// </summary>
	public List<string> CollectResources(GameObject unit)
	{
		var collectedIds = new List<string>();
		if (m_availableResources != null)
		{
			var percentAmountTaken = GetPercentResourcesEarned(unit);
			if (percentAmountTaken > 0)
			{
				foreach (var resourceId in m_availableResources.Keys)
				{
					var availableAmount = m_availableResources[resourceId];
					if (availableAmount > 0)
					{
						var fractionalResourceAmount = availableAmount*percentAmountTaken;
						if (fractionalResourceAmount > 0)
						{
							float oldFractionalResourceAmount = 0;
							m_acquiredResources.TryGetValue(resourceId, out oldFractionalResourceAmount);
							// Clamping keeps rounding drift from pushing the total past what the
							// pool holds.
							var newFractionalResourceAmount = Mathf.Clamp(oldFractionalResourceAmount + fractionalResourceAmount, 0, availableAmount);
							m_acquiredResources[resourceId] = newFractionalResourceAmount;
							
							var newCollectedAmount = Mathf.CeilToInt(newFractionalResourceAmount);
							m_collectedResources[resourceId] = newCollectedAmount;

							var increasedWholeAmount = Mathf.FloorToInt(newFractionalResourceAmount) - Mathf.FloorToInt(oldFractionalResourceAmount);
							if (increasedWholeAmount > 0)
							{
								collectedIds.Add(resourceId);
							}
						}
					}
				}
			}
		}
		return collectedIds;
	}

	public void ApplyLoot(List<LootModel> loot)
	{
		m_appliedLoots = loot;
	}

	public void ApplyCampaignLevelUpgrades(UnitItemModel unitItemModel)
	{
		if (unitItemModel != null)
		{
			CampaignHelper.instance.ApplyCampaignLevelUpgrades(m_campaignName, m_campaignStars, unitItemModel);
		}
	}

	/// <summary>
	/// Only objects on layer 16 are kept. The list does not check for duplicates.
	/// </summary>
	public void RegisterSquadMember(GameObject go)
	{
		if (go != null && go.layer == 16)
		{
			m_registeredSquadMembers.Add(go);
		}
	}

	/// <summary>
	/// Only layer-17 objects are registered, and each gets a LootDropper if it lacks one. The tier
	/// is fixed at this point, and Dictionary.Add throws if the same object is registered twice.
	/// Every unit must be registered before RegistrationCompleted, because shares and loot are
	/// worked out only from the units already registered.
	/// </summary>
	public void RegisterUnitForBattle(GameObject go)
	{
		if (go != null && go.layer == 17)
		{
			var lootDropper = go.GetComponent<LootDropper>();
			if (lootDropper == null)
			{
				go.AddComponent<LootDropper>();
			}
			m_registeredUnitAssignments.Add(go, GetUnitAssignmentType(go));
		}
	}

	public void RegistrationCompleted()
	{
		AssignLootToRegisteredUnits();
	}

	/// <summary>
	/// Groups registered units by tier and sets each tier's per-unit share. Bosses split 0.50.
	/// Lieutenants split 0.45. Minions split 0.05 when lieutenants exist and 0.50 otherwise. A tier
	/// with no units gets a share of 0.
	/// </summary>
	private void AssignLootToRegisteredUnits()
	{
		var unitAssignmentTypeToUnit = new Dictionary<UnitAssignmentType, List<GameObject>>();
		foreach (var keyValuePair in m_registeredUnitAssignments)
		{
			var unit = keyValuePair.Key;
			var unitAssignmentType = keyValuePair.Value;
			if (unit != null)
			{
				if (!unitAssignmentTypeToUnit.ContainsKey(unitAssignmentType))
				{
					unitAssignmentTypeToUnit[unitAssignmentType] = new List<GameObject>();
				}
				unitAssignmentTypeToUnit[unitAssignmentType].Add(unit);
			}
		}
		var numBosses = unitAssignmentTypeToUnit.ContainsKey(UnitAssignmentType.Boss) ? unitAssignmentTypeToUnit[UnitAssignmentType.Boss].Count : 0;
		var numLieutenants = unitAssignmentTypeToUnit.ContainsKey(UnitAssignmentType.Lieutenant) ? unitAssignmentTypeToUnit[UnitAssignmentType.Lieutenant].Count : 0;
		var numMinions = unitAssignmentTypeToUnit.ContainsKey(UnitAssignmentType.Minion) ? unitAssignmentTypeToUnit[UnitAssignmentType.Minion].Count : 0;
		m_percentTakePerBoss = numBosses > 0f ? BOSS_RESOURCE_PERCENTAGE/numBosses : 0;
		m_percentTakePerLieutenant = numLieutenants > 0f ? LIEUTENANT_RESOURCE_PERCENTAGE/numLieutenants : 0;
		var minionPercentage = numLieutenants > 0 ? 1f - (BOSS_RESOURCE_PERCENTAGE + LIEUTENANT_RESOURCE_PERCENTAGE) : BOSS_RESOURCE_PERCENTAGE;
		m_percentTakePerMinion = numMinions > 0 ? minionPercentage/numMinions : 0;
		if (m_availableLoots != null)
		{
			// Loot is sorted by LootModel's own ordering, then handed out in that order. Each item
			// goes to a random unit of the highest tier that still has units left. The unit is
			// removed from its list, so it holds at most one loot. Example: with 2 bosses, 3
			// minions and 4 loot items, the first two items go to the bosses and the next two to
			// random minions. Any items beyond the unit count are only logged.
			m_availableLoots.Sort();
			var listOfOrderedUnitLists = new List<List<GameObject>>();
			if (unitAssignmentTypeToUnit.ContainsKey(UnitAssignmentType.Boss))
			{
				listOfOrderedUnitLists.Add(unitAssignmentTypeToUnit[UnitAssignmentType.Boss]);
			}
			if (unitAssignmentTypeToUnit.ContainsKey(UnitAssignmentType.Lieutenant))
			{
				listOfOrderedUnitLists.Add(unitAssignmentTypeToUnit[UnitAssignmentType.Lieutenant]);
			}
			if (unitAssignmentTypeToUnit.ContainsKey(UnitAssignmentType.Minion))
			{
				listOfOrderedUnitLists.Add(unitAssignmentTypeToUnit[UnitAssignmentType.Minion]);
			}
			foreach (var loot in m_availableLoots)
			{
				GameObject assignedUnit = null;
				foreach (var unitList in listOfOrderedUnitLists)
				{
					var numUnits = unitList.Count;
					if (numUnits > 0)
					{
						var randomIdx = Random.Range(0, numUnits);
						assignedUnit = unitList[randomIdx];
						unitList.Remove(assignedUnit);
						break;
					}
				}
				if (assignedUnit != null)
				{
					m_lootAssignments.Add(assignedUnit, loot);
				}
				else
				{
					Debug.LogWarning("Unable to assign loot, not enough available units. " + loot);
				}
			}
		}

		// Counts the battle start toward an achievement, but not for the ftue campaign.
		if(isCampaignBattle && !IsFTUECampaign())
		{
			AchievementManager.instance.IncrementUserAchievement("StartPVE", 1);
		}
		else if(isPVPBattle)
		{
			AchievementManager.instance.IncrementUserAchievement("StartPVP", 1);
		}
	}

	/// <summary>
	/// A unit that was never registered earns 0, and CollectResources then skips it entirely.
	/// </summary>
	private float GetPercentResourcesEarned(GameObject unit)
	{
		var percentEarned = 0f;
		if (m_registeredUnitAssignments != null && m_registeredUnitAssignments.ContainsKey(unit))
		{
			var unitAssignment = m_registeredUnitAssignments[unit];
			switch (unitAssignment)
			{
				case UnitAssignmentType.Boss:
					percentEarned = m_percentTakePerBoss;
					break;
				case UnitAssignmentType.Lieutenant:
					percentEarned = m_percentTakePerLieutenant;
					break;
				case UnitAssignmentType.Minion:
					percentEarned = m_percentTakePerMinion;
					break;
			}
		}
		return percentEarned;
	}

	/// <summary>
	/// Objects tagged Boss are bosses. Otherwise, an object whose unit item model has a non-empty
	/// objectId is a lieutenant. Everything else is a minion, including a destroyed or null object.
	/// </summary>
	private UnitAssignmentType GetUnitAssignmentType(GameObject go)
	{
		var type = UnitAssignmentType.Minion;
		if (go)
		{
			if (go.tag == "Boss")
			{
				type = UnitAssignmentType.Boss;
			}
			else
			{
				var unitItemModel = ItemUtil.GetItemModel(go, false) as UnitItemModel;
				if (unitItemModel != null && !string.IsNullOrEmpty(unitItemModel.objectId))
				{
					type = UnitAssignmentType.Lieutenant;
				}
			}
		}
		return type;
	}

	/// <summary>
	/// Result flags are OR'd into the status and never cleared, so calling this again adds to the
	/// earlier result. A loss drops collected loot but keeps the collected resources.
	/// </summary>
	public void EndBattle(bool isVictory, bool timeUp, bool isSurrender)
	{
		m_battleStatus |= Constants.BattleStatus.BattleEnded;
		if (isVictory)
		{
			m_battleStatus |= Constants.BattleStatus.Victory;
		}
		else
		{
			m_collectedLoots.Clear();
		}
		if (timeUp)
		{
			m_battleStatus |= Constants.BattleStatus.BattleTimeUp;
		}
		if (isSurrender)
		{
			m_battleStatus |= Constants.BattleStatus.Surrender;
		}
		//UNIT XP
		m_unitXPGained = 0;
		// Only a campaign victory or any PVP battle grants XP. Other battle kinds leave it at 0.
		if (isCampaignBattle && isVictory)
		{
			if (!string.IsNullOrEmpty(m_campaignName))
			{
				var completedLevel = CampaignHelper.instance.HasCompletedLevel(m_campaignName, m_campaignLevel, m_campaignStars);
				m_unitXPGained = CampaignHelper.instance.GetCampaignLevelXPPerUnit(m_campaignName, m_campaignLevel, m_campaignStars, completedLevel);
			}
			else
			{
				Debug.LogWarning("Campaign name is not set.");
			}
		}
		else if (isPVPBattle)
		{
			var pvpConfig = PVPHelper.instance.GetConfig();
			if (pvpConfig != null)
			{
				m_unitXPGained = isVictory ? pvpConfig.xpPerAttackerWin : pvpConfig.xpPerAttackerLoss;
			}
		}
		if (m_unitXPGained > 0)
		{
			// The multiplier is applied before the active bonus. The bonus result is truncated to
			// an int.
			m_unitXPGained *= m_unitXPMultiplier;
			m_unitXPGained = (int) BonusHelper.instance.ApplyActiveBonus("UnitXPFromBattle", m_unitXPGained);
		}
		// Brawl is checked before arena, so a battle flagged as both takes its units from the
		// brawl set.
		var units = (isBrawlBattle)
			? ItemUtil.GetBrawlUnits().ToArray()
			: (isArenaBattle)
				? ArenaHelper.instance.GetUnitsInAllWaves(Constants.ArenaContext.Attacker, false).ToArray()
				: SquadManager.instance.GetSquadUnitModels();
		m_clonedSquadUnits = new UnitItemModel[units.Length];
		for (int i = 0; i < units.Length; i++)
		{
			var unit = units[i];
			if (unit != null)
			{
				// Each unit is cloned before GrantXP runs, so the clones keep its state from
				// before the XP was added. A null unit leaves a null slot at the same index.
				m_clonedSquadUnits[i] = unit.Clone() as UnitItemModel;
				if (m_unitXPGained > 0)
				{
					ExperientialItemHelper.instance.GrantXP(unit, m_unitXPGained, true);
				}
			}
		}
	}

	/// <summary>
	/// Credits the collected totals through ResourceHelper and uses the amounts it returns, not the
	/// raw totals, for achievements, per-resource objectives ("EarnedFromBattle_" plus the id) and
	/// the analytics event.
	/// </summary>
	public void ApplyCollectedResources()
	{
		var addedResources = ResourceHelper.instance.AddAmounts(collectedResources, true, true);
		if (addedResources.Count > 0)
		{
			AchievementManager.instance.IncrementEconomyAchievement("Earned", addedResources);
		}

		foreach (var keyValuePair in addedResources)
		{
			ObjectiveHelper.instance.IncrementTriggerObjectives("EarnedFromBattle_" + keyValuePair.Key, keyValuePair.Value);
		}

		AnalyticsHelper.TrackEconomyEvent(GetEconomyEventType(), "Mission Complete Dialog", "Battle loot", addedResources, false, string.Empty);
	}

	public bool IsFTUECampaign()
	{
		// Exact, case-sensitive match on the campaign name.
		return (m_campaignName == "ftue");
	}

	public string GetEconomyEventType()
	{
		// PVP is checked first, then campaign, then self attack. Any other kind reports "Unknown".
		string eventType;
		if (isPVPBattle)
		{
			eventType = "PVP Battle";
		}
		else if(isCampaignBattle)
		{
			eventType = "PVE Battle";
		}
		else if (isSelfAttackBattle)
		{
			eventType = "Self Attack Battle";
		}
		else
		{
			eventType = "Unknown";
		}
		return eventType;
	}

	/// <summary>
	/// The numeric values line up with the tiers' loot priority: Boss first, then Lieutenant, then
	/// Minion.
	/// </summary>
	private enum UnitAssignmentType
	{
		Minion = 0,
		Lieutenant = 1,
		Boss = 2
	};

	/// <summary>
	/// The two shares add up to 0.95. AssignLootToRegisteredUnits turns them into per-unit
	/// percentages.
	/// </summary>
	private const float BOSS_RESOURCE_PERCENTAGE = .50f;
	private const float LIEUTENANT_RESOURCE_PERCENTAGE = .45f;
	protected Constants.BattleType m_battleType;
	protected Constants.BattleSettings m_battleSettings;
	private Constants.BattleStatus m_battleStatus;
	public string pvpEnemyUsername;
	private Dictionary<string, int> m_availableResources;
	private List<LootModel> m_availableLoots;
	private float m_percentTakePerBoss;
	private float m_percentTakePerLieutenant;
	private float m_percentTakePerMinion;
	private int m_unitXPGained;
	private UnitItemModel[] m_clonedSquadUnits;
	protected string m_tileSetTheme;
	protected int m_keepBossLevelBuff;
	protected float m_chanceOfHealthPotion;
	protected float m_chanceOfCritPotion;
	public int pvpMedalDelta;
	public int userTournamentPointsDelta;
	protected string m_battleId = string.Empty;
	protected ItemModelList m_defenderItems = new ItemModelList();
	public List<string> unitsKilled = new List<string>();
	/// <summary>
	/// Unrounded running totals per resource id. The collected totals below hold these values
	/// rounded up.
	/// </summary>
	private Dictionary<string, float> m_acquiredResources = new Dictionary<string, float>(); 
	private Dictionary<string, int> m_collectedResources = new Dictionary<string, int>();
	private List<LootModel> m_collectedLoots = new List<LootModel>();
	private List<LootModel> m_appliedLoots = new List<LootModel>();
	private Dictionary<GameObject, UnitAssignmentType> m_registeredUnitAssignments = new Dictionary<GameObject, UnitAssignmentType>();
	/// <summary>
	/// Each unit's assigned loot. An entry is removed once that unit's loot is collected.
	/// </summary>
	private Dictionary<GameObject, LootModel> m_lootAssignments = new Dictionary<GameObject, LootModel>();
	protected string m_campaignName = string.Empty;
	/// <summary>
	/// Stays -1 unless a subclass sets a campaign level.
	/// </summary>
	protected int m_campaignLevel = -1;
	protected int m_campaignStars = 1;
	/// <summary>
	/// Multiplies battle XP before bonuses. The default of 1 leaves it unchanged.
	/// </summary>
	protected int m_unitXPMultiplier = 1;
	private List<GameObject> m_registeredSquadMembers = new List<GameObject>();
}
