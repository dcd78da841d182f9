/*
 * Guild boss level states, with Locked at 0, so an unset value reads as Locked.
 */
namespace Jallatro.Constants
{
    public enum GuildBossLevelState
    {
        Locked,
        Ready,
        Active
    }
}
