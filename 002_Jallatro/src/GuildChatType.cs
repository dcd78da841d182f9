/// <summary>
/// Kinds of guild chat entry, with None as the default zero value.
/// </summary>
public enum GuildChatType
{
	None,
	GuildMemberMockAttackVictory,
	GuildResearchLevelUp,
	GuildBossKickoff,
	GuildBossComplete
}
