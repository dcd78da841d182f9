/*
 * Storm kinds, where Normal is the only member and the zero value.
 */
namespace Jallatro.Constants
{
    public enum StormType
    {
        Normal
    }
}
