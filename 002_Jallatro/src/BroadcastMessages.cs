/// <summary>
/// Gathers the string keys used for broadcast messages as compile-time constants. Each value is
/// spelled exactly like its constant name, so a key seen in a log or in a string literal maps
/// straight back to its constant. Senders and listeners that both use these constants therefore
/// share one spelling.
/// </summary>
public static class BroadcastMessages
{
	/// <summary>
	/// Every value in this class is distinct. Two constants sharing a value would be
	/// indistinguishable to any listener that matches on the string.
	/// </summary>
	public const string DESTROYABLE_DESTROYED = "DESTROYABLE_DESTROYED";

	public const string LEADER_DESTROYED_DESTROYABLE = "LEADER_DESTROYED_DESTROYABLE";

	public const string PRE_KILLING_BLOW = "PRE_KILLING_BLOW";

	public const string ALLY_LOW_HEALTH = "ALLY_LOW_HEALTH";

	/// <summary>
	/// The 25 percent in this key is only part of the name; nothing in this class computes or
	/// checks that threshold.
	/// </summary>
	public const string DAMAGE_UNIT_BELOW_25_PERCENT = "DAMAGE_UNIT_BELOW_25_PERCENT";

	public const string DAMAGE_UNIT = "DAMAGE_UNIT";

	public const string HIT_UNIT = "HIT_UNIT";

	public const string KILLED_UNIT = "KILLED_UNIT";

	public const string WEAPON_KILLED_UNIT = "WEAPON_KILLED_UNIT";

	public const string WEAPON_KILLED_HERO = "WEAPON_KILLED_HERO";

	public const string WEAPON_HIT_UNIT = "WEAPON_HIT_UNIT";

	public const string ACTIVE_ABILITY_TRIGGERED = "ACTIVE_ABILITY_TRIGGERED";

	public const string ACTIVE_ABILITY_DONE = "ACTIVE_ABILITY_DONE";

	public const string HERO_ABILITY_ACTIVATED = "HERO_ABILITY_ACTIVATED";

	public const string HEALTH_POTION_COLLECTED = "HEALTH_POTION_COLLECTED";

	public const string CRITICAL_POTION_COLLECTED = "CRITICAL_POTION_COLLECTED";

	public const string SPELL_POTION_COLLECTED = "SPELL_POTION_COLLECTED";

	public const string ARMOR_UP_POTION_COLLECTED = "ARMOR_UP_POTION_COLLECTED";

	public const string ATTACK_DAMAGE_UP_POTION_COLLECTED = "ATTACK_DAMAGE_UP_POTION_COLLECTED";

	public const string TREASURE_CHEST_COLLECTED = "TREASURE_CHEST_COLLECTED";

	public const string LOCOMOTION_CHASE_CANCELLED = "LOCOMOTION_CHASE_CANCELLED";

	public const string TARGET_FOUND = "TARGET_FOUND";

	public const string HIT_BY_PROJECTILE = "HIT_BY_PROJECTILE";

	public const string TARGET_HIT_BY_PROJECTILE = "TARGET_HIT_BY_PROJECTILE";

	public const string PROJECTILE_PRE = "PROJECTILE_PRE";

	public const string PROJECTILE_THROWN = "PROJECTILE_THROWN";

	public const string DOOBER_COLLECTED = "DOOBER_COLLECTED";

	public const string DOOBER_REVEAL = "DOOBER_REVEAL";

	/// <summary>
	/// Keys are plain strings, so a misspelled literal elsewhere still compiles and simply never
	/// matches; referring to these constants avoids that.
	/// </summary>
	public const string GAME_OBJECT_START = "GAME_OBJECT_START";

	public const string REVEAL_CHEST_OPEN = "REVEAL_CHEST_OPEN";

	public const string UNIT_SPAWNED = "UNIT_SPAWNED";

	public const string UNIT_DESPAWNED = "UNIT_DESPAWNED";

	public const string UNIT_AGGROED = "UNIT_AGGROED";

	public const string UNIT_DODGED = "UNIT_DODGED";

	public const string UNIT_STUCK = "UNIT_STUCK";

	public const string RALLYING_UNIT = "RALLYING_UNIT";

	public const string UNIT_RALLIED = "UNIT_RALLIED";

	public const string DESTROYABLE_REMOVED = "DESTROYABLE_REMOVED";

	public const string EXPLOSION = "EXPLOSION";

