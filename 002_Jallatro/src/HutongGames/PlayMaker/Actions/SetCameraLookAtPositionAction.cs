/*
 * Points the SNCameraController on the main camera or one of its parents at lookAtPosition when
 * useLookAtPosition is true, and resets its look-at otherwise. A missing camera or controller is
 * skipped, and the action finishes at once.
 */
using UnityEngine;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[Tooltip("Sets the camera to look at a given position.")]
	[ActionCategory("Jallatro")]
	public class SetCameraLookAtPositionAction : FsmStateAction
	{
		[Tooltip("Position to look at.")]
		[RequiredField]
		public FsmVector3 lookAtPosition;

		[Tooltip("If the camera should use the look at position.")]
		[RequiredField]
		public FsmBool useLookAtPosition = false;

		public SetCameraLookAtPositionAction()
		{
		}

		public override void OnEnter()
		{
			Camera mainCamera = CameraUtil.GetMainCamera();
			if(mainCamera != null)
			{
				SNCameraController cameraController = mainCamera.GetComponentInParent<SNCameraController>();
				if(cameraController != null)
				{
					if(useLookAtPosition.Value == true)
					{
						cameraController.SetLookAtPosition(lookAtPosition.Value);
					}
					else
					{
						cameraController.ResetLookAtPosition();
					}
				}
			}
			Finish();
		}
	}
}
