/*
 * Computes a unit's effective combat stats by combining JSON-loaded base and per-level values with
 * the RankMultiplier, PerLevelMultiplier and PromotionMultiplier factors, cached equipment bonuses
 * and a list of stacked modifiers. Current hit and spell points are reset from a starting
 * percentage after JSON init, on model change and in Start. Each frame, Update counts down a
 * no-damage delay, then restores one regen slice every half second and eases the animator speed
 * toward Speed. Stat changes usually set a flag, so listeners get one callback in LateUpdate;
 * OnModelChanged is the only caller here that fires the callback at once.
 */
using UnityEngine;
using System.Collections.Generic;

using Jallatro.Serialization;

public class UnitStats : ItemStats
{
	[InitializeFromJSON] public float BaseAttackDamage;
	[InitializeFromJSON] public float BaseAttackRange;
	[InitializeFromJSON] public float BaseArmorPenetration;
	[InitializeFromJSON] public float BaseCritChance;
	[InitializeFromJSON] public float BaseAggroRadius;
	[InitializeFromJSON] public float BaseAttackForce;
	[InitializeFromJSON] public float BaseTimeBetweenAttacks;
	[InitializeFromJSON] public float BaseArmor;
	[InitializeFromJSON] public float BaseHitPoints;
	[InitializeFromJSON] public float BaseHealthRegenPerHalfSecond;
	[InitializeFromJSON] public int BaseSpellPoints;
    [InitializeFromJSON] public int StartingSpellPoints;
    [InitializeFromJSON] public int SpellPointsReceivedPerSuccessfulHit;
	[InitializeFromJSON] public float BaseLifeSteal;
	[InitializeFromJSON] public float BaseEvade;
	[InitializeFromJSON] public float BaseDodge;
	[InitializeFromJSON] public float BaseMass;
	[InitializeFromJSON] public float BaseMoveSpeed;
	[InitializeFromJSON] public float BaseSpeed;
	[InitializeFromJSON] public int UnitSize;
	[InitializeFromJSON] public float PerLevelAttackDamage;
	[InitializeFromJSON] public float PerLevelArmor;
	[InitializeFromJSON] public float PerLevelHitPoints;
	[InitializeFromJSON] public float PerLevelHealthRegenPerHalfSecond;

	[InitializeFromJSON] public float AttackSpeed = 1f;
	
	// These are used to increase some stat without modifying written values.
	[InitializeFromJSON] public float FinalAttackMulti = 1f;
	/// <summary>
	/// Each multiplier is a fractional bonus added to 1, so 0 leaves the stat unchanged and 0.5
	/// raises that term by half.
	/// </summary>
	[InitializeFromJSON] public float BaseAttackDamageMultiplier;
	[InitializeFromJSON] public float PerLevelAttackDamageMultiplier;
	[InitializeFromJSON] public float BaseArmorMultiplier;
	[InitializeFromJSON] public float PerLevelArmorMultiplier;
	[InitializeFromJSON] public float BaseHitPointsMultiplier;
	[InitializeFromJSON] public float PerLevelHitPointsMultiplier;
	
	/// <summary>
	/// ignoreEquipment makes every equipment bonus 0. ignoreModifiers only makes CanAcceptModifier
	/// refuse; modifiers already in the list still count.
	/// </summary>
	public bool ignoreEquipment;
	public bool ignoreModifiers;

	/// <summary>
	/// The removed flag is true only when RemoveModifier calls the listeners.
	/// </summary>
	public delegate void ModifierAddedOrRemovedDelegate(UnitStats unitStats, UnitStatsModifier modifier, bool removed = false);
	public ModifierAddedOrRemovedDelegate ModifierAddedOrRemovedListeners;
	
	public delegate void UnitStatsChanged(UnitStats unitStats);
	public UnitStatsChanged UnitStatsChangedCallback;

	/// <summary>
	/// May contain nulls, which GetStatModifiers and DetachAllModifiers skip.
	/// </summary>
	List<UnitStatsModifier> m_modifiers = new List<UnitStatsModifier>(); 

	float m_timeBetweenHealthRegens = 0.5f;
	/// <summary>
	/// Seconds that must pass after the last hit-point drop before the half-second regen countdown
	/// starts running.
	/// </summary>
	float m_timeWithoutDamageBeforeRegenTimerBegins = 3f;
	float m_startingHitPointsPercent = 1f; 
	/// <summary>
	/// Replaced whenever ResetHitAndSpellPoints runs.
	/// </summary>
	float m_hitPoints = 385f; 

