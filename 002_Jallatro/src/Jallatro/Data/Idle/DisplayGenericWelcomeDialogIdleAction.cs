/*
 * Idle action that opens the generic welcome dialog and hands it the stored config, the four
 * callbacks and the action itself. Unlike most other idle actions here, Execute never calls
 * OnActionComplete; the action is passed to the dialog instead.
 */
using System;
using UnityEngine;
using Jallatro.Constants;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayGenericWelcomeDialogIdleAction : IdleAction
	{
		public object config;
		public GenericWelcomeDialog.VoidDelegate populateCallback;
		public GenericWelcomeDialog.IntDelegate timeRemainingCallback;
		public GenericWelcomeDialog.VoidDelegate acceptCallback;
		public GenericWelcomeDialog.VoidDelegate cancelCallback;

		public override void Execute() {
			GenericWelcomeDialog dialog = DialogManager.instance.DisplayDialog<GenericWelcomeDialog>();
			if(dialog) {
				dialog.Populate(config, populateCallback, timeRemainingCallback, acceptCallback, cancelCallback, this);
			}
		}
	}
}
