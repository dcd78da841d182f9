using System;
using Jallatro.Helpers;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class IdleAction : IComparable
	{
		public int priority;

		public virtual int CompareTo(object obj) {
			int compare = 0;

			if(obj is IdleAction) {
				compare = priority.CompareTo((obj as IdleAction).priority);
			}

			return compare;
		}

		public virtual bool CanExecute() {
			// don't run actions when we don't have the necessary information to display dialogs
			if(DialogManager.instance == null) {
				return false;
			}

			// don't run actions when a dialog is being displayed
			if(DialogManager.instance.currentDialog != null) {
				return false;
			}

			// don't run actions when we are not at the home city
			if(!GameHelper.IsCity()) {
				return false;
			}

			// don't run actions when we are in design mode
			if(GameHelper.IsDesignMode()) {
				return false;
			}

			// don't run actions when Basic FTUEs are running, unless it's the level up action (which will always occur just after the gift)
			if(!MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone() && GetType() != typeof(DisplayUserLevelUpIdleAction)) {
				return false;
			}

			return true;
		}

		public virtual void Execute() { }

		public virtual void OnActionComplete() {
			MonoBehaviourSingleton<IdleActionManager>.instance.OnActionComplete(this);
		}
	}
}
