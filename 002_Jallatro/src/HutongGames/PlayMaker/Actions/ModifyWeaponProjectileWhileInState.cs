/*
 * While its state is active, attaches a SpreadWeaponFireDelegate to the first Weapon found under
 * the caster. The component is set up with the replacement projectile prefab, count, spacing and
 * priority. It is destroyed again when the state exits or the action resets. OnEnter first removes
 * any component left from an earlier entry, so re-entering never stacks two. The action finishes
 * at once, and the component stays until OnExit.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Any normal projectile fired from caster while in this state will be replaced by this guy")]
	public class ModifyWeaponProjectileWhileInState : FsmStateAction
	{
		[Tooltip("Projectile Prefab with at least a projectile component")]
		[RequiredField]
		public FsmGameObject replacementProjectile;
		
		public FsmOwnerDefault casterFsmGameObject;
		
		public FsmInt projectileCount = 1;
		public FsmFloat degreesBetweenProjectiles = 5.0f;
		public FsmInt priority = 10000;

		private Weapon m_weapon;
		SpreadWeaponFireDelegate m_fireDelegate;
		public ModifyWeaponProjectileWhileInState()
		{

		}
		
		public override void Reset()
		{
			RemoveDelegate();
		}
		
		public override void OnEnter()
		{
			RemoveDelegate();
			if(replacementProjectile != null)
			{

				GameObject caster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
				m_weapon = caster.GetComponentInChildren<Weapon>();
				if(m_weapon != null)
				{
					m_fireDelegate = m_weapon.gameObject.AddComponent<SpreadWeaponFireDelegate>();
					m_fireDelegate.degreesBetweenProjectiles = degreesBetweenProjectiles.Value;
					m_fireDelegate.projectilePrefab = replacementProjectile.Value;
					m_fireDelegate.projectileCount = projectileCount.Value;
					m_fireDelegate.priority = priority.Value;
				}
				else
				{
					Debug.Log(caster + " doesnt have a weapon", caster);
				}
			}
			Finish();
		}

		public override void OnExit()
		{
			RemoveDelegate();
		}

		private void RemoveDelegate()
		{
			// m_weapon is never cleared, so it only shows that some OnEnter found a weapon;
			// nulling m_fireDelegate makes a second call do nothing.
			if(m_weapon != null && m_fireDelegate != null)
			{
				Object.Destroy(m_fireDelegate);
				m_fireDelegate = null;
			}
		}
	}
}
