/*
 * Idle action that shows the tournament reward dialog and passes itself to it. Execute never
 * reports completion itself.
 */
using System;
using UnityEngine;
using Jallatro.Constants;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayUserTournamentExpiredIdleAction : IdleAction
	{
		public override void Execute() {
			UserTournamentRewardDialog dialog = DialogManager.instance.DisplayDialog<UserTournamentRewardDialog>();
			if(dialog) {
				dialog.Populate(this);
			}
		}	
	}
}
