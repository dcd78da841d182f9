/*
 * Four PascalCase shop category names: buildings, units, equipment and resources.
 */
namespace Jallatro.Constants
{
	public class ShopItemCategory
	{
		public const string BUILDINGS = "Buildings";
		public const string UNITS = "Units";
		public const string EQUIPMENT = "Equipment";
		public const string RESOURCES = "Resources";
	}
}
