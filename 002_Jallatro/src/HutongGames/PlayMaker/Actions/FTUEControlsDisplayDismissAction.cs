/*
 * Hides the move, attack and force-attack control hints on the FTUEManager's controls display, if
 * one exists, and then finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Dismiss FTUE Controls display")]
    public class FTUEControlsDisplayDismissAction : FsmStateAction
    {
	    public FTUEControlsDisplayDismissAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    // When there is no display, nothing happens and the action still finishes.
		    if (FTUEManager.instance.ftueControlsDisplay != null) {
                FTUEManager.instance.ftueControlsDisplay.DeactivateMoveControls();
                FTUEManager.instance.ftueControlsDisplay.DeactivateAttackControls();
                FTUEManager.instance.ftueControlsDisplay.DeactivateForceAttackControls();
		    }
		    Finish ();
	    }
    }
}
