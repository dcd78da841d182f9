/*
 * Bookkeeping types for a battle. UnitReference ties a scene object to its unit model and grid
 * item, AttackPair pairs an attacker with a defender, and Army holds one side's units in deployed
 * slots, a deck and a hand. The deployed dictionary gets one key per slot from GetDeployedSize,
 * and an empty slot holds null. Cleanup destroys the units' game objects and empties all three
 * collections.
 */
using UnityEngine;
using System.Collections.Generic;

class AttackPair {
	public UnitReference attacker;
	public UnitReference defender;
	public bool isEnemy;
}

class UnitReference {
	public GameObject reference;
	public Jallatro.Data.Models.UnitItemModel model;
	public ArmyHeroItem gridItem;
	private int m_summonDelay = 0;
	public int summonDelay {
		get {
			return m_summonDelay;
		}
		set {
			// Negative delays are clamped, so setting -3 stores 0.
			m_summonDelay = Mathf.Max(value, 0);
		}
	}
}

class Army {
	public Dictionary<int, UnitReference> deployed = new Dictionary<int, UnitReference>();
	public List<UnitReference> deck = new List<UnitReference>();
	public List<UnitReference> hand = new List<UnitReference>();
	public bool isEnemy;

	public Army() {
		// Every slot key is filled in up front because the Dictionary indexer throws
		// KeyNotFoundException on a missing key when reading deployed[i].
		for (int i = 0; i < Jallatro.Helpers.ArmyVersusArmyHelper.instance.GetDeployedSize(); i++) {
			deployed[i] = null;
		}
	}

	public void Cleanup() {
		CleanupDictionary(deployed);
		CleanupList(deck);
		CleanupList(hand);
	}

	public int deployedCount {
		get {
			int size = 0;
			// Counts the slots that are not null. For example, with 5 slots and units in slots 1
			// and 3, the count is 2. It reads keys 0 to size-1, so every one of those keys must be
			// present.
			for (int i = 0; i < Jallatro.Helpers.ArmyVersusArmyHelper.instance.GetDeployedSize(); i++) {
				if (deployed[i] != null) {
					size++;
				}
			}
			return size;
		}
	}

	/// <summary>
	/// Empties every slot that holds this reference. List.Remove then takes out only the first
	/// match from the deck and the hand.
	/// </summary>
	public void Prune(UnitReference unitRef) {
		if (unitRef != null) {
			for (int i = 0; i < Jallatro.Helpers.ArmyVersusArmyHelper.instance.GetDeployedSize(); i++) {
				if (unitRef == deployed[i]) {
					deployed[i] = null;
				}
			}
		}

		deck.Remove(unitRef);
		hand.Remove(unitRef);
	}

	private void CleanupDictionary(Dictionary<int, UnitReference> dict) {
		foreach (UnitReference unit in dict.Values) {
			if (unit != null && unit.reference != null) {
				GameObject.Destroy(unit.reference);
			}
		}
		// Clear also removes the slot keys added in the constructor, so after Cleanup, reading
		// deployed[i] or deployedCount throws.
		dict.Clear();
	}

	private void CleanupList(List<UnitReference> list) {
		foreach (UnitReference unit in list) {
			GameObject.Destroy(unit.reference);
		}
		list.Clear();
	}
}
