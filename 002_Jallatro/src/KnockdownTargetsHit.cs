/*
 * On projectile damage, applies an impact force from this object onto the target.
 */
using UnityEngine;

public class KnockdownTargetsHit : MonoBehaviour, IOnProjectileDamage
{
    public void OnProjectileDidDamage(GameObject target)
    {
        Impact.ResolveImpactForce(this.gameObject, target, 1f, false, 0f, true, 0f);
    }
}
