/*
 * Drops rewards when this object is defeated, at most once. Drop runs directly or after a delay
 * through Invoke. It asks the battle manager's current manifest which loot rarity and which
 * resources this object yields and spawns a doober for each, then rolls the health and critical
 * potion chances. Last, it sends the global LOOT_DROP PlayMaker event. SpawnLoot creates each
 * doober through BattleHelper and places it one unit above this object.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Utils;

public class LootDropper : GameBehaviour
{
    /// <summary>
    /// Set by the first Drop and never reset, so any later delayed or direct call does nothing.
    /// </summary>
    private bool m_dropped;

    public void Drop(float delay)
    {
        // Invoke looks the method up by name, so renaming the parameterless Drop would stop
        // delayed drops from running.
        Invoke("Drop", delay);
    }

    public void Drop()
    {
        if (!m_dropped)
        {
            m_dropped = true;

            // Manifest loot and resources are skipped when there is no battle manager, no current
            // manifest, or the battle is a self-attack battle.
            bool hasCurrentManifest = BattleManager.instance != null && BattleManager.instance.CurrentManifest != null && !BattleManager.instance.CurrentManifest.isSelfAttackBattle;
            if (hasCurrentManifest)
            {
                ItemRarity itemRarity = BattleManager.instance.CurrentManifest.CollectLoot(gameObject);
                if (itemRarity != ItemRarity.Default)
                {
                    SpawnLoot(BattleHelper.instance.GetLootDooberResourceName(itemRarity));
                }

                List<string> resourceNames = BattleManager.instance.CurrentManifest.CollectResources(gameObject);
                foreach (string resourceName in resourceNames)
                {
                    ResourceTypeConfig resourceTypeConfig = ResourceHelper.instance.GetResourceTypeConfig(resourceName);
                    // A resource with no config, or whose config has hasDoober false, is still
                    // collected by the manifest but shows no doober.
                    if (resourceTypeConfig != null && resourceTypeConfig.hasDoober)
                    {
                        SpawnLoot(resourceName.ToString());
                    }
                }
            }

            // Potions roll only when IsInFTUECampaignLevel returns false.
            bool isFTUECampaign = !MonoBehaviourSingleton<FTUEManager>.instance.IsInFTUECampaignLevel();
            if (isFTUECampaign && BattleManager.instance != null && BattleManager.instance.CurrentManifest != null)
            {
                // Random.value lies in 0 to 1, so a chance of 0.25 gives a potion about one drop
                // in four, and each potion rolls on its own.
                if (Random.value < BattleManager.instance.CurrentManifest.chanceOfHealthPotion)
                {
                    SpawnLoot("HealthPotion");
                }

                if (Random.value < BattleManager.instance.CurrentManifest.chanceOfCritPotion)
                {
                    SpawnLoot("CriticalPotion");
                }
            }

            PlayMakerUtil.SendGlobalEvent("LOOT_DROP");
        }
    }

    public void SpawnLoot(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            Debug.LogWarning("LootDropper.SpawnLoot: resource name is empty.", gameObject);
            return;
        }

        GameObject doobGameObject = BattleHelper.instance.CreateDoober(resourceName, false);
        if (doobGameObject == null)
        {
            Debug.LogWarning("LootDropper.SpawnLoot: failed to create doober " + resourceName + ".", gameObject);
            return;
        }

        doobGameObject.transform.position = new Vector3(
            transform.position.x,
            transform.position.y + 1,
            transform.position.z
        );
    }
}
