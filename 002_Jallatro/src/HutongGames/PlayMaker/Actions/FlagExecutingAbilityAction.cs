/*
 * Sets or clears the active or passive ability-executing flag on the target's UnitStats.
 * DoneExecutingAbilityAction waits on these same flags.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Constants;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class FlagExecutingAbilityAction : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        /// <summary>
        /// Only Active and Passive are handled. Any other type logs a warning and changes nothing.
        /// </summary>
        public AbilityType abilityType = AbilityType.Active;

        /// <summary>
        /// true marks the ability as executing. Setting it to false is what lets
        /// DoneExecutingAbilityAction send its event.
        /// </summary>
        public FsmBool executingAbility = true;

	    public FlagExecutingAbilityAction()
	    {
	    }

        public override void Reset()
        {
        }

	    public override void OnEnter()
	    {
            GameObject go = this.Fsm.GetOwnerDefaultTarget(gameObject);
            UnitStats unitStats = go.GetComponent<UnitStats>();
            if (unitStats != null) {
                switch (abilityType) {
                    case AbilityType.Active:
                        unitStats.isExecutingActiveAbility = executingAbility.Value;
                        break;
                    case AbilityType.Passive:
                        unitStats.isExecutingPassiveAbility = executingAbility.Value;
                        break;
                    default:
                        Debug.LogWarning("FlagExecutingAbilityAction: unsupported ability type " + abilityType);
                        break;
                }
            }

		    Finish ();
	    }
    }
}
