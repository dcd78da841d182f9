/*
 * Each frame looks for the closest Guardians-layer collider within 10 units and, on finding one,
 * attaches a buff particle effect to it. removeTheMod hides that effect and removes statsMod from
 * the target's UnitStats when the target leaves range. Once the building's DestroyableObject
 * reports destroyed, pendingRemoval blocks any new buff and removeTheMod runs on every later
 * frame.
 */
using UnityEngine;
using Jallatro.Utils;

public class BuffBuilding : GameBehaviour {

    bool isBuffing = false;
    bool pendingRemoval = false;
    UnitStatsModifier statsMod = new UnitStatsModifier() {
        Speed = 0.1f
    };
    GameObject buffTarget;
    GameObject buffFX;

    void Update() {
        var statsCheck = gameObject.GetComponent<DestroyableObject>();
        if (statsCheck.destroyed) {
            pendingRemoval = true;
            removeTheMod();
        }
        
        Collider hero = GetClosestCollider(10, LayerMask.GetMask("Guardians"));
        if (isBuffing) {
            if (hero == null) {
                removeTheMod();
            }            
        } else {
            // pendingRemoval is never reset, so a destroyed building never picks a new target.
            if (hero != null && !pendingRemoval) {
                buffTarget = hero.gameObject;
                buffObject();
            }
        }
    }

    void buffObject() {
        isBuffing = true;
        Debug.Log("Some code has been deprecated in BuffBuilding");
        if (buffFX != null) {
            Destroy(buffFX);
        }
        buffFX = Instantiate(MonoBehaviourSingleton<UltraAssetManager>.instance.ResourcesLoad("Prefab/particles/buffFX")) as GameObject;
        buffFX.SetActive(true);
        buffFX.transform.parent = buffTarget.transform;
        buffFX.transform.position = buffTarget.transform.position;
    }

    void OnDestroy() {
        Destroy(buffFX);
    }

    /// <summary>
    /// Safe to call again after the buff is gone, because both the effect and the target are
    /// null-checked first.
    /// </summary>
    void removeTheMod() {
        isBuffing = false;
        if (buffFX != null) {
            buffFX.SetActive(false);
        }
        if (buffTarget != null) {
            UnitStats targetStats = buffTarget.GetComponent<UnitStats>();
            targetStats.RemoveModifier(statsMod);
        }
    }
}
