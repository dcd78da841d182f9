/*
 * Shows a text message above the target unit through its DestroyableObject, using the configured
 * text, colour and display time. A unit without that component only produces a log line, and the
 * action finishes either way.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Jallatro")]
	[Tooltip("Plays a message above a unit that has a destroyable component")]
	public class UnitHUDMessageAction : FsmStateAction {
		
		[RequiredField]
		public FsmOwnerDefault messagePositionTarget;
		
		public FsmGameObject useGameObjectForColor;
		
		public Color textColor = Color.yellow;
		
		public string message = "!";
		
		public float displayTime = 1f; 
		
		public override void OnEnter() {
			GameObject owner = Fsm.GetOwnerDefaultTarget(messagePositionTarget);
			
			DestroyableObject dest = owner.GetComponent<DestroyableObject>();
			if( dest != null ) {
				Color theColor = this.textColor;
				dest.ShowMessage( message, theColor, displayTime );
			} else {
				Debug.Log( "No destroyable from which to display message");
			}
			
			Finish();
		}
	}
}
