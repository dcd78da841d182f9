/*
 * Weapon categories declared as flags, with values 0, 1, 2 and 4 and All fixed at 7.
 */
using System;

[Flags]
public enum WeaponType
{
    None,
    Melee,
    Ranged,
    Caster = 4,
    All = 7
}
