/*
 * Calls GameHelper.GetKeep on enter and on each update, storing the result. The action finishes in
 * the first update where the stored value is not null.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class FindKeepAction : FsmStateAction
    {
		[RequiredField]
	    public FsmGameObject storedGameObject;

	    public FindKeepAction()
	    {
	    }

	    public override void OnEnter()
	    {
	        FindKeep ();
	    }

	    public override void OnUpdate()
	    {
            if (storedGameObject.Value != null) {
			    Finish();
            }

            FindKeep();
	    }

	    private void FindKeep()
	    {
            storedGameObject.Value = GameHelper.GetKeep();
	    }
    }
}
