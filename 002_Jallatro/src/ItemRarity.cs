/*
 * Rarity tiers as single bits from 1 to 32, so one mask can hold several tiers; Default is 0.
 */
using System;

[Flags]
public enum ItemRarity
{
    Default,
    Common,
    Uncommon = 2,
    Rare = 4,
    Epic = 8,
    Legendary = 16,
    Mythic = 32
}
