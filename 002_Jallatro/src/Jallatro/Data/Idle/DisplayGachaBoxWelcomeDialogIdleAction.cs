/*
 * An idle action that shows the gacha box welcome dialog for the configured box.
 */
using UnityEngine;

using Jallatro;
using Jallatro.Constants;
using Jallatro.Data;
using Jallatro.Data.Entry;
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Utils;

namespace Jallatro.Data.Idle {
    [System.Serializable]
    public class DisplayGachaBoxWelcomeDialogIdleAction : IdleAction {
        /// <summary>
        /// Must be set before Execute, because it is passed to the dialog as it stands.
        /// </summary>
        public GachaBoxConfig config;

        public DisplayGachaBoxWelcomeDialogIdleAction() { }

        /// <summary>
        /// Hands the config and this action to the dialog; unlike the attack action, this method
        /// does not call OnActionComplete.
        /// </summary>
        public override void Execute() {
            // create dialog
            GachaBoxWelcomeDialog dialog = DialogManager.instance.DisplayDialog<GachaBoxWelcomeDialog>();
            if (dialog) {
                dialog.Populate(config, this);
            }
        }
    }
}
