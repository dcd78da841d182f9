/*
 * Decides whether the parent plot's fixed level lies within an inclusive minimum and maximum; the
 * maximum defaults to no upper limit.
 */
using UnityEngine;

public class PlotLevelRequirement : MonoBehaviour {

	private UnitStats plotStats;

	public int minimumPlotLevelRequired;
	public int maximumPlotLevelAllowed = int.MaxValue;
	// Use this for initialization
	void Start () {
	}

	public bool MeetsRequirements()
	{
		// The UnitStats lookup is cached on first use. If none is found, the lookup is retried on
		// each call, and the result is false until one exists.
		if (plotStats == null)
		{
			plotStats = GetComponentInParent<UnitStats>();
		}

		if (plotStats == null)
		{
			return false;
		}

		int lvl = plotStats.FixedLevel;

		if (lvl >= minimumPlotLevelRequired && lvl <= maximumPlotLevelAllowed)
		{
			return true;
		}

		return false;
	}
}
