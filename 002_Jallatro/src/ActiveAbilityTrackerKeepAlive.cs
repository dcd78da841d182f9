/*
 * On every animator update of the state it is attached to, finds the ActiveAbilityTracker on the
 * animated object and calls KeepTrackerAlive, but only while that tracker is tracking.
 */
using UnityEngine;
using Jallatro.Utils;

public class ActiveAbilityTrackerKeepAlive : StateMachineBehaviour
{
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ActiveAbilityTracker tracker = GameObjectUtil.GetComponent<ActiveAbilityTracker>(animator.gameObject, true);
        if (tracker != null && tracker.isTracking)
        {
            tracker.KeepTrackerAlive();
        }
    }
}
