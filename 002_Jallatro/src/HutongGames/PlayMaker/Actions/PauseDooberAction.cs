/*
 * Pauses or unpauses the Doober on the target object according to the paused flag, then finishes
 * at once; a target without a Doober is silently skipped.
 */
using UnityEngine;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	public class PauseDooberAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault target;
	
		[RequiredField]
		public FsmBool paused;
		
		public PauseDooberAction()
		{
		}
		
		public override void OnEnter()
		{
			Doober doober = GameObjectUtil.GetComponent<Doober>(Fsm.GetOwnerDefaultTarget(target), false);
			if(doober != null)
			{
				if(paused.Value)
				{
					doober.Pause();
				}
				else
				{
					doober.Unpause();
				}
			}
			Finish();
		}
	}
}
