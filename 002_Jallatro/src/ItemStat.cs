/*
 * Item stat kinds, where None is the zero value that an unset field holds.
 */
using Jallatro.Data;

public enum ItemStat
{
    None,
    AttackDamage,
    Armor,
    MaxHitPoints,
    MoveSpeed,
    Speed,
    ChanceOfCritical,
    Evade,
    LifeSteal
}
