/// <summary>
/// User event kinds, where None is the zero value that an unset field holds.
/// </summary>
public enum UserEventType
{
    None,
    Campaign,
    PVP,
    PVPArena,
    School
}
