/*
 * Idle action that opens the dialog for a named user event schedule and records the event as seen.
 * If the schedule or its template cannot be found, nothing is shown or stored, but completion is
 * still reported.
 */
using System;
using UnityEngine;

using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Helpers;

namespace Jallatro.Data.Idle
{
	[Serializable]
	public class DisplayUserEventDialogIdleAction : IdleAction
	{
		public string scheduleName;

		public override void Execute() {
			UserEventScheduleConfig scheduleConfig = UserEventHelper.instance.GetScheduleConfig(scheduleName);
			if(scheduleConfig != null) {
				UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
				if(templateConfig != null) {
					bool hasSeen = LocalStorage.Get<bool>(LocalStorage.GetHasSeenKey(scheduleName), false);
					// First views and info-only templates get the info dialog; the menu dialog
					// appears only on a repeat view of a template that is not info-only.
					if(hasSeen && !templateConfig.infoDialogOnly) {
						UserEventHelper.instance.DisplayMenuDialog(scheduleConfig, "Welcome Screen", false);
					} else {
						UserEventHelper.instance.DisplayInfoDialog(scheduleConfig, "Welcome Screen", false);
					}

					// mark event as seen
					LocalStorage.Set<bool>(LocalStorage.GetHasSeenKey(scheduleName), true, true);
					// The last-seen stamp uses server time, not device time.
					LocalStorage.Set<DateTime>(LocalStorage.GetLastSeenKey(scheduleName), TimeHelper.instance.serverTime, true);

					AnalyticsHelper.TrackNavAction("Welcome Screen", "InterstitialEventDialog", "event_start", "impression", scheduleName);
				}
			}
			OnActionComplete();
		}	
	}
}
