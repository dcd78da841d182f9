/*
 * Fans successive projectiles out around the vertical axis: the first flies straight, and the rest
 * alternate sides at growing angles while keeping their speed.
 */
using UnityEngine;

public class SpreadWeaponFireDelegate : WeaponFireDelegate {

	public float degreesBetweenProjectiles = 30;
	private int m_projectileModifiedIndex;

	public override void ModifyProjectile (GameObject owner, GameObject target, GameObject projectile) {

		base.ModifyProjectile (owner, target, projectile);

		m_projectileModifiedIndex++;

		if (m_projectileModifiedIndex == 1) { // nothing happens for the "first" bullet
			return;
		}

		bool isEven = (m_projectileModifiedIndex % 2) == 0;

		int sign = 1;
		if(isEven){
			sign = 1;
		}else{
			sign = -1;
		}

		Rigidbody body = projectile.GetComponent<Rigidbody> ();

		Vector3 vel = body.velocity;
		float vecMag = vel.magnitude;

		// With 30 degrees: projectile 2 turns +30, 3 turns -30, 4 turns +60 and 5 turns -60;
		// integer division pairs them.
		int indice = m_projectileModifiedIndex / 2;
		indice *= sign;
		projectile.transform.RotateAround (projectile.transform.position, Vector3.up, degreesBetweenProjectiles * indice);

		// Velocity is rebuilt along the new facing at the old speed.
		var newVel =  projectile.transform.forward * vecMag;
		Projectile projectScript = projectile.GetComponent<Projectile>();
		projectScript.SetVelocity(newVel);
	}
}
