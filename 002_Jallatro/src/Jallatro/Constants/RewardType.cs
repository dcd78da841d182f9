/*
 * CamelCase reward kind names; RESOURCES is "resources", unlike ShopItemCategory.RESOURCES, which
 * is "Resources", so the two are not equal strings.
 */
namespace Jallatro.Constants
{
	public class RewardType
	{

		public const string RESOURCES = "resources";
		public const string ENERGY = "energy";
		public const string ENERGY_REFILLS = "energyRefills";
		public const string PLAYER_XP = "playerXP";
		public const string ITEM_PACK = "itemPack";
		public const string ITEMS = "items";
		public const string VIP = "vip";
	}
}
