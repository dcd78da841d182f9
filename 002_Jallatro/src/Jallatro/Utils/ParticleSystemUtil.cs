/*
 * Particle helpers: StopEmitters ends the emission of every particle system on an object and its
 * children; particles already emitted play out.
 */
using UnityEngine;

namespace Jallatro.Utils
{
	public static class ParticleSystemUtil
	{
		public static void StopEmitters(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			foreach (ParticleSystem particleSystem in go.GetComponentsInChildren<ParticleSystem>())
			{
				particleSystem.Stop();
			}
		}
	}
}
