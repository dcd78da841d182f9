/*
 * Base for the target-selection actions. On entry, and every half second afterwards when
 * everyInterval is set, it resolves the owner and current target, builds a layer mask and calls
 * the subclass's DoSelectTarget. The protected fields are refreshed just before each
 * DoSelectTarget call, so subclasses should read them only there.
 */
using Jallatro.Utils;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	public class SelectTargetAction : FsmStateAction
	{
		const float UPDATE_INTERVAL = 0.5f;

		[Tooltip("Game object get chase target.")]
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		[Tooltip("The current target, if available.")]
		[RequiredField]
		public FsmOwnerDefault targetObject;

		[Tooltip("Layer masks to pick targets from.")]
		[UIHint(UIHint.Layer)]
		[RequiredField]
		public FsmInt[] targetMasks;

		[Tooltip("Store the new target as a new variable.")]
		[RequiredField]
		public FsmGameObject storeResult;

		[Tooltip("Repeat every interval.")]
		public bool everyInterval;

		protected GameObject m_owner;
		protected GameObject m_currTarget;
		protected DestroyableObject m_ownerDestroyable;
		protected LayerMask m_targetMask = 0;
		float m_intervalTimer;


		public SelectTargetAction()
		{
		}

		public override void OnEnter()
		{
			m_intervalTimer = 0f;
			TrySelectTarget();

			// Finishing stops OnUpdate, so without everyInterval the selection runs exactly once.
			if(!everyInterval)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			m_intervalTimer += UnityEngine.Time.deltaTime;
			if(m_intervalTimer >= UPDATE_INTERVAL)
			{
				TrySelectTarget();
				// Resetting to zero drops any overshoot: with 0.3 s frames the timer reaches 0.6,
				// selects, then restarts from 0.
				m_intervalTimer = 0f;
			}
		}

		void TrySelectTarget()
		{
			if(BattleManager.instance != null && BattleManager.instance.isBattleActive)
			{
				m_owner = Fsm.GetOwnerDefaultTarget(ownerObject);
				m_currTarget = Fsm.GetOwnerDefaultTarget(targetObject);

				m_targetMask = 0;
				foreach(FsmInt mask in targetMasks)
				{
					// Each entry is a layer index; & 31 keeps the shift inside an int, so layers 8
					// and 9 give 256 | 512 = 768.
					m_targetMask = m_targetMask | 1 << (mask.Value & 31);
				}
				
				if(m_owner != null)
				{
					m_ownerDestroyable = m_owner.GetComponent<DestroyableObject>();
					
					// A missing or destroyed owner skips selection and leaves storeResult
					// untouched.
					if(m_ownerDestroyable != null && !m_ownerDestroyable.destroyed) 
					{
						DoSelectTarget();
					}
				}
			}
			else
			{
				// Outside an active battle the stored target is always cleared.
				storeResult.Value = null;
			}
		}

		protected virtual void DoSelectTarget()
		{

		}
	}
}
