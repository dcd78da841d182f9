/*
 * When the animator enters the state it is attached to, stops the ActiveAbilityTracker on the
 * animated object, but only if it is currently tracking.
 */
using UnityEngine;
using Jallatro.Utils;

public class ActiveAbilityTrackerStop : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ActiveAbilityTracker tracker = GameObjectUtil.GetComponent<ActiveAbilityTracker>(animator.gameObject, true);
        if (tracker != null && tracker.isTracking)
        {
            tracker.StopTracker();
        }
    }
}