	DestroyableObject m_destroyable;
	/// <summary>
	/// Set by deferred dispatches and cleared in LateUpdate, so several changes in one frame
	/// produce a single callback.
	/// </summary>
	bool m_doUnitStatsDispatchAtFrameEnd;
	float m_healthRegenTimer;
	float m_damageBeforeRegenTimer;
	Animator m_animator;
	int m_spellPoints;
	bool m_isExecutingActiveAbility;
	bool m_isExecutingPassiveAbility;
	bool m_isAbilityLifeStealEnabled;
	float m_abilityLifeSteal;
	float m_moveSpeedPercent = 1f; 
	AttachedEquipment m_attachedEquipment;
	
	public List<UnitStatsModifier> modifiers
	{
		get{ return m_modifiers; }
	}

	public AttachedEquipment attachedEquipment
	{
		get { return m_attachedEquipment; }
		set { m_attachedEquipment = value;	}
	}

	/// <summary>
	/// Base damage 10, RankMultiplier 1 and a base multiplier of 0.2 give 12; per-level 2 with
	/// PerLevelMultiplier 3 adds 6. That 18 times promotion 1, plus 2 from equipment, times a
	/// modifier total of 1.5 gives 30.
	/// </summary>
	public float AttackDamage
	{
		get 
		{
			return (
					(
						BaseAttackDamage*RankMultiplier*(1f + BaseAttackDamageMultiplier) + (1f + PerLevelAttackDamageMultiplier)*PerLevelAttackDamage*PerLevelMultiplier
					) * PromotionMultiplier + GetStatValueFromEquipment(ItemStat.AttackDamage) ) * GetStatModifiers(ItemStat.AttackDamage); 
		}
	}
	
	public float TotalPerLevelAttackDamage
	{
		get{ return PerLevelAttackDamage*(1f + PerLevelAttackDamageMultiplier); }
	}

	public float ArmorPenetration				
	{ 
		get{ return BaseArmorPenetration; } 
	}

	public float ChanceOfCritical
	{ 
		get { return BaseCritChance + GetStatModifiers(ItemStat.ChanceOfCritical); } 
	}
	
	public float AttackForce					
	{ 
		get{ return BaseAttackForce; } 
	}
	
	public float AttackRange					
	{ 
		get{	return BaseAttackRange; } 
	}
	
	public float AggroRadius
	{
		get { return BaseAggroRadius; }
	}

	public float TimeBetweenAttacks
	{
		get { return BaseTimeBetweenAttacks; }
	}

	/// <summary>
	/// Same shape as AttackDamage: promotion scales both the base and the per-level terms, but not
	/// equipment.
	/// </summary>
	public float Armor							
	{ 
		get
		{
			return (
					(
						BaseArmor*(1f + BaseArmorMultiplier)*RankMultiplier + PerLevelArmor*(1f + PerLevelArmorMultiplier)*PerLevelMultiplier
					) * PromotionMultiplier + GetStatValueFromEquipment(ItemStat.Armor) ) * GetStatModifiers(ItemStat.Armor);
		} 
	}

	public float TotalPerLevelArmor
	{
		get{ return PerLevelArmor*(1f + PerLevelArmorMultiplier); }
	}

	/// <summary>
	/// Unlike AttackDamage and Armor, PromotionMultiplier scales only the per-level term here, not
	/// the base hit points.
	/// </summary>
	public float MaxHitPoints					
	{ 
		get
		{
			return (
					(
						BaseHitPoints*RankMultiplier*(1f + BaseHitPointsMultiplier) + (1f + PerLevelHitPointsMultiplier)*PerLevelHitPoints*PerLevelMultiplier*PromotionMultiplier
					) + GetStatValueFromEquipment(ItemStat.MaxHitPoints) ) * GetStatModifiers(ItemStat.MaxHitPoints);
		} 
	}
	
	public float TotalPerLevelMaxHitPoints
	{
		get{ return PerLevelHitPoints*(1f + PerLevelHitPointsMultiplier); }
	}
		

