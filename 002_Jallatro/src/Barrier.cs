/*
 * Switches a barrier's child colliders, NavMesh obstacles and particle systems on or off together,
 * and it starts switched off.
 */
using UnityEngine;

public class Barrier : MonoBehaviour 
{
	Collider[] m_colliders;
	
	NavMeshObstacle[] m_navMeshObstacles;

	ParticleSystem[] m_particleSystems;
	
	// Use this for initialization
	void Start() 
	{
		// The true argument includes inactive children, so parts under disabled objects are
		// toggled too.
		m_colliders = GetComponentsInChildren<Collider>(true);
		m_navMeshObstacles = GetComponentsInChildren<NavMeshObstacle>(true);

		m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);
		
		DeactivateBarrier();
	}

	public void ActivateBarrier()
	{
		UpdateBarrierState(true);
	}

	public void DeactivateBarrier()
	{
		UpdateBarrierState(false);
	}

	/// <summary>
	/// The null checks cover calls made before Start has collected the arrays; such calls do
	/// nothing, and Start then switches the barrier off.
	/// </summary>
	private void UpdateBarrierState(bool enabled)
	{
		if(m_colliders != null)
		{
			foreach(Collider collider in m_colliders)
			{
				collider.enabled = enabled;
			}
		}
		
		if(m_navMeshObstacles != null)
		{
			foreach(NavMeshObstacle navmeshObstacles in m_navMeshObstacles)
			{
				navmeshObstacles.enabled = enabled;
			}
		}

		if(m_particleSystems != null)
		{
			foreach(ParticleSystem particleSystem in m_particleSystems)
			{
				if(enabled)
				{
					particleSystem.Play();
				}
				else
				{
					particleSystem.Stop();
				}
			}
		}
	}
}
