using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Gets the current weapon of the given unit.
	/// </summary>
	[ActionCategory("Jallatro")]
	[Tooltip("Gets the current weapon on a unit")]
	public class GetWeaponAction : FsmStateAction
	{
		public FsmOwnerDefault casterFsmGameObject;

        [RequiredField]
        public FsmGameObject storeObject;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
        public override void Reset()
        {
            storeObject = null;
        }

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
        public override void OnEnter()
        {
            GameObject casterGameObject = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);

            Weapon[] weapons = casterGameObject.GetComponentsInChildren<Weapon>();
            foreach (Weapon weapon in weapons)
            {
                storeObject.Value = weapon.gameObject;
                break;
            }

            Finish();
        }
	}
}
