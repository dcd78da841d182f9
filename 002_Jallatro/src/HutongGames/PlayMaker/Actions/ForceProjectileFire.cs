/*
 * Fires a projectile by calling OnProjectileFire(false) on the first Weapon found on the caster or
 * its children.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Works even if the unit doesn't normally fire projectiles; Doesn't fire on Projectile_pre")]
    public class ForceProjectileFire : FsmStateAction
    {
        public FsmOwnerDefault casterFsmGameObject;

        public FsmString TriggeringEventName;

	    public ForceProjectileFire()
	    {
	    }

	    public override void Reset()
	    {
	    }

	    public override void OnEnter()
	    {
		    FireProjectile ();
		    Finish ();
	    }

	    private void FireProjectile() {
		    if (TriggeringEventName != null) {
			    // The comparison is an exact, case-sensitive match. A null event name, or any
			    // other value, goes on to fire.
			    if (TriggeringEventName.Value == "PROJECTILE_PRE")
				    return;
		    }

		    GameObject target = this.Fsm.GetOwnerDefaultTarget (casterFsmGameObject);
		    if (target != null) {
			    Weapon weapon = target.GetComponentInChildren<Weapon> ();
			    if (weapon != null) {
				    weapon.OnProjectileFire (false);
			    }
		    }
	    }
    }
}
