/*
 * Spawns one or two CityGuard units once, when Spawn runs directly or after an Invoke delay,
 * unless this object sits on layer 17. Each guard is placed at the hero, or at this object when no
 * hero is found. It gets an Invulnerable component with SetDuration(1), is turned toward a
 * direction the sphere cast finds open, and is announced with a UNIT_SPAWNED notification.
 */
using UnityEngine;
using Jallatro.Utils;

public class SpawnEnemiesOnDeath : GameBehaviour
{
    private bool m_spawned;

    public void Spawn(float delay)
    {
        Invoke("Spawn", delay);
    }

    public void Spawn()
    {
        if (!m_spawned)
        {
            m_spawned = true;

            bool isCulled = gameObject.layer == 17;
            if (!isCulled)
            {
                SpawnEnemies();
            }
        }
    }

    private void SpawnEnemies()
    {
        // Integer Random.Range excludes its upper bound, so spawnCount is 1 or 2 and angle is 360
        // or 180 degrees.
        int spawnCount = Random.Range(1, 3);
        float angle = 360f / spawnCount;

        GameObject hero = GameHelper.FindHero();
        for(int i = 0; i < spawnCount; i++)
        {
            Vector3 spawnPosition;
            if (hero)
            {
                spawnPosition = hero.transform.position;
            }
            else
            {
                spawnPosition = transform.position;
            }

            GameObject enemy = ItemUtil.InstantiateItem("CityGuard");
            if (enemy)
            {
                Invulnerable invulnerable = enemy.AddComponent<Invulnerable>();
                invulnerable.SetDuration(1);

                enemy.transform.position = spawnPosition;

                int checkSpawnablCound = 5;
                int probe = i;
                // Post-decrement from 5 allows up to six probes. Each probe turns the guard a
                // further angle times probe (from i) and casts a 0.5 radius sphere four units ahead,
                // stopping at the first clear direction. A blocked probe advances probe, not i.
                while(checkSpawnablCound-- >= 0)
                {
                    enemy.transform.Rotate(Vector3.up * angle * probe);
                    RaycastHit hit;
                    LayerMask raycastMask = 262401;
                    if (!Physics.SphereCast(spawnPosition, 0.5f, enemy.transform.forward, out hit, 4, raycastMask))
                    {
                        break;
                    }
                    else
                    {
                        ++probe;
                    }
                }
               
                PFX.Notify(this, "UNIT_SPAWNED");
            }
        }
    }
}
