/*
 * Keeps a deduplicated list of boss-fight enemies. Adding, removing and counting first prune it,
 * but pruning starts only after Trigger. KillAllEnemies deals huge damage to each remaining enemy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BossBattleEnemyGroup : MonoBehaviour {
  private bool m_hasTriggered;

  private List<GameObject> enemies =  new List<GameObject>();

  public void AddEnemy(GameObject go) {
    SanitizeEnemies();
    if (go != null && !enemies.Contains(go)) {
      enemies.Add(go);
    }
  }

  public void RemoveEnemy(GameObject go) {
    SanitizeEnemies();
    if (enemies.Contains(go)) {
      enemies.Remove(go);
    }
  }

  public int GetEnemyCount() {
    SanitizeEnemies();
    return enemies.Count;
  }

  public bool HasTriggered() {
    return m_hasTriggered;
  }

  public void Trigger() {
    m_hasTriggered = true;
  }


  private void SanitizeEnemies() {

    // Before Trigger, destroyed or inactive enemies still count.
    if (!m_hasTriggered) {
      return;
    }
    // Destroyed Unity objects also compare equal to null, so they are dropped here before
    // GetComponent is called on them.
    enemies.RemoveAll(item => item == null);

    // Walking backward keeps the indices of unvisited entries valid after RemoveAt.
    for (int i = enemies.Count - 1; i >= 0; i--) {
      var go = enemies[i];
      var destroyableObject = go.GetComponent<DestroyableObject>();
      if (destroyableObject == null || destroyableObject.destroyed || !go.activeInHierarchy) {
        enemies.RemoveAt(i);
      }
    }
  }
  public void KillAllEnemies() {
    // Iterating a copy lets the list change during the loop.
    var listCopy = enemies.ToArray();
    foreach (var e in listCopy) {
      if (e != null) {
        var destroyableObject = e.GetComponent<DestroyableObject>();
        if (destroyableObject != null) {
          destroyableObject.Attacked(new DamageInfo(SwapHero.instance.currentHero, 1000000f));
        }
      }
    }
  }
}
