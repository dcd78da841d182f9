/*
 * Battle kinds with fixed values 0 to 6, with None at 0 as the unset value and the two guild
 * battles at 5 and 6.
 */
namespace Jallatro.Constants
{
    /// <summary>
    /// Types of battles
    /// </summary>
    public enum BattleType
    {
        None = 0,
        Offline = 1,
        PVP = 2,
        Campaign = 3,
        SelfAttack = 4,
        /// <summary>
        /// Mock battle against a guild member
        /// </summary>
        GuildMemberMockAttack = 5,
        /// <summary>
        /// Battle for a guild boss level
        /// </summary>
        GuildBoss = 6
    }
}
