/*
 * Idle action that shows the login bonus dialog with its stored minutes value and completes at
 * once.
 */
using System;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Helpers;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayLoginBonusIdleAction : IdleAction
	{
		public int minutes;

		/// <summary>
		/// Adds one gate to the base checks: BonusHelper's required managers must be initialized.
		/// The helper is only asked if the base checks pass.
		/// </summary>
		public override bool CanExecute()
		{
			bool canExecute = base.CanExecute();

			if(canExecute) {
				canExecute = BonusHelper.instance.AreRequiredManagersInitialized();
			}

			return canExecute;
		}

		public override void Execute() {
			LoginBonusDialog dialog = DialogManager.instance.DisplayDialog<LoginBonusDialog>();
			if(dialog) {
				dialog.Populate(minutes);
			}
			OnActionComplete();
		}	
	}
}
