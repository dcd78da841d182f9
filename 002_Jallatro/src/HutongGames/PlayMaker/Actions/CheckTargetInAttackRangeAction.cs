/*
 * Tests whether the target is within the owner's attack range using DistanceUtil and turns the
 * result into ifWithinRange or ifOutOfRange. Without everyInterval, the check and its event both
 * happen in OnEnter. With everyInterval set, checks run at most every UPDATE_INTERVAL seconds and
 * only set flags. OnUpdate turns those flags into events on the following update.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Checks if a target is in owner's attack range.")]
	public class CheckTargetInAttackRangeAction : FsmStateAction
	{
		/// <summary>
		/// Accumulated Time.deltaTime between checks, in seconds. At 60 fps, about 0.0167 s per
		/// frame, a check runs roughly every third frame.
		/// </summary>
		private const float UPDATE_INTERVAL = 0.05f;
		
		[RequiredField]
		public FsmOwnerDefault ownerObject;
		
		[RequiredField]
		public FsmOwnerDefault targetObject;
		
		[Tooltip("Event to send if target is in attack range.")]
		public FsmEvent ifWithinRange;

		[Tooltip("Event to send if target is not in attack range.")]
		public FsmEvent ifOutOfRange;

		[Tooltip("Repeat every interval.")]
		public bool everyInterval;

		private float m_intervalTimer = 0;
		
		/// <summary>
		/// Pending-event flags written by each check and cleared by OnUpdate once the event is
		/// sent. OnEnter resets them so a result from a previous visit is not replayed.
		/// </summary>
		private bool m_fireWithinRangeEvent = false;
		private bool m_fireOutOfRangeEvent = false;
		
		public override void OnEnter()
		{
			m_intervalTimer = 0;
			m_fireWithinRangeEvent = false;
			m_fireOutOfRangeEvent = false;
			
			DoCheckTargetInAttackRange();
			
			if (!everyInterval)
			{
				if (m_fireWithinRangeEvent && ifWithinRange != null)
				{
					Fsm.Event(ifWithinRange);
				}
				else if (m_fireOutOfRangeEvent && ifOutOfRange != null)
				{
					Fsm.Event(ifOutOfRange);
				}
				
				Finish();
			}
		}

		public override void OnUpdate()
		{
			if (m_fireWithinRangeEvent && ifWithinRange != null)
			{
				Fsm.Event(ifWithinRange);
				
				m_fireWithinRangeEvent = false;
			}
			
			if (m_fireOutOfRangeEvent && ifOutOfRange != null)
			{
				Fsm.Event(ifOutOfRange);
				
				m_fireOutOfRangeEvent = false;
			}
			
			m_intervalTimer += Time.deltaTime;
			
			if (m_intervalTimer >= UPDATE_INTERVAL)
			{
				DoCheckTargetInAttackRange();
				
				m_intervalTimer = 0;
			}
		}
		
		private void DoCheckTargetInAttackRange()
		{
			GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
			GameObject target = Fsm.GetOwnerDefaultTarget(targetObject);
			
			if (owner != null && target != null)
			{
				float distance;
				
				// 0.8 and 1.0 are passed as the relative range arguments, and the distance out
				// value is not used. A missing owner or target sets neither flag, so no event
				// follows.
				if (DistanceUtil.IsInRelativeAttackRange(owner, target, 0.8f, 1.0f, out distance))
				{
					m_fireWithinRangeEvent = true;
				}
				else
				{
					m_fireOutOfRangeEvent = true;
				}
			}
		}
	}
}
