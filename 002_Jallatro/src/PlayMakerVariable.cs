/*
 * Names of FSM variables read from or written to PlayMaker FSMs; each string must match the
 * variable name in the FSM.
 */
using UnityEngine;

public class PlayMakerVariable {

	public static string AUDIO_CLIP_NAME = "AudioClipName";
	public static string JOYSTICK_ICON = "JoystickIcon";
	public static string SPELL_POINT_COST = "SpellPointCost";
	public static string LIFE_STEAL_PERCENT = "LifeStealPercent";
	/// <summary>
	/// SpawnUnits reads this variable as the ability level that picks the summon power bonus.
	/// </summary>
	public static string LEVEL = "Level";
	public static string OWNER = "Owner";
	public static string TARGETS_ENEMIES = "TargetsEnemies";
	public static string EXPLOSION = "Explosion";
    public static string TARGET_LAYER = "TargetLayer";
    public static string PROJECTILE_TEMPLATE = "ProjectileTemplate";
    public static string LAUNCHED_PFX = "LauchedPfx";
    public static string ABILITY_TEMPLATE = "AbilityTemplate";
}
