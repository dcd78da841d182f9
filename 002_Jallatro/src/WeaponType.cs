/*
 * Weapon categories declared as flags, with implicit values 0 to 3 and All fixed at 7.
 */
using System;

[Flags]
public enum WeaponType
{
    None,
    Melee,
    Ranged,
    Caster,
    All = 7
}
