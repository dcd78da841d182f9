/*
 * Base for components on effect prefabs. OnAttach reports whether the effect took hold on the
 * object it was parented to, and ForceDetach removes it again.
 */
using UnityEngine;

public abstract class GameplayEffect : MonoBehaviour
{
    public abstract bool OnAttach(GameObject attacher);
    public abstract void ForceDetach();
}
