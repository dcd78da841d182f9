/// <summary>
/// Unity layer indices, all within 0 to 31; a mask needs a shift, so GROUND 8 gives 1 &lt;&lt; 8 =
/// 256.
/// </summary>
public class Layers
{
	public const int DEFAULT = 0;
	public const int IGNORE_RAYCAST = 2;
	public const int GROUND = 8;
	public const int HEROES = 16;
	public const int GUARDIANS = 17;
	public const int STRUCTURES = 18;
	public const int ENVIRONMENT = 20;
	public const int WEAPONS = 22;
	public const int UNITS = 25;
	public const int IGNORE_PROJECTILE = 26;
	public const int PROJECTILE = 27;
	public const int BILLBOARD = 19;
	public const int IGNORE_UNITS = 31;
}
