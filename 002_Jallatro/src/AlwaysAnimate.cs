/*
 * Keeps the animator animating while culled for as long as this state runs: the culling mode is
 * saved on entry and restored on exit.
 */
using UnityEngine;

public class AlwaysAnimate : StateMachineBehaviour
{
    AnimatorCullingMode m_cachedMode;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_cachedMode = animator.cullingMode;
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.cullingMode = m_cachedMode;
    }
}
