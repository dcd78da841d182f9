/*
 * Opens the Gate whose position in the FindObjectsOfType result equals index, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Opens gate by component on game object find by type index")]
    public class OpenGateAction : FsmStateAction
    {
        [RequiredField]
        public FsmInt index;

        public override void Reset()
        {
            index = null;
        }

        public override void OnEnter()
        {
            var gates = Object.FindObjectsOfType<Gate>();
            int i = 0;
            // Only the first match is opened. An index that is negative, or not less than the
            // number of gates, opens nothing.
            foreach (var gate in gates)
            {
                if (index.Value == i)
                {
                    gate.Open();
                    break;
                }
                ++i;
            }

            Finish();
        }
    }
}
