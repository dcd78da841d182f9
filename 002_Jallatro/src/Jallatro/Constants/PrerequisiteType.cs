/*
 * CamelCase string constants naming prerequisite kinds; each value is its constant name in
 * camelCase except USER_EVENT_ACTIVE.
 */
namespace Jallatro.Constants
{
	public class PrerequisiteType
	{
		public const string START = "start";
		public const string END = "end";
		public const string DISABLED = "disabled";
		public const string GENERIC_TIMER = "genericTimer";
		public const string GENERIC_FLAG = "genericFlag";
		public const string MIN_PLAYER_LEVEL = "minPlayerLevel";
		public const string MIN_KEEP_LEVEL = "minKeepLevel";
		public const string QUEST_COMPLETED = "questCompleted";
		public const string QUEST_NOT_COMPLETED = "questNotCompleted";
		/// <summary>
		/// Here the value is "userEventEligible", so the string "userEventActive" does not equal
		/// this constant.
		/// </summary>
		public const string USER_EVENT_ACTIVE = "userEventEligible";
		public const string USER_ACHIEVEMENT_MET = "userAchievementMet";
		public const string BONUS_ACTIVE = "bonusActive";
		public const string PLATFORM = "platform";
		public const string RANGE = "range";
		public const string GUILD_BOSS_LEVEL_COMPLETED = "guildBossLevelCompleted";
	}
}
