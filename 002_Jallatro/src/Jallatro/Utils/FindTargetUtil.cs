using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Utils
{ 
    public static class FindTargetUtil
    {
        // Any valid target that is not within our attack range must be less than 50 in pathing distance.
        // It should never be found to be that distance unless it's out of reach. We're just protecting ourselves from combat bugs.
        private const float VALID_TARGET_MAX_PATHING_DISTANCE = 50f;

        // Only target units we have a chance to actually reach by extending our normal attack range by this buffer amount. We use
        // this to not acquire targets we can't reach. Every unit tries stepping around by various distances to reposition, so if
        // we just use the exact attack range the movement may fail since it'll be a bit ahead of repositioning.
        private const float ATTACK_RANGE_BUFFER = 5f;

        /// <summary>
        /// Finds the highest threat target that is also a valid target.
        /// </summary>
        public static GameObject FindTargetWithHighestThreat(GameObject owner)
        {
            if (owner == null) return null;

            ThreatTracker tracker = owner.GetOrCreateComponent<ThreatTracker>();
            foreach (var threatEntry in tracker.threats)
            {
                if (IsValidTarget(owner, threatEntry.source))
                {
                    return threatEntry.source;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the highest threat valid target whose threat is at least the current target's threat times the given multiplier.
        /// </summary>
        public static GameObject FindTargetWithBiggerThreat(GameObject owner, GameObject currTarget, float threatMultiplier)
        {
            if (owner == null) return null;

            ThreatTracker tracker = owner.GetOrCreateComponent<ThreatTracker>();
            float originalThreatLevel = tracker.GetThreatLevel(currTarget) * threatMultiplier;

            // The threat entries are already sorted from highest to lowest. We start at the highest and work our way down until we find
            // a target that is a valid target and has a higher threat level than our current target's threat level. Once we find one,
            // we stop searching and return with the best target we can find. If we hit the end without finding anything, null is returned.
            foreach (var threatEntry in tracker.threats)
            {
                if (threatEntry.level >= originalThreatLevel && IsValidTarget(owner, threatEntry.source))
                {
                    // We've found a valid target that meets our criteria.
                    return threatEntry.source;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the target with the highest threat towards squad.
        /// </summary>
        public static GameObject FindTargetWithHighestThreatToSquad(GameObject owner)
        {
            if (SwapHero.instance == null) return null;
            GameObject bestTarget = null;
            float bestThreat = 0f;
            List<GameObject> game_object_list = SwapHero.instance.heroes;
            foreach (GameObject heroInSquad in game_object_list)
            {
                if (heroInSquad == null) continue;

                ThreatTracker tracker = heroInSquad.GetOrCreateComponent<ThreatTracker>();
                foreach (var threatEntry in tracker.threats)
                {
                    if (threatEntry.level > bestThreat && IsValidTarget(owner, threatEntry.source))
                    {
                        bestTarget = threatEntry.source;
                        bestThreat = threatEntry.level;
                    }
                }
            }

            return bestTarget;
        }

        /// <summary>
        /// Finds the target that a squad member is currently attacking. Ignores when the squad member isn't attacking a target.
        /// </summary>
        public static GameObject FindRandomTargetSquadIsAttacking(GameObject owner)
        {
            if (SwapHero.instance == null) return null;

            List<GameObject> candidates = new List<GameObject>();
            List<GameObject> game_object_list = SwapHero.instance.heroes;
            foreach (GameObject heroInSquad in game_object_list)
            {
                if (heroInSquad == null) continue;

                Attack attack = heroInSquad.GetComponent<Attack>();
                if (attack != null && attack.Target != null)
                {
                    candidates.Add(attack.Target);
                }
            }

            return GetRandomValidTarget(owner, candidates);
        }

        /// <summary>
        /// Finds the target that a squad member is currently movign towards. Ignores when the squad member isn't moving.
        /// </summary>
        public static GameObject FindRandomTargetSquadIsChasing(GameObject owner)
        {
            if (SwapHero.instance == null) return null;

            List<GameObject> candidates = new List<GameObject>();
            List<GameObject> game_object_list = SwapHero.instance.heroes;
            foreach (GameObject heroInSquad in game_object_list)
            {
                if (heroInSquad == null) continue;

                Locomotion locomotion = heroInSquad.GetComponent<Locomotion>();
                if (locomotion != null && locomotion.ChaseTarget != null)
                {
                    candidates.Add(locomotion.ChaseTarget);
                }
            }

            return GetRandomValidTarget(owner, candidates);
        }

        /// <summary>
        /// Finds the closest target within the owner's attack range.
        /// </summary>
        public static GameObject FindClosestTargetWithinAttackRange(GameObject owner, LayerMask targetMask)
        {
            if (owner == null) return null;

            UnitStats stats = owner.GetComponent<UnitStats>();
            if (stats == null) return null;

            GameObject closestTarget = null;
            float closestTargetRelativeDistance = float.MaxValue;

            // Get all the target candidates within given distance.
            float searchRange = stats.AttackRange + ATTACK_RANGE_BUFFER;
            List<GameObject> candidates = GetValidTargetsWithinGivenRange(owner, searchRange, targetMask);

            foreach (GameObject candidate in candidates)
            {
                float relativeDistance;
                if (DistanceUtil.IsInRelativeAttackRange(owner, candidate, 0.8f, 0f, out relativeDistance) && relativeDistance < closestTargetRelativeDistance)
                {
                    // Closer than current valid target candidate and within valid threshold range.
                    closestTarget = candidate;
                    closestTargetRelativeDistance = relativeDistance;
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// Finds the closest target within the owner's attack range and also closer than provided target by a certain distance threshold.
        /// </summary>
        public static GameObject FindCloserTargetWithinAttackRange(GameObject owner, GameObject currTarget, LayerMask targetMask, float distanceThreshold)
        {
            if (owner == null) return null;

            UnitStats stats = owner.GetComponent<UnitStats>();
            if (stats == null) return null;

            // Calculate the relative distance between our current target and the owner. Make it the max threshold that a
            // new target must worse than to consider selecting it.
            float currTargetRelativeDistance = float.MaxValue;
            if (currTarget != null && DistanceUtil.CalculateRelativeAttackRange(owner, currTarget, 0.8f, 0f, out currTargetRelativeDistance))
            {
                // We have a current target and were able to calculate its relative distance. Set the minimum threshold of range for potential new targets.
                currTargetRelativeDistance -= distanceThreshold;
            }

            GameObject closestTarget = null;
            float foundTargetRelativeDistance = float.MaxValue;

            // Get all the target candidates within given distance.
            float searchRange = stats.AttackRange + ATTACK_RANGE_BUFFER;
            List<GameObject> candidates = GetValidTargetsWithinGivenRange(owner, searchRange, targetMask);

            foreach (GameObject candidate in candidates)
            {
                float targetDistance;
                if (DistanceUtil.IsInRelativeAttackRange(owner, candidate, 0.8f, 0f, out targetDistance) && targetDistance < currTargetRelativeDistance && targetDistance < foundTargetRelativeDistance)
                {
                    // Closer than current target and valid target candidate and within valid threshold range.
                    closestTarget = candidate;
                    foundTargetRelativeDistance = targetDistance;
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// Finds the closest target within a given distance.
        /// </summary>
        public static GameObject FindClosestTargetWithinGivenRange(GameObject owner, float givenRange, LayerMask targetMask, bool usePathingDistance)
        {
            if (owner == null) return null;

            GameObject closestTarget = null;
            float closestTargetDistance = float.MaxValue;

            List<GameObject> candidates = GetValidTargetsWithinGivenRange(owner, givenRange, targetMask);

            foreach (GameObject candidate in candidates)
            {
                float distance;
                if (DistanceUtil.CalculateDistance(owner, candidate, usePathingDistance, out distance) && distance < closestTargetDistance)
                {
                    // Closer than current target and valid target candidate and within valid threshold range.
                    closestTarget = candidate;
                    closestTargetDistance = distance;
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// Finds the closest target within a given distance and also closer than provided target by a certain distance threshold.
        /// </summary>
        public static GameObject FindCloserTargetWithinGivenRange(GameObject owner, GameObject currTarget, float givenRange, LayerMask targetMask, bool usePathingDistance, float distanceThreshold)
        {
            if (owner == null) return null;

            // Calculate the distance between our current target and the owner. Make it the max threshold that a
            // new target must worse than to consider selecting it.
            float currTargetDistance = float.MaxValue;
            if (currTarget != null && DistanceUtil.CalculateDistance(owner, currTarget, usePathingDistance, out currTargetDistance))
            {
                // We have a current target and were able to calculate its relative distance. Set the minimum threshold of range for potential new targets.
                currTargetDistance -= distanceThreshold;
            }

            GameObject closestTarget = null;
            float foundTargetDistance = float.MaxValue;

            List<GameObject> candidates = GetValidTargetsWithinGivenRange(owner, givenRange, targetMask);

            foreach (GameObject candidate in candidates)
            {
                float targetDistance;
                if (DistanceUtil.CalculateDistance(owner, candidate, usePathingDistance, out targetDistance) && targetDistance < currTargetDistance && targetDistance < foundTargetDistance)
                {
                    // Closer than current target and valid target candidate and within valid threshold range.
                    closestTarget = candidate;
                    foundTargetDistance = targetDistance;
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// Finds all valid targets, meaning all alive and targetable DestroyableObjects on the correct layer mask and within attack range.
        /// </summary>
        private static List<GameObject> GetValidTargetsWithinGivenRange(GameObject owner, float givenRange, LayerMask targetMask)
        {
            List<GameObject> candidates = new List<GameObject>();

            if (owner != null)
            {
                // Find all targets within attack range that are on one of our target masks.
                Collider[] colliders = Physics.OverlapSphere(owner.transform.position, givenRange, targetMask);
                if (colliders != null)
                {
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        GameObject target = colliders[i].gameObject;

                        if (IsValidTarget(owner, target))
                        {
                            candidates.Add(target);
                        }
                    }
                }
            }

            return candidates;
        }

        /// <summary>
        /// Picks a random valid target from the list of target candidates else null if no valid targets were found.
        /// </summary>
        private static GameObject GetRandomValidTarget(GameObject owner, List<GameObject> candidates)
        {
            GameObject bestTarget = null;

            if (candidates != null && candidates.Count > 0)
            {
                // Find all valid targets in the candidate list.
                List<GameObject> validTargets = new List<GameObject>();

                foreach (GameObject candidate in candidates)
                {
                    if (IsValidTarget(owner, candidate))
                    {
                        validTargets.Add(candidate);
                    }
                }

                if (validTargets.Count > 0)
                {
                    // Randomly pick one of the valid targets.
                    int randomIndex = Random.Range(0, validTargets.Count);
                    bestTarget = validTargets[randomIndex];
                }
            }

            return bestTarget;
        }

        /// <summary>
        /// Determines whether the specified target is a valid target for the owner.
        /// </summary>
        private static bool IsValidTarget(GameObject owner, GameObject target)
        {
            // If our objects are not null and they are alive, make sure the target is in our valid combat range.
            if (owner != null && target != null)
            {
                DestroyableObject destroyable = target.GetComponent<DestroyableObject>();
                if (destroyable != null && !destroyable.destroyed && destroyable.isTargetable)
                {
                    float distance;

                    // Check if this is within the owner's reach.
                    if (DistanceUtil.IsInRelativeAttackRange(owner, target, 0.8f, 1f, out distance))
                    {
                        return true;
                    }

                    // Check if they are somewhat close to us if they are out of reach intentionally.
                    if (DistanceUtil.CalculateDistance(owner, target, true, out distance))
                    {
                        if (distance <= VALID_TARGET_MAX_PATHING_DISTANCE)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
