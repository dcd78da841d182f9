/*
 * On state entry, hands a named counter, its value and whether to send it to the shared UserHelper
 * instance, then finishes at once.
 */
using Jallatro.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Sets a given user metadata counter.
    /// </summary>
    [Tooltip("Sets a given user metadata counter.")]
    [ActionCategory ("Jallatro")]
    public class SetUserMetadataCounterAction : FsmStateAction
    {
        [RequiredField]
        public FsmString counterName;

        [RequiredField]
        public FsmInt counterValue = 0;

        [RequiredField]
        public FsmBool sendTransaction = true;

        public SetUserMetadataCounterAction ()
        {
        }

        public override void OnEnter ()
        {
            // Reads the FSM variables' current values at entry, so values changed earlier in the
            // FSM are the ones passed on.
            UserHelper.instance.SetMetadataCounter (counterName.Value, counterValue.Value, sendTransaction.Value);

            base.Finish ();
        }
    }
}
