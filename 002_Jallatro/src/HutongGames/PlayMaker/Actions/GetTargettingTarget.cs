using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Gets the users' targetting target.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Get the targetting target of the unit.")]
    public class GetTargettingTarget : FsmStateAction
    {
        /// <summary>
        /// The game object.
        /// </summary>
        [RequiredField] public FsmOwnerDefault fsmOwnerObject;

        /// <summary>
        /// The target layer.
        /// </summary>
        [RequiredField]
        public FsmInt targetLayer;

        /// <summary>
        /// The store result.
        /// </summary>
        [UIHint(UIHint.Variable)]
		[Tooltip("Store the closest object.")]
		public FsmGameObject storeObject;

        /// <summary>
        /// Repeats every frame.
        /// </summary>
		[Tooltip("Repeat every frame.")]
		public bool everyFrame;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
		public override void Reset()
		{
			fsmOwnerObject = null;
		}

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
			DoGetTarget();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

        /// <summary>
        /// Called for each update while in a state.
        /// </summary>
		public override void OnUpdate()
		{
			DoGetTarget();
		}

        /// <summary>
        /// Gets the targetting target.
        /// </summary>
        private void DoGetTarget()
        {
            storeObject.Value = null;

            GameObject gameObject = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);

            if (gameObject == null)
            {
                Debug.LogWarning("GetTargettingTarget: Unable to get target, owner is null.");
                return;
            }

            Attack attack = gameObject.GetComponent<Attack>();

            if (attack == null)
            {
                Debug.LogWarning("GetTargettingTarget: owner does not have an Attack component.", gameObject);
                return;
            }

            // first check attack target
            storeObject.Value = attack.Target;

            // if no attack target found, then check chase
            if (storeObject.Value == null)
            {
                Locomotion locomotion = gameObject.GetComponent<Locomotion>();

                if (locomotion == null)
                {
                    Debug.LogWarning("GetTargettingTarget: owner does not have a Locomotion component.", gameObject);
                    return;
                }

                storeObject.Value = locomotion.ChaseTarget;
            }
        }
	}
}
