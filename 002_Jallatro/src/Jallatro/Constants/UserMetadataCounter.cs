/*
 * Counter keys; FTUE_RUBIES and FTUE_CITY share stems with the UserMetadataFlag values that add
 * "Done".
 */
namespace Jallatro.Constants
{
	public class UserMetadataCounter
	{
		public const string FTUE_RUBIES = "FTUERubies";
		public const string FTUE_CITY = "FTUECity";
		public const string INVENTORY_LEVEL_UNITS = "InventoryLevelUnits";
		public const string INVENTORY_LEVEL_EQUIPMENT = "InventoryLevelEquipment";
	}
}
