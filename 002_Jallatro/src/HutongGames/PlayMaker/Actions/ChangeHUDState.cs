/*
 * Moves a UI element off-screen or back by shifting its RectTransform anchoredPosition by
 * 10,000,000 units on x. It shifts left when state is true and right when false. Calls must pair
 * up: true then false brings x back to its start.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Enable/Disable HUD - warning - hacktasm")]
	public class ChangeHUDState : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to activate/deactivate.")]
		public FsmOwnerDefault  gameObject;
		
		[RequiredField]
		public FsmBool state;
		
		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			// With no object or no RectTransform the method returns before Finish, so the action
			// stays active.
			if (go == null)
				return;
			
			RectTransform r = go.GetComponent<RectTransform>();
			if (r == null)
				return;
			
			Vector2 pos = r.anchoredPosition;
			
			float size = 10000000;
			if (state.Value)
				 pos.x-=size;
			else
				 pos.x+=size;
     		 
       		r.anchoredPosition = pos; 

			Finish();
		}
	}
}
