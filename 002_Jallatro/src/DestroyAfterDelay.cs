/*
 * Destroys its game object Delay seconds after it starts.
 */
using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour
{
	public float Delay;

	private void Start()
	{
		Destroy(gameObject, Delay);
	}
}
