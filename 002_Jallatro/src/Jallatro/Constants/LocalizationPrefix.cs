/*
 * String constants, each a PascalCase stem ending in an underscore, so appended text stays visibly
 * separate.
 */
namespace Jallatro.Constants
{
	public class LocalizationPrefix
	{
		public const string ABILITY_DESCRIPTION = "AbilityDescription_";
		public const string ABILITY_NAME = "AbilityName_";
		public const string ALERT_TITLE = "AlertTitle_";
		public const string ALERT_MESSAGE = "AlertMessage_";
		public const string ATTRIBUTE_DESCRIPTION = "AttributeDescription_";
		public const string ATTRIBUTE_NAME = "AttributeName_";
		public const string ATTRIBUTE_NAME_SHORT = "AttributeNameShort_";
		public const string CONTEXT_LABEL = "ContextLabel_";
		public const string CONFIRM_TITLE = "ConfirmTitle_";
		public const string CONFIRM_MESSAGE = "ConfirmMessage_";
		public const string DIALOG_LABEL = "DialogLabel_";
		public const string DIALOG_LIST_TITLE = "DialogListTitle_";
		public const string DIALOG_LIST_DESC = "DialogListDesc_";
		public const string DIALOG_TITLE = "DialogTitle_";
		public const string DIALOG_HELP = "DialogHelp_";
		/// <summary>
		/// The trailing underscore keeps related values apart: "ItemDescription_" is not a prefix
		/// of "ItemDescriptionMarket_" or "ItemDescriptionShort_", so a starts-with test on
		/// ITEM_DESCRIPTION never also matches those keys; ATTRIBUTE_NAME and ATTRIBUTE_NAME_SHORT
		/// stay apart the same way.
		/// </summary>
		public const string ITEM_DESCRIPTION = "ItemDescription_";
		public const string ITEM_DESCRIPTION_MARKET = "ItemDescriptionMarket_";
		public const string ITEM_DESCRIPTION_SHORT = "ItemDescriptionShort_";
		public const string ITEM_NAME = "ItemName_";
		public const string RESOURCE_NAME = "ResourceName_";
		public const string WORLD_TEXT = "WorldText_";
	}
}
