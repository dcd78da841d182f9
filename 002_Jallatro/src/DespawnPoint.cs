/*
 * Removes from the battle the unit that the SpawnPoint on the same object spawned, sending
 * UNIT_DESPAWNED to the unit and to this point's PFX.
 */
using UnityEngine;
using Jallatro.Utils;

public class DespawnPoint : MonoBehaviour
{
	public void DespawnUnit()
	{
		SpawnPoint spawnPoint = GetComponent<SpawnPoint>();
		if (spawnPoint == null || spawnPoint.spawnedUnit == null)
		{
			return;
		}

		GameEventUtil.SendGameObjectEvent(new GameEventData {
			sender = gameObject,
			receiver = spawnPoint.spawnedUnit,
			eventName = "UNIT_DESPAWNED"
		});
		PFX.Notify(gameObject, "UNIT_DESPAWNED");
		spawnPoint.DestroySpawn();
	}
}
