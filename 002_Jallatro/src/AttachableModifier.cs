using UnityEngine;

/// <summary>
/// Base implementation or derivation of modifiers that can be attached to targets
/// such as objects and particle effects.
/// </summary>
public abstract class AttachableModifier : MonoBehaviour
{
    // String key representing source type (equipment level, effect level)
    public string source;

    protected GameObject m_caster;
    protected GameObject m_target;

    protected bool m_isAttached = false;

    public GameObject caster
    {
        get
        {
            return m_caster;
        }
    }

    public GameObject target
    {
        get
        {
            return m_target;
        }
    }

    public bool isAttached
    {
        get
        {
            return m_isAttached;
        }
    }

    public abstract bool Attach(GameObject caster, GameObject target);

    public abstract bool Detach();
}
