/*
 * Calls ResetCircle on the FTUEManager's click-focus object when it is present, and finishes in
 * the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class FTUEFocusResetAction : FsmStateAction
    {
	    public FTUEFocusResetAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (FTUEManager.instance.ftueClickFocus != null) {
			    FTUEManager.instance.ftueClickFocus.ResetCircle();
		    }
		    Finish ();
	    }
    }
}
