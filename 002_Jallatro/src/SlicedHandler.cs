/*
 * Prepares an object for slicing and then animates the pieces. PrepareForSlice strips nav
 * obstacles and colliders from the whole object. handleSlice strips the same from each piece, adds
 * a sphere collider, makes the piece's Rigidbody dynamic, light and damped, throws it upward with
 * random spread and spin, and attaches a SlicedPiece that removes it after TimeBeforeDestroy.
 */
using UnityEngine;
using System;

public class SlicedHandler : AbstractSliceHandler
{
	public float BounceSize = 20;
	public float Drag = 0.06f;
	public GameObject OnDestroyPFX;
	private bool hasBeenSliced;
	private float TimeBeforeDestroy = 1.2f;
	private GameObject[] m_slices;

	void Start()
	{

	}
	
	public override void PrepareForSlice()
	{
		AttemptToStripUnwantedComponents(gameObject);
	}

	private void AttemptToStripUnwantedComponents(GameObject go)
	{
		// only strip things we know that we definitely dont want
		NavMeshObstacle[] obstacles = go.GetComponentsInChildren<NavMeshObstacle>();
		for (int i = 0; i < obstacles.Length; ++i)
		{
			// Disabling first stops the component from acting right away, since Destroy only takes
			// effect at the end of the frame.
			obstacles[i].enabled = false;
			Destroy(obstacles[i]);
		}

		Collider[] colliders = go.GetComponentsInChildren<Collider>();
		for (int i = 0; i < colliders.Length; ++i)
		{
			colliders[i].enabled = false;
			Destroy(colliders[i]);
		}
	}

	public override void handleSlice(GameObject[] results) 
	{
		// Only the first set of results is handled; later calls return at once.
		if (hasBeenSliced) { return; }
		hasBeenSliced = true;

		m_slices = results;

		for (int i = 0; i < m_slices.Length; ++i)
		{
			GameObject slice = m_slices[i];
			AttemptToStripUnwantedComponents(slice);

			SphereCollider collider = slice.AddComponent<SphereCollider>();
			// Shrinks the collider to 80% of the radius it was given on creation.
			collider.radius = collider.radius * 0.8f;

			// The piece must already carry a Rigidbody; it is switched to dynamic with a mass of
			// 0.1.
			Rigidbody rb = slice.GetComponent<Rigidbody>();
			rb.isKinematic = false;
			rb.drag = Drag;
			rb.mass = 0.1f;

			Vector3 pushUp = Vector3.up * BounceSize;
			// With BounceSize at 20, the push starts at (0, 20, 0) and each axis shifts by up to
			// ±5, so the upward part falls between 15 and 25.
			float range = BounceSize / 4.0f;
			pushUp.x += UnityEngine.Random.Range(-range, range);
			pushUp.y += UnityEngine.Random.Range(-range, range);
			pushUp.z += UnityEngine.Random.Range(-range, range);

			 rb.AddForce(pushUp);
			// The random direction is normalised and then scaled to length 20, so every piece gets
			// a spin of the same strength.
			Vector3 randomRot = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f));
			randomRot.Normalize();
			randomRot *= 20.0f;
			rb.AddTorque(randomRot);

			SlicedPiece piece = slice.AddComponent<SlicedPiece>();		
			piece.OnDestroyPFX		= OnDestroyPFX;
			piece.TimeBeforeDestroy = TimeBeforeDestroy;
		}
	}
}
