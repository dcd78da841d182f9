/*
 * Tells the FTUEManager singleton to end its current FTUE and finishes in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Tells the FTUE Manager that this FTUE has ended.")]
    public class EndCurrentFTUEAction : FsmStateAction
    {
	    public EndCurrentFTUEAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    FTUEManager.instance.EndCurrentFTUE ();
		    Finish ();
	    }
    }
}
