/*
 * On state entry, sets the target GameObject's layer to the given number and finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Sets the layer of a Game Object.")]

	public class SetLayer : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to set the layer.")]
		public FsmOwnerDefault fsmGameObject;

		[Tooltip("Layer to set to.")]
		[RequiredField]
		public FsmInt layer;
			
		public override void Reset () {
			fsmGameObject = null;
		}
			
		public override void OnEnter () {
							
			GameObject go = Fsm.GetOwnerDefaultTarget (fsmGameObject);

			// When no object is resolved, nothing changes, but the action still finishes.
			if(go != null) {
				go.layer = layer.Value;
			}
			
			this.Finish ();
		}
	}
}
