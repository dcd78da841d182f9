/// <summary>
/// Guild role flags, where Member is the zero value and Owner sets bit one.
/// </summary>
[System.Flags]
public enum GuildMemberRole
{
	Member			= 0, 
	Owner			= 1
}
