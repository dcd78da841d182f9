/*
 * Derives the player's squad from the user's unit items, using each item's isInSquad flag and
 * squadPosition as a slot index. The four-slot array built by FilterSquadUnitModels is the shared
 * view that the query, win-objective and battle-spawn methods all read. The spawn path
 * instantiates each occupied slot, attaches equipment, places the members by battle type and hands
 * them to SwapHero. Add, remove and replace change the models in place first and then queue a
 * persistence transaction.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;

public class SquadManager : MonoBehaviourSingleton<SquadManager>
{
	/// <summary>
	/// Squad arrays are sized by this constant, and valid squad positions run from 0 to 3.
	/// </summary>
	public const int MAX_UNITS_IN_SQUAD = 4;
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
	
	// Called after a battle is won
	public void UpdateSquadBasedWinObjectives(bool isPVP, int battlesWon)
	{
		// Trigger keys are built as prefix, school and suffix, for example WinPVE_S_All or
		// WinPVP_S_2.
		string victoryPrefix = (isPVP ? "WinPVP" : "WinPVE");
			
		string[] squadUnitNames = GetSquadUnitNames();
		string[] commonSchools = SchoolUtil.GetCommonSchools(squadUnitNames);
		
		// If the squad contains all units of a certain school(s), trigger any objectives with the _XX_All identifier
		if (commonSchools != null && commonSchools.Length > 0)
		{
			foreach (string commonSchool in commonSchools)
			{
				ObjectiveHelper.instance.IncrementTriggerObjectives(victoryPrefix + "_" + commonSchool + "_All", battlesWon);
			}
			
			// Fires once in addition to the per-school keys whenever at least one school is shared
			// by the whole squad.
			ObjectiveHelper.instance.IncrementTriggerObjectives(victoryPrefix + "_Any_All", battlesWon);
		}
		
		// Get the number of units of each school in the squad
		Dictionary<string, int> schoolCountDict = SchoolUtil.GetSchoolCount(squadUnitNames);
		
		// Check for _XX_N objective triggers
		foreach (KeyValuePair<string, int> entry in schoolCountDict)
		{
			string schoolKey = entry.Key;
			int schoolCount = entry.Value;
			
			// Counts down so that every threshold up to the count fires; for example 3 units of
			// school S in a PVE win increment WinPVE_S_3, WinPVE_S_2 and WinPVE_S_1, each by
			// battlesWon.
			for (int i=schoolCount; i>0; i--)
			{
				ObjectiveHelper.instance.IncrementTriggerObjectives(victoryPrefix + "_" + schoolKey + "_" + i, battlesWon);
			}
		}
	}
	
	// Check to see if user has available squad slots and eligible squad members to fill a squad slot
	public bool HasAvailableSlotsThatCanBeFilled()
	{
		// Check if any squad slots are available
		bool availableSlotFound = false;
			
		if (UserManager.instance.initialized)
		{
			int squadPositionsUnlocked = UnitItemUtil.GetSquadPositionsUnlocked();
			
			UnitItemModel[] squadUnits = GetSquadUnitModels();
			int squadUnitCount = 0;
		
			for (int i=0; i<squadUnits.Length; i++)
			{
				if (squadUnits[i] != null) squadUnitCount += 1;
			}
		
			// Example: 3 unlocked positions, 2 occupied and 3 unit items owned gives true, because
			// the third unit can fill the free slot.
			if (squadPositionsUnlocked > squadUnitCount)
			{
				// There are more unlocked squad slots than currently occupied squad slots
				List<UnitItemModel> unitModels = ItemUtil.FilterItemsOfType<UnitItemModel>(UserManager.instance.items);
			
				// Occupied slots are counted among the user's unit items, so owning more units
				// than occupied slots means at least one unit is still outside the squad.
				if (unitModels.Count > squadUnitCount)
				{
					// There are at least as many unit items as occupied squad slots + 1
					availableSlotFound = true;			
				}
			}
		}
		else
		{
			Debug.LogWarning("UserManager has not been initialized.");
		}
		
		return availableSlotFound;
	}
	
	// Check to see if any squad member has better equipment available
	public bool CanAnyEquippedSquadMemberAssignBetterEquipment()
	{
	    bool hasBetterEquipment = false;
	
        if (UserManager.instance.initialized)
        {
            UnitItemModel[] squadUnits = GetSquadUnitModels();
            
            for (int i=0; i<squadUnits.Length; i++)
            {
				if (squadUnits[i] != null)
				{
					bool squadMemberHasBetterEquipment = ItemHelper.instance.HasBetterEquipmentAvailable(squadUnits[i]);
					
					if (squadMemberHasBetterEquipment)
					{
						hasBetterEquipment = true;
						// Stops at the first member that can be upgraded, since one is enough for
						// the result.
						break;
					}
				}
			}
        }
		else
		{
            Debug.LogWarning("UserManager has not been initialized.");
		}
        
		return hasBetterEquipment;
	}
	
    // Find invalid squad members and clear their squad status
    public void RepairInvalidSquadMembers()
    {
        if (!UserManager.instance.initialized)
        {
            // Only warns here; the scan below still runs over the user's items.
            Debug.LogWarning("UserManager has not been initialized.");
        }
        
        List<UnitItemModel> unitItems = ItemUtil.FilterItemsOfType<UnitItemModel>(UserManager.instance.items);
        
        foreach (UnitItemModel unitItem in unitItems)
        {
            // Units flagged as in the squad but holding a negative position can never be valid, so
            // they are removed with forceRemove to get past the validity check.
            if (unitItem.isInSquad && unitItem.squadPosition < 0)
            {
                Debug.LogWarning("Repairing squad status for " + unitItem.name);
                RemoveUnitFromSquad(unitItem, true);
            }
        }
    }
    
	// Get assigned squad member names
	public string[] GetSquadUnitNames()
	{
		List<string> squadNames = new List<string>();
		
		UnitItemModel[] squadUnits = GetSquadUnitModels();
		
		if (squadUnits != null)
		{
			foreach (UnitItemModel squadUnit in squadUnits)
			{
				if (squadUnit != null)
				{
					squadNames.Add(squadUnit.name);
				}
			}
		}
		
		return squadNames.ToArray();
	}
	
    // Get assigned squad members
    public UnitItemModel[] GetSquadUnitModels()
    {
        // When the user is not initialized this array of four empty slots is returned, so callers
        // get an array rather than null.
        UnitItemModel[] squadUnits = new UnitItemModel[MAX_UNITS_IN_SQUAD];
        
        if (UserManager.instance.initialized)
        {
            List<UnitItemModel> unitModels = ItemUtil.FilterItemsOfType<UnitItemModel>(UserManager.instance.items);
            // The slot array is rebuilt from the item list on every call rather than cached.
            squadUnits = FilterSquadUnitModels(unitModels);
        }
        else
        {
            Debug.LogWarning("UserManager has not been initialized.");
        }
        
        return squadUnits;
    }
    
	// Check unit models and order them by squad position. Max 4.
	private UnitItemModel[] FilterSquadUnitModels(List<UnitItemModel> models)
	{
		UnitItemModel[] squadUnits = new UnitItemModel[MAX_UNITS_IN_SQUAD];
		
		foreach (UnitItemModel unitItem in models)
		{
			// Sanity check for valid squad unit
			if (isValidSquadUnit(unitItem))
			{
				// When two units claim the same position, the later one in the list takes the slot
				// and only a warning is logged.
				if (squadUnits[unitItem.squadPosition] != null)
				{
					_warn(squadUnits[unitItem.squadPosition].name + " and " + unitItem.name + " are both occupying squad position " + unitItem.squadPosition + ".");
				}
				
				squadUnits[unitItem.squadPosition] = unitItem;
			}
		}
		
		return squadUnits;
	}
	
	// Instantiate a gameobject for each squad member
	public void CreateSquadMembers()
	{
		UnitItemModel[] squadUnits = GetSquadUnitModels();
		List<GameObject> squadGameObjects = new List<GameObject>();
		
		foreach (UnitItemModel squadUnitModel in squadUnits)
		{
			// Skip unoccupied slots
			if (squadUnitModel == null) continue;
			
			bool isInBattle = true;
			
			if (isInBattle)
			{
				GameObject squadMember = InstantiateSquadMember(squadUnitModel);
				
				if (squadMember != null)
				{
					squadGameObjects.Add(squadMember);
				}
			}
		}
		
        // Guild boss battles place members at fixed points inside the keep; every other battle
        // places them in a formation around the start item.
        if (GuildBossHelper.instance.IsGuildBossMode())
        {
            PositionSquadMembersGuildBoss(squadGameObjects);
        }
        else
        {
            PositionSquadMembersAssault(squadGameObjects);
        }
		
		if (SwapHero.instance)
		{
			SwapHero.instance.SetupHeroes(squadGameObjects);
		}
		else
		{
			_warn("Error creating squad members: SwapHero does not exist, unable to setup heroes.");
		}
	}

	// Position squad members according to battle manifest
	private void PositionSquadMembersAssault(List<GameObject> squadGameObjects)
	{
		Vector3 pos = Vector3.zero;
		// Every member faces the +X world direction.
		Quaternion heading = Quaternion.LookRotation(new Vector3(1,0,0));

		GameObject startItem = GridSystemManager.instance.startItem;
		if (startItem != null)
		{
			// Offset from the start position depends on the battle type
			float offset = 5.0f;
			
			BattleManifest battleManifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;
			if (battleManifest != null)
			{
				if (battleManifest.IsFTUECampaign())
				{
					if (battleManifest.campaignLevel == 1)
					{
						offset = 0.0f;
					}
					else if (battleManifest.campaignLevel == 2)
					{
						offset = 3.0f;
					}
				}
				else if (battleManifest.isPVPBattle)
				{
					offset = -12.0f;
				}
			}
			
			pos = new Vector3(startItem.transform.position.x + offset, 0f, startItem.transform.position.z);
		}
		else
		{
			// Without a start item the formation is centered on the world origin.
			_warn("Error positioning squad members: start GameObject not found.");
		}
			
		int index = 0;
		// The offset list has one entry per member for 1 to 4 members, matching the squad count so
		// the index below stays in range.
		List<Vector3> squadMemberOffsets = GetSquadMemberOffsets(squadGameObjects.Count);
		
		foreach (GameObject squadMember in squadGameObjects)
		{
			if (index < squadGameObjects.Count)
			{
			    squadMember.transform.position = pos;
			    // Translate works in the member's local space, using its rotation before heading
			    // is assigned on the next line.
			    squadMember.transform.Translate(squadMemberOffsets[index]);
			    squadMember.transform.rotation = heading;
			}
				
			index += 1;
		}
	}
	
    // Position squad members according to scene hierarchy
    private void PositionSquadMembersGuildBoss(List<GameObject> squadGameObjects)
    {
		GameObject keepItem = GridSystemManager.instance.keepItem;
		if (keepItem == null)
		{
			_warn("Error positioning squad members: keep GameObject not found.");
            return;
		}
		
		Quaternion heading = Quaternion.LookRotation(new Vector3(1,0,0));
        
        for (int i=0; i<squadGameObjects.Count; i++)
        {
            // The keep is expected to have children named SquadPosition_0, SquadPosition_1 and so
            // on; a missing child leaves that member at its instantiated position.
            string squadPositionName = "SquadPosition_" + i;
            Transform squadPosition = keepItem.transform.FindChild(squadPositionName);
            
            if (squadPosition == null)
            {
                _warn("Error positioning squad members: slot " + squadPositionName + " not found in keep.");
                continue;
            }
            
            GameObject squadGameObject = squadGameObjects[i];
            squadGameObject.transform.position = squadPosition.position;
			squadGameObject.transform.rotation = heading;
        }
    }
    
    // Add reference to hero and hero swap button
	public void AddSquadMember(GameObject newSquadMember)
	{
		if (SwapHero.instance == null)
		{
			_warn("Error adding squad member: SwapHero does not exist, unable to add hero.");
			return;
		}
		
		if (HUDManager.instance == null)
		{
			_warn("Error adding squad member: HUDManager does not exist, unable to add hero swap button.");
			return;
		}
		
		// Both singletons are checked before this point so the hero and its swap button are always
		// registered together before the global event is sent.
		if (newSquadMember != null)
		{
            SwapHero.instance.AddHero(newSquadMember);
            HUDManager.instance.AddToHeroSwapButtons(newSquadMember);
            Jallatro.Utils.PlayMakerUtil.SendGlobalEvent("HERO_ADDED_TO_SQUAD", null);
		}
	}

	// Instantiate a gameobject for a squad member
	private GameObject InstantiateSquadMember(UnitItemModel squadUnitModel)
	{
		GameObject squadMember = ItemUtil.InstantiateItem(squadUnitModel);

		// A failed instantiation returns null, which CreateSquadMembers skips.
		if (squadMember == null)
		{
			_warn("Error instantiating squad member: " + squadUnitModel.name + " could not be instantiated.");
			return squadMember;
		}

		// Equipment is attached right after instantiation, before the member is positioned or
		// handed to SwapHero.
		Provision.AttachEquipment(squadMember);

		return squadMember;
	}
	
	// Add a unit to the squad
	public void AddUnitToSquad(UnitItemModel model, int position)
	{
		if (model == null)
		{
			_warn("Error adding squad unit: model is empty.");
			return;
		}
		
		if (position < 0 || position >= MAX_UNITS_IN_SQUAD)
		{
			_warn("Error adding squad unit: invalid squad position " + position + ".");
			return;
		}
		
		// Only the model's own flag is checked; whether another unit already holds this position
		// is not checked here.
		if (model.isInSquad)
		{
			_warn("Error adding squad unit: " + model.name + " is already in squad, squadPosition " + model.squadPosition + ".");
			return;
		}
		
		_debug("Adding " + model.name + " to squad position " + position + ".");
		model.isInSquad = true;
		model.squadPosition = position;
        
        // The model is updated first, then the transaction records that new state.
        if (ShouldSendTransaction())
        {
			// Update persistence store
			MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new ItemTransaction("AddUnitToSquad", model));
		}
	}
	
    // Remove unit from squad
	public void RemoveUnitFromSquad(UnitItemModel model, bool forceRemove=false)
	{
		if (model == null)
		{
			_warn("Error removing squad unit: model is empty.");
			return;
		}
		
		// forceRemove skips the validity check so flagged units with bad positions, as in
		// RepairInvalidSquadMembers, can still be cleared.
		if (!forceRemove)
		{
			if (!isValidSquadUnit(model))
			{
				_warn("Error removing squad unit: " + model.name + " is not a valid squad unit, isInSquad " + model.isInSquad + ", squadPosition " + model.squadPosition + ".");
				return;
			}
		}
		
		_debug("Removing " + model.name + " from squad.");
		
		// Only the flag is cleared; squadPosition keeps its old value, but isValidSquadUnit
		// already rejects the model because of the flag.
		model.isInSquad = false;
		
        if (ShouldSendTransaction())
        {
        	// Update persistence store
        	MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new ItemTransaction("RemoveUnitFromSquad", model));
		}
	}

	// Swap in a unit, taking the squad position of the leaving unit
	public void ReplaceUnitInSquad(UnitItemModel model, UnitItemModel replaceModel)
	{
	    if (model == null || replaceModel == null)
	    {
	        _warn("Error replacing squad unit: model and/or replaceModel is empty.");
	        return;
	    }
	    
	    if (!isValidSquadUnit(model))
	    {
	        _warn("Error replacing squad unit: " + model.name + " is not a valid squad unit, isInSquad " + model.isInSquad + ", squadPosition " + model.squadPosition + ".");
	        return;
	    }
	
		if (replaceModel.isInSquad)
		{
			_warn("Error replacing squad unit: " + replaceModel.name + " is already in squad, squadPosition " + model.squadPosition + ".");
			return;
		}
        
        _debug("Replacing " + model.name + " with " + replaceModel.name + " in squad position " + model.squadPosition + ".");
        
        // The incoming unit copies the leaving unit's slot before the leaving unit's flag is
        // cleared, so the position is read while still valid.
        replaceModel.isInSquad = true;
        replaceModel.squadPosition = model.squadPosition;
        
        model.isInSquad = false;

        if (ShouldSendTransaction())
        {
        	// Update persistence store
        	
        	Dictionary<string, object> data = new Dictionary<string, object>();
        	// The transaction is keyed on the leaving model, with the incoming unit's id carried
        	// in objectId2.
        	data["objectId2"] = replaceModel.objectId;
			MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new ItemTransaction("ReplaceUnitInSquad", model, data));
		}
	}
	
	// Is the squad empty?
	public bool IsAssignedSquadEmpty()
	{
		UnitItemModel[] squadUnits = GetSquadUnitModels();
		
		for (int i=0; i<squadUnits.Length; i++)
		{
			if (squadUnits[i] != null)
			{
				return false;
			}
		}
		
		return true;
	}
	
	// Does the unit model represent a valid squad unit?
	private bool isValidSquadUnit(UnitItemModel model)
	{
		bool isValid = false;
		
		// A unit counts only when flagged in the squad and its position lies in 0 to 3.
		if (model != null &&
		    model.isInSquad && model.squadPosition >= 0 && model.squadPosition < MAX_UNITS_IN_SQUAD)
		{
		    isValid = true;
		}
		
		return isValid;
	}
	
    private bool ShouldSendTransaction()
    {
        // As written this always returns true, so every squad change queues a transaction.
        bool shouldTransact = true;
        
        return shouldTransact;
    }
	
	// Squad member placement offsets, assuming facing 'forward'
	private List<Vector3> GetSquadMemberOffsets(int count)
	{
		List<Vector3> offsets = new List<Vector3>();
		
		// Offsets are in local units; for 4 members two stand in front at x 0.5 and z ±1.5, and
		// two stand behind at x -2 and z ±3. Any other count gives an empty list.
		switch (count)
		{
			case 1:
				offsets.Add(Vector3.zero);
				break;
			case 2:
				offsets.Add(new Vector3(0f, 0f, -1.5f));
				offsets.Add(new Vector3(0f, 0f, 1.5f));
				break;
			case 3:
				offsets.Add(new Vector3(0.5f, 0f, 0f));
				offsets.Add(new Vector3(-2f, 0f, -2f));
				offsets.Add(new Vector3(-2f, 0f, 2f));
				break;
			case 4:
				offsets.Add(new Vector3(0.5f, 0f, -1.5f));
				offsets.Add(new Vector3(0.5f, 0f, 1.5f));
				offsets.Add(new Vector3(-2f, 0f, -3f));
				offsets.Add(new Vector3(-2f, 0f, 3f));
				break;
			default:
				break;
		}
		
		return offsets;
	}
	
	/// <summary>
	/// The body is empty, so debug messages are dropped.
	/// </summary>
	private void _debug(string message)
	{
	}
	
	private void _warn(string message)
	{
		Debug.LogWarning("SquadManager WARN: " + message);
	}
}
