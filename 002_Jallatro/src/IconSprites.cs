/// <summary>
/// Holds icon sprite names as compile-time constants, so their values are copied into any code that
/// uses them. Each ResourceType value plus "Icon" equals an entry here, and so do three of the four
/// EnergyType values; PVE energy maps instead to "EnergyIcon". INFO_ICON and INSPECT_ICON both hold
/// "InfoIcon", so they yield the same string. LOCK_ICON holds "LighterLockIcon" rather than a value
/// built from its name. Callers see only the values, so changing a value changes what every caller
/// gets, while renaming a constant does not.
/// </summary>
public class IconSprites
{
	public const string ACCEPT_ICON = "AcceptIcon";
	public const string ASSIGN_DEFENDERS_ICON = "AssignDefendersIcon";
	public const string ATTACK_SELF_ICON = "AttackSelfIcon";
	public const string GUILD_ICON = "GuildIcon";
	public const string BUILD_ICON = "BuildIcon";
	public const string CANCEL_ICON = "CancelIcon";
	public const string COMPLETE_NOW_ICON = "CompleteNowIcon";
	public const string CANCEL_CONSTRUCTION_ICON = "CancelConstructionIcon";
	public const string INFO_ICON = "InfoIcon";
	public const string INSPECT_ICON = "InfoIcon";
	public const string LOCK_ICON = "LighterLockIcon";
	public const string MOVE_ICON = "MoveIcon";
	public const string RESEARCH_ICON = "ResearchIcon";
	public const string CRAFTING_ICON = "CraftingIcon";
	public const string ROTATE_CLOCKWISE_ICON = "RotateClockwiseIcon";
	public const string ROTATE_COUNTER_CLOCKWISE_ICON = "RotateCounterClockwiseIcon";
	public const string UPGRADE_ICON = "UpgradeIcon";
	public const string GATE_UP_ICON = "GateUpIcon";
	public const string GATE_DOWN_ICON = "GateDownIcon";
	public const string GOLD_ICON = "GoldIcon";
	public const string WOOD_ICON = "WoodIcon";
	public const string STONE_ICON = "StoneIcon";
	public const string ESSENCE_ICON = "EssenceIcon";
	public const string PREMIUM_ICON = "PremiumIcon";
	public const string SHARDS_ICON = "ShardsIcon";
	public const string PVE_ENERGY_ICON = "EnergyIcon";
	public const string PVP_ENERGY_ICON = "PVPEnergyIcon";
	public const string PVP_ARENA_ENERGY_ICON = "PVPArenaEnergyIcon";
	public const string USER_EVENT_ENERGY_ICON = "UserEventEnergyIcon";
	public const string XP_ICON = "XPIcon";
	public const string RAID_TICKETS_ICON = "RaidTicketsIcon";
	public const string USER_RESEARCH_TOKEN_ICON = "UserResearchTokenIcon";
	public const string GUILD_RESEARCH_TOKEN_ICON = "GuildResearchTokenIcon";
	public const string LARGE_PREMIUM_ICON = "LargePremiumIcon";
	public const string LARGE_SHARDS_ICON = "LargeShardsIcon";
}
