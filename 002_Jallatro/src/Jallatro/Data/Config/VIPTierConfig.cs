/*
 * One VIP tier: its name, the points needed to reach it, and a bonuses dictionary.
 */
using Jallatro.Data.Entry;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class VIPTierConfig
	{
		public string name;
		public int requiredPoints;
		public Dictionary<string,object> bonuses;
	}
}
