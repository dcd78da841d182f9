/*
 * Attaches pooled stat-modifier effects to units and looks up the modifier that an explosive
 * applies. AttachEffect checks the prefab, the target and its UnitStats before taking an instance
 * from the ObjectPoolManager, so a rejected effect takes nothing from the pool. GetExplosiveEffect
 * returns null at the first missing link.
 */
using UnityEngine;

public class EffectUtil
{
	/// <summary>
	/// Attaches an effect from an object pool.
	/// </summary>
	/// <param name="effectPrefab">Effect prefab</param>
	public static GameObject AttachEffect(GameObject caster, GameObject target, GameObject effectPrefab, string effectSource = "", int effectLevel = 0)
	{
		ComplexUnitStatsModifier effectModifier = effectPrefab.GetComponent<ComplexUnitStatsModifier>();
		if (effectModifier == null)
		{
			Debug.LogWarning("Unable to attach effect " + effectPrefab.name + ": ComplexUnitStatsModifier could not be found.");
			return null;
		}

		DestroyableObject destroyable = target.GetComponent<DestroyableObject>();
		// A target without DestroyableObject, or one already destroyed, gets no effect and no
		// warning.
		if (destroyable == null || destroyable.destroyed)
		{
			return null;
		}

		UnitStats stats = target.GetComponent<UnitStats>();
		// UnitStats decides whether this modifier is accepted, for example against stacking rules
		// held there.
		if (stats == null || !stats.CanAcceptModifier(effectModifier))
		{
			return null;
		}

		GameObject newEffect =
			MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(effectPrefab);
		if (newEffect != null)
		{
			// Source and level are written on the pooled instance, not on the prefab, before
			// Attach links caster and target.
			ComplexUnitStatsModifier modifier = newEffect.GetComponent<ComplexUnitStatsModifier>();
			modifier.source = effectSource;
			modifier.level = effectLevel;
			modifier.Attach(caster, target);
		}

		return newEffect;
	}

	public static ComplexUnitStatsModifier GetExplosiveEffect(GameObject explosiveObject)
	{
		ComplexUnitStatsModifier effect = null;
		if (explosiveObject != null)
		{
			Explosive explosive = explosiveObject.GetComponent<Explosive>();
			if (explosive != null && explosive.gameplayEffect != null)
			{
				effect = explosive.gameplayEffect.GetComponent<ComplexUnitStatsModifier>();
			}
		}

		return effect;
	}
}
