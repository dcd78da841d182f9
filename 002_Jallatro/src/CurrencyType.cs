/*
 * The resources a battle drops as doobers (Loot/<name>), by their ResourceType names.
 */
public class CurrencyType
{
	public const string Gold = ResourceType.GOLD;
	public const string Wood = ResourceType.WOOD;
	public const string Stone = ResourceType.STONE;
	public const string Essence = ResourceType.ESSENCE;
	public const string Shards = ResourceType.SHARDS;
}
