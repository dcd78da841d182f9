/*
 * Keeps a zone's barriers up until its fight is over. Every half second it rescans its children
 * and stops at the first untriggered AmbushActivator, the first SpawnPoint that hasn't spawned, or
 * any spawned unit whose DestroyableObject is not destroyed. When nothing blocks, it deactivates
 * every child Barrier, stops polling and removes this component. A zone with no ambushes or spawn
 * points opens on the first check, which runs immediately in Start.
 */
using UnityEngine;
using System.Collections;

public class SpawnZone : MonoBehaviour 
{

	private SpawnPoint[] m_spawnPoints;
	private AmbushActivator[] m_ambushes;
	private Coroutine m_routine;

	private void Start()
	{
		m_routine = StartCoroutine(this.Check());
	}

	private IEnumerator Check()
	{
		while(true) {
			this.CheckForFighters();
			yield return new WaitForSeconds(0.5f);
		}
	}

	private void CheckForFighters() 
	{
		m_spawnPoints = this.GetComponentsInChildren<SpawnPoint>();
		m_ambushes = this.GetComponentsInChildren<AmbushActivator>();

		if(m_ambushes != null && m_ambushes.Length >= 0) {
			foreach(AmbushActivator ambush in m_ambushes) {
				if(!ambush.hasTriggered) {
					return;
				}
			}
		}

		if(m_spawnPoints != null && m_spawnPoints.Length >= 0) {
			// Check for spawned units.
			for(int i = 0; i < m_spawnPoints.Length; i++) {
				SpawnPoint spawnPoint = m_spawnPoints[i];
				if(!spawnPoint.hasSpawned) {
					return;
				}
			}
					
			// Check if the character is dead.
			for(int i = 0; i < m_spawnPoints.Length; i++) {
				SpawnPoint spawnPoint = m_spawnPoints[i];
				if(spawnPoint.spawnedUnit != null) {
					DestroyableObject iDestroyable = spawnPoint.spawnedUnit.GetComponent<DestroyableObject>();
					if(iDestroyable != null && !iDestroyable.destroyed) {
						return;
					}
				}
			}
		}

		// Deactivate barrier if it's nearby.
		Barrier[] barriers = this.GetComponentsInChildren<Barrier>();
		foreach(Barrier barrier in barriers) {
			barrier.DeactivateBarrier();
		}
		
		this.StopCoroutine(m_routine);
		m_routine = null;
		Destroy(this);
		return;
	}

}
