/*
 * String constants naming bonus kinds in PascalCase, listed alphabetically by constant name.
 */
namespace Jallatro.Constants
{
	public class BonusType
	{
		public const string GUILD_CHEST_REWARD = "GuildChestReward";
		public const string GUILD_MEMBER_LIMIT = "GuildMemberLimit";
		/// <summary>
		/// The six constants whose names end in PREFIX hold values without that word and without a
		/// trailing separator, unlike the underscore-ended LocalizationPrefix values.
		/// </summary>
		public const string HARVEST_AMOUNT_PER_HOUR_PREFIX = "HarvestAmountPerHour";
		public const string ITEM_XP_FROM_FUSION = "ItemXPFromFusion";
		public const string LOGIN_BONUS_MAX = "LoginBonusMax";
		public const string LOGIN_BONUS_RATE = "LoginBonusRate";
		public const string MAX_ENERGY_PREFIX = "MaxEnergy";
		public const string PREREQUISITE_PREFIX = "Prerequisite";
		public const string RESOURCE_FROM_BATTLE_PREFIX = "ResourceFromBattle";
		public const string RESOURCE_STORAGE_LIMIT_PREFIX = "ResourceStorageLimit";
		public const string UNIT_LEVEL = "UnitLevel";
		public const string UNIT_STAT_PREFIX = "UnitStat";
		public const string UNIT_XP_FROM_BATTLE = "UnitXPFromBattle";
		public const string USER_XP = "UserXP";
	}
}
