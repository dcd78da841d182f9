// Stand-in for the "Melee Weapon Trail" asset: a plain component that keeps whether it emits; it draws nothing.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
    [SerializeField] bool emit = true;
    [SerializeField] float emitTime;

    public bool Emit
    {
        get { return emit; }
        set { emit = value; }
    }

    public void SetEmitTime(float emitTime) { this.emitTime = emitTime; }
}
