/*
 * Marks the named FTUE as active and sets up the click-focus and message overlays on the current
 * UI canvas. It sends the initialized event on each check that finds the manager and both overlays
 * ready. With everyFrame set, OnUpdate repeats the check every frame until the state is left,
 * which covers parts that become ready later. Without it, the check runs once and the action
 * finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions {
    [Tooltip("Tells the FTUE Manager that this FTUE is starting.")]
    [ActionCategory("Jallatro")]
    public class SetFTUEStart : FsmStateAction {
        [RequiredField]
        [Tooltip("FTUE name to set as start.")]
        public FsmString ftueName;

        [Tooltip("Event to send when the relevant FTUE components are initialized.")]
        [RequiredField]
        public FsmEvent initialized;

        [Tooltip("Start FTUE with a dark screen.")]
        public bool darkenScreen;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame = false;

        public SetFTUEStart() { }
        public override void OnEnter() {
            FTUEName ftue = EnumUtil.Parse<FTUEName>(ftueName.Value);
            FTUEManager.instance.activeFTUE = ftue;
            DoCheckFTUEReady();

            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate() {
            DoCheckFTUEReady();
        }

        private void DoCheckFTUEReady() {
            GameObject uiCanvas = UIUtil.GetUICanvas();
            if (uiCanvas != null) {
                int clickLayer = 0;
                int messageLayer = 0;
                // The overlay layers depend only on the canvas name: DialogCanvas uses click layer
                // 2 and message layer 3, and any other canvas uses 5 and 6.
                if (uiCanvas.name == "DialogCanvas") {
                    clickLayer = 2;
                    messageLayer = 3;
                }
                else {
                    clickLayer = 5;
                    messageLayer = 6;
                }

                // Each overlay is initialized only once. Because ResetCircle sits inside the same
                // guard, darkenScreen only has an effect on the call that first initializes the
                // click focus.
                if (!FTUEClickFocus.instance.initialized) {
                    FTUEClickFocus.instance.Initialize(uiCanvas, clickLayer);
                    if (darkenScreen) {
                        FTUEClickFocus.instance.ResetCircle();
                    }
                }

                if (!FTUEMessageDisplay.instance.initialized) {
                    FTUEMessageDisplay.instance.Initialize(uiCanvas, messageLayer);
                }
            }

            // This test runs even when no canvas was found, so the event still fires if all three
            // parts were initialized by an earlier FTUE.
            if (FTUEManager.instance.initialized && FTUEClickFocus.instance.initialized && FTUEMessageDisplay.instance.initialized) {
                Fsm.Event(initialized);
            }
        }
    }
}
