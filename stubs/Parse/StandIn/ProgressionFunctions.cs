// Stand-in answer of the game server's quest claim (ClaimUserQuest), on the user's state that GameFunctions keeps: the
// quest progress and achievement counts that the call carries ("questUpdates", "achievementUpdates") are kept as the
// client computed them and the claimed quest moves to the claimed list. No game rules run here (no objective checks,
// no rewards of its own); the quest and achievement data and the metadata flags, timers and counters are
// GameFunctions' answers.
using System;
using System.Collections.Generic;

namespace Parse.StandIn
{
    public static class ProgressionFunctions
    {
        internal static void Register()
        {
            ParseServer.On("ClaimUserQuest", p =>
            {
                var state = Take(p);
                string quest = Convert.ToString(p["questName"]);
                ((List<object>)state["activeUserQuests"]).RemoveAll(q => Named(q, quest));
                ((List<object>)state["claimedUserQuests"]).Add(quest);
                return new Dictionary<string, object> { ["data"] = new Dictionary<string, object> { ["questName"] = quest, ["items"] = new List<object>() } };
            });
        }

        // The signed-in user's state, with the call's quest and achievement updates taken in.
        static Dictionary<string, object> Take(IDictionary<string, object> p)
        {
            var state = GameFunctions.StateOf(ParseServer.CurrentUser?.ObjectId
                ?? throw new ParseException(ParseException.ErrorCode.SessionMissing, "No signed-in user."));
            Keep(p, "questUpdates", (List<object>)state["activeUserQuests"], "progress");
            Keep(p, "achievementUpdates", (List<object>)state["userAchievements"], "count");
            return state;
        }

        static void Keep(IDictionary<string, object> p, string key, List<object> rows, string field)
        {
            if (!p.TryGetValue(key, out object updates) || !(updates is Dictionary<string, object> byName)) return;
            foreach (var update in byName)
            {
                if (!(update.Value is Dictionary<string, object> values) || !values.TryGetValue(field, out object value)) continue;
                var row = rows.Find(r => Named(r, update.Key)) as Dictionary<string, object>;
                if (row == null) rows.Add(row = new Dictionary<string, object> { ["name"] = update.Key });
                row[field] = value;
            }
        }

        static bool Named(object row, string name) => row is Dictionary<string, object> r && r.TryGetValue("name", out object n) && (string)n == name;
    }
}
