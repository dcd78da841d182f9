// Stands in for the game's cloud functions of user events, user tournaments and leaderboards on the server stand-in.
// They answer from the users' states (GameFunctions.StateOf): "userEvents" (rows {name, points, progress}),
// "userTournament" (the running tournament {timestamp, points, expires}), "expiredTournament" (a finished one waiting
// for its claim {timestamp, points, rewards}) and the metadata's "medals"; boards list every user of the server by
// those points, highest first. No game rules run here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Parse.StandIn
{
    public static class EventsFunctions
    {
        internal static void Register()
        {
            ParseServer.On("GetUserEventData", p => Answer(new Dictionary<string, object>
            {
                ["metadata"] = Row("UserMetadata", (Dictionary<string, object>)State()["metadata"]),
                ["userEvents"] = List(State(), "userEvents").Select(e => (object)Row("UserEvent", e)).ToList(),
            }));
            ParseServer.On("GetUserEventLeaderboard", p => Answer(new Dictionary<string, object>
            {
                ["users"] = Board(s => List(s, "userEvents").Where(e => Equals(e["name"], p["name"])).Select(e => e["points"]).FirstOrDefault())
                    .Skip(100 * Convert.ToInt32(p["page"])).Take(100).ToList(),
            }));
            ParseServer.On("GetUserTournamentData", p => Answer(Tournament()));
            ParseServer.On("GetUserTournamentRank", p =>
            {
                var answer = Tournament();
                answer["userRank"] = TournamentBoard().FindIndex(u => Equals(u["objectId"], ParseServer.CurrentUser.ObjectId)) + 1;
                (answer["guildRank"], answer["guildPoints"]) = GuildFunctions.GuildTournamentRank();
                return Answer(answer);
            });
            ParseServer.On("GetUserTournamentLeaderboard", p =>
            {
                var board = TournamentBoard();
                int rank = board.FindIndex(u => Equals(u["objectId"], ParseServer.CurrentUser.ObjectId)) + 1;
                return Answer(new Dictionary<string, object>
                {
                    ["users"] = board.Take(100).ToList(),
                    ["userRank"] = rank,
                    ["userTournament"] = rank > 100 ? board[rank - 1] : null,   // the user's own row when beyond the page
                });
            });
            // The finished tournament's rewards (as the server settled them) go to the user's resources.
            ParseServer.On("ClaimUserTournamentRewards", p =>
            {
                var answer = Tournament();
                if (State().TryGetValue("expiredTournament", out object e) && e is Dictionary<string, object> expired)
                {
                    State().Remove("expiredTournament");
                    var rewards = expired.TryGetValue("rewards", out object r) ? (Dictionary<string, object>)r : new Dictionary<string, object>();
                    GameFunctions.AddRewards(ParseServer.CurrentUser.ObjectId, rewards);
                    answer["expiredTournament"] = Row("UserTournament", expired);
                    answer["rewards"] = rewards;
                    answer["items"] = new List<object>();
                }
                return Answer(answer);
            });
            ParseServer.On("GetLeaderboardData", p => Answer(new Dictionary<string, object>
            {
                ["lifetime_scores"] = Board(s => ((Dictionary<string, object>)s["metadata"]).TryGetValue("medals", out object m) ? m : null)
                    .Select(u => (object)new Dictionary<string, object> { ["username"] = u["username"], ["score"] = u["points"] }).ToList(),
            }));
        }

        static Dictionary<string, object> State() => GameFunctions.StateOf(ParseServer.CurrentUser?.ObjectId
            ?? throw new ParseException(ParseException.ErrorCode.SessionMissing, "No signed-in user."));

        static Dictionary<string, object> Answer(object data) => new Dictionary<string, object> { ["data"] = data };

        static IEnumerable<Dictionary<string, object>> List(Dictionary<string, object> state, string name)
            => state.TryGetValue(name, out object list) && list is List<object> rows ? rows.OfType<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();

        static ParseObject Row(string className, Dictionary<string, object> fields)
        {
            var row = new ParseObject(className);
            foreach (var field in fields)
                if (field.Key == "objectId") row.ObjectId = (string)field.Value; else row[field.Key] = field.Value;
            return row;
        }

        // The running tournament and its end, or nothing when none runs (or it has ended).
        static Dictionary<string, object> Tournament()
        {
            var answer = new Dictionary<string, object>();
            if (State().TryGetValue("userTournament", out object t) && t is Dictionary<string, object> tournament
                && Convert.ToInt64(tournament["expires"]) > ParseServer.ServerTime)
            {
                answer["currentTournament"] = Row("UserTournament", tournament.Where(f => f.Key != "expires").ToDictionary(f => f.Key, f => f.Value));
                answer["expires"] = tournament["expires"];
            }
            return answer;
        }

        static List<Dictionary<string, object>> TournamentBoard()
            => Board(s => s.TryGetValue("userTournament", out object t) && t is Dictionary<string, object> d ? d["points"] : null);

        // Every user with points by `pointsOf` (their state), as {objectId, username, points}, highest first.
        static List<Dictionary<string, object>> Board(Func<Dictionary<string, object>, object> pointsOf)
        {
            var board = new List<Dictionary<string, object>>();
            foreach (var user in ParseServer.Users.Values.ToList())
            {
                object points = pointsOf(GameFunctions.StateOf(user.ObjectId));
                if (points != null)
                    board.Add(new Dictionary<string, object>
                    {
                        ["objectId"] = user.ObjectId,
                        ["username"] = user.Fields.TryGetValue("networkUsername", out object name) ? name : user.Username,
                        ["points"] = Convert.ToInt32(points),
                    });
            }
            return board.OrderByDescending(u => (int)u["points"]).ToList();
        }
    }
}
