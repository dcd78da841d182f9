/*
 * Dismisses the current FTUE message through FTUEManager's message display when one is present,
 * and finishes either way.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Dismiss FTUE Message")]
    public class FTUEMessageDisplayDismissAction : FsmStateAction
    {
	    public FTUEMessageDisplayDismissAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (FTUEManager.instance.ftueMessageDisplay != null) {
			    FTUEManager.instance.ftueMessageDisplay.DismissMessage();
		    }
		    Finish ();
	    }
    }
}
