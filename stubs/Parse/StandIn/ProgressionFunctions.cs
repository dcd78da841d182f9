// Stand-in answers of the game server's progression cloud functions: quests, achievements and the user's metadata
// flags, counters and timers. It keeps what the client sends on the signed-in user's server record and answers what
// the client reads back; it runs no game rules (no objective checks, no rewards of its own).
using System;
using System.Collections.Generic;

namespace Parse.StandIn
{
    public static class ProgressionFunctions
    {
        internal static void Register()
        {
            ParseServer.On("GetQuestData", p =>
            {
                var s = Record(p);
                var active = new List<object>();
                foreach (var q in Map(s, "userQuests")) active.Add(new ParseObject("UserQuest") { ["name"] = q.Key, ["progress"] = q.Value });
                return Data(new Dictionary<string, object>
                {
                    ["activeUserQuests"] = active, ["claimedUserQuests"] = new List<object>(List(s, "claimedQuests")),
                    ["disabledQuestCategories"] = new List<object>(List(s, "disabledQuestCategories"))
                });
            });
            ParseServer.On("ClaimUserQuest", p =>
            {
                var s = Record(p);
                string name = Convert.ToString(p["questName"]);
                Map(s, "userQuests").Remove(name);
                if (!List(s, "claimedQuests").Contains(name)) List(s, "claimedQuests").Add(name);
                return Data(new Dictionary<string, object> { ["questName"] = name, ["items"] = new List<object>() });
            });
            ParseServer.On("GetAchievementData", p =>
            {
                var list = new List<object>();
                foreach (var a in Map(Record(p), "userAchievements")) list.Add(new ParseObject("UserAchievement") { ["name"] = a.Key, ["count"] = a.Value });
                return Data(new Dictionary<string, object> { ["userAchievements"] = list });
            });
            ParseServer.On("UpdateMetadataFlag", p => Set(p, "flags", "flagName", "flagValue"));
            ParseServer.On("UpdateMetadataCounter", p => Set(p, "counters", "counterName", "counterValue"));
            ParseServer.On("UpdateMetadataTimer", p => Set(p, "timers", "timerName", "timerValue"));
        }

        /// <summary>The signed-in user's server fields, after taking in the quest and achievement progress the call carries.</summary>
        public static Dictionary<string, object> Record(IDictionary<string, object> p)
        {
            Dictionary<string, object> s = new Dictionary<string, object>();
            foreach (ParseServer.User u in ParseServer.Users.Values)
                if (ParseServer.CurrentUser != null && u.ObjectId == ParseServer.CurrentUser.ObjectId) s = u.Fields;
            Take(p, "questUpdates", "progress", Map(s, "userQuests"));
            Take(p, "achievementUpdates", "count", Map(s, "userAchievements"));
            return s;
        }

        /// <summary>The user's metadata fields (flags, counters, timers ... maps) as this stand-in keeps them.</summary>
        public static Dictionary<string, object> Metadata(Dictionary<string, object> s) { return Map(s, "metadata"); }

        static object Set(IDictionary<string, object> p, string map, string nameKey, string valueKey)
        {
            Map(Metadata(Record(p)), map)[Convert.ToString(p[nameKey])] = p[valueKey];
            return Data(new Dictionary<string, object>());
        }

        static void Take(IDictionary<string, object> p, string key, string field, Dictionary<string, object> into)
        {
            object updates;
            if (p == null || !p.TryGetValue(key, out updates) || !(updates is Dictionary<string, object>)) return;
            foreach (var u in (Dictionary<string, object>)updates)
                if (u.Value is Dictionary<string, object> d && d.ContainsKey(field)) into[u.Key] = d[field];
        }

        static Dictionary<string, object> Map(Dictionary<string, object> s, string key)
        {
            object v;
            if (!s.TryGetValue(key, out v) || !(v is Dictionary<string, object>)) s[key] = v = new Dictionary<string, object>();
            return (Dictionary<string, object>)v;
        }

        static List<object> List(Dictionary<string, object> s, string key)
        {
            object v;
            if (!s.TryGetValue(key, out v) || !(v is List<object>)) s[key] = v = new List<object>();
            return (List<object>)v;
        }

        static Dictionary<string, object> Data(Dictionary<string, object> data) { return new Dictionary<string, object> { ["data"] = data }; }
    }
}
