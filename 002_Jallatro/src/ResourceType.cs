/// <summary>
/// Names of nine resources; each value plus "Icon" equals an IconSprites value, for example "Gold"
/// and GOLD_ICON "GoldIcon".
/// </summary>
public class ResourceType
{
	public const string ESSENCE = "Essence";
	public const string GOLD = "Gold";
	public const string GUILD_RESEARCH_TOKEN = "GuildResearchToken";
	public const string PREMIUM = "Premium";
	public const string RAID_TICKETS = "RaidTickets";
	public const string SHARDS = "Shards";
	public const string STONE = "Stone";
	public const string USER_RESEARCH_TOKEN = "UserResearchToken";
	public const string WOOD = "Wood";
}
