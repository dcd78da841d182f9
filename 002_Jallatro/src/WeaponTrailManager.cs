/*
 * Switches emission of the MeleeWeaponTrail found on this object or its children on and off,
 * starting with it off.
 */
using UnityEngine;

public class WeaponTrailManager : MonoBehaviour 
{
    MeleeWeaponTrail m_trail;

    void Start()
    {
        m_trail = GetComponentInChildren<MeleeWeaponTrail>();
        m_trail.Emit = false;
    }

    public void ShowWeaponTrail()
    {
        m_trail.Emit = true;
    }

    public void HideWeaponTrail()
    {
        m_trail.Emit = false;
    }
}
