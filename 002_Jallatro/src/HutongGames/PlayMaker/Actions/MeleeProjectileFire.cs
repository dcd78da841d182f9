using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Force Fire Projectile for melee units
    /// </summary>
    [ActionCategory("Jallatro")]
    [Tooltip("Force fire projectile for melee units")]
    public class MeleeProjectileFire : FsmStateAction
    {
        public FsmOwnerDefault casterFsmGameObject;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
        public override void OnEnter()
        {
            MeleeFireProjectile();
            Finish();
        }

        /// <summary>
        /// Does the action
        /// </summary>
        private void MeleeFireProjectile()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
            if (go != null)
            {
                Weapon weapon = go.GetComponentInChildren<Weapon>();
                if (weapon != null && weapon.HasFlag(Weapon.WeaponFlags.Melee))
                {
                    weapon.OnProjectileFire(false);
                }
            }
        }
    }
}
