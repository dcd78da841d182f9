/*
 * Summons a batch of units around a leader over several frames. A coroutine on the FSM owner
 * scales the leader's level and rank by a power factor and builds twelve candidate slots in a
 * ring. It then instantiates each unit and configures its weapon, layer, targeting, stats,
 * lifetime and leader link. A per-count mapping spreads the units over the ring. Each unit claims
 * a free valid slot, and if none is left it reuses an occupied one or drops back to the leader's
 * position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Models;

namespace HutongGames.PlayMaker.Actions {

    [ActionCategory("Jallatro")]
    [Tooltip("Spawns summoned units.")]
    public class SpawnUnits : FsmStateAction {

        [Tooltip("Unit that is performing the summon.")]
        public FsmOwnerDefault leaderFsmGameObject;

        /// <summary>
        /// Each entry is a layer number; GetMaskFromInt ORs them into the Attack target mask.
        /// </summary>
        [Tooltip("Layers that summoned unit should target.")]
        [UIHint(UIHint.Layer)]
        [RequiredField]
        public FsmInt[] targetMask;

        [Tooltip("Layer that summoned unit is in.")]
        [UIHint(UIHint.Layer)]
        [RequiredField]
        public FsmInt layer;

        [Tooltip("Unit name to summon. Usually a Prefab.")]
        [RequiredField]
        public FsmString unitName;

        [Tooltip("Weapon name to attach to summoned unit. Usually a Prefab.")]
        public FsmString weaponName;

        /// <summary>
        /// Multiplied by the ability-level bonus to give the share of the leader's level and rank
        /// the summon receives.
        /// </summary>
        [Tooltip("Percent of level and rank that summoned unit inherits from summoner.")]
        [RequiredField]
        public FsmFloat percentOfUnit;

        /// <summary>
        /// Only counts 1 to 12 have a slot mapping; any other count places every unit at the
        /// leader's position.
        /// </summary>
        [Tooltip("Number of units to summon.")]
        [RequiredField]
        public FsmInt amount;

        /// <summary>
        /// A negative value leaves the summon without a timed destroy; zero or more is passed to
        /// DestroyIn.
        /// </summary>
        [Tooltip("Lifetime of summoned unit.")]
        [RequiredField]
        public FsmFloat summonedLifetime;

        /// <summary>
        /// When true, the summon is added to the leader's DestroyOnDeath list.
        /// </summary>
        [Tooltip("Kill this unit when the leader dies.")]
        public FsmBool killOnLeaderDeath = true;

        // Units are summoned in a circle around the 
        // leader. Starts at the unit's right and
        // goes counter clockwise.
        //
        //          3
        //      4       2
        //   5              1
        //      6       12
        //          7
        //
        private const float SUMMON_DISTANCE = 3f;
        /// <summary>
        /// Twelve slots, 30 degrees apart, on a ring of radius SUMMON_DISTANCE around the leader.
        /// </summary>
        private const int MAX_SUMMON_LOCATIONS = 12;

        public override void OnEnter() {
            // The coroutine runs on the owner's MonoBehaviour, so summons keep arriving after this
            // action finishes. Unity stops it if the owner is deactivated or destroyed.
            Fsm.Owner.StartCoroutine(SummonUnits());
            Finish();
        }

        private IEnumerator SummonUnits() {
            GameObject leader = Fsm.GetOwnerDefaultTarget(leaderFsmGameObject);
            if (leader == null) {
                Debug.LogWarning("unable to summon unit, leader is null.");
                yield break;
            }

            UnitItemModel leaderUnitItemModel = Jallatro.Utils.ItemUtil.GetItemModel(leader) as UnitItemModel;
            if (leaderUnitItemModel == null) {
                Debug.LogWarning("unable to summon unit, leader does not have UnitItemModel component.");
                yield break;
            }

            // The ability level comes from the FSM's "Level" variable and selects a bonus
            // multiplier.
            FsmInt abilityLevel = Fsm.GetFsmInt(PlayMakerVariable.LEVEL);
            float abilityLevelBonusMultiplier = Jallatro.Utils.UnitItemUtil.GetAbilityBonusMultiplier(abilityLevel.Value);

            float summonPower = percentOfUnit.Value * abilityLevelBonusMultiplier;
            // Ceil rounds up any fraction. For example, percentOfUnit 0.5 with multiplier 1.2
            // gives power 0.6, so leader level 7 gives ceil(4.2) = 5 and rank 3 gives ceil(1.8) =
            // 2.
            int summonLevel = (int) Mathf.Ceil(leaderUnitItemModel.level * summonPower);
            int summonRank = (int) Mathf.Ceil(leaderUnitItemModel.rank * summonPower);

            // Slots are computed once from the leader's pose at the start. The same list records
            // which slots are occupied across all iterations of the loop.
            List<SummonLocation> summonLocations = GenerateSummonLocations(leader);

            int summonCount = amount.Value;
            for (int i = 0; i < summonCount; i++) {
				GameObject summonedUnit = Jallatro.Utils.ItemUtil.InstantiateItem(unitName.Value);
				if (summonedUnit == null) {
                    Debug.LogWarning("Unable to summon " + unitName.Value);
                    // A failed instantiation still consumes index i, so later units keep the slot
                    // assigned to their own index.
                    continue;
                }

                UnitItemModel summonedUnitItemModel = Jallatro.Utils.ItemUtil.GetItemModel(summonedUnit) as UnitItemModel;
                if (summonedUnitItemModel == null) {
                    Debug.LogWarning("Summoned unit " + summonedUnit.name + " does not have a UnitItemModel component.");
                }
                else {
                    summonedUnitItemModel.level = summonLevel;
                    summonedUnitItemModel.rank = summonRank;
                }

                string summonedWeaponName = weaponName.Value;
                if (!string.IsNullOrEmpty(summonedWeaponName)) {
                    // Weapon level and rank are set to the same scaled values as the unit.
                    GameObject summonedWeapon = Provision.AttachGenericWeapon(summonedUnit, summonedWeaponName);
                    if (summonedWeapon == null) {
                        Debug.LogWarning("Unable to attach weapon " + summonedWeaponName + " to summoned unit " + summonedUnit.name);
                    }
                    else {
                        WeaponItemModel summonedWeaponItemModel = Jallatro.Utils.ItemUtil.GetItemModel(summonedWeapon) as WeaponItemModel;
                        if (summonedWeaponItemModel == null) {
                            Debug.LogWarning("Summoned unit weapon " + summonedWeapon.name + " does not have a WeaponItemModel component.");
                        }
                        else {
                            summonedWeaponItemModel.level = summonLevel;
                            summonedWeaponItemModel.rank = summonRank;
                        }
                    }
                }

                // The summon takes the configured layer, not the leader's.
                summonedUnit.layer = layer.Value;

                Attack summonedAttack = summonedUnit.GetComponent<Attack>();
                if (summonedAttack == null) {
                    Debug.LogWarning("Summoned unit " + summonedUnit.name + " does not have an Attack component.");
                }
                else {
                    summonedAttack.TargetMask = GetMaskFromInt(targetMask);
                }

                if (BattleManager.instance == null) {
                    Debug.LogWarning("Unable to add building stat modifiers to summoned unit " + summonedUnit.name);
                }
                else {
                    // Stat modifiers are added before spell points are set from the unit's ability
                    // cost.
                    BattleManager.instance.AddUnitStatsModifiers(summonedUnit);
                }

                UnitStats summonedStats = summonedUnit.GetComponent<UnitStats>();
                if (summonedStats == null) {
                    Debug.LogWarning("Summoned unit " + summonedUnit.name + " does not have a UnitStats component.");
                }
                else {
                    int startSpellPoints = Jallatro.Utils.ActiveAbilityUtil.GetAbilitySpellPointCost(summonedUnit);
                    // The summon starts with exactly enough spell points for one cast of its
                    // ability, as both its current and starting value.
                    summonedStats.SpellPoints = startSpellPoints;
                    summonedStats.StartingSpellPoints = startSpellPoints;
                }

                DestroyableObject summonedDestroyable = summonedUnit.GetComponent<DestroyableObject>();
                if (summonedDestroyable == null) {
                    Debug.LogWarning("Summoned unit " + summonedUnit.name + " does not have a DestroyableObject component.");
                }
                else {
                    summonedDestroyable.Aggro(null, false, false);
                    // A lifetime of 0 passes this check, so DestroyIn(0) is called.
                    if (summonedLifetime.Value >= 0f) {
                        summonedDestroyable.DestroyIn(summonedLifetime.Value);
                    }
                }

                PlayMakerFSM summonedNPC = Jallatro.Utils.PlayMakerUtil.GetPlayMakerFSM(summonedUnit, PlayMakerFsmName.NPC);
                if (summonedNPC != null) {
                    GameObject unitToFollow = leader;

                    DestroyableObject leaderDestroyable = leader.GetComponent<DestroyableObject>();
                    // The summon follows the leader unless the leader has no DestroyableObject, or
                    // is already destroyed while SwapHero has a current hero; in those cases it
                    // follows SwapHero's current hero when a SwapHero instance exists.
                    if (leaderDestroyable == null || (leaderDestroyable.destroyed && SwapHero.instance != null && SwapHero.instance.currentHero != null)) {
                        if (SwapHero.instance != null) {
                            unitToFollow = SwapHero.instance.currentHero;
                        }
                    }

                    // The NPC FSM must expose a GameObject variable named "Leader" for the follow
                    // target to be set.
                    FsmGameObject fsmGameObject = summonedNPC.FsmVariables.GetFsmGameObject("Leader");
                    fsmGameObject.Value = unitToFollow;
                }

                if (killOnLeaderDeath.Value && summonedDestroyable != null) {
                    // The leader gets a DestroyOnDeath component if it lacks one, and every summon
                    // from every cast is appended to its list.
                    DestroyOnDeath leaderDestroyOnDeath = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<DestroyOnDeath>(leader);
                    leaderDestroyOnDeath.unitsToDestroy.Add(summonedDestroyable);
                }

                Invulnerable invulnerable = summonedUnit.AddComponent<Invulnerable>();
                // Gives the fresh summon half a second of invulnerability.
                invulnerable.SetDuration(0.5f);

                // Positioning uses the requested count, not the number of units spawned so far, so
                // the mapping stays the same even when some spawns fail.
                PositionSummonedUnit(summonedUnit, i, summonCount, summonLocations, leader.transform.position);

                PFX.Notify(summonedUnit, "UNIT_SPAWNED", 0.1f);

                // seeing a delay and unspawned weapons unless we wait.
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Always returns MAX_SUMMON_LOCATIONS entries so each index keeps its angle; blocked slots
        /// stay in the list with isValid false. Slot i lies at i*30 degrees in the leader's local
        /// space: slot 0 at (0,0,3) straight ahead, slot 3 at local right, slot 6 behind and slot 9
        /// at local left.
        /// </summary>
        private List<SummonLocation> GenerateSummonLocations(GameObject leader) {
            List<SummonLocation> summonLocations = new List<SummonLocation>();

            float sliceOffset = Mathf.PI / 6f; // 30 degrees
            for (int i = 0; i < MAX_SUMMON_LOCATIONS; i++) {
                SummonLocation summonLocation = new SummonLocation();
                summonLocations.Add(summonLocation);

                float sliceRotation = i * sliceOffset;
                float locationX = SUMMON_DISTANCE * Mathf.Sin(sliceRotation);
                float locationZ = SUMMON_DISTANCE * Mathf.Cos(sliceRotation);

                // TransformPoint applies the leader's position, rotation and scale to the local
                // offset.
                Vector3 perfectPosition = leader.transform.TransformPoint(new Vector3(locationX, 0f, locationZ));
                Vector3 fromLeaderToPosition = perfectPosition - leader.transform.position; // direction
                fromLeaderToPosition.Normalize();

                LayerMask rayMask = (LayerMask) 262401; //  walls  | props  | buildings
                RaycastHit raycastHit;
                // A 0.5-radius sphere swept from the leader toward the slot over SUMMON_DISTANCE.
                // Any hit on the masked layers means the slot is not reachable in a straight line,
                // so the slot is skipped.
                bool blocked = Physics.SphereCast(leader.transform.position, 0.5f, fromLeaderToPosition, out raycastHit, SUMMON_DISTANCE, rayMask);
                if (blocked) {
                    continue;
                }

                LayerMask navMask = 1 << NavMesh.GetAreaFromName("Walkable");
                NavMeshHit navHit;
                // The slot must have a Walkable navmesh point within 1 unit. The stored position
                // is that snapped point rather than the ideal ring point.
                bool foundSpot = NavMesh.SamplePosition(perfectPosition, out navHit, 1f, navMask);
                if (!foundSpot) {
                    continue;
                }

                summonLocation.isValid = true;
                summonLocation.position = navHit.position;
                // Valid slots face outward, away from the leader.
                summonLocation.rotation = Quaternion.LookRotation(fromLeaderToPosition);
            }

            return summonLocations;
        }

        /// <summary>
        /// This works in three passes. First, starting at the mapped slot and wrapping forward, it
        /// claims the first valid slot no other summon holds. Next, it takes the first valid slot
        /// even if occupied. If every slot is invalid, it puts the unit at the leader's position
        /// with its rotation unchanged. For example, with three summons the mapping is 0, 4, 8; if
        /// slot 4 is blocked, the second unit takes slot 5.
        /// </summary>
        private void PositionSummonedUnit(GameObject summonedUnit, int summonIndex, int summonCount, List<SummonLocation> summonLocations, Vector3 fallbackPosition) {
            int[] locationMapping = GetLocationMapping(summonCount);
            if (locationMapping == null) {
                // failsafe for logic errors
                summonedUnit.transform.position = fallbackPosition;
                return;
            }

            int locationIndex = 0;
            // With a matching count the index is always in range; the else branch reuses the last
            // mapped slot.
            if (summonIndex < locationMapping.Length) {
                locationIndex = locationMapping[summonIndex];
            }
            else {
                locationIndex = locationMapping[locationMapping.Length - 1];
                Debug.LogWarning("invalid summon index " + summonIndex + ", max length is " + locationMapping.Length);
            }

            // find location not used by another summoned unit
            for (int i = 0; i < MAX_SUMMON_LOCATIONS; i++) {
                if (locationIndex >= summonLocations.Count) {
                    // Wraps the search past slot 11 back to slot 0.
                    locationIndex = 0;
                }
                
                SummonLocation summonLocation = summonLocations[locationIndex];

                if (summonLocation.isValid && summonLocation.unit == null) {
                    summonedUnit.transform.position = summonLocation.position;
                    summonedUnit.transform.rotation = summonLocation.rotation;
                    // Marks the slot as taken so later summons in this batch move on.
                    summonLocation.unit = summonedUnit;

                    return;
                }

                locationIndex++;
            }

            // could not find unused locations, just use first valid location
            for (int i = 0; i < MAX_SUMMON_LOCATIONS; i++) {
                if (locationIndex >= summonLocations.Count) {
                    locationIndex = 0;
                }

                SummonLocation summonLocation = summonLocations[locationIndex];

                if (summonLocation.isValid) {
                    summonedUnit.transform.position = summonLocation.position;
                    summonedUnit.transform.rotation = summonLocation.rotation;

                    return;
                }

                locationIndex++;
            }

            // failsafe for no valid locations
            summonedUnit.transform.position = fallbackPosition;
        }

        /// <summary>
        /// Each table spreads the given count as evenly as the 30-degree slots allow. For example,
        /// 2 uses slots 1 and 11, flanking straight ahead at plus and minus 30 degrees, and 3 uses
        /// 0, 4 and 8, 120 degrees apart. Any count outside 1 to 12 returns null.
        /// </summary>
        private int[] GetLocationMapping(int summonCount) {
            int[] locationMapping = null;

            switch (summonCount) {
            case 1:
                locationMapping = new int[] { 0 };
                break;
            case 2:
                locationMapping = new int[] { 1, 11 };
                break;
            case 3:
                locationMapping = new int[] { 0, 4, 8 };
                break;
            case 4:
                locationMapping = new int[] { 1, 5, 7, 11 };
                break;
            case 5:
                locationMapping = new int[] { 0, 2, 5, 7, 10 };
                break;
            case 6:
                locationMapping = new int[] { 1, 3, 5, 7, 9, 11 };
                break;
            case 7:
                locationMapping = new int[] { 0, 1, 3, 5, 7, 9, 11 };
                break;
            case 8:
                locationMapping = new int[] { 1, 2, 4, 5, 7, 8, 10, 11 };
                break;
            case 9:
                locationMapping = new int[] { 0, 1, 2, 3, 5, 7, 9, 10, 11 };
                break;
            case 10:
                locationMapping = new int[] { 0, 1, 2, 4, 5, 6, 7, 8, 10, 11 };
                break;
            case 11:
                locationMapping = new int[] { 0, 1, 2, 3, 4, 5, 7, 8, 9, 10, 11 };
                break;
            case 12:
                locationMapping = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
                break;
            default:
                Debug.LogWarning("SpawnUnits can only support up to " + MAX_SUMMON_LOCATIONS + " summons");
                break;
            }

            return locationMapping;
        }

        /// <summary>
        /// ORs one bit per listed layer. Masking with 31 keeps the shift within 0 to 31, so layers
        /// 8 and 9 give 768, and an empty array gives 0.
        /// </summary>
        private LayerMask GetMaskFromInt(FsmInt[] layers) {
			LayerMask layerMask = (LayerMask) 0;
			foreach( FsmInt layer in layers ) {
                layerMask |= (1 << (layer.Value & 31));
			}
			return layerMask;
		}

		/// <summary>
		/// One ring slot. The unit field records which summon claimed it in the first positioning
		/// pass; isValid stays false when the slot is blocked or off the navmesh.
		/// </summary>
		private class SummonLocation {
            public GameObject unit;

            public bool isValid;
            public Vector3 position = Vector3.zero;
            public Quaternion rotation = Quaternion.identity;
        }
    }
}
