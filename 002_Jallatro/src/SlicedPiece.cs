/*
 * After TimeBeforeDestroy seconds, spawns the optional effect at the piece's x and z at height
 * 0.2, removes the effect after 3 seconds, and destroys the piece. A guard keeps this to a single
 * run.
 */
using UnityEngine;

public class SlicedPiece : MonoBehaviour 
{
	public float TimeBeforeDestroy = 5;
	public GameObject OnDestroyPFX;
	private bool hasDoneDeath;

	void Start()
	{
		// Scheduled in Start rather than Awake, so a TimeBeforeDestroy set right after
		// AddComponent is the value used.
		Invoke("DoDeath", TimeBeforeDestroy);
	}

	private void DoDeath()
	{
		if (hasDoneDeath) { return; }

		hasDoneDeath = true;

		ShowDeathPFX(gameObject.transform.position);
		Destroy(gameObject);
	}

	private void ShowDeathPFX(Vector3 position)
	{
		if (OnDestroyPFX != null)
		{
			GameObject newPfx = Instantiate(OnDestroyPFX) as GameObject;

			Vector3 adjustedPosition = position;
			adjustedPosition.y = 0.2f;

			newPfx.transform.position = adjustedPosition;
			Destroy(newPfx, 3.0f);
		}
	}
}
