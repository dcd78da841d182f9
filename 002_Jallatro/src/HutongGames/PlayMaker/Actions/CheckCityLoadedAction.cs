/*
 * Writes whether the user city has finished loading into an FSM bool, once or every frame.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{	
	[ActionCategory("Jallatro")]
	[Tooltip("Checks if the city is loaded.")]
	public class CheckCityLoadedAction : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the flag for whether the city is loaded.")]
		public FsmBool storeResult;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			DoCheckCityLoaded();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckCityLoaded();
		}
		
		private void DoCheckCityLoaded()
		{
			// The cast yields null when the current scene controller is not a
			// UserCitySceneController. That case is reported as not loaded rather than raising an
			// error.
			UserCitySceneController userCitySceneController = GameHelper.GetSceneController () as UserCitySceneController;
			
			if (userCitySceneController != null && userCitySceneController.cityLoaded)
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
