/*
 * Registry of the MonoBehaviourSingleton instances, used to tear the managers down when the
 * session restarts. destroyAll asks for a full teardown: it is set when the session has to start
 * over from nothing (the player switches accounts during a cross-promotion, or the loader's block
 * button restarts the game), and while it is set the teardown also destroys the instances the
 * caller asked to keep. If it is still set when the app returns from a pause, the session restarts.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro;

public static class MonoBehaviourSingletons
{
	public static bool destroyAll;
	public static List<MonoBehaviour> instances = new List<MonoBehaviour>();

	/// <summary>
	/// Destroys the GameObject of every registered instance except those in exceptions, which stay
	/// registered; with destroyAll set the exceptions go too. Clears destroyAll.
	/// </summary>
	public static void DestroyAllInstances(bool immediate = false, List<MonoBehaviour> exceptions = null)
	{
		List<MonoBehaviour> kept = new List<MonoBehaviour>();

		foreach (MonoBehaviour instance in instances)
		{
			if (instance == null || kept.Contains(instance))
			{
				continue;
			}

			if (!destroyAll && exceptions != null && exceptions.Contains(instance))
			{
				kept.Add(instance);
			}
			else if (immediate)
			{
				Object.DestroyImmediate(instance.gameObject);
			}
			else
			{
				Object.Destroy(instance.gameObject);
			}
		}

		instances = kept;
		destroyAll = false;
	}

	/// <summary>
	/// Called when the app returns from a pause: a full teardown requested while the app was away
	/// restarts the session, which destroys the instances and reloads the start scene.
	/// </summary>
	public static void DestroyInstancesAfterPause()
	{
		if (destroyAll)
		{
			MonoBehaviourSingleton<SessionManager>.instance.RestartSession();
		}
	}
}
