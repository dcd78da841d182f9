/*
 * Idle action that stacks the guild members dialog and fills it with GuildHelper's current guild.
 * It reports completion whether or not a dialog appeared.
 */
using System;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Helpers;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayGuildMembersDialogIdleAction : IdleAction
	{
		public override void Execute() {
			GuildMembersDialog dialog = DialogManager.instance.StackDialog<GuildMembersDialog>(true);
			if(dialog) {
				dialog.Populate(GuildHelper.instance.GetGuild());
			}
			OnActionComplete();
		}	
	}
}
