/*
 * Idle action that stacks the level up dialog, showing the stored previous level against the
 * current one, plays the level up clip and completes. The base CanExecute exempts this type from
 * the FTUE check.
 */
using System;
using Jallatro.Constants;
using Jallatro.Helpers;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayUserLevelUpIdleAction : IdleAction
	{
		public int previousLevel;

		public override void Execute() {
			UserLevelUpDialog dialog = DialogManager.instance.StackDialog<UserLevelUpDialog>(true);
			dialog.Populate(previousLevel, UserHelper.instance.GetLevel());
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.UserLevelUp, false);
			OnActionComplete();
		}	
	}
}
