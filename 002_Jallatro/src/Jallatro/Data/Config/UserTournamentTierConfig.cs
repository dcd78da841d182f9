/*
 * Serializable tournament tier with a name, an integer rank and a free-form rewards dictionary.
 */
using Jallatro.Data.Entry;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class UserTournamentTierConfig
	{
		public string name;
		public int rank;
		public Dictionary<string,object> rewards;
	}
}
