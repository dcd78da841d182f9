/*
 * Base of the game's managers: MonoBehaviourSingleton<X>.instance (also read as X.instance) is the
 * scene's X, or a new GameObject named after X holding one when the scene has none. The instance
 * found is cached and registered in MonoBehaviourSingletons.instances, so a session restart can
 * destroy every manager; once destroyed, the next read looks it up or creates it again. The base
 * declares no Unity messages, so subclasses keep their own private Awake and OnDestroy.
 */
using UnityEngine;

public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T m_instance;

	public static T instance
	{
		get
		{
			// A destroyed instance compares equal to null, so it is replaced here.
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<T>();

				if (m_instance == null)
				{
					m_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}

				MonoBehaviourSingletons.instances.Add(m_instance);
			}

			return m_instance;
		}
	}
}
