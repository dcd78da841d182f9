/*
 * Undoes EnableDamageMultiplier by taking the UnitStatsModifier that action stored, detaching it
 * and destroying the component.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("disables damage multiplier")]
    public class DisableDamageMultiplier : FsmStateAction
    {
        [RequiredField]
        public FsmObject modifierObject;

	    public DisableDamageMultiplier()
	    {
	    }

	    public override void OnEnter()
	    {
		    // A null value, or anything that is not a UnitStatsModifier, casts to null and is
		    // ignored.
		    UnitStatsModifier statsModifier = modifierObject.Value as UnitStatsModifier;
		    if (statsModifier != null) {
			    statsModifier.Detach ();
			    UnityEngine.Object.Destroy (statsModifier);
		    }

		    Finish ();
	    }
    }
}
