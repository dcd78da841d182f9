/*
 * Spawns an explosion prefab from the object pool at a point local to the caster, sets up its
 * damage and starts it. Damage is the caster's AttackDamage times the multiplier times a level
 * bonus taken from the FSM's level variable. The chosen layers become the attacker target mask.
 * When layer 16 is in that mask and the flag is set, each SwapHero hero is also hit directly.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Jallatro.Utils;
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Creates an Explosion")]
	public class CreateExplosion : FsmStateAction
	{
		public FsmOwnerDefault casterFsmGameObject;

		[UIHint(UIHint.Layer)]
		[Tooltip("Object layers affected by the explosion.")]
		[RequiredField]
		public FsmInt[] targetMask;
		
		[Tooltip("The Explosion that gets spawned at the caster's location")]
		[RequiredField]
		public FsmGameObject explosionGameObject;
		
		public FsmVector3 tranformPoint;
		
		[Tooltip("The amount that the hero's damage is multiplied by for this specific explosion (explosions are based on attacker's damage), negative to heal..")]
		public FsmFloat explosionDamageMultiplier = 1.0f;

		[UIHint(UIHint.Variable)]
		[Tooltip("Explosion will hit party immediately if this is set to true")]
		public FsmBool includeOffscreenHeroesIfTargetingHeroLayer = false;
		
		public override void Reset()
		{
			tranformPoint = null;
		}

		public override void OnEnter()
		{
			CreateTheExplosion();
			Finish();
		}

		private void CreateTheExplosion()
		{
			if (explosionGameObject == null || explosionGameObject.Value == null)
			{
				return;
			}
			
			GameObject owner = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);

			if (owner == null)
			{
				return;
			}

			GameObject prefab = (GameObject) explosionGameObject.Value;
			// tranformPoint is an offset in the caster's local space. For example, (0, 0, 2)
			// places the explosion two units along the caster's forward axis, and it takes the
			// caster's rotation.
			Vector3 pos = owner.transform.TransformPoint(tranformPoint.Value);
			
			GameObject obj = ObjectPoolManager.instance.Get (prefab, pos, owner.transform.rotation);

			Explosive explosive = obj.GetComponent<Explosive> ();
			
			if (explosive == null) 
			{
				Debug.LogWarning("Explosive didnt contain explosive component: " + prefab);
				return;
			}
			
			UnitStats casterStats = owner.GetComponent<UnitStats>();
			
			if (casterStats == null) 
			{
				Debug.LogWarning("Explosive caster didn't contain UnitStats component: " + owner.name);
				return;
			}

			// An unset multiplier falls back to 1. A negative value yields negative damage, which
			// the tooltip describes as healing.
			float explosionDamageMultiplierValue = 1.0f;
			
			if (explosionDamageMultiplier != null)
			{
				explosionDamageMultiplierValue = explosionDamageMultiplier.Value;
			}
			
			int level = Fsm.GetFsmInt(PlayMakerVariable.LEVEL).Value;
			float levelMultiplier = UnitItemUtil.GetAbilityBonusMultiplier(level);
			// For example, AttackDamage 100, multiplier 1.5 and a level multiplier of 1.2 give
			// 180.
			float damageAmount = casterStats.AttackDamage * explosionDamageMultiplierValue * levelMultiplier;
			// The DamageInfo carries the attacker with zero damage. The computed amount reaches
			// the explosion through InitExplosion instead, which runs before StartExplosion.
			DamageInfo damageInfo = new DamageInfo(owner, 0);
			LayerMask mask = GetMaskFromInt(targetMask);
			
			damageInfo.attackerTargetMask = mask;
			explosive.InitExplosion(damageInfo, damageAmount, level);
			explosive.StartExplosion();
			
			// This is cheating.. but makes it so that explosions immediately hit the player's party if those are targeted.
			if (LayerUtil.IsInLayer(16, mask) && includeOffscreenHeroesIfTargetingHeroLayer.Value)
			{
				// SwapHero's heroes are copied into a fresh list without duplicates, so a hero
				// listed twice is hit only once.
				List<GameObject> influenceHeroes = new List<GameObject>(); 

				if (SwapHero.instance)
				{
					foreach (GameObject hero in SwapHero.instance.heroes)
					{
						if (!influenceHeroes.Contains(hero))
						{
							influenceHeroes.Add(hero);
						}
					}
				}

				foreach (GameObject hero in influenceHeroes)
				{
					if (hero == null)
					{
						continue;
					}

					DestroyableObject explosionHealth = hero.GetComponent<DestroyableObject>();
					
					if (explosionHealth != null)
					{
						// Each hero's DestroyableObject is enabled just for the direct hit and
						// then set back to its earlier state. This lets heroes whose health
						// component is disabled still take the hit.
						bool cachedEnableHealthValue = explosionHealth.enabled;
						explosionHealth.enabled = true;
						
						explosive.ExplosionHitTarget(hero);
						
						explosionHealth.enabled = cachedEnableHealthValue;
					}
				}
			}
		}

		protected LayerMask GetMaskFromInt(FsmInt[] layers)
		{
			LayerMask mask = 0;
			
			foreach (FsmInt maskInt in layers)
			{
				// Sets one bit per listed layer, and & 31 keeps the shift between 0 and 31.
				mask |= (1 << (maskInt.Value & 31));
			}
			
			return mask;
		}
	}
}
