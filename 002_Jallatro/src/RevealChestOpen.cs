/*
 * Broadcasts REVEAL_CHEST_OPEN on state entry, but only when at least one listener is registered.
 */
using UnityEngine;

public class RevealChestOpen : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (Messenger.HasListener("REVEAL_CHEST_OPEN"))
        {
            Messenger.Broadcast("REVEAL_CHEST_OPEN");
        }
    }
}
