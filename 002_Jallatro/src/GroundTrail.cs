/*
 * Leaves footprints behind a moving unit: every stepDistance it travels, a footprint from the
 * object pool is laid on the ground under it, kept in the scene's FootstepContainer (made and
 * cleared by the battle scene controllers) and returned to the pool after footprintLifetime.
 */
using UnityEngine;

public class GroundTrail : MonoBehaviour
{
	public static GameObject FootstepContainer;

	public GameObject footprintPrefab;
	public float stepDistance = 1f;
	public float footprintLifetime = 5f;

	private Vector3 m_lastStepPosition;

	private void Start()
	{
		m_lastStepPosition = transform.position;
	}

	private void Update()
	{
		if (footprintPrefab == null || FootstepContainer == null)
		{
			return;
		}

		Vector3 position = transform.position;
		if (Vector3.Distance(position, m_lastStepPosition) < stepDistance)
		{
			return;
		}
		m_lastStepPosition = position;

		GameObject footprint = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(footprintPrefab, new Vector3(position.x, 0.01f, position.z), transform.rotation);
		footprint.transform.SetParent(FootstepContainer.transform, true);
		MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(footprint, footprintLifetime);
	}
}
