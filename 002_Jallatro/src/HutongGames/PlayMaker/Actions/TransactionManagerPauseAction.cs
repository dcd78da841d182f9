/*
 * Sets TransactionManager's paused flag to the editor value, true by default, and finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Jallatro")]
	public class TransactionManagerPauseAction : FsmStateAction {

		public bool paused = true;

		public override void Reset() {
		}
		
		public override void OnEnter() {
			TransactionManager.instance.paused = paused;
			
			Finish();
		}
	}
}
