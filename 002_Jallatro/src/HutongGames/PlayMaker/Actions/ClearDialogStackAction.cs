/*
 * Clears DialogManager's dialog stack when a manager instance exists, then finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Clears the dialog stack.")]
	public class ClearDialogStackAction : FsmStateAction
	{
		public override void OnEnter()
		{
			if (DialogManager.instance != null)
			{
				DialogManager.instance.ClearDialogStack();
			}
			
			Finish();
		}
	}
}
