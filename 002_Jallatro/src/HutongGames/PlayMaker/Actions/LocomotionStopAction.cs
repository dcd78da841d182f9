using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Stops the movement of the given unit.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Stop movement on a target.")]
	public class LocomotionStopAction : FsmStateAction
	{
		/// <summary>
		/// The target to stop moving.
		/// </summary>
        [RequiredField]
        public FsmOwnerDefault target;

		/// <summary>
		/// Called when the action state is entered.
		/// </summary>
		public override void OnEnter()
		{
            GameObject owner = Fsm.GetOwnerDefaultTarget(target);
            if (owner != null)
            {
                Locomotion locomotion = owner.GetComponent<Locomotion>();
                if (locomotion != null)
                {
                    locomotion.Stop();
                }
            }
            Finish();
		}
	}
}
