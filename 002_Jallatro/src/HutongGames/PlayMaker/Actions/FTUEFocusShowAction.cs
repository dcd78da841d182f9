/*
 * Points the FTUE click-focus spotlight at a GameObject, as a circle or a rectangle. The offset,
 * scale, arrow visibility and arrow rotation are passed through to the focus object unchanged.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class FTUEFocusShowAction : FsmStateAction
    {
        public enum SpotlightType
        {
            Circle,
            Rect
        }

        [Tooltip("Type of focus spotlight to use.")]
        public SpotlightType spotlight = SpotlightType.Circle;

        [RequiredField]
        [Tooltip("GameObject to focus on.")]
        public FsmGameObject focus;

        public FsmVector2 offset = Vector2.zero;
        public FsmVector3 scale = Vector3.one;
        public FsmBool showArrow = true;
        /// <summary>
        /// Passed to the focus object as an int, with a default of -16.
        /// </summary>
        public FsmInt arrowRotation = -16;

	    public FTUEFocusShowAction()
	    {
	    }

        public override void Reset()
        {
            // Only focus is cleared here, so the other fields keep their initializer values.
            focus = null;
        }

	    public override void OnEnter()
	    {
		    // When there is no click-focus object, neither spotlight is shown and the action still
		    // finishes.
		    if (FTUEManager.instance.ftueClickFocus != null) {
                if (spotlight == SpotlightType.Circle) {
                    FTUEManager.instance.ftueClickFocus.FocusCircle(focus.Value, offset.Value, scale.Value, showArrow.Value, arrowRotation.Value);
                }
                else if (spotlight == SpotlightType.Rect) {
                    FTUEManager.instance.ftueClickFocus.FocusRect(focus.Value, offset.Value, scale.Value, showArrow.Value, arrowRotation.Value);
                }
		    }
		    Finish ();
	    }
    }
}
