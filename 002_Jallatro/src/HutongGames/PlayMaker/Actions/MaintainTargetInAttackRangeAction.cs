using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Checks the distance between two entities for attack range.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Maintains a target within attack range.")]
	public class MaintainTargetInAttackRangeAction : FsmStateAction
	{
        private const float UPDATE_INTERVAL = 0.1f;

		/// <summary>
		/// The owner game object.
		/// </summary>
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		/// <summary>
		/// The target game object.
		/// </summary>
		[RequiredField]
		public FsmOwnerDefault targetObject;
		
		/// <summary>
		/// Event to send if target is out of attack range.
		/// </summary>
		[Tooltip("Event to send if target is not in attack range.")]
		public FsmEvent ifOutOfRange;

        /// <summary>
        /// Number of checks needed to fail for target to be consider out of range.
        /// </summary>
        [Tooltip("Number of consecutive checks to pass to consider target out of range.")]
        public FsmInt outOfRangeCheckCount = 1;

        /// <summary>
        /// Repeats every interval.
        /// </summary>
		[Tooltip("Repeat every interval.")]
		public bool everyInterval;

        /// <summary>
        /// The interval timer.
        /// </summary>
        private float m_intervalTimer;

        /// <summary>
        /// Counter for out of range events.
        /// </summary>
        private int m_outOfRangeCounter;

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
			m_outOfRangeCounter = 0;
			DoMaintainTargetInAttackRange();
			
			if (!everyInterval)
			{
				Finish();
			}
		}

        /// <summary>
        /// Called for each update while in a state.
        /// </summary>
        public override void OnUpdate()
        {
            m_intervalTimer += Time.deltaTime;
            if (m_intervalTimer >= UPDATE_INTERVAL)
            {
                DoMaintainTargetInAttackRange();
                m_intervalTimer = 0;
            }
		}

        /// <summary>
        /// Maintains the target within attack range.
        /// </summary>
        private void DoMaintainTargetInAttackRange()
        {
            GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
            GameObject target = Fsm.GetOwnerDefaultTarget(targetObject);

            if(owner != null && target != null)
            {
                float distance;
                bool inRange = DistanceUtil.IsInRelativeAttackRange(owner, target, 1f, 1f, out distance);
                if (!inRange)
                {
                    m_outOfRangeCounter++;
                }
                else
                {
                    m_outOfRangeCounter = 0;
                }

                if (m_outOfRangeCounter >= outOfRangeCheckCount.Value && ifOutOfRange != null)
                {
                    Fsm.Event(ifOutOfRange);
                }
            }
        }
	}
}
