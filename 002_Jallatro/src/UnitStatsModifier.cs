using UnityEngine;

/// <summary>
/// Attachable modifier that applies custom modification to a target's UnitStats.
/// </summary>
public class UnitStatsModifier : AttachableModifier
{
	public float AttackDamage = 1f;				// Attack damage multiplier (1 = 100% pass-through)
	public float Armor = 1f;					// Armor multiplier (1 = 100% pass-through)
	public float MaxHitPoints = 1f;				// Max hit points multiplier (1 = 100% pass-through)
	public float MoveSpeed = 1f;				// Move speed multiplier (1 = 100% pass-through)
	public float AttackSpeed = 1f;				// Attack speed multiplier (1 = 100% pass-through)
	public float FinalAttackMulti = 1f;			// Final attack damage multipler applied last (1 = 100% pass-through)
	public float Speed = 1f;					// Combat turn speed multiplier (1 = 100% pass-through)
	public float ChanceOfCritical;				// Percent chance to do critical damage
	public float LifeSteal;						// Percent of damage converted to hitpoints
	public float Evade;							// Percent chance to avoid damage
	
	public float PerLevelAttackDamage;			// Additive bonus to stat modified attack damage per game level
	public float PerLevelArmor;					// Additive bonus to stat modified armor per game level
	public float PerLevelMaxHitPoints;			// Additive bonus to stat modified hit point per game level
	public float PerLevelMoveSpeed;				// Additive bonus to stat modified move speed per game level
	public float PerLevelSpeed;					// Additive bonus to stat modified combat turn speed per game level
	public float PerLevelChanceOfCritical;		// Additive bonus to stat modified percent chance to do critical damage per game level
	public float PerLevelLifeSteal;				// Additive bonus to stat modified lifesteal percentage per game level
	public float PerLevelEvade;					// Additive bonus to stat modified evade percentage per game level
	
	private int m_level;

	public int level
	{
		get { return m_level; }
		set { m_level = value; }
	}
	
	/// <summary>
	/// Attach the specified caster and target (must be a UnitStats.Actor).
	/// </summary>
	public override bool Attach(GameObject caster, GameObject target)
	{
		if (m_isAttached)
		{
			return false;
		}
		
		m_caster = caster;
		m_target = target;
		
		if( m_target == null )
		{
			Debug.LogWarning(name + ": unable to attach modifier, target is null.");
			return false;
		}

		UnitStats targetStats = m_target.GetComponent<UnitStats>();
		if( targetStats == null )
		{
			Debug.LogWarning(name + ": unable to attach modifier, target " + m_target.name + " does not have UnitStats component.");
			return false;
		}

		if (targetStats.CanAcceptModifier(this))
		{
			targetStats.AddModifier(this, m_caster);
			m_isAttached = true;
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Detach this instance.
	/// </summary>
	public override bool Detach()
	{
		if (!m_isAttached)
		{
			return false;
		}
		
		m_caster = null;

		if( m_target == null )
		{
			Debug.LogWarning(name + ": unable to detach modifier, target is null.");
			return false;
		}

		UnitStats targetStats = m_target.GetComponent<UnitStats>();
		if( targetStats == null )
		{
			Debug.LogWarning(name + ": unable to detach modifier, target " + m_target.name + " does not have UnitStats component.");
			return false;
		}

		m_target = null;
		targetStats.RemoveModifier(this);
		m_isAttached = false;
		return true;
	}

	/// <summary>
	/// Gets the value from the UnitStatsModifier if it has a modification value for a UnitStats fields
	/// </summary>
	/// <returns>The value.</returns>
	public float GetValue(ItemStat stat)
	{
		float modifierValue = 0f;

		switch(stat)
		{
			case ItemStat.AttackDamage:
				modifierValue = AttackDamage + (PerLevelAttackDamage * level);
				break;
			
			case ItemStat.Armor:
				modifierValue = Armor + (PerLevelArmor * level);
				break;

			case ItemStat.MaxHitPoints:
				modifierValue = MaxHitPoints + (PerLevelMaxHitPoints * level);
				break;
				
			case ItemStat.MoveSpeed:
				modifierValue = MoveSpeed + (PerLevelMoveSpeed * level);
				break;

			case ItemStat.Speed:
				modifierValue = Speed + (PerLevelSpeed * level);
				break;

			case ItemStat.ChanceOfCritical:
				modifierValue = ChanceOfCritical + (PerLevelChanceOfCritical * level);
				break;

			case ItemStat.LifeSteal:
				modifierValue = LifeSteal + (PerLevelLifeSteal * level);
				break;

			case ItemStat.Evade:
				modifierValue = Evade + (PerLevelEvade * level);
				break;

			default:
				Debug.LogWarning("UnitStatsModifier:GetValue " + stat.ToString() + " is not a supported stat.");
				break;
		}

		return modifierValue;
	}

	/// <summary>
	/// Calculates a value that can be displayed in the UI as percentages, either above or below the 100% value for an item.
	/// </summary>
	/// <returns>The value for display.</returns>
	/// <param name="stat">The stat</param>
	/// <param name="displayLevel">Should only be used to calculate the value for display, it does not represent the level GameModel.Level</param>
	public float GetValueForDisplay(ItemStat stat, int displayLevel)
	{
		//set the value for that level, call GetValue for the calculation, then reset the level back
		int oldLevel = m_level;
		m_level = displayLevel;
		float value = GetValue(stat);
		m_level = oldLevel;
		
		if( !IsAdditive(stat) )
		{
			if (value < 1)
			{
				value = 1 - value;
			}
			else
			{
				value = value - 1;
			}
		}

		return value;
	}

	/// <summary>
	/// Determine if a UnitStat should be additive. Stats with base value of 1 (and represent a %), are not additive.
	/// </summary>
	/// <returns><c>true</c> if this instance is additive the specified stat; otherwise, <c>false</c>.</returns>
	/// <param name="stat">The stat</param>
	public static bool IsAdditive(ItemStat stat)
	{
		bool additive = false;
		
		switch (stat)
		{
			case ItemStat.AttackDamage:
			case ItemStat.Armor:
			case ItemStat.MaxHitPoints:
			case ItemStat.MoveSpeed:
			case ItemStat.Speed:
				additive = false;
				break;
				
			case ItemStat.ChanceOfCritical:
			case ItemStat.Evade:
			case ItemStat.LifeSteal:
				additive = true;
				break;
				
			default:
				Debug.LogWarning("UnitStatsModifier:IsAdditive " + stat.ToString() + " is not a supported stat.");
				break;
		}
		
		return additive;
	}
}
