using UnityEngine;

using Jallatro.Utils;

/// <summary>
/// the weaponfiredelegate can be used to handle certain behaviors of weapon firing
/// This can handle things like
/// 
/// Multiprojectile
///  - subclass this and override the BeginFire and EndFire events so that
///    the weapon will fire more than one projectile.
/// </summary>
public class WeaponFireDelegate : MonoBehaviour
{
	/// <summary>
	/// The projectile prefab.  When set in the editor.  This will be the base
	/// projectile.
	/// </summary>
	public GameObject projectilePrefab;
	
	/// <summary>
	/// The number of projectiles to create.  Useful for breaking off multiple
	/// projectiles
	/// </summary>
	public int projectileCount = 1;
	
	/// <summary>
	/// The priority of the delegate.  Useful for overriding firing behaviors.
	/// </summary>
	public int priority = 1;
	
	/// <summary>
	/// Raises the begin fire event.  This can be used in conjunction with the 
	/// OnEndFire to create a burst.
	/// </summary>
	public virtual void BeginFire()
	{
		if(this.projectilePrefab == null)
		{
			Debug.LogWarning("kinda weird that you didn't set a projectile");
		}
	}
	
	/// <summary>
	/// Creates the projectile.  this allows a user to create the projectile for.
	/// generally, prefab instantiation should happen in the child classes.  the
	/// parent will create a projectile out of the pool manager
	/// </summary>
	/// <returns>The projectile.</returns>
	public virtual GameObject CreateProjectile()
	{		
		return MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(this.projectilePrefab);
	}
	
	/// <summary>
	/// Raises the modify projectile event.  This allows a user to modify the 
	/// projectile after it is created.  as a hack, the projectile should already
	/// be put in the correct position in the game world.
	/// </summary>
	/// <param name="owner">Owner.</param>
	/// <param name="projectile">Projectile.</param>
	public virtual void ModifyProjectile(GameObject owner, GameObject target, GameObject projectile)
	{
		// do nothing here
	}
	
	/// <summary>
	/// Raises the end fire event.  This is called after the weapon is done firing.
	/// </summary>
	public virtual void EndFire()
	{
		Destroy(this);
	}
}
