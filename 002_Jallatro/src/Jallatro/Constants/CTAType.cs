/*
 * String constants whose values all start with "open" and end with "Dialog", written in camelCase.
 */
namespace Jallatro.Constants
{
	public class CTAType
	{
		/// <summary>
		/// Acronyms stay uppercase inside the camelCase values, as in "openPVPDialog" and
		/// "openVIPDialog", and C# string equality is case-sensitive, so "openPvpDialog" would not
		/// equal OPEN_PVP_DIALOG.
		/// </summary>
		public const string OPEN_ALERT_DIALOG = "openAlertDialog";
		public const string OPEN_CAMPAIGN_DIALOG = "openCampaignDialog";
		public const string OPEN_CAMPAIGN_ASCENSION_DIALOG = "openCampaignAscensionDialog";
		public const string OPEN_PVP_DIALOG = "openPVPDialog";
		public const string OPEN_SHOP_DIALOG = "openShopDialog";
		public const string OPEN_UNIT_INFO_DIALOG = "openUnitInfoDialog";
		public const string OPEN_UNIT_SKILL_UP_DIALOG = "openUnitSkillUpDialog";
		public const string OPEN_UNIT_LEVEL_UP_DIALOG = "openUnitLevelUpDialog";
		public const string OPEN_UNIT_RANK_UP_DIALOG = "openUnitRankUpDialog";
		public const string OPEN_EQUIPMENT_INFO_DIALOG = "openEquipmentInfoDialog";
		public const string OPEN_EQUIPMENT_LEVEL_UP_DIALOG = "openEquipmentLevelUpDialog";
		public const string OPEN_EQUIPMENT_RANK_UP_DIALOG = "openEquipmentRankUpDialog";
		public const string OPEN_SOCIAL_DIALOG = "openSocialDialog";
		public const string OPEN_VIP_DIALOG = "openVIPDialog";
	}
}
