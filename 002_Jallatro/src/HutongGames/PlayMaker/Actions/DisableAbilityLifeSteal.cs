/*
 * Returns a caster's life steal to its UnitStats value by calling DisableAbilityLifeSteal on the
 * target's UnitStats. It undoes what EnableAbilityLifeSteal sets.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Reset life steal to use whatever is in UnitStats.")]
    public class DisableAbilityLifeSteal : FsmStateAction
    {
        public FsmOwnerDefault casterFsmGameObject;

	    public DisableAbilityLifeSteal()
	    {
	    }

	    public override void OnEnter()
	    {
	        GameObject go = this.Fsm.GetOwnerDefaultTarget (casterFsmGameObject);
	        // When the target or its UnitStats is missing, the action does nothing and still
	        // finishes.
	        if (go != null) {
			    UnitStats unitStats = go.GetComponent<UnitStats> ();
			    if (unitStats != null) {
				    unitStats.DisableAbilityLifeSteal ();
			    }
	        }
		    
		    Finish ();
	    }
    }
}
