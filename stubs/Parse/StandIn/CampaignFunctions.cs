// Stand-in answers of the game's campaign cloud functions: the user's campaigns (stars per level, ascension) are kept in
// the user's state (GameFunctions, which answers GetCampaignData), campaign battles among the server's saved objects;
// each answer carries what the client reads back.
// No game rules: loot rolls and rewards are the server's, so battles and raids answer no extra loot; an ascension pays
// the rewards of the tier it reaches as the campaign's config (ascensionTiers, the data the server holds too) names them.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Parse.Internal;
using UnityEngine.StandIn;

namespace Parse.StandIn
{
    public static class CampaignFunctions
    {
        internal static void Register()
        {
            ParseServer.On("StartCampaignLevel", p =>
            {
                var battle = new Dictionary<string, object> { ["name"] = p["campaign"], ["level"] = p["level"], ["stars"] = p["stars"], ["availableLoot"] = new List<object>() };
                string id = "Battle" + ParseServer.Objects.Count.ToString("D6");
                ParseServer.Objects[id] = battle;
                return Data("battle", ToParse("UserCampaignBattle", id, battle));
            });
            ParseServer.On("OnCampaignLevelVictory", p =>
            {
                Dictionary<string, object> battle;
                if (ParseServer.Objects.TryGetValue(Convert.ToString(p["objectId"]), out battle))
                {
                    var progress = Progress(Campaign(Convert.ToString(battle["name"])));
                    int level = Convert.ToInt32(battle["level"]), stars = Convert.ToInt32(battle["stars"]);
                    while (progress.Count < level) progress.Add(0L);
                    if (Convert.ToInt32(progress[level - 1]) < stars) progress[level - 1] = (long)stars;
                }
                return Data("loots", new List<object>());
            });
            ParseServer.On("OnCampaignLevelDefeat", p => Data());
            ParseServer.On("RaidCampaignLevel", p => Data("loots", new List<object>()));
            ParseServer.On("AscendCampaign", p =>
            {
                string name = Convert.ToString(p["campaign"]);
                var campaign = Campaign(name);
                campaign["ascension"] = Convert.ToInt64(campaign["ascension"]) + 1;
                var data = Data("campaign", ToParse("campaigns", Convert.ToString(campaign["objectId"]), campaign));
                JToken tier = AscensionTier(name, Convert.ToInt64(campaign["ascension"]));
                if (tier != null)
                {
                    var rewards = (Dictionary<string, object>)Conversion.Normalize(tier["rewards"]);
                    GameFunctions.AddRewards(ParseServer.CurrentUser.ObjectId, rewards);
                    ((Dictionary<string, object>)data["data"])["rewards"] = rewards;
                }
                return data;
            });
            ParseServer.On("PurchaseEnergyRefill", p => Data());
            ParseServer.On("GetBattleAllies", p => new Dictionary<string, object>
            {
                ["data"] = new List<object> { new Dictionary<string, object> { ["Order_Knight"] = new Dictionary<string, object> {
                    ["Name"] = "Order_Knight", ["Rank"] = 1, ["Level"] = 5, ["Weapon"] = "NobleIronBroadsword", ["WeaponRank"] = 1, ["WeaponLevel"] = 1,
                    ["Cost"] = new Dictionary<string, object> { ["Gold"] = 100 }, ["RefreshCost"] = 50 } } }
            });
        }

        // The user's campaign row (GameFunctions' state "campaigns"), added on first use.
        static Dictionary<string, object> Campaign(string name)
        {
            var campaigns = (List<object>)GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId)["campaigns"];
            foreach (Dictionary<string, object> row in campaigns) if (Convert.ToString(row["name"]) == name) return row;
            var campaign = new Dictionary<string, object> { ["objectId"] = "campaign-" + name, ["name"] = name, ["progress"] = new List<object>(), ["ascension"] = 0L };
            campaigns.Add(campaign);
            return campaign;
        }

        // The campaign config's ascension tier reached (the highest at or below the ascension), or null.
        static JToken AscensionTier(string name, long ascension)
        {
            string file = Path.Combine(Engine.ResourcesPath, "data", "campaign_levels", name, name + "_config.json");
            JToken tier = null;
            if (File.Exists(file))
                foreach (JToken t in JObject.Parse(File.ReadAllText(file))["ascensionTiers"] ?? new JArray())
                    if ((long)t["ascension"] <= ascension && (tier == null || (long)t["ascension"] > (long)tier["ascension"])) tier = t;
            return tier;
        }

        static List<object> Progress(Dictionary<string, object> campaign) { return (List<object>)campaign["progress"]; }

        static ParseObject ToParse(string className, string id, Dictionary<string, object> fields)
        {
            var o = new ParseObject(className) { ObjectId = id };
            foreach (var f in fields) if (f.Key != "objectId") o[f.Key] = f.Value;
            return o;
        }

        static Dictionary<string, object> Data(string key = null, object value = null)
        {
            var data = new Dictionary<string, object>();
            if (key != null) data[key] = value;
            return new Dictionary<string, object> { ["data"] = data };
        }
    }
}
