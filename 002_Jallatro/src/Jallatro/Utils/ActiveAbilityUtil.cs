/*
 * Decides whether a unit may fire the active ability held in a PlayMaker FSM, and whether doing so
 * is worthwhile right now. CanActivateAbility is the gate: a living owner that passes the
 * hero-control check and has enough spell points for the FSM's cost. ShouldActivateAbility then
 * picks a heuristic by the FSM template name, and reads the target layer, the enemy flag and the
 * explosion object from FSM variables. The private getters log a warning and return false with a
 * default out value when a variable is missing.
 */
using System;
using UnityEngine;
using Jallatro.Helpers;

namespace Jallatro.Utils
{
	public static class ActiveAbilityUtil
	{
        private const float NO_ENEMY_SUMMON_RANGE = 5f; // max range to check for enemies if we want to summon in our defenses
        private const float MIN_EXPLOSION_RANGE = 5.0f; // minimum expected range of an explosive, to account for mobile stats zeroing out power
        private const float AOE_HEAL_PERCENT_CHECK = 0.5f; // only heal if the unit is below 50% health, yo

        /// <summary>
        /// Returns 0 both when the owner has no active-ability FSM and when the FSM has no cost
        /// variable, so a result of 0 cannot tell a free ability from a missing one.
        /// </summary>
        public static int GetAbilitySpellPointCost(GameObject owner)
        {
            int cost = 0;
            PlayMakerFSM ability = PlayMakerUtil.GetPlayMakerFSM(owner, PlayMakerFsmName.ACTIVE_ABILITY);
            if(ability != null)
            {
                // The bool result is ignored; a failed lookup leaves cost at 0.
                GetSpellPointCost(ability, out cost);
            }

            return cost;
        }

