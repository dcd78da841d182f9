/*
 * Spawns a storm prefab from the object pool at a point local to a target, falling back to the
 * caster, and starts it with damage derived from the caster. Damage is the caster's AttackDamage
 * times stormDamageMultiplier times the level bonus from the FSM's level variable. The chosen
 * layers become the attacker target mask. A missing prefab, missing caster, missing Storm
 * component or caster without UnitStats stops the setup early.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Creates a Storm")]
	public class CreateStorm : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Storm caster.")]
		public FsmOwnerDefault casterFsmGameObject;
		
		[RequiredField]
		[Tooltip("Target to cast the storm at.")]
		public FsmOwnerDefault targetGameObject;

		[UIHint(UIHint.Layer)]
		[Tooltip("Object layers affected by the storm.")]
		[RequiredField]
		public FsmInt[] targetMask;
		
		[Tooltip("Storm to create.")]
		[RequiredField]
		public FsmGameObject stormGameObject;
		
		public FsmVector3 transformPoint;
		
		[Tooltip("The amount that the hero's damage is multiplied by for the storm (storms are based on attacker's damage), negative to heal..")]
		public FsmFloat stormDamageMultiplier = 1.0f;

		public override void OnEnter()
		{
			CreateTheStorm();
			Finish();
		}

		private void CreateTheStorm()
		{
			if (stormGameObject == null || stormGameObject.Value == null)
			{
				return;
			}
			
			GameObject owner = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
			
			if (owner == null)
			{
				return;
			}

			GameObject target = Fsm.GetOwnerDefaultTarget(targetGameObject);

			// A missing target is not an error; the storm is then placed relative to the caster.
			if (target == null)
			{
				target = owner;
			}

			// The offset is applied in the target's local space, and the storm takes the target's
			// rotation.
			Vector3 pos = target.transform.TransformPoint(transformPoint.Value);
			GameObject obj = ObjectPoolManager.instance.Get (stormGameObject.Value, pos, target.transform.rotation);

			Storm storm = obj.GetComponent<Storm> ();
			
			if (storm == null) 
			{
				Debug.LogWarning("Storm didnt contain storm component: " + obj);
				return;
			}
			
			UnitStats casterStats = owner.GetComponent<UnitStats>();
			
			if (casterStats == null) 
			{
				Debug.LogWarning("Storm caster didn't contain UnitStats component: " + owner.name);
				return;
			}
			
			int level = Fsm.GetFsmInt(PlayMakerVariable.LEVEL).Value;
			float levelMultiplier = UnitItemUtil.GetAbilityBonusMultiplier(level);
			float damageAmount = casterStats.AttackDamage * stormDamageMultiplier.Value * levelMultiplier;
			// Here the damage is stored in DamageInfo itself, and InitStorm receives only the info
			// and the level. For example, AttackDamage 80 with multiplier 0.5 and a level
			// multiplier of 1 gives 40. A negative multiplier yields negative damage.
			DamageInfo damageInfo = new DamageInfo(owner, damageAmount);
			LayerMask mask = GetMaskFromInt(targetMask);
			
			damageInfo.attackerTargetMask = mask;
			storm.InitStorm(damageInfo, level);
			storm.StartStorm();
		}

		protected LayerMask GetMaskFromInt(FsmInt[] layers)
		{
			LayerMask mask = 0;
			
			foreach (FsmInt maskInt in layers)
			{
				// For example, layers 16 and 17 give 65536 | 131072 = 196608.
				mask |= (1 << (maskInt.Value & 31));
			}
			
			return mask;
		}
	}
}
