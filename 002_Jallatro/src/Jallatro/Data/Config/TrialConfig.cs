/*
 * Serializable data holder for one trial: a name, a menu icon path and a list of prerequisite
 * dictionaries.
 */
using Jallatro.Data.Entry;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class TrialConfig
	{
		public string name;
		public string menuIconPath;
		public List<Dictionary<string,object>> prereqs;
	}
}
