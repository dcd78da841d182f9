/*
 * Clears the weapon-hit callback on the caster's Attack component, which removes the listener
 * installed by EnableWeaponHitGameplayEffects.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Disables effects to weapon hits.")]
    public class DisableWeaponHitGameplayEffects : FsmStateAction
    {
        public FsmOwnerDefault casterFsmGameObject;

	    public DisableWeaponHitGameplayEffects()
	    {
	    }

	    public override void Reset()
	    {
	    }

	    public override void OnEnter()
	    {
		    RemoveWeaponHitListener();
		    Finish();
	    }

	    private void RemoveWeaponHitListener() {
		    GameObject target = this.Fsm.GetOwnerDefaultTarget (casterFsmGameObject);
		    if (target) {
			    Attack attack = target.GetComponent<Attack> ();
			    if (attack) {
				    // The field is assigned null rather than having one handler removed, so
				    // whatever callback is currently set is dropped.
				    attack.ApplyWeaponHitEffectsCallback = null;
			    }
		    }
	    }
    }
}
