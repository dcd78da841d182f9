/*
 * Plays an object's particle effects for named PFX events (PFX.Notify/PFX.Play): its own entries
 * plus the defaults that PFXManager gives for its item type. Effects come from the object pool, at
 * the object's position (or following it) and go back to the pool after their duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start merges in the defaults and has PFXManager cache every effect prefab, including those
/// listed by IPFXControl components. Fire then picks the entries whose eventName matches and spawns
/// each one from the pool, now or after a delay. Defaults are merged once, by whichever of Start or
/// GetAllPFXForEvent runs first.
/// </summary>
public class PFXController : MonoBehaviour
{
	public List<PFXEntry> effects = new List<PFXEntry>();

	private bool m_defaultsAdded;

	private void Start()
	{
		AddDefaultEffects();

		foreach (PFXEntry entry in effects)
		{
			MonoBehaviourSingleton<PFXManager>.instance.Cache(entry.pfx);
		}
		foreach (IPFXControl control in GetComponents<IPFXControl>())
		{
			List<GameObject> list = control.PFXList();
			if (list != null)
			{
				foreach (GameObject pfx in list)
				{
					MonoBehaviourSingleton<PFXManager>.instance.Cache(pfx);
				}
			}
		}
	}

	private void AddDefaultEffects()
	{
		// Both Start and GetAllPFXForEvent call this, so without the flag the defaults would be
		// appended to effects twice.
		if (m_defaultsAdded)
		{
			return;
		}
		m_defaultsAdded = true;

		List<PFXEntry> defaults = MonoBehaviourSingleton<PFXManager>.instance.GetDefaultEffects(this);
		if (defaults != null)
		{
			effects.AddRange(defaults);
		}
	}

	public PFXEntry[] GetAllPFXForEvent(string eventName)
	{
		AddDefaultEffects();
		// Entries without a prefab are skipped. Every entry that matches the event fires, not just
		// the first one.
		return effects.FindAll(entry => entry != null && entry.pfx != null && entry.eventName == eventName).ToArray();
	}

	public void Fire(string eventName, float delay)
	{
		if (delay > 0f)
		{
			// The delayed fire runs as a coroutine on this object, so it is dropped if the object
			// is deactivated or destroyed before the delay ends.
			StartCoroutine(FireDelayed(eventName, delay));
			return;
		}

		foreach (PFXEntry entry in GetAllPFXForEvent(eventName))
		{
			if (entry.behavior == PFXBehavior.Follow)
			{
				FireWithFollow(gameObject, entry, transform.position);
			}
			else
			{
				FireWithTransform(entry, transform.position);
			}
		}
	}

	private IEnumerator FireDelayed(string eventName, float delay)
	{
		yield return new WaitForSeconds(delay);
		Fire(eventName, 0f);
	}

	public void FireWithTransform(PFXEntry entry, Vector3 position)
	{
		GameObject pfx = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(entry.pfx, position + entry.offset, transform.rotation);
		MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(pfx, entry.duration);
	}

	public void FireWithFollow(GameObject target, PFXEntry entry, Vector3 position)
	{
		GameObject pfx = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(entry.pfx, position + entry.offset, target.transform.rotation);
		// The world position is kept when the effect is parented, so it starts where it was
		// spawned and then moves with the target.
		pfx.transform.SetParent(target.transform, true);
		MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(pfx, entry.duration);
	}
}
