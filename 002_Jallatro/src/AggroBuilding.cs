/*
 * Each frame looks for a collider on the Heroes layer within AggroRadius; the first time one is
 * found it spawns four CityGuard items at this building's position, and activeAggro stops it from
 * ever triggering again.
 */
using UnityEngine;
using Jallatro.Utils;

public class AggroBuilding : GameBehaviour {

    bool activeAggro = false;
    public int AggroRadius = 20;
    int minionsToSpawn = 4;

    void Update() {
        Collider hero = GetClosestCollider(AggroRadius, LayerMask.GetMask("Heroes"));
        if (!activeAggro) {
            if (hero != null) {
                activeAggro = true;
                initiateAggro();
            }
        }
    }

    void initiateAggro() {
        
        for (int i = 0; i < minionsToSpawn; i++) {
            GameObject go = ItemUtil.InstantiateItem("CityGuard", false);
            if (go) {
                go.transform.position = transform.position; 
            }
        }
    }
}
