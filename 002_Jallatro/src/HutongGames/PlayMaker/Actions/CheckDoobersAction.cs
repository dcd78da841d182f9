/*
 * Stores how many Doober objects FindObjectsOfType returns into count. With everyFrame off it
 * counts once in OnEnter and finishes. With it on, OnEnter does nothing and the first count
 * happens in OnUpdate.
 */
using System;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	public class CheckDoobersAction : FsmStateAction
	{
		public FsmInt count = 0;
		
		public FsmBool everyFrame = false;

		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			if (!everyFrame.Value)
			{
				DoAction();
				Finish();			
				return;
			}
		}
		
		public override void OnUpdate()
		{
			DoAction();
		}
		
		private void DoAction()
		{
			Doober[] doobers = UnityEngine.Object.FindObjectsOfType<Doober>();
			count.Value = doobers.Length;
		}
	}
}
