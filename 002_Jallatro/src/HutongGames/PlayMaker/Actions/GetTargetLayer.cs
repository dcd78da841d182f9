/*
 * Works out which layer a unit should target and writes it to an FSM int, then finishes on entry.
 * The owner counts as a guardian only when its layer equals GUARDIAN_LAYER, and any other layer is
 * handled as the hero side. When targetsEnemies is true the result is the opposite side's layer;
 * when it is false the result is the owner's own side.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Get the proper target layer based on a game object and properties.
    /// </summary>
    [ActionCategory("Jallatro")]
    [Tooltip("Change the target layer based on the properties provided")]
    public class GetTargetLayer : FsmStateAction
    {
        /// <summary>
        /// Compared for exact equality with the owner's layer, and also written out as a result, as
        /// HERO_LAYER is.
        /// </summary>
        private const int GUARDIAN_LAYER = 16;
        private const int HERO_LAYER = 17;

        [UIHint(UIHint.Variable)]
        [RequiredField]
        [Tooltip("The gameobject that any action properties will be used to query")]
        public FsmOwnerDefault fsmGameObject;

        [Tooltip("Targets enemies (if hero, then targets guardians, if guardian then targets heroes), if false, targets allies")]
        public FsmBool targetsEnemies = true;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The value set after the query and properties have been processed")]
        public FsmInt targetLayer = 0;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
        public override void Reset()
        {
            // Only the object is cleared; targetsEnemies and targetLayer keep their current
            // values.
            fsmGameObject = null;
        }

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
        public override void OnEnter()
        {
            GameObject obj = Fsm.GetOwnerDefaultTarget(fsmGameObject);
            // Stays 0 when the owner cannot be resolved, and that 0 is still written to
            // targetLayer.
            int layer = 0;
            if (obj != null)
            {
                bool objAsGuardian = false;
                if (obj.layer == GUARDIAN_LAYER)
                {
                    objAsGuardian = true;
                }
                // Guardian with enemies gives HERO_LAYER, any other layer with enemies gives
                // GUARDIAN_LAYER, and with allies each side gets its own layer.
                if (targetsEnemies.Value == true)
                {
                    if (objAsGuardian)
                    {
                        layer = HERO_LAYER;
                    }
                    else
                    {
                        layer = GUARDIAN_LAYER;
                    }
                }
                else
                {
                    if (objAsGuardian)
                    {
                        layer = GUARDIAN_LAYER;
                    }
                    else
                    {
                        layer = HERO_LAYER;
                    }
                }

            }

            targetLayer.Value = layer;
            Finish();
        }
    }
}
