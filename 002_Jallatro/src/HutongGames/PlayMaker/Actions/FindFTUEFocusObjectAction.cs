/*
 * Finds a GameObject by path and stores it, repeating the search every frame until it is found.
 * With a resolved parent it searches a child path under the parent's transform. Without one it
 * calls GameObject.Find on the whole scene.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class FindFTUEFocusObjectAction : FsmStateAction
    {
        [RequiredField]
	    public FsmOwnerDefault parentFsmGameObject;

		[RequiredField]
	    public FsmGameObject storedGameObject;

		[RequiredField]
		public FsmString childPath;

	    public FindFTUEFocusObjectAction()
	    {
	    }

	    public override void OnEnter()
	    {
            FindFTUEFocusObject();
	    }

	    public override void OnUpdate()
	    {
            // Finish is called once a value is stored, and the search below still runs once more
            // in that frame.
            if (storedGameObject.Value != null) {
			    Finish();
            }

            FindFTUEFocusObject();
	    }

	    private void FindFTUEFocusObject()
	    {
            GameObject fsmOwnerObj = this.Fsm.GetOwnerDefaultTarget(parentFsmGameObject);
            if (fsmOwnerObj != null) {
                Transform trans = fsmOwnerObj.transform.Find(childPath.Value);
                if (trans != null) {
                    storedGameObject.Value = trans.gameObject;
                }
            } else {
                // This branch always overwrites the stored value, null included. The child branch
                // instead keeps the previous value when nothing is found.
                storedGameObject.Value = GameObject.Find(childPath.Value);
            }
	    }
    }
}
