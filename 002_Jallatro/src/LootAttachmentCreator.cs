/*
 * On Start, rolls once and may attach one random prefab from LootAttachments as a child at local
 * origin.
 */
using System.Collections.Generic;
using UnityEngine;

public class LootAttachmentCreator : GameBehaviour
{
    public float PercentDrop = 0;
    public List<GameObject> LootAttachments = new List<GameObject>();

    private void Start()
    {
        // Because the comparison is strict, PercentDrop 0.25 drops about a quarter of the time,
        // and 0 never drops.
        float randomVal = UnityEngine.Random.Range(0f, 1f);
        if (randomVal<PercentDrop){
            // The integer Range excludes its maximum. If the list is empty, indexing throws.
            int indx = UnityEngine.Random.Range(0, LootAttachments.Count);
            GameObject loot = GameObject.Instantiate<GameObject>(LootAttachments[indx]);
            loot.transform.parent = transform;
            loot.transform.localPosition = new Vector3(0,0,0);
        }
    }
}
