/*
 * On state entry, combines the listed layer numbers into one LayerMask and stores it as the
 * TargetMask of the object's Attack component, then finishes.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Sets the layer a Game Object will target.")]
	[ActionCategory ("Jallatro")]
	public class SetTargetLayer : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to set the layer.")]
		public FsmOwnerDefault fsmGameObject;

		[RequiredField]
		[Tooltip("Layer masks to target.")]
		public FsmInt[] targetMasks;

		public override void Reset ()
		{
			this.fsmGameObject = null;
		}

		public override void OnEnter ()
		{
			GameObject gameObject = base.Fsm.GetOwnerDefaultTarget (this.fsmGameObject);
			if (gameObject != null) {
				Attack attack = gameObject.GetComponent<Attack> ();
				if (attack != null) {
					// Starts empty, so an empty list gives a mask that matches no layer.
					LayerMask tmp = (LayerMask)0;
							    
					foreach (FsmInt fsmInt in this.targetMasks) {
						// The & 31 keeps the shift within 0-31, so each number sets one bit;
						// layers 8 and 9 give 256 | 512 = 768.
						tmp |= (int)(((uint)1) << (fsmInt.Value & 31));
					}
							    
					attack.TargetMask = tmp;
				}
			}
			base.Finish ();
		}
	}
}
