/*
 * Serializable event schedule record that names its event template and carries its own
 * prerequisite list.
 */
using Jallatro.Data.Entry;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class UserEventScheduleConfig
	{
		public string name;
		public string templateName;
		public List<Dictionary<string,object>> prereqs;
	}
}
