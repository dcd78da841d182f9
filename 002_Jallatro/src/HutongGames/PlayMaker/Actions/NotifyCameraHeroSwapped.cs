/*
 * Tells the SNCameraController held in an FSM object variable that a hero swap occurred, then
 * finishes; an empty variable or another object type makes the cast null and skips it.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Notify the given camera that a hero swap occurred.")]
	public class NotifyCameraHeroSwapped : FsmStateAction
	{
		[RequiredField()]
		[UIHint(UIHint.Variable)]
		public FsmObject cameraObject;
		
		public NotifyCameraHeroSwapped()
		{
		}
		
		public override void OnEnter()
		{
			if( cameraObject != null && cameraObject.Value != null )
			{
				SNCameraController cameraController = cameraObject.Value as SNCameraController;
				if( cameraController != null )
				{
					cameraController.NotifyHeroSwapped();
				}
			}
			
			Finish();
		}
	}
}
