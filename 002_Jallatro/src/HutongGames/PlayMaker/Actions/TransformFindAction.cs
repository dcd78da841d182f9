/*
 * Finds a child of the parent object by a path relative to it and stores the child in an FSM
 * variable. When the parent or the child is missing, it logs a warning instead. It always
 * finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions 
{
	[ActionCategory("Jallatro")]
	public class TransformFindAction : FsmStateAction
	{
        [RequiredField]
        public FsmOwnerDefault parentFsmGameObject;

        [RequiredField]
        public FsmGameObject storedGameObject;

        [RequiredField]
        public FsmString childPath;

		public override void Reset()
		{
            parentFsmGameObject = null;
            storedGameObject = null;
            childPath = null;
		}
		
		public override void OnEnter()
		{
            var parentGO = Fsm.GetOwnerDefaultTarget(parentFsmGameObject);
			if(parentGO != null)
			{
				// Transform.Find accepts a slash-separated path such as "Body/Hand". When nothing
				// matches, storedGameObject keeps its previous value.
				Transform childTransform = parentGO.transform.Find(childPath.Value);
				if(childTransform)
				{
					storedGameObject.Value = childTransform.gameObject;
				}
				else
				{
					Debug.LogWarning("TransformFindAction: transform not found.");
				}
			}
			else
			{
				Debug.LogWarning("TransformFindAction: go not found.");
			}

			Finish();
		}
	}
}
