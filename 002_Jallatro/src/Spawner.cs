/*
 * Spawns copies of Prefab while objects on layerMask are inside its trigger. It keeps at most
 * maxActive living spawns and destroys itself after maxSpawn spawns in total. Entering and staying
 * both advance a shared timer, which Spawn resets.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Utils;

public class Spawner : MonoBehaviour
{
	public LayerMask layerMask;
	public int spawnLayer = 17;
	public LayerMask targetLayerMask = 65536;

	public int maxActive = 2;
	public int maxSpawn = 5;
	public float delay = 2.0f;

	public GameObject Prefab;
	private int m_totalSpawned;
	private float m_timeSinceLastSpawn;

	private List<GameObject> m_spawned = new List<GameObject>();

	private void OnTriggerEnter(Collider other)
	{
		if(LayerUtil.IsInLayerMask(other.gameObject, layerMask)) {
			m_timeSinceLastSpawn += Time.deltaTime;
			if(m_timeSinceLastSpawn > delay && this.GetCurrentSpawned() < maxActive) {
				Spawn(other.gameObject);
			} else if(m_totalSpawned == 0) {
				Spawn(other.gameObject);
			}
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if(LayerUtil.IsInLayerMask(other.gameObject, layerMask)) {
			// Time is added once per overlapping collider in the mask, so two such colliders
			// advance the timer twice as fast.
			m_timeSinceLastSpawn += Time.deltaTime;
			if(m_timeSinceLastSpawn > delay && this.GetCurrentSpawned() < maxActive) {
				Spawn(other.gameObject);
			}
		}
	}


	/// <summary>
	/// Only spawns that still exist and have a DestroyableObject not marked destroyed are counted;
	/// removed objects are skipped.
	/// </summary>
	private int GetCurrentSpawned() 
	{
		int activeSpawned = 0;
		foreach(GameObject spawned in m_spawned) {
			if(spawned) {
				DestroyableObject spawnedDestroyable = spawned.GetComponent<DestroyableObject>();
				if(spawnedDestroyable && !spawnedDestroyable.destroyed) {
					activeSpawned++;
				}
			}
		}

		return activeSpawned;
	}

	private void Spawn(GameObject spawnedBy)
	{
		m_timeSinceLastSpawn = 0;
		GameObject spawn = ItemUtil.InstantiateItem(Prefab.name, false);
		spawn.layer = spawnLayer;
		// The spawn takes this spawner's x and z but is placed at height 0.
		spawn.transform.position = new Vector3(transform.position.x, 0, transform.position.z);

		if(GameHelper.GetSceneController() is AssaultSceneController) {
			spawn.transform.parent = GameHelper.GetCityGameObject().transform;
		} else {
			spawn.transform.parent = transform.parent;
		}

		Attack attack = spawn.GetComponent<Attack>();
		if(attack) {
			attack.TargetMask = targetLayerMask;
		}

		spawn.transform.rotation = gameObject.transform.rotation;

		m_spawned.Add(spawn);
		m_totalSpawned++;

		// With maxSpawn at 5, the fifth spawn destroys the spawner.
		if(m_totalSpawned >= maxSpawn) {
			PFX.Notify(gameObject, "DESTROYABLE_REMOVED");
			GameObject.Destroy(gameObject);
		}
		
	}

}
