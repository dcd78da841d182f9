/*
 * Copies SwapHero's auto-pilot flag into a bool variable when both the singleton and the variable
 * exist, then finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Gets the auto pilot flag.")]
    public class GetAutoPilot : FsmStateAction
    {
		[RequiredField]
	    public FsmBool storeBool;

	    public GetAutoPilot()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (SwapHero.instance != null && storeBool != null)
		    {
			    storeBool.Value = SwapHero.instance.isAutoPilotEnabled;
		    }

		    Finish ();
	    }
    }
}
