/*
 * Reports the end of a tutorial step to the analytics helper. It passes the tutorial type,
 * description, step number and whether the step is the last one, then finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Jallatro")]
	[Tooltip("Does an analytics call to track FTUE progress.")]
	public class TrackFTUEAnalyticsAction : FsmStateAction {

		[RequiredField]
		public FsmString tutorialType;

		[RequiredField]
		public FsmString description;

		[RequiredField]
		public FsmInt stepNumber;

        [RequiredField]
		public FsmBool isFinal;

		public override void OnEnter() {
            Jallatro.Helpers.AnalyticsHelper.TrackTutorialStepEndEvent(tutorialType.Value, description.Value, stepNumber.Value, isFinal.Value);

			Finish();
		}
	}
}
