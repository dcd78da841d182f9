/*
 * Five PascalCase category names; "VIP" differs in case from RewardType.VIP, which is "vip".
 */
namespace Jallatro.Constants
{
	public class QuestItemCategory
	{
		public const string DAILIES = "Dailies";
		public const string MISSIONS = "Missions";
		public const string GUILDS = "Guilds";
		public const string RESEARCH = "Research";
		public const string VIP = "VIP";
	}
}
