/*
 * Stores the SwapHero singleton's current hero in storeObject. When no instance exists, the
 * variable keeps its previous value.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Gets the active hero.")]
    public class GetActiveHero : FsmStateAction
    {
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the closest object.")]
	    public FsmGameObject storeObject;		
		
	    public GetActiveHero()
	    {
	    }

	    public override void Reset()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (SwapHero.instance) {
			    storeObject.Value = SwapHero.instance.currentHero;
		    }
		    Finish ();
	    }
    }
}
