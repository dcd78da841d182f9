/*
 * Idle action that stacks the guild boss menu dialog and initializes it if one is returned, then
 * reports completion either way.
 */
using System;
using UnityEngine;
using Jallatro.Constants;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayGuildBossMenuDialogIdleAction : IdleAction
	{
		public override void Execute() {
			GuildBossMenuDialog dialog = DialogManager.instance.StackDialog<GuildBossMenuDialog>(true);
			if(dialog) {
				dialog.Initialize();
			}
			OnActionComplete();
		}	
	}
}
