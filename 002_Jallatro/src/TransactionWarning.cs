/// <summary>
/// Warning codes for guild, PVP and user tournament refusals, numbered 0 to 14 in declaration
/// order, so GuildDisabled is the default.
/// </summary>
public enum TransactionWarning
{
	GuildDisabled,
	GuildChatDisabled,
	GuildNameTaken,
	GuildNotFound,
	GuildNotAMember,
	GuildIsFull,
	GuildIsInviteOnly,
	GuildInviteNotFound,
	GuildInviteDailyLimit,
	GuildInviteUserIsMember,
	GuildInviteNoBuilding,
	GuildInvitePending,
	PVPNoOpponentFound,
	PVPDisabled,
	UserTournamentDisabled
}
