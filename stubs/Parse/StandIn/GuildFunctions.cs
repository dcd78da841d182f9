// Stand-in answers of the game server's guild functions. Guilds are rows of ParseServer.Objects (objectId "guild-<n>")
// holding the fields the client saved (name, message, inviteOnly, requiredUserLevel, research levels and investments,
// completedGuildBossLevels) and "members" (member rows: objectId, username, level, guildRole), "chats" and
// "chestRewards"; a user's membership is the metadata's "guild" (the guild's row) and "guildRole", in the user's state
// that GameFunctions keeps; invites sit in the invited user's "guildInvites". No game rules run here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Parse.StandIn
{
    public static class GuildFunctions
    {
        internal static void Register()
        {
            ParseServer.On("GetRecommendedGuilds", p => Answer(("guilds", Guilds().Select(Row).ToList())));
            ParseServer.On("SearchGuildsByName", p => Answer(("guilds", Guilds()
                .Where(g => ((string)g["name"]).IndexOf((string)p["name"], StringComparison.OrdinalIgnoreCase) >= 0).Select(Row).ToList())));
            ParseServer.On("GetGuildInfo", p => ParseServer.Objects.TryGetValue((string)p["objectId"], out var g)
                ? Answer(("guild", Row(g)), ("guildMembers", Members(g))) : Answer());
            ParseServer.On("GetGuildMembers", p => Answer(("guildMembers", Members(Guild(p["objectId"])))));
            ParseServer.On("GetGuildMembersWithAllData", p => Answer(("guildMembers", Members(Guild(p["objectId"])))));
            ParseServer.On("CreateGuild", p =>
            {
                var guild = new Dictionary<string, object> { ["members"] = new List<object>(), ["chats"] = new List<object>(), ["chestRewards"] = new List<object>() };
                foreach (string f in new[] { "name", "message", "inviteOnly", "requiredUserLevel" }) guild[f] = p[f];
                ParseServer.Objects["guild-" + (Guilds().Count() + 1)] = guild;
                Join(guild, "Owner");
                return Answer(("guild", Row(guild)));
            });
            ParseServer.On("EditGuild", p =>
            {
                var guild = Mine();
                foreach (string f in new[] { "message", "inviteOnly", "requiredUserLevel" }) guild[f] = p[f];
                Metadata()["guild"] = Row(guild);
                return Answer();
            });
            ParseServer.On("JoinGuild", p =>
            {
                var guild = Guild(p["objectId"]);
                Join(guild, "Member");
                return Answer(("guildMembers", Members(guild)), ("guildChats", Chats(guild)));
            });
            ParseServer.On("LeaveGuild", p => { Leave(Mine(), Me()); return Answer(); });
            ParseServer.On("DestroyGuild", p =>
            {
                var guild = Mine();
                Leave(guild, Me());
                ParseServer.Objects.Remove(ParseServer.Objects.First(o => o.Value == guild).Key);
                return Answer();
            });
            ParseServer.On("PromoteGuildMember", p => Role(p, "Officer"));
            ParseServer.On("DemoteGuildMember", p => Role(p, "Member"));
            ParseServer.On("KickGuildMember", p => { Leave(Mine(), (string)p["objectId"]); return Answer(); });
            ParseServer.On("StartMockBattle", p => Answer(("defenderItems", GameFunctions.StateOf((string)p["defenderId"])["items"])));
            ParseServer.On("SendGuildInvite", p =>
            {
                var guild = Mine();
                ((List<object>)GameFunctions.StateOf((string)p["objectId"])["guildInvites"]).Add(new Dictionary<string, object>
                {
                    ["objectId"] = "invite-" + ParseServer.Calls.Count, ["timestamp"] = ParseServer.ServerTime,
                    ["guild"] = new Dictionary<string, object> { ["objectId"] = Id(guild), ["name"] = guild["name"] },
                    ["sender"] = new Dictionary<string, object> { ["objectId"] = Me(), ["networkUsername"] = Username(Me()) },
                });
                return Answer();
            });
            ParseServer.On("AcceptGuildInvite", p =>
            {
                var guild = Guild(((Dictionary<string, object>)TakeInvite(p)["guild"])["objectId"]);
                Join(guild, "Member");
                return Answer(("guild", Row(guild)), ("guildChats", Chats(guild)));
            });
            ParseServer.On("DeclineGuildInvite", p => { TakeInvite(p); return Answer(); });
            ParseServer.On("SendGuildChat", p =>
            {
                var chat = new Dictionary<string, object>
                {
                    ["objectId"] = "chat-" + ParseServer.Calls.Count, ["timestamp"] = ParseServer.ServerTime, ["message"] = p["message"], ["type"] = p["chatType"],
                    ["sender"] = new Dictionary<string, object> { ["objectId"] = Me(), ["networkUsername"] = Username(Me()) },
                };
                ((List<object>)Mine()["chats"]).Add(chat);
                return Answer(("guildChat", Parse(chat)));
            });
            ParseServer.On("PollGuildChats", p => Answer(("guildChats", Chats(Mine(), Convert.ToInt64(p["lastPollTime"])))));
            ParseServer.On("PollGuildChestRewards", p => Answer(("guildChestRewards", ChestRewards(Mine()))));
            // The guild's boss battles ("bossBattles": the levels it may fight, as rows). Their calls come encrypted (the
            // server stand-in reads them): a kickoff starts the level named, a start answers the battle, and a battle's end
            // keeps what the client sends: its progress added to the boss's and the member's, the member's battle counted
            // (at the server time), and a victory.
            ParseServer.On("PollGuildBossBattles", p => Answer(("guildBossBattles", Battles(Mine())), ("guildBossLoot", Loot(Mine())),
                ("completedGuildBossLevels", Mine().GetValueOrDefault("completedGuildBossLevels") ?? new List<object>())));
            ParseServer.On("KickoffGuildBossBattle", p =>
            {
                var battle = ((List<object>)Mine()["bossBattles"]).Cast<Dictionary<string, object>>().First(b => (string)b["name"] == (string)p["levelName"]);
                battle["kickoff"] = ParseServer.Now;
                battle["progress"] = 0.0;
                return Answer(("guildBossBattle", Parse(battle)));
            });
            ParseServer.On("ClaimGuildBossLoot", p =>
            {
                var battle = Battle(p["battleId"]);
                Add(battle, "memberClaims", Me());
                return Answer(("guildBossLoot", Parse(battle)), ("items", new List<object>()), ("loot", new List<object>()));
            });
            ParseServer.On("OnGuildBossBattleComplete", p =>
            {
                var battle = Battle(p["battleId"]);
                double progress = Convert.ToDouble(p["progressToAdd"]);
                battle["progress"] = Convert.ToDouble(battle.GetValueOrDefault("progress", 0.0)) + progress;
                Add(battle, "memberProgress", new List<object> { Me(), progress });
                Add(battle, "memberBattles", new List<object> { Me(), ParseServer.ServerTime });
                if (true.Equals(p["isVictory"]))
                {
                    battle["victory"] = true;
                    battle["completed"] = ParseServer.Now;
                    Add(Mine(), "completedGuildBossLevels", battle["name"]);
                }
                return Answer(("guildBossBattle", Parse(battle)));
            });
            ParseServer.On("StartGuildBossBattle", p => Answer(("guildBossBattle", Parse(Battle(p["battleId"])))));
            // The running tournament's board: the first 100 guilds by the points they hold ("tournamentPoints"), and the user's
            // guild's row when it is beyond them.
            ParseServer.On("GetGuildTournamentLeaderboard", p =>
            {
                var board = TournamentBoard(p["timestamp"]);
                int rank = TournamentRank(board);
                return Answer(("guildTournaments", board.Take(100).Cast<object>().ToList()), ("memberTournament", rank > 100 ? board[rank - 1] : null), ("memberTournamentRank", rank));
            });
            ParseServer.On("InvestGuildResearch", p =>
            {
                var guild = Mine();
                string field = "research" + p["bonusType"] + "Investment";
                guild[field] = Convert.ToInt64(guild.GetValueOrDefault(field, 0L)) + Convert.ToInt64(p["amount"]);
                return Answer(("loots", new List<object>()));
            });
        }

        /// <summary>GetGuildData's answer (GameFunctions answers it): the guild's members and chats, the user's invites.</summary>
        internal static Dictionary<string, object> GuildData(Func<string, Dictionary<string, object>> lists)
        {
            var answer = lists("guildInvites");
            var guild = Metadata().TryGetValue("guild", out object row) && row is ParseObject g && ParseServer.Objects.TryGetValue(g.ObjectId, out var kept) ? kept : null;
            answer["guildMembers"] = guild == null ? new List<object>() : Members(guild);
            answer["guildChats"] = guild == null ? new List<object>() : Chats(guild);
            if (guild != null) answer["guildChestRewards"] = ChestRewards(guild);
            if (guild != null) { answer["guildBossBattles"] = Battles(guild); answer["guildBossLoot"] = Loot(guild); }
            return answer;
        }

        static List<ParseObject> TournamentBoard(object timestamp)
            => Guilds().Where(g => g.ContainsKey("tournamentPoints")).OrderByDescending(g => Convert.ToInt64(g["tournamentPoints"]))
                .Select(g => new ParseObject("GuildTournament") { ["guild"] = Row(g), ["timestamp"] = timestamp, ["points"] = g["tournamentPoints"] }).ToList();

        static int TournamentRank(List<ParseObject> board)
            => board.FindIndex(t => ((ParseObject)t["guild"]).ObjectId == (Metadata().GetValueOrDefault("guild") as ParseObject)?.ObjectId) + 1;

        /// <summary>The user's guild's rank and points in the running tournament (0, 0 if none), for GetUserTournamentRank.</summary>
        internal static (int rank, object points) GuildTournamentRank()
        {
            var board = TournamentBoard(null);
            int rank = TournamentRank(board);
            return (rank, rank > 0 ? board[rank - 1]["points"] : 0);
        }

        static IEnumerable<Dictionary<string, object>> Guilds()
            => ParseServer.Objects.Where(o => o.Key.StartsWith("guild-")).Select(o => o.Value);

        static Dictionary<string, object> Guild(object id) => ParseServer.Objects[(string)id];

        static string Id(Dictionary<string, object> guild) => ParseServer.Objects.First(o => o.Value == guild).Key;

        static Dictionary<string, object> Mine() => Guild(((ParseObject)Metadata()["guild"]).ObjectId);

        static string Me() => ParseServer.CurrentUser?.ObjectId ?? throw new ParseException(ParseException.ErrorCode.SessionMissing, "No signed-in user.");

        static Dictionary<string, object> Metadata() => GameFunctions.MetadataOf(Me());

        static string Username(string userId)
            => ParseServer.Users.Values.FirstOrDefault(u => u.ObjectId == userId)?.Fields.GetValueOrDefault("networkUsername") as string;

        // The guild's row as the server answers it (its fields but the lists), with its member count.
        static ParseObject Row(Dictionary<string, object> guild)
        {
            var row = new ParseObject("Guild") { ObjectId = Id(guild) };
            foreach (var f in guild.Where(f => !(f.Value is List<object>) || f.Key == "completedGuildBossLevels")) row[f.Key] = f.Value;
            row["memberCount"] = ((List<object>)guild["members"]).Count;
            return row;
        }

        static List<object> Members(Dictionary<string, object> guild) => ((List<object>)guild["members"]).ToList();

        static List<object> Chats(Dictionary<string, object> guild, long since = 0)
            => ((List<object>)guild["chats"]).Cast<Dictionary<string, object>>().Where(c => Convert.ToInt64(c["timestamp"]) >= since)
                .Reverse().Select(c => (object)Parse(c)).ToList();

        internal static List<object> ChestRewards(Dictionary<string, object> guild)
            => ((List<object>)guild["chestRewards"]).Cast<Dictionary<string, object>>().Select(c => (object)Parse(c)).ToList();

        static List<object> Battles(Dictionary<string, object> guild)
            => ((List<object>)guild.GetValueOrDefault("bossBattles", new List<object>())).Cast<Dictionary<string, object>>().Select(b => (object)Parse(b)).ToList();

        // The battles won (whose loot the members may claim).
        static List<object> Loot(Dictionary<string, object> guild)
            => ((List<object>)guild.GetValueOrDefault("bossBattles", new List<object>())).Cast<Dictionary<string, object>>()
                .Where(b => true.Equals(b.GetValueOrDefault("victory"))).Select(b => (object)Parse(b)).ToList();

        static Dictionary<string, object> Battle(object id)
            => ((List<object>)Mine()["bossBattles"]).Cast<Dictionary<string, object>>().First(b => (string)b["objectId"] == (string)id);

        // Adds an entry to a row's list (the list made if the row has none).
        static void Add(Dictionary<string, object> row, string list, object entry)
            => ((List<object>)(row.TryGetValue(list, out object had) ? had : row[list] = new List<object>())).Add(entry);

        static ParseObject Parse(Dictionary<string, object> fields)
        {
            var row = new ParseObject("Row");
            foreach (var f in fields) if (f.Key == "objectId") row.ObjectId = (string)f.Value; else row[f.Key] = f.Value;
            return row;
        }

        static void Join(Dictionary<string, object> guild, string role)
        {
            var metadata = Metadata();
            ((List<object>)guild["members"]).Add(new Dictionary<string, object>
            {
                ["objectId"] = Me(), ["username"] = Username(Me()), ["level"] = metadata.GetValueOrDefault("level", 1), ["guildRole"] = role,
            });
            metadata["guild"] = Row(guild);
            metadata["guildRole"] = role;
        }

        static void Leave(Dictionary<string, object> guild, string userId)
        {
            ((List<object>)guild["members"]).RemoveAll(m => (string)((Dictionary<string, object>)m)["objectId"] == userId);
            var metadata = GameFunctions.MetadataOf(userId);
            metadata.Remove("guild");
            metadata["guildRole"] = "None";
        }

        static object Role(IDictionary<string, object> p, string role)
        {
            var member = ((List<object>)Mine()["members"]).Cast<Dictionary<string, object>>().First(m => (string)m["objectId"] == (string)p["objectId"]);
            member["guildRole"] = role;
            GameFunctions.MetadataOf((string)p["objectId"])["guildRole"] = role;
            return Answer();
        }

        static Dictionary<string, object> TakeInvite(IDictionary<string, object> p)
        {
            var invites = (List<object>)GameFunctions.StateOf(Me())["guildInvites"];
            var invite = invites.Cast<Dictionary<string, object>>().First(i => (string)i["objectId"] == (string)p["objectId"]);
            invites.Remove(invite);
            return invite;
        }

        static Dictionary<string, object> Answer(params (string, object)[] fields)
            => new Dictionary<string, object> { ["data"] = fields.ToDictionary(f => f.Item1, f => f.Item2) };
    }
}
