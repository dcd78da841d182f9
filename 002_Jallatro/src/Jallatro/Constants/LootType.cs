/*
 * Loot kinds, with None at 0 and UserXP at 6.
 */
namespace Jallatro.Constants
{
    public enum LootType
    {
        None,
        Energy,
        EnergyRefill,
        Item,
        ItemDrop,
        Resource,
        UserXP
    }
}
