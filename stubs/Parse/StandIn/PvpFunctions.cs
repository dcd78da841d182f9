// Stand-in answers of the game's PVP cloud functions: opponents are the other users that the server holds (their state
// in GameFunctions), battles are kept among the server's saved objects, and a finished battle is written to the
// defender's activity feed. Each answer carries what the client reads back; the client's own results (collected
// resources, waves) are kept as it sent them. No game rules: medals, tiers and loot are the server's, so none change; a
// battle during the user's tournament adds pvp.json's points for its win or loss to that tournament.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Parse.StandIn
{
    public static class PvpFunctions
    {
        internal static void Register()
        {
            ParseServer.On("GetOpponent", p => Opponent(p, false));
            ParseServer.On("GetArenaOpponent", p => Opponent(p, true));
            ParseServer.On("StartBattle", p => StartBattle(p, false));
            ParseServer.On("StartArenaBattle", p => StartBattle(p, true));
            ParseServer.On("OnBattleComplete", p =>
            {
                var battle = ParseServer.Objects[Convert.ToString(p["objectId"])];
                var resources = Resources(Me());
                foreach (var r in JsonConvert.DeserializeObject<Dictionary<string, long>>(Convert.ToString(p["collectedResources"])))
                    resources[r.Key] = Convert.ToInt64(resources.TryGetValue(r.Key, out object had) ? had : 0L) + r.Value;
                var feed = (List<object>)GameFunctions.StateOf(Convert.ToString(battle["defenderId"]))["activityFeedItems"];
                feed.Add(new Dictionary<string, object>
                {
                    ["objectId"] = "feed-" + p["objectId"], ["type"] = "Battle", ["timestamp"] = ParseServer.ServerTime,
                    ["props"] = new Dictionary<string, object>
                    {
                        ["attackerId"] = ParseServer.CurrentUser.ObjectId, ["attackerName"] = Name(ParseServer.CurrentUser.ObjectId),
                        ["victory"] = !Convert.ToBoolean(p["victory"]), ["rewardCollected"] = false,
                        ["attackerSquad"] = JsonConvert.DeserializeObject<List<object>>(Convert.ToString(p["squad"])),
                    },
                });
                var answer = Data(("metadata", Row("UserMetadata", "metadata-" + Me(), GameFunctions.MetadataOf(Me()))), ("loot", new List<object>()));
                // While the user's tournament runs, pvp.json's points for the win or the loss go to it (its total never below 0).
                if (GameFunctions.StateOf(Me()).GetValueOrDefault("userTournament") is Dictionary<string, object> tournament
                    && Convert.ToInt64(tournament["expires"]) > ParseServer.ServerTime)
                {
                    long points = Convert.ToInt64(tournament["points"]);
                    tournament["points"] = Math.Max(points + (long)EconomyFunctions.Config("pvp")[Convert.ToBoolean(p["victory"]) ? "userTournamentPointsForWin" : "userTournamentPointsForLoss"], 0L);
                    var data = (Dictionary<string, object>)answer["data"];
                    data["currentTournament"] = Row("UserTournament", tournament.GetValueOrDefault("objectId") as string, tournament);
                    data["tournamentPointsDelta"] = (long)tournament["points"] - points;
                }
                return answer;
            });
            ParseServer.On("SaveArenaWaves", p =>
            {
                GameFunctions.MetadataOf(Me())[WavesKey(Convert.ToString(p["context"]))] = p["waves"];
                return Data();
            });
            ParseServer.On("SearchByUsername", p =>
            {
                string name = Convert.ToString(p["username"]);
                return Data(("users", ParseServer.Users.Values.Where(u => Name(u.ObjectId).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(u => (object)Info(u.ObjectId)).ToList()));
            });
            // The rewards of the defences won are the server's to roll: none here; the items are marked collected.
            ParseServer.On("ClaimActivityFeedRewards", p =>
            {
                foreach (var i in Feed()) ((Dictionary<string, object>)i["props"])["rewardCollected"] = true;
                return Data(("loots", new List<object>()));
            });
            ParseServer.On("ClaimActivityFeedGift", p =>
            {
                foreach (var i in Feed().Where(i => (string)i["objectId"] == Convert.ToString(p["feedItemId"])))
                    ((Dictionary<string, object>)i["props"])["claimed"] = true;
                return Data();
            });
        }

        static string Me() => ParseServer.CurrentUser.ObjectId;

        static List<Dictionary<string, object>> Feed()
            => ((List<object>)GameFunctions.StateOf(Me())["activityFeedItems"]).Cast<Dictionary<string, object>>().ToList();

        static Dictionary<string, object> Resources(string userId)
        {
            var metadata = GameFunctions.MetadataOf(userId);
            if (!(metadata.TryGetValue("resources", out object r) && r is Dictionary<string, object>))
                metadata["resources"] = r = new Dictionary<string, object>();
            return (Dictionary<string, object>)r;
        }

        static string Name(string userId)
        {
            var user = ParseServer.Users.Values.First(u => u.ObjectId == userId);
            return user.Fields.TryGetValue("networkUsername", out object n) ? Convert.ToString(n) : user.Username;
        }

        // A user as the client's UserInfoModel reads it (with their guild's id and name and their role in it).
        static Dictionary<string, object> Info(string userId)
        {
            var metadata = GameFunctions.MetadataOf(userId);
            var info = new Dictionary<string, object> { ["objectId"] = userId, ["username"] = Name(userId) };
            foreach (string key in new[] { "level", "tier", "medals", "vipPoints" })
                if (metadata.TryGetValue(key, out object v)) info[key] = v;
            if (metadata.TryGetValue("guild", out object g) && g is ParseObject guild)
                (info["guildObjectId"], info["guildName"], info["guildRole"]) = (guild.ObjectId, guild["name"], metadata["guildRole"]);
            return info;
        }

        static List<object> Items(string userId) => (List<object>)GameFunctions.StateOf(userId)["items"];

        // The next other user after the one offered last (the same one again unless the client asks to refresh).
        static object Opponent(IDictionary<string, object> p, bool arena)
        {
            var others = ParseServer.Users.Values.Where(u => u.ObjectId != Me()).Select(u => u.ObjectId).ToList();
            if (others.Count == 0) return Data();
            var state = GameFunctions.StateOf(Me());
            int last = others.IndexOf(state.TryGetValue("opponent", out object o) ? (string)o : null);
            string id = others[last < 0 ? 0 : Convert.ToBoolean(p["refresh"]) ? (last + 1) % others.Count : last];
            state["opponent"] = id;
            var answer = Data(("user", Info(id)), ("items", Items(id)));
            if (arena) ((Dictionary<string, object>)answer["data"])["waves"] = Waves(id, "Defender");
            return answer;
        }

        // A user's arena waves (lists of unit objectIds) as the metadata keeps them.
        static string WavesKey(string context) => context == "Attacker" ? "arenaAttackers" : "arenaDefenders";

        static object Waves(string userId, string context)
            => GameFunctions.MetadataOf(userId).TryGetValue(WavesKey(context), out object w) ? w : new List<object>();

        static object StartBattle(IDictionary<string, object> p, bool arena)
        {
            string defender = Convert.ToString(p["defenderId"]), id = "battle-" + (ParseServer.Objects.Count + 1);
            var battle = new Dictionary<string, object>
            {
                ["attackerInfo"] = Info(Me()), ["defenderInfo"] = Info(defender),
                ["attackerItems"] = Items(Me()), ["defenderItems"] = Items(defender), ["lootItems"] = new List<object>(),
            };
            if (arena) { battle["attackerWaves"] = Waves(Me(), "Attacker"); battle["defenderWaves"] = Waves(defender, "Defender"); }
            ParseServer.Objects[id] = new Dictionary<string, object>(battle) { ["defenderId"] = defender };
            return Data(("battle", Row("UserBattle", id, battle)));
        }

        static ParseObject Row(string className, string id, Dictionary<string, object> fields)
        {
            var row = new ParseObject(className) { ObjectId = id };
            foreach (var f in fields) if (f.Key != "objectId") row[f.Key] = f.Value;
            return row;
        }

        static Dictionary<string, object> Data(params (string key, object value)[] fields)
            => new Dictionary<string, object> { ["data"] = fields.ToDictionary(f => f.key, f => f.value) };
    }
}
