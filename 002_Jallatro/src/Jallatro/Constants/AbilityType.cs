/*
 * Ability kinds, where None is the zero value that an unset field holds.
 */
namespace Jallatro.Constants
{
    public enum AbilityType
    {
        None,
        Active,
        Passive
    }
}
