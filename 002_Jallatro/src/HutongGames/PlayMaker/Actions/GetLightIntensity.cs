using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Gets the light intensity.
    /// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Gets the  Light Intensity on an object.")]
    public class GetLightIntensity : FsmStateAction
    {
        /// <summary>
        /// The game object.
        /// </summary>
        [RequiredField]
        public FsmOwnerDefault fsmOwnerObject;

        /// <summary>
        /// The stored variable.
        /// </summary>
        [RequiredField]
        public FsmFloat storedVariable;

        /// <summary>
        /// Repeat every frame?
        /// </summary>
        public bool everyFrame;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
		public override void Reset()
		{
            fsmOwnerObject = null;
            storedVariable = null;
			everyFrame = false;
		}

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
			DoAction();
			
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
			DoAction();
		}

        /// <summary>
        /// Does the get light intensity action.
        /// </summary>
        private void DoAction()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);
            if (go)
            {
                Light light = go.GetComponent<Light>();
                if (light)
                {
                    storedVariable.Value = light.intensity;
                }
            }
        }
    }
}
