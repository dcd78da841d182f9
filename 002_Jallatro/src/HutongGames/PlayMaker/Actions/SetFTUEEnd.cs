/*
 * Clears the FTUE manager's active FTUE only when the named FTUE is the one currently active.
 * Ending any other FTUE leaves the current one running.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory("Jallatro")]
    [Tooltip("Tells the FTUE Manager that this FTUE has ended.")]
    public class SetFTUEEnd : FsmStateAction {
        [RequiredField]
        public FsmString ftueName;

        public SetFTUEEnd() { }
        public override void OnEnter() {
            // The string is turned into an FTUEName by EnumUtil.Parse, so it must spell a member
            // of that enum.
            FTUEName ftue = EnumUtil.Parse<FTUEName>(ftueName.Value);
            if (ftue == FTUEManager.instance.activeFTUE) {
                FTUEManager.instance.activeFTUE = FTUEName.Invalid;
            }

            Finish();
        }
    }
}
