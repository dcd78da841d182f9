/*
 * Registers a game time scale with TimeScaleManager under mutexId with the given scale when the
 * state is entered, then finishes in the same step.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Adds a game time scale.")]
	public class AddGameTimeScaleAction : FsmStateAction
    {
        [RequiredField]
        public FsmString mutexId;

        [RequiredField]
        public FsmFloat scale;

        public override void OnEnter()
        {
            TimeScaleManager.instance.AddGameTimeScale(mutexId.Value, scale.Value);
            Finish();
        }
    }
}
