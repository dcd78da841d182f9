/*
 * Looks up the localized text for the title and message keys. It then hands them to FTUEManager's
 * message display, together with the color, icon, alignment, position and lock flag.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Show FTUE Message")]
    public class FTUEMessageDisplayQueueAction : FsmStateAction
    {
        /// <summary>
        /// The icon string is passed as it is and is not looked up for localized text.
        /// </summary>
        public FsmString titleIcon = string.Empty;
        public FsmString titleKey = string.Empty;
        public FsmColor titleColor = Color.white;
        public FsmBool titleAlignRight = false;

        public FsmString messageKey = string.Empty;
        /// <summary>
        /// Passed as the last argument of DisplayMessage.
        /// </summary>
        public FsmBool lockMessage = true;
        public FsmVector2 messagePosition = Vector2.zero;

	    public FTUEMessageDisplayQueueAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    if (FTUEManager.instance.ftueMessageDisplay != null) {
                string title = string.Empty;
                // A null or empty key skips the lookup and leaves an empty string, so a message
                // can have no title.
                if (titleKey != null && !string.IsNullOrEmpty(titleKey.Value)) {
                    title = Jallatro.Helpers.LocalizationHelper.Instance.GetText(titleKey.Value);
                }

                string message = string.Empty;
                if (messageKey != null && !string.IsNullOrEmpty(messageKey.Value)) {
                    message = Jallatro.Helpers.LocalizationHelper.Instance.GetText(messageKey.Value);
                }

                FTUEManager.instance.ftueMessageDisplay.DisplayMessage(title, titleColor.Value, titleIcon.Value, titleAlignRight.Value, message, messagePosition.Value, lockMessage.Value);
            }
		    Finish ();
	    }
    }
}
