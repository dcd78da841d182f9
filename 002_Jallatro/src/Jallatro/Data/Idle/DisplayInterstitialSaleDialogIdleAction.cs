/*
 * Idle action that shows the interstitial sale dialog for its configured bundle, with "Welcome
 * Screen" as the source label. It reports completion right after showing the dialog.
 */
using System;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Config;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayInterstitialSaleDialogIdleAction : IdleAction
	{
		public IAPConfig bundleConfig;

		public override void Execute() {
            InterstitialSaleDialog dialog = DialogManager.instance.DisplayDialog<InterstitialSaleDialog>();
			if(dialog) {
                dialog.Populate(this.bundleConfig, null, "Welcome Screen");
            }
			OnActionComplete();
		}	
	}
}
