/*
 * Waits until the target's UnitStats reports that the chosen kind of ability is no longer
 * executing, then sends doneEvent. The check runs on enter and again on every update. Finish is
 * never called, so leaving the state depends on the event. The flags it reads are set by
 * FlagExecutingAbilityAction.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Constants;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class DoneExecutingAbilityAction : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;
		[RequiredField]
	    public FsmEvent doneEvent;
		[RequiredField]
		public AbilityType abilityType = AbilityType.Active;

	    public DoneExecutingAbilityAction()
	    {
	    }

	    public override void OnEnter()
	    {
		    CheckExecutingAbilityDone ();
	    }

	    public override void OnUpdate()
	    {
		    CheckExecutingAbilityDone ();
	    }

	    private void CheckExecutingAbilityDone() {
		    bool done = false;
		    
		    GameObject go = this.Fsm.GetOwnerDefaultTarget (gameObject);
		    // Several cases stay not done and are checked again next frame: a target without
		    // UnitStats, or an ability type that is not supported.
		    if (go != null) {
			    UnitStats unitStats = go.GetComponent<UnitStats> ();
			    if (unitStats != null) {
				    switch (abilityType) {
					    case AbilityType.Active:
						    done = !unitStats.isExecutingActiveAbility;
						    break;
					    case AbilityType.Passive:
						    done = !unitStats.isExecutingPassiveAbility;
						    break;
					    default:
						    Debug.LogWarning ("DoneExecutingAbilityAction: unsupported ability type " + abilityType);
						    break;
				    }
			    }
		    } else {
			    // A missing target counts as done, so the state sends doneEvent instead of
			    // waiting.
			    done = true;
		    }
		  
		    if (done) {
			    Fsm.Event (doneEvent);
		    }
	    }
    }
}
