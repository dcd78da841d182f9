/*
 * Top-level event settings: shared prerequisites, a panel name for each UserEventType, and lists
 * of templates and schedules, where schedules point at templates by name.
 */
using Jallatro.Data.Entry;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class UserEventsConfig
	{
		public List<Dictionary<string,object>> prereqs;
		public Dictionary<UserEventType,string> panels;
		public List<UserEventTemplateConfig> templates;
		public List<UserEventScheduleConfig> schedules;
	}
}
