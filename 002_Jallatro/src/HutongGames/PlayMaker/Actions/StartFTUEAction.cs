/*
 * Hands the chosen FTUE template name to FTUEManager's singleton to start it, then finishes at
 * once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Jallatro")]
	[Tooltip("Tells the FTUE Manager to start a given FTUE.")]
	public class StartFTUEAction : FsmStateAction {

		[Tooltip("FTUE template to start.")]
		[RequiredField]
		public FsmString ftueTemplateName;
		
		public override void OnEnter() {
			FTUEManager.instance.StartFTUE(ftueTemplateName.Value);
			
			Finish();
		}
	}
}
