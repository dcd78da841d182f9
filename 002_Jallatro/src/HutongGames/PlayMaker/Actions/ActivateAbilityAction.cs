using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Tries to activate active abilities on a unit.")]
	public class ActivateAbilityAction : FsmStateAction
	{
		private const float CHECK_INTERVAL = 0.5f;

		[RequiredField]
		public FsmOwnerDefault casterFsmGameObject;

		private GameObject m_caster;
		private PlayMakerFSM m_activeAbility;
		private ActiveAbilityTracker m_tracker;

		private float m_intervalTimer;

        public override void Reset()
		{
			m_caster = null;
			m_activeAbility = null;
		}
		
		public override void OnEnter()
		{
			m_caster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
			if(m_caster != null)
			{
				m_activeAbility = PlayMakerUtil.GetPlayMakerFSM(m_caster, PlayMakerFsmName.ACTIVE_ABILITY);
				m_tracker = GameObjectUtil.GetOrCreateComponent<ActiveAbilityTracker>(m_caster);
			}
			m_intervalTimer = 0.0f;

			if(m_caster == null || m_activeAbility == null || m_tracker == null)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			if(m_caster == null || m_activeAbility == null || m_tracker == null)
			{
				return;
			}

			m_intervalTimer += Time.deltaTime;
			if(m_intervalTimer >= CHECK_INTERVAL)
			{
				TryActivateAbility();
				m_intervalTimer = 0.0f;
			}
		}
		
		private void TryActivateAbility()
		{										
			// Is this ability already activated? If so, don't do anything.
			// Can it be activated (is not on cooldown)? If so, activate it and set the cool down.
			// If not, don't do anything and try again after the check interval.
			if(!m_tracker.CanActivate())
			{
				return;
			}

			// Do a last-minute check to see whether or not we want to fire off this ability.
			if(!ActiveAbilityUtil.CanActivateAbility(m_caster, m_activeAbility))
			{
				m_intervalTimer = 0.0f;
				return;
			}

			if(!ActiveAbilityUtil.ShouldActivateAbility(m_caster, m_activeAbility))
			{
				m_intervalTimer = 0.0f;
				return;
			}

			m_tracker.StartTracker(m_activeAbility);

			m_caster = null;
			m_activeAbility = null;
			m_tracker = null;
		}
	}
}
