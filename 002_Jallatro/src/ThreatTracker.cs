/*
 * Keeps a per-unit list of threat levels, one entry per source object, clamped to 0 to 100. Threat
 * enters through ApplyInitialAggroThreat and ApplyDamageThreat, which both end in ApplyThreat;
 * that method creates or adjusts the entry, clamps it and flags a re-sort. Update performs the
 * sort, so the list runs highest threat first. An entry is dropped when a DESTROYABLE_DESTROYED
 * message names its source as the victim.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThreatTracker : MonoBehaviour {
	public class ThreatEntry {
		public GameObject source;
		public float level;
	}

	private static float THREAT_MAX = 100;
	private static float INITIAL_AGGRO_THREAT = 1;

	/// <summary>
	/// Set by ApplyThreat; the sort waits for the next Update, so threats can be out of order until
	/// then.
	/// </summary>
	private bool m_needsSort;
	/// <summary>
	/// Stays true from a sort or a deletion until the following LateUpdate clears it.
	/// </summary>
	private bool m_threatsUpdated;

	private List<ThreatEntry> m_threats = new List<ThreatEntry>();
	public List<ThreatEntry> threats {
		get {
			return m_threats;
		}
	}

	private void Awake () {
		Messenger.AddListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", new Callback<GameObject, GameObject>(OnDestroyableDestroyed));
	}

	private void Update () {
		if (m_needsSort) {
			m_threats.Sort(SortThreatLevelDescending);
			m_needsSort = false;
			m_threatsUpdated = true;
		}
	}

	private void LateUpdate () {
		if (m_threatsUpdated) {
			m_threatsUpdated = false;
		}
	}

	private void OnDestroy () {
		Messenger.RemoveListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", new Callback<GameObject, GameObject>(OnDestroyableDestroyed));
		m_threats = null;
	}

	public void OnDestroyableDestroyed (GameObject victim, GameObject killer) {
		DeleteThreat(victim);
	}

	/// <summary>
	/// Returns 0 both for a null argument and for a source with no entry.
	/// </summary>
	public float GetThreatLevel (GameObject threat) {
		float level = 0;
		if (null != threat) {
			ThreatEntry threatEntry = GetThreatEntryBySource(threat);
			if (null != threatEntry) {
				level = threatEntry.level;
			}
		}
		return level;
	}

	public void ApplyInitialAggroThreat (GameObject aggroer) {
		ApplyThreat(aggroer, INITIAL_AGGRO_THREAT);
	}

	public void ApplyDamageThreat (GameObject attacker, int appliedDamage) {
		if (appliedDamage > 0) {
			var unitStats = gameObject.GetComponent<UnitStats>();
			if (null != unitStats) {
				// Mobs threat is increased relative to their unit's stats (more maxHitPoints, more threat)
				float threat = ((float)appliedDamage / unitStats.MaxHitPoints);
				threat *= THREAT_MAX;

				// Damage from ranged and caster gets a reduction of 50% and 25% respectively
				// so that they become less priority targets until tanks/melee fighters dies
				var weaponType = Jallatro.Utils.PlayMakerUtil.GetUnitWeaponType(attacker);
				float damageFactor = 1f;
				if (WeaponType.Ranged == weaponType) {
					damageFactor = 0.5f;
				} else if (WeaponType.Caster == weaponType) {
					damageFactor = 0.75f;
				}
				threat *= damageFactor;

				ApplyThreat(attacker, threat);
			}
		}
	}

	private void ApplyThreat (GameObject source, float delta) {
		// A zero delta never creates an entry, and neither does a source that lacks a
		// DestroyableObject, is destroyed or is untargetable.
		if (null == source || Mathf.Approximately(delta, 0)) {
			return;
		}

		var destroyable = source.GetComponent<DestroyableObject>();
		if (null == destroyable || destroyable.destroyed || !destroyable.isTargetable) {
			return;
		}

		// Stays 0 for a new entry, so a new source with positive threat always triggers a sort,
		// while a negative delta leaves a new entry at 0 without one.
		float originalLevel = 0;

		ThreatEntry threatEntry = GetThreatEntryBySource(source);
		if (null != threatEntry) {
			originalLevel = threatEntry.level;
			threatEntry.level += delta;
		} else {
			threatEntry = new ThreatEntry();
			threatEntry.source = source;
			threatEntry.level = delta;
			m_threats.Add(threatEntry);
		}

		threatEntry.level = Mathf.Clamp(threatEntry.level, 0, THREAT_MAX);

		if (!Mathf.Approximately(threatEntry.level, originalLevel)) {
			m_needsSort = true;
		}
	}

	private void DeleteThreat (GameObject source) {
		if (null == source) {
			return;
		}

		ThreatEntry threatEntry = GetThreatEntryBySource(source);
		if (null != threatEntry) {
			m_threats.Remove(threatEntry);
			m_threatsUpdated = true;
		}
	}

	private ThreatEntry GetThreatEntryBySource (GameObject source) {
		ThreatEntry threat = null;
		if (null != m_threats) {
			foreach (ThreatEntry threatEntry in m_threats) {
				if (null != threatEntry.source && threatEntry.source == source) {
					threat = threatEntry;
					break;
				}
			}
		}
		return threat;
	}

	/// <summary>
	/// Returns 1 when b is higher, so higher levels come first; List.Sort is unstable, so equal
	/// levels keep no set order.
	/// </summary>
	private static int SortThreatLevelDescending (ThreatEntry a, ThreatEntry b) {
		if (b.level > a.level) {
			return 1;
		} else if (b.level < a.level) {
			return -1;
		} else {
			return 0;
		}
	}
}
