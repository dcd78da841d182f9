/*
 * Base MonoBehaviour with query helpers for game objects: distance tests, overlap-sphere lookups,
 * choosing the closest valid target, and line-of-sight tests. GetClosestCollider keeps candidates
 * that are undestroyed DestroyableObjects, reachable for melee units and, on request, visible
 * through SphereCheck, then picks the nearest one by straight-line or path distance. SphereCheck
 * casts a horizontal sphere toward the target, and CheckRaycastHits decides from the nearest hits
 * whether the target is reached first.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Utils;

public class GameBehaviour : MonoBehaviour {
    /// <summary>
    /// Scratch list reused by every CheckRaycastHits call to avoid allocating; it is emptied before
    /// that method returns.
    /// </summary>
    private static List<RaycastHit> m_hitList = new List<RaycastHit>();

    public GameObject GameplayManager {
        get { return GameHelper.GetGameManager(); }
    }

    public bool IsInLayerMask(LayerMask mask) {
        return LayerUtil.IsInLayerMask(this.gameObject, mask);
    }

    /// <summary>
    /// Shortens the distance by half the target collider's extents length. Extents of (1,1,1) give
    /// about 0.87, so a target 5.5 away passes a check of 5. A destroyed reference raises
    /// MissingReferenceException, which yields false.
    /// </summary>
    public bool DistanceCheck(GameObject target, float distance) {
        bool result = false;

        try {
            if (this.transform && target && target.transform) {
                float colliderEstimatedSize = 0;

                if (target.GetComponent<Collider>()) {
                    colliderEstimatedSize = target.GetComponent<Collider>().bounds.extents.magnitude / 2;
                }

                if (Vector3.Distance(this.transform.position, target.transform.position) - colliderEstimatedSize <= distance) {
                    result = true;
                }
            }
        } catch (MissingReferenceException) {
        }

        return result;
    }

    /// <summary>
    /// Returns every collider in range, in the order Physics.OverlapSphere gives, without sorting.
    /// </summary>
    public Collider[] GetClosestColliders(float radius, LayerMask filter) {
        Collider[] colliders = Physics.OverlapSphere(this.transform.position, radius, filter);
        return colliders;
    }

    public Collider GetClosestRandomCollider(float radius, LayerMask filter) {
        Collider[] otherColliders = Physics.OverlapSphere(this.transform.position, radius, filter);

        if (otherColliders.Length == 0) {
            return null;  
        }

        // The integer overload of Random.Range excludes the maximum, so the index runs from 0 to
        // Length - 1.
        float randomIndex = UnityEngine.Random.Range(0, otherColliders.Length);
        return otherColliders[(int)randomIndex];
    }

    public Collider GetClosestCollider(float radius, LayerMask filter) {
        Collider[] otherColliders = Physics.OverlapSphere(this.transform.position, radius, filter);
        return GameBehaviour.GetClosestCollider(this.gameObject, otherColliders, false);
    }

    /// <summary>
    /// Uses the caller's own layer as the layer mask ignored by the sphere cast.
    /// </summary>
    public static Collider GetClosestCollider(GameObject gameObject, Collider[] otherColliders, bool sphereCheck = false) {
        return GameBehaviour.GetClosestCollider(
            gameObject,
            otherColliders, 
            sphereCheck, 
            (LayerMask)(1 << gameObject.gameObject.layer)
        );
    }

    /// <summary>
    /// Ties in straight-line distance go to the later candidate, because the comparison uses &lt;=.
    /// </summary>
    public static Collider GetClosestCollider(GameObject gameObject, Collider[] otherColliders, bool sphereCheck, LayerMask ignoreRaycastLayers, bool checkInvalidPath = true, bool factorUnitType = false) {
        Collider myCollider = gameObject.transform.GetComponent<Collider>();
        Vector3 position = gameObject.transform.position;
        Transform closestPos = null;

        foreach (Collider otherCollider in otherColliders) {
            DestroyableObject currObject = otherCollider.GetComponent<DestroyableObject>();
            Locomotion gameObjectLoc = gameObject.GetComponent<Locomotion>();
            bool isValidPath = (gameObjectLoc != null) ? gameObjectLoc.CanPathToPosition(otherCollider.gameObject.transform.position) : true;
            WeaponType gameObjectType = PlayMakerUtil.GetUnitWeaponType(gameObject);

            // Skips candidates without a live DestroyableObject, the caller's own collider,
            // targets a melee unit cannot path to (when checkInvalidPath is set), and targets that
            // fail the line-of-sight test (when sphereCheck is set).
            if (currObject == null || currObject.destroyed || otherCollider == myCollider ||
                (checkInvalidPath && gameObjectType == WeaponType.Melee && !isValidPath) ||
                (sphereCheck && !SphereCheck(gameObject, otherCollider, ignoreRaycastLayers))) {
                continue;
            }

            Transform currPos = otherCollider.gameObject.transform;

            // The first surviving candidate seeds the search and is then compared with itself.
            if (!closestPos) {
                closestPos = currPos;            
            }

            // Always prioritizes ranged or caster unit.
            if (!factorUnitType || gameObjectType == WeaponType.Ranged || gameObjectType == WeaponType.Caster) {           
                if (Vector3.Distance(position, currPos.position) <= Vector3.Distance(position, closestPos.position)) {
                    closestPos = currPos;
                }
            }

            // For melee units, we need to be more smarter.
            else {
                // Without a Locomotion both distances are 0, so the first survivor is kept. Only
                // melee units replace it, and only when the path is strictly shorter.
                float currPosDistance = (gameObjectLoc != null) ? gameObjectLoc.DistanceToPosition(currPos.position) : 0;
                float closestPosDistance = (gameObjectLoc != null) ? gameObjectLoc.DistanceToPosition(closestPos.position) : 0;

                // Prioritize the closest approachable enemy.
                if (gameObjectType == WeaponType.Melee && currPosDistance < closestPosDistance) {
                    closestPos = currPos;
                }
            }
        }

        Collider closestCollider = null;

        if (closestPos) {
            closestCollider = closestPos.GetComponent<Collider>();
        }

        return closestCollider;
    }

    protected bool SphereCheck(Collider targetCollider) {
        return SphereCheck(gameObject, targetCollider, (LayerMask)(1 << gameObject.layer));
    }

    protected bool HasRangedWeapon() {
        return HasRangedWeapon(gameObject);  
    }

    /// <summary>
    /// Looks only at the first Weapon found in the children; a caster weapon also counts as ranged.
    /// </summary>
    public static bool HasRangedWeapon(GameObject gameObject) {
        Weapon weapon = gameObject.GetComponentInChildren<Weapon>();

        if (weapon != null) {
            if (weapon.HasFlag(Weapon.WeaponFlags.Ranged) || weapon.HasFlag(Weapon.WeaponFlags.Caster)) {
                return true;
            }
        }

        return false;
    }

    public static bool SphereCheck(GameObject source, Collider targetCollider, LayerMask ignoreRaycasts, float radius = 0.5f) {
        bool foundCollider = false;

        if (source != null) {
            Collider sourceCollider = source.GetComponent<Collider>();

            if (sourceCollider != null) {
                if (targetCollider != null) {
                    Vector3 sourceCenter = sourceCollider.bounds.center;
                    Vector3 sourcePosition = sourceCollider.transform.position;

                    foundCollider = SphereCheck(sourceCenter, sourcePosition, targetCollider, ignoreRaycasts, radius);
                }
            }
        }

        return foundCollider;
    }

    public static bool SphereCheck(Vector3 sourceCenter, Vector3 sourcePosition, Collider targetCollider, LayerMask ignoreRaycasts, float radius = 0.5f) {
        bool foundCollider = false;

        if (targetCollider != null) {
            Bounds targetBounds = targetCollider.bounds;
            Vector3 targetCenter = targetBounds.center;

            // Ignore the y-axis.
            targetCenter.y = sourceCenter.y = 1;

            Ray ray = new Ray(sourceCenter, targetCenter - sourceCenter);
            // Hits exclude the ignored layers and layers 0, 2, 26 and 27.
            RaycastHit[] hits = Physics.SphereCastAll(ray.origin, radius, ray.direction, Vector3.Distance(sourceCenter, targetCollider.transform.position), ~((int)ignoreRaycasts | 1 | (1 << 27) | 4 | (1 << 26)));
            foundCollider = GameBehaviour.CheckRaycastHits(hits, targetCollider);
        }

        return foundCollider;
    }

    /// <summary>
    /// Walks the non-trigger hits nearest first. The target counts as seen if it is hit before any
    /// collider whose transform is more than 0.5 from the target's, so a close blocker stops it but
    /// a collider right beside the target does not.
    /// </summary>
    private static bool CheckRaycastHits(RaycastHit[] hits, Collider targetCollider) {
        bool foundCollider = false;

        if (hits == null || hits.Length == 0) {
            return foundCollider;
        }

        for (int i = 0; i < hits.Length; i++) {
            RaycastHit hit = hits[i];

            if (hit.collider.isTrigger) {
                continue;
            }

            m_hitList.Add(hit);
        }

        if (m_hitList.Count == 0) {
            return foundCollider;
        }

        m_hitList.Sort(GameBehaviour.CompareRaycastHitDistanceAscending);

        foreach (RaycastHit hit in m_hitList) {
            Collider collider = hit.collider;

            if (collider == targetCollider) {
                foundCollider = true;
                break;
            }

            float distanceToTarget = Vector3.Distance(collider.transform.position, targetCollider.transform.position);

            if (distanceToTarget > 0.5f) {
                break;
            }
        }

        m_hitList.Clear();

        return foundCollider;
    }

    private static int CompareRaycastHitDistanceAscending(RaycastHit a, RaycastHit b) {
        if (b.distance < a.distance) {
            return 1;
        } else if (b.distance > a.distance) {
            return -1;
        } else {
            return 0;
        }
    }
}
