/*
 * Lets a unit spawned from a plot rally the rest: AggroPlotAllies makes every other living unit
 * spawned under the plot's SpawnPoints aggro onto aggroer, skipping the ally passed in.
 */
using UnityEngine;

public class SpawnedFromPlot : MonoBehaviour 
{

	public GameObject plot;
	public SpawnPoint spawnPoint;

	public void AggroPlotAllies(GameObject ally, GameObject aggroer) 
	{
		if(plot == null) {
			return;
		}

		SpawnPoint[] spawns = plot.GetComponentsInChildren<SpawnPoint>();
		foreach(SpawnPoint spawn in spawns) {
			GameObject unit = spawn.spawnedUnit;
			if(unit == null || unit == ally) {
				continue;
			}

			DestroyableObject iDestroyable = unit.GetComponent<DestroyableObject>();
			if(iDestroyable != null && !iDestroyable.destroyed)
				iDestroyable.Aggro(aggroer, false, true);
		}
	}
}
