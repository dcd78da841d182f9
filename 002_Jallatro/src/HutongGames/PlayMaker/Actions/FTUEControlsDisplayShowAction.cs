/*
 * Shows the selected control hints on the FTUEManager's controls display, with move and attack
 * hints placed at the given positions. Unset flags leave those hints as they are, so this action
 * only turns hints on. FTUEControlsDisplayDismissAction turns them off.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Show FTUE Controls display")]
    public class FTUEControlsDisplayShowAction : FsmStateAction
    {
        public FsmBool showMoveControls = false;
        public FsmVector2 moveControlsPosition = Vector2.zero;

        public FsmBool showAttackControls = false;
        public FsmVector2 attackControlsPosition = Vector2.zero;

        /// <summary>
        /// This flag has no position field, so the force-attack hint is activated without a
        /// position argument.
        /// </summary>
        public FsmBool showForceAttackControls = false;

	    public FTUEControlsDisplayShowAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (FTUEManager.instance.ftueControlsDisplay != null) {
                if (showMoveControls.Value) {
                    FTUEManager.instance.ftueControlsDisplay.ActivateMoveControls(moveControlsPosition.Value);
                }

                if (showAttackControls.Value) {
                    FTUEManager.instance.ftueControlsDisplay.ActivateAttackControls(attackControlsPosition.Value);
                }

                if (showForceAttackControls.Value) {
                    FTUEManager.instance.ftueControlsDisplay.ActivateForceAttackControls();
                }
		    }
		    Finish ();
	    }
    }
}
