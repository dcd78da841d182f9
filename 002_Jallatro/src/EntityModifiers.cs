/*
 * GameModifier is a GameplayEffect that registers itself with the UnitStats on its parent object
 * when attached and unregisters when detached by force. Subclasses supply the update, expiry,
 * on-added and on-removed behaviour. Both paths require the modifier to already be parented under
 * the unit, as EffectHelper.AttachEffect arranges before it calls OnAttach.
 */
using UnityEngine;

using Jallatro;

#region Modifiers

public abstract class GameModifier : GameplayEffect
{
    public abstract bool DoUpdate();
    public abstract bool HasExpired();
    public abstract void OnAdded(GameObject go);

    public bool RemoveOnSwap = true;

    public string source;

    private GameObject m_caster;

    public GameObject Caster
    {
        get { return m_caster; }
        set { m_caster = value; }
    }

    virtual public void OnRemoved()
    {
    }

    public override bool OnAttach(GameObject attacher)
    {
        // The modifier reads the UnitStats from its parent, so it must already sit under the unit
        // when this runs.
        UnitStats target = transform.parent.GetComponent<UnitStats>();

        if (target == null)
        {
            return false;
        }

        GameModifier mod = gameObject.GetComponent<GameModifier>();

        // Returning false lets EffectHelper destroy the effect instance when no other effect on it
        // attached.
        if (mod != null && target.CanAcceptModifier(mod))
        {
            target.AddModifier(mod, attacher);
            return true;
        }

        return false;
    }

    public override void ForceDetach()
    {
        // A parent without UnitStats makes this a no-op.
        UnitStats target = transform.parent.GetComponent<UnitStats>();

        if (target == null)
        {
            return;
        }

        GameModifier mod = gameObject.GetComponent<GameModifier>();

        if (mod != null)
        {
            target.RemoveModifier(mod);
        }
    }
}


public class PerModifierUnitStatsModifier : UnitStatsModifier
{
    public string IDtoMatchOn;
}
#endregion
