/*
 * Overrides the caster's life steal with lifeStealPercent through
 * UnitStats.EnableAbilityLifeSteal, until DisableAbilityLifeSteal reverts it.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Overrides the default life steal with the one defined in the ability.")]
    public class EnableAbilityLifeSteal : FsmStateAction
    {
        public FsmOwnerDefault casterFsmGameObject;

		[RequiredField]
	    public FsmFloat lifeStealPercent = 0f;

	    public EnableAbilityLifeSteal()
	    {
	    }

	    public override void OnEnter()
	    {
	        GameObject go = this.Fsm.GetOwnerDefaultTarget (casterFsmGameObject);
	        if (go != null) {
			    UnitStats unitStats = go.GetComponent<UnitStats> ();
			    if (unitStats != null) {
				    // The value is passed through unchanged. When the target or its UnitStats is
				    // missing, nothing changes and the action still finishes.
				    unitStats.EnableAbilityLifeSteal (lifeStealPercent.Value);
			    }
	        }

		    Finish ();
	    }
    }
}
