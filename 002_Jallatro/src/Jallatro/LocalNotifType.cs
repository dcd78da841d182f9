/*
 * Local notification kinds with fixed values 0 to 7, so each name keeps its number if members are
 * reordered.
 */
namespace Jallatro
{
    public enum LocalNotifType
    {
        FTUE = 0,
        PVE = 1,
        Harvest = 2,
        Gacha = 3,
        PVP = 4,
        Building = 5,
        Retention = 6,
        UserTournament = 7
    }
}
