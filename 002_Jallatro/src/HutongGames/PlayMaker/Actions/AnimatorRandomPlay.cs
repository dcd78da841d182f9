/*
 * Plays one state picked at random from stateNames on the owner's Animator, then finishes at once.
 * If the owner or its Animator is missing, it just finishes.
 */
using UnityEngine;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Animator")]
	[Tooltip("Plays a state. This could be used to synchronize your animation with audio or synchronize an Animator over the network.")]
	public class AnimatorRandomPlay : FsmStateAction
	{
    [RequiredField]
    [CheckForComponent(typeof(Animator))]
    [Tooltip("The target. An Animator component and a PlayMakerAnimatorProxy component are required")]
    public FsmOwnerDefault gameObject;

    [Tooltip("The name of the state that will be played.")]
    public string[] stateNames;

    [Tooltip("The layer where the state is.")]
    public FsmInt layer;

    [Tooltip("The normalized time at which the state will play")]
    public FsmFloat normalizedTime;

    /// <summary>
    /// The Animator is looked up again and reassigned on every OnEnter.
    /// </summary>
    private Animator _animator;
    private int _paramID;

    public override void Reset()
    {
      gameObject = null;
      layer = new FsmInt { UseVariable = true };
        normalizedTime = new FsmFloat { UseVariable = true };
    }

    public override void OnEnter()
    {
      GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

      if (go == null)
      {
        Finish();
        return;
      }

      _animator = go.GetComponent<Animator>();

      if (_animator != null)
      {
        // An unset layer falls back to -1 and an unset time to negative infinity, the same
        // defaults Animator.Play uses when those arguments are left out.
        int _layer = ((layer.IsNone) ? -1 : layer.Value);
        float _time = ((normalizedTime.IsNone) ? Mathf.NegativeInfinity : normalizedTime.Value);
        // The upper bound is exclusive, so with three names the index is 0, 1 or 2, each equally
        // likely.
        int stateIndex = UnityEngine.Random.Range(0, stateNames.Length);
        string stateName = stateNames[stateIndex];

        _animator.Play(stateName, _layer, _time);
      }

      Finish();
    }
	}
}
