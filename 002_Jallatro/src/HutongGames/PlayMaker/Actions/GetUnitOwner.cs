using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Gets the owning unit.
    /// </summary>
    [ActionCategory("Jallatro")]
    [Tooltip("Gets the unit owner game object.")]
    public class GetUnitOwner : FsmStateAction
    {
        /// <summary>
        /// The game object.
        /// </summary>
        [RequiredField] public FsmOwnerDefault fsmOwnerObject;
        
        /// <summary>
        /// The store result.
        /// </summary>
        [UIHint(UIHint.Variable)]
        [RequiredField]
		public FsmGameObject storeGameObject;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
		public override void Reset()
		{
            fsmOwnerObject = null;
            storeGameObject = null;
		}

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
			GameObject gameObject = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);

            if (gameObject)
            {
                UnitStats unitStat = gameObject.GetComponent<UnitStats>();

                if (unitStat == null && gameObject.transform.parent)
                {
                    unitStat = gameObject.transform.parent.gameObject.GetComponent<UnitStats>();
                }

                if (unitStat)
                {
                    storeGameObject.Value = unitStat.gameObject;
                }
            }

            Finish();
		}
    }
}
