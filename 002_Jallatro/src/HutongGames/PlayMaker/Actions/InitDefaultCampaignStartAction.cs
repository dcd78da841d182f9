/*
 * Builds two FTUE localization keys from the battle manifest's campaign level. When both keys
 * exist, it stores them in FSM string variables and sends onSuccess. A missing manifest or a
 * missing key instead logs a warning and sends onError, so each entry sends exactly one of the two
 * events before finishing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Initializes the default campaign start FTUE.
    /// </summary>
    [ActionCategory("Jallatro")]
    [Tooltip("Initializes default campaign start FTUE.")]
    public class InitDefaultCampaignStartAction : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        [RequiredField]
        [Tooltip("Store the loc key to use for Valeria.")]
        public FsmString storeValeriaLocString;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        [Tooltip("Store the loc key to use for the antagonist.")]
        public FsmString storeAntagonistLocString;

        [RequiredField]
        public FsmEvent onSuccess;

        [RequiredField]
        public FsmEvent onError;

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
        public override void OnEnter()
        {
            DoInitDefaultCampaignStart();
            Finish();
        }

        /// <summary>
        /// Does the initialization.
        /// </summary>
        private void DoInitDefaultCampaignStart()
        {
            // Stays false in both failure cases, a null manifest or absent keys, so they share the
            // error path below.
            bool foundLocStrings = false;
            if (UserManager.instance.battleManifest != null)
            {
                int campaignLevel = UserManager.instance.battleManifest.campaignLevel;

                // For campaign level 3 the keys are FTUE_DefaultCampaignStart_valeria_3 and
                // FTUE_DefaultCampaignStart_antagonist_3.
                string valeriaLocString = "FTUE_DefaultCampaignStart_valeria_" + campaignLevel;
                string antagonistLocString = "FTUE_DefaultCampaignStart_antagonist_" + campaignLevel;
                // Both keys must exist; if only one does, neither variable is written.
                if (LocalizationHelper.Instance.HasText(valeriaLocString) && LocalizationHelper.Instance.HasText(antagonistLocString))
                {
                    // The variables are set before the event is sent, so the success state already
                    // sees them.
                    storeValeriaLocString.Value = valeriaLocString;
                    storeAntagonistLocString.Value = antagonistLocString;

                    foundLocStrings = true;

                    Fsm.Event(onSuccess);
                }
            }

            if (!foundLocStrings)
            {
                Debug.LogWarning("unable to find loc strings to init default campaign start.");
                Fsm.Event(onError);
            }
        }
    }
}
