// Stands in for the game's cloud functions (its Parse Cloud Code) on the server stand-in: each function answers what
// the client's code reads back, from the signed-in user's state. A user's state starts as a new user's
// (Data/new_user.json: the metadata object, the items, and the user's campaigns, quests, achievements and gacha boxes;
// its last login bonus at its creation) and keeps what the client saves (metadata flags, timers and counters). No game rules run here.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Parse.Internal;

namespace Parse.StandIn
{
    public static class GameFunctions
    {
        static readonly Dictionary<string, Dictionary<string, object>> s_states =
            new Dictionary<string, Dictionary<string, object>>();

        /// <summary>A user's state by user objectId (a new user's on first use): "metadata" (fields), "items" and the
        /// lists of the side-loads ("campaigns", "activeUserQuests", ...), in decoded-JSON form.</summary>
        public static Dictionary<string, object> StateOf(string userObjectId)
        {
            lock (s_states)
            {
                if (!s_states.TryGetValue(userObjectId, out var state)) s_states[userObjectId] = state = NewUserState();
                return state;
            }
        }

        public static Dictionary<string, object> MetadataOf(string userObjectId)
            => (Dictionary<string, object>)StateOf(userObjectId)["metadata"];

        // Rewards (a "resources" dictionary of amounts, if any) added to the user's resources.
        internal static void AddRewards(string userObjectId, Dictionary<string, object> rewards)
        {
            var wallet = (Dictionary<string, object>)MetadataOf(userObjectId)["resources"];
            if (rewards.TryGetValue("resources", out object resources))
                foreach (var r in (Dictionary<string, object>)resources)
                    wallet[r.Key] = Convert.ToInt64(wallet.GetValueOrDefault(r.Key, 0L)) + Convert.ToInt64(r.Value);
        }

        public static Dictionary<string, object> NewUserState()
        {
            var data = typeof(GameFunctions).Assembly.GetManifestResourceStream("Parse.StandIn.Data.new_user.json");
            Dictionary<string, object> state;
            using (var reader = new StreamReader(data))
                state = (Dictionary<string, object>)Conversion.Normalize(JObject.Parse(reader.ReadToEnd()));
            ((Dictionary<string, object>)state["metadata"])["lastLoginBonusAt"] = ParseServer.ServerTime;   // the login bonus counts from the user's creation
            return state;
        }

        internal static void Reset() { lock (s_states) s_states.Clear(); }

        /// <summary>Registers the game's functions (again, replacing a test's own answers).</summary>
        public static void Register()
        {
            ParseServer.On("GetUserData", p =>
            {
                var data = new Dictionary<string, object>
                {
                    ["metadata"] = Metadata(),
                    ["items"] = State()["items"],
                    ["userEvents"] = Lists("userEvents")["userEvents"],
                };
                // A banned user's ban (state "ban": {permanent} or {endTime}), as the server's row.
                if (State().TryGetValue("ban", out object ban)) data["ban"] = Row("Ban", (Dictionary<string, object>)ban);
                return Answer(data);
            });
            ParseServer.On("GetCampaignData", p => Answer(Lists("campaigns")));
            ParseServer.On("GetQuestData", p =>
                Answer(Lists("activeUserQuests", "claimedUserQuests", "disabledQuestCategories")));
            ParseServer.On("GetAchievementData", p => Answer(Lists("userAchievements")));
            ParseServer.On("GetGachaBoxData", p => Answer(Lists("userGachaBoxes")));
            ParseServer.On("GetGuildData", p => Answer(GuildFunctions.GuildData(n => Lists(n))));
            ParseServer.On("GetActivityFeedItems", p => Answer(Lists("activityFeedItems")["activityFeedItems"]));
            ParseServer.On("UpdateMetadataFlag", p => Save("flags", p["flagName"], p["flagValue"]));
            ParseServer.On("UpdateMetadataTimer", p => Save("timers", p["timerName"], p["timerValue"]));
            ParseServer.On("UpdateMetadataCounter", p => Save("counters", p["counterName"], p["counterValue"]));
        }

        static Dictionary<string, object> State()
            => StateOf(ParseServer.CurrentUser?.ObjectId
                ?? throw new ParseException(ParseException.ErrorCode.SessionMissing, "No signed-in user."));

        static Dictionary<string, object> Answer(object data) => new Dictionary<string, object> { ["data"] = data };

        // The user's metadata as the server's object.
        static ParseObject Metadata()
        {
            var metadata = new ParseObject("UserMetadata") { ObjectId = "metadata-" + ParseServer.CurrentUser.ObjectId };
            foreach (var field in (Dictionary<string, object>)State()["metadata"]) metadata[field.Key] = field.Value;
            return metadata;
        }

        // Lists of the user's state, each entry that is an object answered as a ParseObject (as the server's rows are).
        static Dictionary<string, object> Lists(params string[] names)
        {
            var answer = new Dictionary<string, object>();
            foreach (string name in names)
            {
                var list = new List<object>();
                foreach (object entry in (List<object>)State()[name])
                    list.Add(entry is Dictionary<string, object> fields ? Row(name, fields) : entry);
                answer[name] = list;
            }
            return answer;
        }

        static ParseObject Row(string className, Dictionary<string, object> fields)
        {
            var row = new ParseObject(className);
            foreach (var field in fields)
                if (field.Key == "objectId") row.ObjectId = (string)field.Value; else row[field.Key] = field.Value;
            return row;
        }

        // Saves one named value of the metadata (a flag, timer or counter) as the client computed it.
        static object Save(string group, object name, object value)
        {
            var metadata = (Dictionary<string, object>)State()["metadata"];
            if (!(metadata.TryGetValue(group, out object values) && values is Dictionary<string, object>))
                metadata[group] = values = new Dictionary<string, object>();
            ((Dictionary<string, object>)values)[Convert.ToString(name)] = value;
            return new Dictionary<string, object>();
        }
    }
}
