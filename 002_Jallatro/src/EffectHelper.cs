/*
 * Instantiates an effect prefab under each affected object and lets every GameplayEffect inside it
 * try to attach on behalf of the caster. An instance in which none succeed is destroyed. Objects
 * without a DestroyableObject, or already marked destroyed, receive nothing, and the method
 * returns null for them.
 */
using UnityEngine;

public class EffectHelper
{
    public static void AttachEffect(GameObject caster, Collider[] colliders, GameObject effectPrefab)
    {
        foreach (Collider coll in colliders)
        {
            GameObject affected = coll.gameObject;
            // The per-object result is discarded, so batch callers cannot tell which objects
            // accepted the effect.
            AttachEffect(caster, affected, effectPrefab);
        }
    }

    public static GameObject AttachEffect(GameObject caster, GameObject affectedObject, GameObject effectPrefab)
    {
        DestroyableObject destr = affectedObject.GetComponent<DestroyableObject>();
        if (destr == null || destr.destroyed)
        {
            return null;
        }

        GameObject effect = Object.Instantiate<GameObject>(effectPrefab);
        if (effect != null)
        {
            effect.transform.SetParent(affectedObject.transform);
            // The instance snaps to its new parent's position and rotation. Child effects keep
            // their own offsets within the prefab.
            effect.transform.position = effect.transform.parent.position;
            effect.transform.rotation = effect.transform.parent.rotation;

            bool attached = false;
            GameplayEffect[] effects = effect.GetComponentsInChildren<GameplayEffect>();
            foreach (GameplayEffect gameplayEffect in effects)
            {
                if (gameplayEffect.OnAttach(caster))
                {
                    attached = true;
                }
            }

            // A single successful attach keeps the whole instance, including any effects in it
            // that refused.
            if (!attached)
            {
                Object.Destroy(effect);
            }
        }

        // Object.Destroy only takes effect at the end of the frame, so a rejected instance is
        // still returned here.
        return effect;
    }
}
