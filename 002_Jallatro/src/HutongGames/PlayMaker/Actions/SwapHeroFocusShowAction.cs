/*
 * Points a focus spotlight at a target. It finds FocusAreaBehaviour on the spotlight object and
 * passes it the target, offset and scale. If that component is missing nothing happens, and the
 * action finishes either way.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory("Jallatro")]
    public class SwapHeroFocusShowAction : FsmStateAction {

        [RequiredField]
        [Tooltip("GameObject containing focus spotlight.")]
        public FsmGameObject spotlight;

        [RequiredField]
        [Tooltip("GameObject to focus on.")]
        public FsmGameObject focus;

        /// <summary>
        /// By default there is no offset and the scale is one.
        /// </summary>
        public FsmVector2 offset = Vector2.zero;
        public FsmVector3 scale = Vector3.one;

        public override void Reset() {
            focus = null;
        }

        public override void OnEnter() {
            FocusAreaBehaviour focusArea = spotlight.Value.GetComponent<FocusAreaBehaviour>();
            if (focusArea != null) {
                focusArea.Focus(focus.Value, offset.Value, scale.Value, false, 0);
            }

            Finish();
        }
    }
}
