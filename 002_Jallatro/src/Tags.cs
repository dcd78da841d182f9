/// <summary>
/// Tag strings that Unity matches exactly, each of which must be defined in the project's tag list;
/// HEROES uses the built-in "Player" tag, and the values mix snake_case and PascalCase.
/// </summary>
public class Tags
{
	public const string USER_CITY = "user_city";
	public const string GAME_MANAGER = "game_manager";
	public const string MAIN_UI = "main_ui";
	public const string MAIN_UI_CAMERA = "main_ui_camera";
	public const string HEROES = "Player";
	public const string KEEP = "keep";
	public const string WEAPON = "Weapon";
	public const string BOSS = "Boss";
	public const string EXPLOSIVE = "Explosive";
	public const string STORM = "Storm";
	public const string BILLBOARD_CAMERA = "billboard_camera";
	public const string ULTRA_SCENE_LOADER = "ultra_scene_loader";
}
