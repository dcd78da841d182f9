/*
 * Guild member roles, from None at 0 to Owner at 3.
 */
namespace Jallatro.Constants
{
    public enum GuildMemberRole
    {
        None,
        Member,
        Officer,
        Owner
    }
}
