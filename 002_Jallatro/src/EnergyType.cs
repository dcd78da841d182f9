/// <summary>
/// String keys for the four energy kinds, each ending in "Energy".
/// </summary>
public class EnergyType
{
	public const string PVE = "PVEEnergy";
	public const string PVP = "PVPEnergy";
	public const string PVP_ARENA = "PVPArenaEnergy";
	public const string USER_EVENT = "UserEventEnergy";
}
