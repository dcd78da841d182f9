/*
 * Copies BattleManager's battle-ready flag into an FSM bool, once or every frame. The variable is
 * written on every call, and it is false whenever no BattleManager instance exists.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{	
	[ActionCategory("Jallatro")]
	[Tooltip("Fires an event if the battle is ready.")]
	public class CheckBattleReadyAction : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the flag for whether the battle is ready.")]
		public FsmBool storeResult;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			DoCheckBattleReady();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckBattleReady();
		}
		
		private void DoCheckBattleReady()
		{
			// The Unity object truth test covers a missing or destroyed instance before the flag
			// is read.
			if (BattleManager.instance && BattleManager.instance.isBattleReady)
			{
				storeResult.Value = true;
			}
			else
			{
				storeResult.Value = false;
			}
		}
	}
}