	public float HitPoints						
	{ 
		get{ return m_hitPoints; } 
		// A lower value restarts both the no-damage delay and the regen countdown; healing or an
		// equal value leaves them alone. No clamping to 0 or MaxHitPoints is done.
		set
		{
			if (value < m_hitPoints)
			{
				m_damageBeforeRegenTimer = m_timeWithoutDamageBeforeRegenTimerBegins;
				ResetHealthRegenTimer();
			}
			m_hitPoints = value;
		}
	}

	public float StartingHitPointsPercent
	{ 
		get{ return m_startingHitPointsPercent; } 
		// Setting the percentage immediately resets current hit and spell points from it.
		set
		{
			m_startingHitPointsPercent = value;
			ResetHitAndSpellPoints();
		}
	}
	
	public float HealthRegenPerHalfSecond				
	{
		get{ return BaseHealthRegenPerHalfSecond + PerLevelHealthRegenPerHalfSecond*PerLevelMultiplier; }
	}

	public int MaxSpellPoints					
	{ 
		get{ return BaseSpellPoints; } 
	}

	public int SpellPoints
	{ 
		get{ return m_spellPoints; } 
		// Clamps only above MaxSpellPoints, not below zero. The equality check runs before
		// clamping, so writing an over-max value while already at max still dispatches an event.
		set
		{
			if (m_spellPoints == value)
				return;
			
			m_spellPoints = value;
			
			if (m_spellPoints > MaxSpellPoints)
				m_spellPoints = MaxSpellPoints;

			DispatchUnitStatsChangedEvent(false);
		}
	}

	/// <summary>
	/// The ability value replaces LifeSteal instead of adding to it, and is not clamped.
	/// </summary>
	public float CurrentLifeSteal
	{
		get 
		{ 
			if (m_isAbilityLifeStealEnabled)
				return m_abilityLifeSteal;
			else
				return LifeSteal;
		} 
	}

	public float LifeSteal					
	{ 
		get
		{
			// For example, base 0.3 plus modifiers 0.9 gives 1.2, which is clamped to 1.
			float value = BaseLifeSteal + GetStatModifiers(ItemStat.LifeSteal);
			value = Mathf.Clamp(value, 0f, 1f);
			return value;
		} 
	}

	public float Evade
	{
		get
		{
			float value = BaseEvade + GetStatModifiers(ItemStat.Evade);
			value = Mathf.Clamp(value, 0f, 1f);
			return value;
		}
	}

	public float Dodge							
	{ 
		get{ return BaseDodge; } 
	}

	public float Mass
	{
		get{ return BaseMass; } 
	}

	public float MoveSpeed
	{
		get
		{
			// Modifiers and the external percent both multiply the base, and a negative product is
			// floored at 0.
			float value = BaseMoveSpeed * GetStatModifiers(ItemStat.MoveSpeed) * m_moveSpeedPercent;
			return value < 0 ? 0 : value;
		}
	}

	/// <summary>
	/// The percent is stored unclamped; MoveSpeed handles negative results.
	/// </summary>
	public void SetMoveSpeedModifier (float percent)
	{
		m_moveSpeedPercent = percent;
	}

	public float Speed
	{
		get{ return BaseSpeed * GetStatModifiers(ItemStat.Speed); }
	}
	
	public float UnitScale
	{
		get 
		{ 
			Vector3 scale = gameObject.transform.localScale;
			// The mean of the three local scale components, so a non-uniform scale of (1, 2, 3)
			// gives 2.
			return (scale.x + scale.z + scale.y)/3f;
		}
	}

	public override void PostInitFromJSON ()
	{
		base.PostInitFromJSON ();
		
		ResetHitAndSpellPoints();
	}
	
	protected override void OnModelChanged ()
	{
		// Abilities are attached before the reset, and listeners are told at once rather than at
		// frame end.
		base.OnModelChanged ();
		
		AbilitySet abilitySet = GetComponent<AbilitySet>();
		if (abilitySet != null)
		{
			abilitySet.AttachAbilities();
		}

		ResetHitAndSpellPoints();

		DispatchUnitStatsChangedEvent(true);
	}
	
	/// <summary>
	/// Goes through the HitPoints setter, so if the new value is lower it starts the no-damage
	/// delay. Spell points are written directly, without an event.
	/// </summary>
	public void ResetHitAndSpellPoints()
	{
		HitPoints = m_startingHitPointsPercent*MaxHitPoints;
		m_spellPoints = Mathf.Min(StartingSpellPoints, MaxSpellPoints);
	}
	
