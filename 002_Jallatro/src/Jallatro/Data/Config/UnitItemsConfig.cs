/*
 * Serializable unit item settings: an int array of required user levels for squad positions, a
 * per-level ability bonus and ability level-up costs.
 */
using Jallatro.Data.Entry;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class UnitItemsConfig
	{
		public int[] squadPositionRequiredUserLevels;
		public float perLevelAbilityBonus;
		public int[] abilityLevelUpCosts;
	}
}
