// Stand-in answer of the game server's quest claim (ClaimUserQuest), on the user's state that GameFunctions keeps: the
// claimed quest moves to the claimed list. The quest progress and achievement counts that every call carries
// ("questUpdates", "achievementUpdates") are kept as the client computed them (ParseServer hands each call to Take).
// No game rules run here (no objective checks, no rewards of its own); the quest and achievement data and the metadata
// flags, timers and counters are GameFunctions' answers.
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
                var state = GameFunctions.StateOf(ParseServer.CurrentUser?.ObjectId
                    ?? throw new ParseException(ParseException.ErrorCode.SessionMissing, "No signed-in user."));
                string quest = Convert.ToString(p["questName"]);
                ((List<object>)state["activeUserQuests"]).RemoveAll(q => Named(q, quest));
                ((List<object>)state["claimedUserQuests"]).Add(quest);
                return new Dictionary<string, object> { ["data"] = new Dictionary<string, object> { ["questName"] = quest, ["items"] = new List<object>() } };
            });
        }

        // Takes a call's quest and achievement updates into the signed-in user's state.
        internal static void Take(IDictionary<string, object> p)
        {
            if (ParseServer.CurrentUser == null) return;
            var state = GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId);
            Keep(p, "questUpdates", (List<object>)state["activeUserQuests"], "progress");
            Keep(p, "achievementUpdates", (List<object>)state["userAchievements"], "count");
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