	/// <summary>
	/// Without a DestroyableObject, Update returns early, so no regen or animator easing happens.
	/// </summary>
	void Start ()
	{
		m_animator = GetComponent<Animator>();
		m_destroyable = GetComponent<DestroyableObject>();
		ResetHitAndSpellPoints();
		ResetHealthRegenTimer();
		DispatchUnitStatsChangedEvent(false);
	}
	
	float GetStatValueFromEquipment(ItemStat stat)
	{
		float result = 0f;
		if (!ignoreEquipment && attachedEquipment)
		{
			result = attachedEquipment.GetCachedStatValueFromEquipment(stat);	
		}
		
		return result;
	}
	
	/// <summary>
	/// Additive stats sum from 0. Multiplicative stats start at 1 and add each value minus 1, so
	/// 1.2 and 1.3 give 1.5, not 1.56. An empty list gives 0 or 1.
	/// </summary>
	float GetStatModifiers(ItemStat stat)
	{
		bool isAdditiveType = UnitStatsModifier.IsAdditive(stat);
		
		float modifier = isAdditiveType? 0f : 1f;

		foreach(UnitStatsModifier mod in m_modifiers)
		{
			if (mod == null)
				continue;

			if (isAdditiveType)
				modifier += mod.GetValue(stat);
			else
				// It's added twice, original and addon, need to minus original to prevent multiple application of original. 
				modifier += mod.GetValue(stat) - 1f;
		}

		return modifier;
	}

	/// <summary>
	/// The stack limit applies only to complex modifiers with a positive MaxStack and a non-empty
	/// ID. With MaxStack 3 and three matching modifiers present, this returns false.
	/// </summary>
	public bool CanAcceptModifier(UnitStatsModifier mod)
	{
		if (ignoreModifiers)
		{
			return false;
		}
		
		ComplexUnitStatsModifier complex = mod as ComplexUnitStatsModifier;
		if (complex != null && complex.MaxStack > 0 && complex.ID != string.Empty)
		{
			int count = CountModifiersWithID(complex.ID);

			if (count >= complex.MaxStack)
			{
				return false;
			}
		}

		return true;
	}
	
	public void AddModifier(UnitStatsModifier mod, GameObject caster)
	{
		// Does not call CanAcceptModifier, so callers must check stacking themselves.
		m_modifiers.Add(mod);
		
		if (ModifierAddedOrRemovedListeners != null)
			ModifierAddedOrRemovedListeners(this, mod);

		DispatchUnitStatsChangedEvent(false);
	}
	
	public void RemoveModifier(UnitStatsModifier mod)
	{
		// Removes the first matching entry, and listeners are still notified if the modifier was
		// not in the list.
		m_modifiers.Remove(mod);
		
		if (ModifierAddedOrRemovedListeners != null)
			ModifierAddedOrRemovedListeners(this, mod, true);
		
		DispatchUnitStatsChangedEvent(false);
	}

	public void DetachAllModifiers ()
	{
		// Iterates a snapshot so that m_modifiers can change during Detach without breaking the
		// loop.
		var copy = m_modifiers.GetRange(0, m_modifiers.Count);
		foreach (var mod in copy)
		{
			if (mod != null)
			{
				mod.Detach();
			}
		}
	}
	
	public List<ComplexUnitStatsModifier> GetModifiersWithID(string id)
	{
		List<ComplexUnitStatsModifier> res = new List<ComplexUnitStatsModifier>();
		
		foreach (UnitStatsModifier mod in m_modifiers)
		{
			ComplexUnitStatsModifier complex = mod as ComplexUnitStatsModifier;
			if (complex != null && complex.ID == id)
			{
				res.Add(complex);
			}
		}
		
		return res;
	}
	
	private int CountModifiersWithID(string id)
	{
		int count = 0;
		
		foreach (UnitStatsModifier mod in m_modifiers)
		{
			ComplexUnitStatsModifier complex = mod as ComplexUnitStatsModifier;
			if (complex != null && complex.ID == id)
			{
				++count;
			}
		}
		
		return count;
	}

