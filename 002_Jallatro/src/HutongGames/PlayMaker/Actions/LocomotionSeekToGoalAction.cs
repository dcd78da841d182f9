using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Move an Entity towards a Goal.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Make the owner seek to a specific goal.")]
	public class LocomotionSeekToGoalAction : FsmStateAction
	{
        private const float UPDATE_INTERVAL = 0.5f;

        /// <summary>
		/// The game object that gets moved towards the goal.
		/// </summary>
        [RequiredField] public FsmOwnerDefault ownerObject;
		
		/// <summary>
		/// Repeat action every interval.
		/// </summary>
		[Tooltip("Repeat every interval.")]
		public bool everyInterval;

        /// <summary>
        /// The interval timer.
        /// </summary>
        private float m_intervalTimer;

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
            m_intervalTimer = 0;
            DoSeekToGoal();
			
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
                DoSeekToGoal();
                m_intervalTimer = 0;
            }
		}

        /// <summary>
        /// Does the seek.
        /// </summary>
        private void DoSeekToGoal()
        {
            if(BattleManager.instance != null && BattleManager.instance.isBattleActive && !BattleManager.instance.isBossTriggered)
            {
                SeekToKeep();
            }
        }

        /// <summary>
        /// Seek towards the keep.
        /// </summary>
        private void SeekToKeep()
        {
            GameObject owner = this.Fsm.GetOwnerDefaultTarget(ownerObject);
            if(owner == null)
            {
                return;
            }

            Locomotion locomotion = owner.GetComponent<Locomotion>();
            if(locomotion == null)
            {
                return;
            }

            GameObject userCity = GameObject.Find("user_city");
            if(userCity == null)
            {
                Debug.LogWarning("user_city not found.");
                return;
            }

            GameObject keep = null;

            // Check for keyholders.
            KeyHolder[] keyHolders = userCity.GetComponentsInChildren<KeyHolder>(true);
            if(keyHolders != null && keyHolders.Length > 0)
            {
                // Find the closest keyholder to seek to.
                float minDistance = float.MaxValue;
                foreach(KeyHolder keyHolder in keyHolders)
                {
                    float distance = locomotion.DistanceToPosition(keyHolder.gameObject.transform.position);
                    if(distance < minDistance)
                    {
                        minDistance = distance;
                        keep = keyHolder.gameObject;
                    }
                }
            }

            // If no keyholders, just find the keep.
            if(keep == null)
            {
                keep = GameHelper.GetKeep();
            }

            // Moving to position.
            if(keep != null && locomotion.CanPathToPosition(keep.transform.position))
            {
                locomotion.MoveTo(keep.transform.position);
            }
        }
    }
}
