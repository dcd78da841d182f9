/*
 * Re-initializes the hero swap singleton's auto-pilot speed from local storage, then finishes at
 * once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class EnableAutoAttackAction : FsmStateAction
    {
	    public EnableAutoAttackAction()
	    {
	    }

	    public override void OnEnter()
	    {
            SwapHero.instance.InitializeAutoPilotSpeedFromLocalStorage();
            Finish();
	    }
    }
}
