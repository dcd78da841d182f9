/*
 * Removes the game time scale registered under mutexId, matching the unpause path of
 * PauseGameAction, then finishes.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Removes a game time scale.")]
	public class RemoveGameTimeScaleAction : FsmStateAction
	{
		[RequiredField]
		public FsmString mutexId;

		public RemoveGameTimeScaleAction()
		{
		}

		public override void OnEnter()
		{
			TimeScaleManager.instance.RemoveGameTimeScale(mutexId.Value);
			Finish();
		}
	}
}
