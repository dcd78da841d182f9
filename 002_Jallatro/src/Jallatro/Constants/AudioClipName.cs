/*
 * Names every sound cue with an explicit number from 0 to 50, grouped by dialog, harvest,
 * building, road, battle and gacha events.
 */
namespace Jallatro.Constants
{
    public enum AudioClipName
    {
        /// <summary>
        /// The values are explicit and run without gaps, so a new cue takes 51, and renumbering
        /// would change the integer behind existing names.
        /// </summary>
        ButtonClick = 0,
        TransitionDialog = 1,
        TransitionDesignMode = 2,
        CollectRewards = 3,
        ItemLevelUp = 4,
        UserLevelUp = 5,
        FusionLevelUp = 6,
        FusionRankUp = 7,
        /// <summary>
        /// The four resource cues run from 8 to 11, with the full-storage cue at 12.
        /// </summary>
        HarvestGold = 8,
        HarvestWood = 9,
        HarvestStone = 10,
        HarvestEssence = 11,
        HarvestStorageFull = 12,
        BuildingSelect = 13,
        BuildingDeselect = 14,
        BuildingDragStart = 15,
        BuildingDrag = 16,
        BuildingDragEnd = 17,
        BuildingConstructionStart = 18,
        BuildingConstructionComplete = 19,
        BuildingToggleGateOn = 20,
        BuildingToggleGateOff = 21,
        RoadSelect = 22,
        RoadDeselect = 23,
        RoadDrawStart = 24,
        RoadDraw = 25,
        RoadDrawErase = 26,
        RoadDrawCancel = 27,
        RoadDrawComplete = 28,
        BossBattle = 29,
        Victory = 30,
        Defeat = 31,
        DooberCollect = 32,
        /// <summary>
        /// Attack and hit cues come in caster, melee and ranged triplets, at 33 to 35 and 36 to 38.
        /// </summary>
        AttackCaster = 33,
        AttackMelee = 34,
        AttackRanged = 35,
        HitCaster = 36,
        HitMelee = 37,
        HitRanged = 38,
        Roll = 39,
        UnitDeathAttacker = 40,
        UnitDeathDefender = 41,
        OnStep = 42,
        OnRockAggro = 43,
        OnRockDamageEnemy = 44,
        OnRockDeath = 45,
        OnRockStep = 46,
        /// <summary>
        /// The two card flip cues are 47 and 50, which are not adjacent.
        /// </summary>
        GachaRevealCardFlipUnique = 47,
        GachaRevealChestSpin = 48,
        GachaRevealAppear = 49,
        GachaRevealCardFlipRegular = 50
    }
}
