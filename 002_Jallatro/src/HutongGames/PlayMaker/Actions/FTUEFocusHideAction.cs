/*
 * Hides the FTUE click-focus UI when FTUEManager has one, then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class FTUEFocusHideAction : FsmStateAction
    {
	    public FTUEFocusHideAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (FTUEManager.instance.ftueClickFocus != null) {
			    FTUEManager.instance.ftueClickFocus.HideUI();
		    }
		    Finish ();
	    }
    }
}
