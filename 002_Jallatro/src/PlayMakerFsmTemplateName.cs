/*
 * String names of PlayMaker FSM templates. Each value must match a template name exactly for a
 * lookup by that name to find it.
 */
using UnityEngine;

public class PlayMakerFsmTemplateName {
    /// <summary>
    /// Templates for the FTUE sequences; StartFTUEAction takes a template name like these.
    /// </summary>
    public const string FTUE_LEVEL_1 = "FTUELevel_1";
    public const string FTUE_LEVEL_2 = "FTUELevel_2";
	public const string FTUE_RUBIES = "FTUERubies";
    public const string FTUE_RAID_1_START = "FTUERaid1Start";
	public const string FTUE_REWARDS = "FTUERewards";
    public const string FTUE_CITY = "FTUECity";

    /// <summary>
    /// Contextual FTUE templates, each tied to one game situation named in its constant.
    /// </summary>
    public const string CONTEXTUAL_FTUE_DEFAULT_CAMPAIGN_START = "ContextualFTUEDefaultCampaignStart";
	public const string CONTEXTUAL_FTUE_RANK_UP = "ContextualFTUERankUp";
	public const string CONTEXTUAL_FTUE_DUST_AWARDED = "ContextualFTUEDustAwarded";
	public const string CONTEXTUAL_FTUE_PROMOTION = "ContextualFTUEPromotion";
	public const string CONTEXTUAL_FTUE_BUILDING_CRAFTING = "ContextualFTUEBuildingCrafting";
	public const string CONTEXTUAL_FTUE_BUILDING_RESEARCH = "ContextualFTUEBuildingResearch";
	public const string CONTEXTUAL_FTUE_GUILD_OWNER_INTRO = "ContextualFTUEGuildOwnerIntro";
	public const string CONTEXTUAL_FTUE_GUILD_RESEARCH_INTRO = "ContextualFTUEGuildResearchIntro";
	public const string CONTEXTUAL_FTUE_GUILD_RESEARCH_SELECTED = "ContextualFTUEGuildResearchSelected";
	public const string CONTEXTUAL_FTUE_GUILD_BOSS = "ContextualFTUEGuildBoss";
	public const string CONTEXTUAL_FTUE_GRT_AWARDED = "ContextualFTUEGRTAwarded";

    /// <summary>
    /// Templates for active abilities.
    /// </summary>
    public const string PROJECTILE_AOE_ABILITY = "ProjectileAOEAbility";
    public const string MELEE_AOE_ABILITY = "MeleeAOEAbility";
    public const string MELEE_COMBO_ABILITY = "MeleeComboAbility";
    public const string SUMMON_ABILITY = "SummonAbility";
    public const string AOE_SPELL_ABILITY = "AOESpellAbility";
    public const string AOE_STORM_ABILITY = "AOEStormAbility";

    /// <summary>
    /// Templates for passive abilities. The constant names drop the "Passive" prefix that the
    /// string values carry.
    /// </summary>
    public const string STAT_MODIFIER_ABILITY = "PassiveStatModifierAbility";
    public const string EVENT_DRIVEN_ABILITY = "EventDrivenPassiveAbility";
    public const string AURA_ABILITY = "PassiveAuraAbility";
}
