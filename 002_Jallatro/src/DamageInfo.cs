/*
 * What an attack carries from the attacker to the defender (DestroyableObject.Attacked). A negative
 * raw damage is a heal. The attacker's layer and target mask are taken when the attack is made, so
 * a projectile or storm keeps them after its attacker is gone.
 */
using System;
using UnityEngine;
using Jallatro.Utils;

public class DamageInfo : ICloneable
{
	public GameObject attacker;
	public float rawDamage;
	public bool isCriticalStrike;
	public bool isDetonation;
	public bool isRanged;
	public bool regenSpellPoints;
	public float lifeStealPercent;
	public int attackerLayer;
	public LayerMask attackerTargetMask;

	public DamageInfo(GameObject attacker, float rawDamage)
	{
		this.attacker = attacker;
		this.rawDamage = rawDamage;

		if (attacker != null)
		{
			attackerLayer = attacker.layer;
			Attack attack = attacker.GetComponent<Attack>();
			if (attack != null)
			{
				attackerTargetMask = attack.TargetMask;
			}
		}
	}

	public bool isHeal
	{
		get { return rawDamage < 0; }
	}

	/// <summary>
	/// A critical strike made by one of the player's heroes.
	/// </summary>
	public bool isHeroCriticalStrike
	{
		get { return isCriticalStrike && attackerLayer == Layers.HEROES; }
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	public DestroyableObject GetAttackerDestroyableComponent()
	{
		return (attacker != null) ? attacker.GetComponent<DestroyableObject>() : null;
	}

	public UnitStats GetAttackerStatsComponent()
	{
		return (attacker != null) ? attacker.GetComponent<UnitStats>() : null;
	}

	public AttachedEquipment GetAttackerEquipment()
	{
		return (attacker != null) ? attacker.GetComponent<AttachedEquipment>() : null;
	}

	public string[] GetAttackerSchools()
	{
		UnitStats stats = GetAttackerStatsComponent();
		if (stats == null || stats.model == null)
		{
			return null;
		}

		return ItemUtil.GetItemSchools(stats.model.name);
	}
}
