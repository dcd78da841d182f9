/*
 * Explosive kinds Normal, Nova and Detonate, with Normal as the zero default.
 */
namespace Jallatro.Constants
{
    public enum ExplosiveType
    {
        Normal,
        Nova,
        Detonate
    }
}
