/*
 * What applying a DamageInfo did to its defender. The defender's layer is taken when the result is
 * made, so it can still be read after the defender is gone.
 */
using UnityEngine;

public class DamageResult
{
	public GameObject defender;
	public bool isHit;
	public bool isKilled;
	public int appliedDamage;

	private int m_defenderLayer;

	public DamageResult(GameObject defender)
	{
		this.defender = defender;
		if (defender != null)
		{
			m_defenderLayer = defender.layer;
		}
	}

	public bool isDamaged
	{
		get { return isHit && appliedDamage > 0; }
	}

	public int GetDefenderLayer()
	{
		return m_defenderLayer;
	}

	public UnitStats GetDefenderStatsComponent()
	{
		return (defender != null) ? defender.GetComponent<UnitStats>() : null;
	}
}
