using UnityEngine;

public class AnimatorClipOverrides : MonoBehaviour
{

    [SerializeField]
    private AnimatorClipOverride[] clipOverrides;

    /// The Key name of an animation clip you wish to overwrite. This is the name of the clip, not the filename.
    [System.Serializable]
    private class AnimatorClipOverride
    {
        /// <summary>
        /// The name of the clip you wish to overwrite. This is the name of the clip, not the filename.
        /// </summary>
        public string clipNamed = string.Empty;

        /// <summary>
        /// The AnimationClip to use as an overwrite.
        /// </summary>
        public AnimationClip overrideWith;
    }

    public void Init(Animator animator)
    {
        //Create a new override controller.
        AnimatorOverrideController animatorOverride = new AnimatorOverrideController();

        //Get the current runtime controller for the animator
        animatorOverride.runtimeAnimatorController = animator.runtimeAnimatorController;

        //For each clip override, change the clip at [name] to match the override.
        foreach (AnimatorClipOverride clipOverride in clipOverrides)
        {
            animatorOverride[clipOverride.clipNamed] = clipOverride.overrideWith;
        }

        //Change the animator to use the overrideController.
        animator.runtimeAnimatorController = animatorOverride;
    }

    protected void Start()
    {
        //On start, override the animator.
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            Init(animator);
        }

    }
}
