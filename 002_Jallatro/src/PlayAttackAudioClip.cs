/*
 * Plays the melee attack clip through the UltraSoundManager singleton each time the animator
 * enters this state.
 */
using UnityEngine;
using Jallatro.Constants;

public class PlayAttackAudioClip : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.AttackMelee);
    }
}
