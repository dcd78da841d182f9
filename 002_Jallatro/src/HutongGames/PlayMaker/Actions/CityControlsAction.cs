/*
 * Writes the pan, tap and drag flags onto the game manager's UserCityControls and finishes at
 * once. Each flag is copied as configured, so false turns that input off. Without that component
 * nothing changes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Enable or disable city control functionality.")]
	public class CityControlsAction : FsmStateAction
	{
		public bool pan = true;
		
		public bool tap = true;
		
		public bool drag = true;

		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			UserCityControls controls = GameHelper.GetGameManager().GetComponent<UserCityControls>();
			
			if (controls != null)
			{
				controls.panEnabled = pan;
				controls.tapEnabled = tap;
				controls.dragEnabled = drag;
			}
			
			Finish();			
		}
	}
}
