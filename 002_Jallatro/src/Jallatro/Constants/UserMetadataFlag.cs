/*
 * String keys for user flags in three groups: one economy-tracking key, seven FTUE keys and ten
 * contextual FTUE keys; every value ends in "Done" except NEW_USER_ECONOMY_TRACKED and FTUE_SKIP.
 */
namespace Jallatro.Constants
{
	public class UserMetadataFlag
	{
		public const string NEW_USER_ECONOMY_TRACKED = "NewUserEconomyTracked";

		/// <summary>
		/// FTUE_RUBIES_DONE and FTUE_CITY_DONE are UserMetadataCounter keys plus "Done", so these
		/// flag and counter strings never collide.
		/// </summary>
		public const string FTUE_SKIP = "FTUESkip";
		public const string FTUE_LEVEL_1_DONE = "FTUELevel1Done";
		public const string FTUE_LEVEL_2_DONE = "FTUELevel2Done";
		public const string FTUE_RUBIES_DONE = "FTUERubiesDone";
		public const string FTUE_RAID_1_DONE = "FTUERaid1Done";
		public const string FTUE_REWARDS_DONE = "FTUERewardsDone";
		public const string FTUE_CITY_DONE = "FTUECityDone";

		/// <summary>
		/// Each contextual value is its constant name in PascalCase, with FTUE and GRT kept
		/// uppercase, as in "ContextualFTUEGRTAwardedDone".
		/// </summary>
		public const string CONTEXTUAL_FTUE_RANK_UP_DONE = "ContextualFTUERankUpDone";
		public const string CONTEXTUAL_FTUE_DUST_AWARDED_DONE = "ContextualFTUEDustAwardedDone";
		public const string CONTEXTUAL_FTUE_PROMOTION_DONE = "ContextualFTUEPromotionDone";
		public const string CONTEXTUAL_FTUE_BUILDING_RESEARCH_DONE = "ContextualFTUEBuildingResearchDone";
		public const string CONTEXTUAL_FTUE_BUILDING_CRAFTING_DONE = "ContextualFTUEBuildingCraftingDone";
		public const string CONTEXTUAL_FTUE_GUILD_OWNER_INTRO_DONE = "ContextualFTUEGuildOwnerIntroDone";
		public const string CONTEXTUAL_FTUE_GUILD_RESEARCH_INTRO_DONE = "ContextualFTUEGuildResearchIntroDone";
		public const string CONTEXTUAL_FTUE_GUILD_RESEARCH_SELECTED_DONE = "ContextualFTUEGuildResearchSelectedDone";
		public const string CONTEXTUAL_FTUE_GUILD_BOSS_DONE = "ContextualFTUEGuildBossDone";
		public const string CONTEXTUAL_FTUE_GRT_AWARDED_DONE = "ContextualFTUEGRTAwardedDone";
	}
}