        /// <summary>
        /// True only when the owner and the FSM exist, the owner is not destroyed, the hero check
        /// passes, UnitStats exists and SpellPoints &gt;= cost. For example, 3 points against a
        /// cost of 3 passes, and against a cost of 4 fails.
        /// </summary>
        public static bool CanActivateAbility(GameObject owner, PlayMakerFSM ability)
        {
            if (owner == null || ability == null)
            {
                return false;
            }

            DestroyableObject owenerDestroyable = owner.GetComponent<DestroyableObject>();
            if (owenerDestroyable == null || owenerDestroyable.destroyed)
            {
                return false;
            }

            // A layer-16 object that SwapHero reports as the living hero is blocked unless
            // autopilot is on; when SwapHero.instance is null this check is skipped.
            if (owner.layer == 16 && SwapHero.instance != null && SwapHero.instance.IsLivingHero(owner) && !SwapHero.instance.isAutoPilotEnabled)
            {
                return false;
            }

            UnitStats stats = owner.GetComponent<UnitStats>();
            int cost = 0;
            // A missing cost variable makes activation impossible rather than free.
            if (stats != null && GetSpellPointCost(ability, out cost))
            {
                if(stats.SpellPoints >= cost)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches on FsmTemplate.name, so ability.FsmTemplate must be non-null here or the
        /// access throws. Unknown templates log a warning and return false.
        /// </summary>
        public static bool ShouldActivateAbility(GameObject owner, PlayMakerFSM ability)
        {
            if (owner == null || ability == null)
            {
                return false;
            }

            bool canActivate = false;
            string templateName = ability.FsmTemplate.name;
            switch(templateName)
            {
                case "AOESpellAbility":
                    canActivate = ShouldActivateAOESpell(owner, ability);
                    break;
                // Storm, melee AOE, melee combo and projectile AOE share one rule: fire whenever
                // the owner's Attack component has a target.
                case "AOEStormAbility":
                    canActivate = ShouldActivateAOEStorm(owner);
                    break;
                case "MeleeAOEAbility":
                    canActivate = ShouldActivateMeleeAOE(owner);
                    break;
                case "MeleeComboAbility":
                    canActivate = ShouldActivateMeleeCombo(owner);
                    break;
                case "ProjectileAOEAbility":
                    canActivate = ShouldActivateProjectileAOE(owner);
                    break;
                case "SummonAbility":
                    canActivate = ShouldActivateSummon(owner, ability);
                    break;
                default:
                    Debug.LogWarning("ShouldActivateAbility: unsupported template " + templateName);
                    break;
            }

            return canActivate;
        }

        // helpers

        private static bool ShouldActivateAOESpell(GameObject owner, PlayMakerFSM ability)
        {
            // The explosion prefab comes from an FSM variable, and its Explosive supplies the
            // blast radius used as the search range.
            HutongGames.PlayMaker.FsmGameObject effect = ability.FsmVariables.GetFsmGameObject(PlayMakerVariable.EXPLOSION);
            if (effect == null || effect.Value == null)
            {
                Debug.LogWarning("ShouldActivateAOESpell: unable to find explosion object.");
                return false;
            }

            Explosive explosive = effect.Value.GetComponent<Explosive>();
            if (explosive == null)
            {
                Debug.LogWarning("ShouldActivateAOESpell: unable to find explosive component.");
                return false;
            }

            float range = explosive.blastRadius;
            // A zero radius could never reach anything, so the ability is treated as unusable.
            if (Mathf.Approximately(range, 0.0f))
            {
                Debug.LogWarning("ShouldActivateAOESpell: blast radius is zero.");
                return false;
            }

            LayerMask targetMask = 0;
            // Each of these lookups failing aborts with false before any physics query runs.
            if(!GetTargetLayerMask(ability, out targetMask))
            {
                Debug.LogWarning("ShouldActivateAOESpell: unable to get target mask.");
                return false;
            }

            bool targetEnemies = true;
            if(!GetTargetsEnemies(ability, out targetEnemies))
            {
                Debug.LogWarning("ShouldActivateAOESpell: unable to get target enemies value.");
                return false;
            }

            if(targetEnemies)
            {
                // Enemy spells search half the blast radius, raised to at least
                // MIN_EXPLOSION_RANGE. For example, radius 16 searches 8, and radius 6 gives 3,
                // which is raised to 5.
                range /= 2.0f;
                // add minimum explosion range so spells targeting enemies will still function while mobile stats are zeroed out
                range = Mathf.Max(MIN_EXPLOSION_RANGE, range);
                // Any collider on the target layer inside that range is enough to fire.
                GameObject closestEnemy = GetClosestTarget(owner, range, targetMask, false);

                if(closestEnemy != null)
                {
                    return true;
                }
            }
            else
            {
                // Friendly spells search the full blast radius. An effect whose name contains
                // "Heal" fires only if some overlapped unit is at or below half health, and
                // colliders without UnitStats are passed over; any other effect fires on the first
                // overlap.
                Collider[] overlaps = Physics.OverlapSphere(owner.transform.position, range, targetMask);
                foreach (Collider c in overlaps)
                {
                    // only heal if below 50% of max health
                    if (effect.Value.name.Contains("Heal"))
                    {
                        UnitStats stats = c.GetComponent<UnitStats>();
                        if (stats != null)
                        {
                            // Example: 40 of 100 hit points is below AOE_HEAL_PERCENT_CHECK, so
                            // the heal fires; 80 of 100 does not.
                            float healthPercent = stats.HitPoints / stats.MaxHitPoints;
                            if (healthPercent <= AOE_HEAL_PERCENT_CHECK)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // placeholder in case other types of spells are added that only check for friendlies
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool ShouldActivateAOEStorm(GameObject owner)
        {
            Attack attack = owner.GetComponent<Attack>();
            if(attack && attack.Target != null)
            {
                return true;
            }

            return false;
        }

        private static bool ShouldActivateMeleeAOE(GameObject owner)
        {
            Attack attack = owner.GetComponent<Attack>();
            if (attack && attack.Target != null)
            {
                return true;
            }

            return false;
        }

        private static bool ShouldActivateMeleeCombo(GameObject owner)
        {
            Attack attack = owner.GetComponent<Attack>();
            if (attack && attack.Target != null)
            {
                return true;
            }

            return false;
        }

        private static bool ShouldActivateProjectileAOE(GameObject owner)
        {
            Attack attack = owner.GetComponent<Attack>();
            if (attack && attack.Target != null)
            {
                return true;
            }

            return false;
        }

        private static bool ShouldActivateSummon(GameObject owner, PlayMakerFSM ability)
        {
            // The mask is read before the arena check, so a missing target-layer variable blocks
            // summoning even in arena mode.
            LayerMask targetMask = 0;
            if(!GetTargetLayerMask(ability, out targetMask))
            {
                Debug.LogWarning("ShouldActivateSummon: unable to get target mask.");
                return false;
            }

            // always summon in arena mode as initial summons will expire before even one opponent wave is defeated
            if (ArenaHelper.instance.IsArenaMode())
            {
                return true;
            }

            // if there are no enemies within given range, summon. else, save for a rainy day.
            GameObject closestEnemy = GetClosestTarget(owner, NO_ENEMY_SUMMON_RANGE, targetMask, false);
            // Anything on the target layer within NO_ENEMY_SUMMON_RANGE suppresses the summon.
            if(closestEnemy == null)
            {
                return true;
            }

            return false;
        }

        // casts a sphere around given GO and returns closest object with the given target mask
        private static GameObject GetClosestTarget(GameObject owner, float givenRange, LayerMask targetMask, bool doSphereCastCheck)
        {
            if (owner != null)
            {
                Collider[] overlaps = Physics.OverlapSphere(owner.transform.position, givenRange, targetMask);
                // Returns null for a null owner, or when GetClosestCollider picks nothing from the
                // overlaps.
                Collider closestEnemy = GameBehaviour.GetClosestCollider(owner, overlaps, doSphereCastCheck);
                if (closestEnemy != null)
                {
                    return closestEnemy.gameObject;
                }
            }

            return null;
        }

        // the only function that should be called to get the fsm IntVariable with PlayMakerVariable.SPELL_POINT_COST
        private static bool GetSpellPointCost(PlayMakerFSM ability, out int result)
        {
            if (ability != null)
            {
                HutongGames.PlayMaker.FsmInt cost = ability.Fsm.Variables.GetFsmInt(PlayMakerVariable.SPELL_POINT_COST);
                if (cost != null)
                {
                    result = cost.Value;
                    return true;
                }
                else
                {
                    Debug.LogWarning("GetSpellPointCost: unable to find spell point cost value for " + ability.name);
                }
            }
            else
            {
                Debug.LogWarning("GetSpellPointCost: ability is null");
            }

            // On failure the cost is 0, and CanActivateAbility treats that as "cannot activate".
            result = 0;
            return false;
        }

        private static bool GetTargetLayerMask(PlayMakerFSM ability, out LayerMask result)
        {
            if (ability != null)
            {
                HutongGames.PlayMaker.FsmInt fsmResult = ability.FsmVariables.GetFsmInt(PlayMakerVariable.TARGET_LAYER);
                if (fsmResult != null)
                {
                    // The FSM stores a layer index, which becomes a single-layer mask: index 9
                    // gives 1 << 9 = 512.
                    result = 1 << fsmResult.Value;
                    return true;
                }
                else
                {
                    Debug.LogWarning("GetTargetLayerMask: unable to find target layer value for " + ability.name);
                }
            }
            else
            {
                Debug.LogWarning("GetTargetLayerMask: ability is null");
            }

            result = 0;
            return false;
        }

        private static bool GetTargetsEnemies(PlayMakerFSM ability, out bool result)
        {
            if (ability != null)
            {
                HutongGames.PlayMaker.FsmBool fsmResult = ability.FsmVariables.GetFsmBool(PlayMakerVariable.TARGETS_ENEMIES);
                if (fsmResult != null)
                {
                    result = fsmResult.Value;
                    return true;
                }
                else
                {
                    Debug.LogWarning("GetTargetsEnemies: unable to find targets enemies value for " + ability.name);
                }
            }
            else
            {
                Debug.LogWarning("GetTargetsEnemies: ability is null");
            }

            // Defaults to true on failure, but ShouldActivateAOESpell returns on the false result
            // before using it.
            result = true;
            return false;
        }
    }
}
