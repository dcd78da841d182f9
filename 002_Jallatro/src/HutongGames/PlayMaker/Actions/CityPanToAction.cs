/*
 * Calls UserCityControls.PanTo with the target's world position once and finishes. The call is
 * skipped when the component or the target is missing.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Pans to an object in the city.")]
	public class CityPanToAction : FsmStateAction
	{
		[RequiredField]
		public FsmGameObject target;

		public override void OnEnter()
		{
			UserCityControls controls = GameHelper.GetGameManager().GetComponent<UserCityControls>();
			GameObject commanderTarget = target.Value;
			
			if (controls != null && commanderTarget != null)
			{
				controls.PanTo(commanderTarget.transform.position, false);
			}
			
			Finish();			
		}
	}
}