	void ResetHealthRegenTimer()
	{
		m_healthRegenTimer = m_timeBetweenHealthRegens;
	}

	public void EnableAbilityLifeSteal(float lifeStealPercent)
	{
		m_abilityLifeSteal = lifeStealPercent;
		m_isAbilityLifeStealEnabled = true;
	}
	
	public void DisableAbilityLifeSteal()
	{
		m_abilityLifeSteal = 0;
		m_isAbilityLifeStealEnabled = false;
	}

	public bool isExecutingAnyAbility
	{ 
		get { return m_isExecutingActiveAbility || m_isExecutingPassiveAbility; }
	}

	/// <summary>
	/// The active flag dispatches a stats event when it changes; the passive setter never does.
	/// </summary>
	public bool isExecutingActiveAbility
	{ 
		get { return m_isExecutingActiveAbility; }
		set
		{
			if (m_isExecutingActiveAbility == value)
				return;
			
			m_isExecutingActiveAbility = value;
			DispatchUnitStatsChangedEvent(false);
		}
	}

	public bool isExecutingPassiveAbility
	{ 
		get { return m_isExecutingPassiveAbility; }
		set{ m_isExecutingPassiveAbility = value; } 
	}
	
	void Update ()
	{
		// Dead or destroyed units neither regenerate nor ease animator speed.
		if (m_hitPoints <= 0f)
		{
			return;
		}

		if (m_destroyable == null || m_destroyable.destroyed)
		{
			return;
		}
		
		bool needToFireStatsEvent = false;
		
		// After a hit, the 3-second delay runs down first. The regen timer was reset to 0.5 at the
		// hit, so the first slice arrives about 3.5 seconds later, then one follows every 0.5
		// seconds.
		m_damageBeforeRegenTimer -= Time.deltaTime;
		
		if (m_damageBeforeRegenTimer <= 0f)
		{
			m_healthRegenTimer -= Time.deltaTime;
			if (m_healthRegenTimer <= 0f)
			{
				ResetHealthRegenTimer();
				if (RegenerateHPSlice())
				{
					needToFireStatsEvent = true;
				}
			}
		}
		
		if (needToFireStatsEvent)
		{
			DispatchUnitStatsChangedEvent(false);
		}
		
		if (m_animator)
		{
			float curSpeed = m_animator.speed;
			float desiredSpeed = Speed;
			// Speed is eased toward the target at a Lerp factor of deltaTime times 3 and snaps
			// once the values are approximately equal.
			if (curSpeed != desiredSpeed)
			{
				if (Mathf.Approximately(curSpeed, desiredSpeed))
				{
					m_animator.speed = Speed;
				}
				else
				{
					m_animator.speed = Mathf.Lerp(curSpeed, desiredSpeed, Time.deltaTime*3f);
				}
			}
		}
	}
	
	/// <summary>
	/// By default the callback is deferred to LateUpdate, so repeated calls in a frame collapse
	/// into one.
	/// </summary>
	public void DispatchUnitStatsChangedEvent(bool fireImmediately = false)
	{
		if (fireImmediately)
		{
			FireUnitStatsDispatch();
		}
		else
		{
			m_doUnitStatsDispatchAtFrameEnd = true;
		}
	}

	void LateUpdate()
	{
		if (m_doUnitStatsDispatchAtFrameEnd)
		{
			m_doUnitStatsDispatchAtFrameEnd = false;
			FireUnitStatsDispatch();
		}
	}

	void FireUnitStatsDispatch()
	{
		if (UnitStatsChangedCallback != null)
		{
			UnitStatsChangedCallback(this);
		}
	}
	
	/// <summary>
	/// Writes m_hitPoints directly, so healing does not restart the no-damage delay. With max 100,
	/// HP 98 and regen 5, the result is capped at 100. It returns true only if regen is positive
	/// and HP was below max.
	/// </summary>
	bool RegenerateHPSlice()
	{
		bool success = false;
		float regenPerHalfSecond = HealthRegenPerHalfSecond;
		if (regenPerHalfSecond > 0f)
		{
			float m = MaxHitPoints;
			if (this.m_hitPoints < m)
			{
				this.m_hitPoints += regenPerHalfSecond;
				this.m_hitPoints = System.Math.Min(this.m_hitPoints, m);
				success = true;
			}
		}
		
		return success;
	}
}
