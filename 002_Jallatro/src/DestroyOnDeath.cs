/*
 * Put on a leader: when the leader is destroyed, each unit in unitsToDestroy (its summons) that is
 * still alive starts its own destruction sequence.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestroyOnDeath : MonoBehaviour
{
	public List<DestroyableObject> unitsToDestroy = new List<DestroyableObject>();

	private void OnEnable()
	{
		Messenger.AddListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", OnDestroyableDestroyed);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", OnDestroyableDestroyed);
	}

	private void OnDestroyableDestroyed(GameObject destroyed, GameObject killer)
	{
		if (destroyed != gameObject)
		{
			return;
		}

		foreach (DestroyableObject unit in unitsToDestroy)
		{
			if (unit != null && !unit.destroyed)
			{
				unit.StartDestructionSequence();
			}
		}
		unitsToDestroy.Clear();
	}
}
