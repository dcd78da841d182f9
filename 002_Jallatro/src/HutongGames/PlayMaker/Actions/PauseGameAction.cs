/*
 * Pausing adds a zero game time scale under mutexId, and unpausing removes the entry for that same
 * id, so each pauser is tracked by its own key. When disableCamera is set, the main camera's
 * SNCameraController is disabled while paused and re-enabled on unpause.
 */
using UnityEngine;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Pauses the current game.")]
	[ActionCategory("Jallatro")]
	public class PauseGameAction : FsmStateAction
	{
		[RequiredField]
		public FsmString mutexId;

		[RequiredField]
		public FsmBool paused;

		public FsmBool disableCamera = true;

		public PauseGameAction()
		{
		}
		
		public override void Reset()
		{
			paused = null;
		}
		
		public override void OnEnter()
		{
			bool bPause = paused.Value;
			if(bPause)
			{
				TimeScaleManager.instance.AddGameTimeScale(mutexId.Value, 0f);
			}
			else
			{
				TimeScaleManager.instance.RemoveGameTimeScale(mutexId.Value);
			}

			if(disableCamera.Value)
			{
				SNCameraController cameraController = CameraUtil.GetMainCamera().GetComponent<SNCameraController>();
			    if(cameraController)
			    {
					cameraController.enabled = !bPause;
			    }
			}
			Finish();
		}
	}
}
