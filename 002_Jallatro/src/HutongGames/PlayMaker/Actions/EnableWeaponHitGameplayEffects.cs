/*
 * Installs a callback on the caster's Attack component, so that each weapon hit attaches the
 * effects of modifierGameObject to the target that was hit, through EffectUtil. The callback stays
 * in place after this action finishes, until DisableWeaponHitGameplayEffects clears it.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Applies effects to weapon hits.")]
    public class EnableWeaponHitGameplayEffects : FsmStateAction
    {
        public FsmOwnerDefault casterFsmGameObject;

		[RequiredField]
		[Tooltip("Game object that has GameplayEffects components; We'll make a copy of this object for each person hit, and call Attach on any Effects on this object ")]
		public FsmGameObject modifierGameObject;

        
	    public EnableWeaponHitGameplayEffects()
	    {
	    }

	    public override void Reset()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (modifierGameObject.Value != null) {
			    AddWeaponHitListener ();
		    }

		    Finish ();
	    }

	    private void AddWeaponHitListener() {
		    GameObject target = this.Fsm.GetOwnerDefaultTarget (casterFsmGameObject);
		    Attack attack = target.GetComponent<Attack> ();
		    // This assignment replaces any callback already set on the Attack.
		    attack.ApplyWeaponHitEffectsCallback = OnWeaponHit;
	    }

	    private void OnWeaponHit(GameObject target) {
		    // The variable is checked again at hit time because it may have been cleared after the
		    // listener was installed.
		    if (modifierGameObject.Value != null) {
                GameObject go = this.Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
			    // The caster is resolved again on every hit and passed as the first argument.
			    EffectUtil.AttachEffect (go, target, modifierGameObject.Value, string.Empty, 0);
		    }
	    }
    }
}
