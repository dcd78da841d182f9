using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Gets the spell points of a unit.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Gets the spell points available to unit.")]
    public class GetUnitSpellPoints : FsmStateAction
    {
        /// <summary>
        /// The game object.
        /// </summary>
        [RequiredField] public FsmOwnerDefault fsmOwnerObject;
        
        /// <summary>
        /// The store result.
        /// </summary>
        [UIHint(UIHint.Variable)]
		[Tooltip("Store the closest object.")]
        [RequiredField]
		public FsmInt storeObject;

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
			DoGetSpellPoints();
			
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
			DoGetSpellPoints();
		}

        /// <summary>
        /// Gets the spell points.
        /// </summary>
        private void DoGetSpellPoints()
        {
            GameObject gameObject = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);
            if (gameObject)
			{
				UnitStats unitStats = gameObject.GetComponent<UnitStats>();
                if (unitStats)
                {
                    storeObject.Value = unitStats.SpellPoints;
                }
			}
        }
	}

}
