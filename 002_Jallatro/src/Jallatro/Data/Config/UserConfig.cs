/*
 * Serializable holder for the level cap and an int array of XP totals by level.
 */
using Jallatro.Data.Entry;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class UserConfig
	{
		public int maxLevel;
		public int[] totalXPByLevel;
	}
}
