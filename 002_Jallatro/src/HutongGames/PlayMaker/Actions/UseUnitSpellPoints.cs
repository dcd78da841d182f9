/*
 * Subtracts the cost held in costObject from the owner's UnitStats spell points.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory("Jallatro")]
    [Tooltip("Uses some of this unit's spell points.")]
    public class UseUnitSpellPoints : FsmStateAction {

        [RequiredField]
        public FsmOwnerDefault fsmOwnerObject;

        [UIHint(UIHint.FsmInt)]
        [RequiredField]
        [Tooltip("Store the cost here.")]
        public FsmInt costObject;

        public override void Reset() {
            fsmOwnerObject = null;
        }
        
        public override void OnEnter() {
            DoUseSpellPoints();
            
            Finish();
        }

        public override void OnUpdate() {
            DoUseSpellPoints(); 
        }

        void DoUseSpellPoints() {
            GameObject caster = this.Fsm.GetOwnerDefaultTarget(this.fsmOwnerObject); 

			// A missing owner or missing UnitStats is silently skipped.
			if( caster ) {
				UnitStats casterStats = caster.GetComponent<UnitStats>();
				if( casterStats ) {
                    int cost = this.costObject.Value;
                    // The cost is subtracted as given, with no comparison against the points the
                    // unit currently has.
                    casterStats.SpellPoints -= cost;
				}
			}
        }
    }
}
