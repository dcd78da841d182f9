/*
 * Receives the target GameObject after a projectile has damaged it.
 */
using UnityEngine;

public interface IOnProjectileDamage
{
    void OnProjectileDidDamage(GameObject target);
}
