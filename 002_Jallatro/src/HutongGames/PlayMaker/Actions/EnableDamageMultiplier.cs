/*
 * Adds a UnitStatsModifier to the state machine's owner that scales attack damage by
 * damageMultiplier times a level-based ability bonus. The modifier is attached to the caster and
 * stored in storeObject, so DisableDamageMultiplier can detach and destroy it later.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Applies damage multiplier")]
    public class EnableDamageMultiplier : FsmStateAction
    {
        public FsmOwnerDefault casterFsmGameObject;

		[RequiredField]
		public FsmObject storeObject;

        [Tooltip("Base damage gets multiplied by this amount while this action is active")]
		[RequiredField]
	    public FsmFloat damageMultiplier = 1.1f;

	    public EnableDamageMultiplier()
	    {
	    }

	    public override void OnEnter()
	    {
		    // The level comes from the state machine's int variable named by
		    // PlayMakerVariable.LEVEL.
		    FsmInt lvl = this.Fsm.GetFsmInt(PlayMakerVariable.LEVEL);
		    float targetDamageMultiplier = CalculateDamageMultiplier (damageMultiplier.Value, lvl.Value);

		    // create stat modifier
		    var modifier = base.Owner.AddComponent<UnitStatsModifier> ();
		    // The source string is built from the owner's name.
		    modifier.source = "DamageMultiplier_" + Owner.name;
		    modifier.AttackDamage = targetDamageMultiplier;
        
            GameObject target = this.Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
            // The resolved caster is passed as both arguments of Attach.
            modifier.Attach (target, target);

		    // store the modifier so we can destroy it later
		    storeObject.Value = modifier;

		    Finish ();
	    }

	    private float CalculateDamageMultiplier (float baseMultiplier, int abilityLevel)
	    {
		    float targetMult = baseMultiplier;
		    float bonMultiplier = UnitItemUtil.GetAbilityBonusMultiplier (abilityLevel);
		    // Example: a base of 1.1 with a bonus of 1.2 gives 1.32.
		    targetMult *= bonMultiplier;
		    return targetMult;
	    }
    }
}
