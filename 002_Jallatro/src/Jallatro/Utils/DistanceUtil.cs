/*
 * Decides whether an attacker is close enough to hit a target. IsInRelativeAttackRange combines
 * CalculateRelativeAttackRange, which widens the attacker's stat range by the two units' sizes,
 * with CalculateDistance, and then requires line of sight for non-melee weapons. Failures come
 * back as false returns, with float.MaxValue or 0 left in the out value.
 */
using UnityEngine;
using Jallatro.Helpers;

namespace Jallatro.Utils
{
	public static class DistanceUtil
	{
        // uses relative attack range from attacker to target to determine whether or not to attack the target
        public static bool IsInRelativeAttackRange(GameObject attacker, GameObject target, float attackRangeFactor, float unitSizeFactor, out float storeResult)
        {
            // Stays float.MaxValue unless the target is accepted, so a rejected target never
            // compares as nearer than an accepted one.
            storeResult = float.MaxValue;
            float relativeAttackRange = 0f;
            float distanceToTarget = 0f;
            // Uses straight-line distance, not pathing distance, and the check is inclusive, so a
            // distance exactly equal to the range passes.
            if (attacker != null && target != null
                && CalculateRelativeAttackRange(attacker, target, attackRangeFactor, unitSizeFactor, out relativeAttackRange) 
                && CalculateDistance(attacker, target, false, out distanceToTarget) 
                && distanceToTarget <= relativeAttackRange)
            {
                bool isMeleeReady = false;
                WeaponType weaponType = PlayMakerUtil.GetUnitWeaponType(attacker);
                bool hasLOSToTarget = true;
                Attack attack = attacker.GetComponent<Attack>();
                if (attack != null && !attack.skipSphereCheckBeforeAttacking)
                {
                    // Runs only when the attacker has an Attack with
                    // skipSphereCheckBeforeAttacking off; otherwise line of sight is assumed.
                    hasLOSToTarget = GameBehaviour.SphereCheck(attacker, target.GetComponent<Collider>(), 1 << attacker.layer, 0.5f);
                }
                // Net effect: melee weapons pass regardless of line of sight, while every other
                // weapon type needs it.
                if (weaponType != WeaponType.Melee && hasLOSToTarget)
                {
                    isMeleeReady = true;
                }
                else if (weaponType == WeaponType.Melee)
                {
                    isMeleeReady = true;
                }

                if (isMeleeReady)
                {
                    storeResult = distanceToTarget;
                    return true;
                }
            }

            return false;
        }

        public static bool CalculateRelativeAttackRange(GameObject attacker, GameObject target, float attackRangeFactor, float unitSizeFactor, out float storeResult)
        {
            storeResult = 0f;
            if (attacker != null && target != null)
            {
                UnitStats attackerStats = attacker.GetComponent<UnitStats>();
                UnitStats targetStats = target.GetComponent<UnitStats>();
                // Fails only when the attacker lacks UnitStats or either object is null.
                if (attackerStats != null)
                {
                    float attackerUnitScale = attackerStats.UnitSize * attackerStats.UnitScale;
                    // A target without UnitStats counts as size 1.
                    float targetUnitScale = (targetStats != null) ? (targetStats.UnitSize * targetStats.UnitScale) : 1f;
                    float attackRange = attackerStats.AttackRange * attackRangeFactor; // attack range * enemy size factor
                    float averageUnitSize = (attackerUnitScale + targetUnitScale) / 2; // only gets average because target is ~3x larger than many attackers
                    averageUnitSize *= unitSizeFactor;

                    // Example: AttackRange 4 with factor 1.5 gives 6; sizes 1x1 and 3x1 average to
                    // 2; with unitSizeFactor 1 the result is 8.
                    storeResult = attackRange + averageUnitSize;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the distance between two gameObjects
        /// </summary>
        /// <param name="from">Gameobject</param>
        /// <param name="to">Gameobject</param>
        /// <returns>Whether a distance could be calculated; the distance is stored in storeResult</returns>
        public static bool CalculateDistance(GameObject from, GameObject to, bool usePathingDistance, out float storeResult)
        {
            storeResult = float.MaxValue;
            if (from != null && to != null)
            {
                if (usePathingDistance)
                {
                    Locomotion locomotion = from.GetComponent<Locomotion>();
                    if (locomotion != null)
                    {
                        storeResult = locomotion.DistanceToPosition(to.transform.position);
                    }
                }
                else
                {
                    storeResult = Vector3.Distance(from.transform.position, to.transform.position);
                }
            }

            // False for a null endpoint, or with pathing for an object without Locomotion, since
            // both leave MaxValue in place.
            return !Mathf.Approximately(storeResult, float.MaxValue);
        }
    }
}
