/*
 * Arena role of Attacker or Defender, with None at zero.
 */
namespace Jallatro.Constants
{
    public enum ArenaContext
    {
        None,
        Attacker,
        Defender
    }
}