	public const string WIN_OBJECTIVE_COMPLETE = "WIN_OBJECTIVE_COMPLETE";

	public const string WIN_OBJECTIVE_INCOMPLETE = "WIN_OBJECTIVE_INCOMPLETE";

	public const string SCALE_ENEMY_DAMAGE = "SCALE_ENEMY_DAMAGE";

	/// <summary>
	/// Related keys share prefixes such as FTUE_, DIALOG_ or BOSS_ only by naming; the prefix is
	/// part of the string, not a grouping the code enforces.
	/// </summary>
	public const string FTUE_MESSAGE_CLOSED = "FTUE_MESSAGE_CLOSED";

	public const string FTUE_LOW_HEALTH = "FTUE_LOW_HEALTH";

	public const string FTUE_AMBUSH = "FTUE_AMBUSH";

	public const string FTUE_MINION = "FTUE_MINION";

	/// <summary>
	/// Nothing here fixes an order among the ready-style keys such as SCENE_READY, WORLD_READY and
	/// BATTLE_READY; any sequence comes from whoever sends them.
	/// </summary>
	public const string SCENES_LOADED = "SCENES_LOADED";

	public const string SCENE_READY = "SCENE_READY";

	public const string WORLD_READY = "WORLD_READY";

	public const string BATTLE_READY = "BATTLE_READY";

	public const string BATTLE_EXIT = "BATTLE_EXIT";

	public const string BOSS_AMBUSH = "BOSS_AMBUSH";

	public const string BOSS_READY = "BOSS_READY";

	public const string PLAYER_HERO_MOVED = "PLAYER_HERO_MOVED";

	public const string PLAYER_HERO_ATTACKED = "PLAYER_HERO_ATTACKED";

	public const string PLAYER_HERO_ROLLED = "PLAYER_HERO_ROLLED";

	public const string HERO_SWAPPED = "HERO_SWAPPED";

	public const string HERO_ADDED_TO_SQUAD = "HERO_ADDED_TO_SQUAD";

	public const string HERO_ABILITY_BUTTON_CLICKED = "HERO_ABILITY_BUTTON_CLICKED";

	/// <summary>
	/// The five DIALOG_ keys are separate messages; listening for one does not imply receiving any
	/// of the others.
	/// </summary>
	public const string DIALOG_SHOWING = "DIALOG_SHOWING";

	public const string DIALOG_OPENED = "DIALOG_OPENED";

	public const string DIALOG_UNSTACKED = "DIALOG_UNSTACKED";

	public const string DIALOG_CLOSED = "DIALOG_CLOSED";

	public const string DIALOG_FRAME_CLOSED = "DIALOG_FRAME_CLOSED";

	public const string RESOURCE_HARVEST = "RESOURCE_HARVEST";

	public const string BUILDING_UPGRADE = "BUILDING_UPGRADE";

	public const string BUILDING_COMPLETE = "BUILDING_COMPLETE";

	public const string END_DESIGN_MODE = "END_DESIGN_MODE";

	public const string SELECTABLE_OBJECT_CLICK = "SELECTABLE_OBJECT_CLICK";

	public const string HUD_CONTEXT_MENU_BUTTON_CLICK = "HUD_CONTEXT_MENU_BUTTON_CLICK";

	public const string LOOT_DROP = "LOOT_DROP";

	public const string ITEM_PACK_PURCHASED = "ITEM_PACK_PURCHASED";

	public const string LOADING_SCREEN_DISPLAYED = "LOADING_SCREEN_DISPLAYED";

	public const string AUTO_PILOT_CHANGED = "AUTO_PILOT_CHANGED";

	public const string SHOP_ITEM_BUTTON_CLICK = "SHOP_ITEM_BUTTON_CLICK";

	public const string SHOP_TAB_CLICKED = "SHOP_TAB_CLICKED";

	public const string EQUIPMENT_SELECT = "EQUIPMENT_SELECT";

	public const string EQUIP_BUTTON_CLICK = "EQUIP_BUTTON_CLICK";

	public const string LEADER_CHANGED = "LEADER_CHANGED";

	public const string LEADER_DESTROYED = "LEADER_DESTROYED";

	public const string ITEM_FINISHED_LOADING = "ITEM_FINISHED_LOADING";

	/// <summary>
	/// Because these are const, code that reads them embeds the literal at compile time, so a
	/// changed value reaches other assemblies only after they are rebuilt.
	/// </summary>
	public const string REPOSITION = "REPOSITION";
}
