/// <summary>
/// Build targets: web player, standalones, iOS, Android and WP8.
/// </summary>
public enum BuildPlatform
{
	WebPlayer,
	Standalones,
	IOS,
	Android,
	WP8
}
