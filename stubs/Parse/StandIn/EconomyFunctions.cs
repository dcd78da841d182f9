// The server stand-in's answers to the economy's cloud functions: shop packs and resources, premium top-ups, in-app
// purchase provisioning, gacha pulls, the login bonus, x-promo rewards and the guild chest's claim. What it hands out
// comes from the game's own configs as shipped (data/config: the server holds the same data); a store purchase is
// provisioned only when the billing stand-in holds it with that signature. The client applies costs and resources
// itself; the user's state (GameFunctions) keeps the items handed out, the gacha boxes' progress and the time of the
// last login bonus.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Parse.Internal;
using UnityEngine.StandIn;

namespace Parse.StandIn
{
    public static class EconomyFunctions
    {
        internal static void Register()
        {
            ParseServer.On("PurchaseItemPack", PackItems);
            ParseServer.On("ClaimItemPack", p => { StartTimers(Named("shop_items", p["shopItemName"])); return PackItems(p); });
            ParseServer.On("PurchaseResources", p => Answer(null));
            ParseServer.On("PurchaseRemaining", p => Answer(null));
            ParseServer.On("ProvisionRewards", Provision);
            ParseServer.On("PullGachaBox", Pull);
            ParseServer.On("ClaimLoginBonus", p => { Metadata()["lastLoginBonusAt"] = ParseServer.ServerTime; return Answer(null); });
            // The server stand-in grants no promo reward.
            ParseServer.On("ClaimXPromoReward", p => Answer(new Dictionary<string, object> { ["loots"] = new List<object>() }));
            ParseServer.On("ClaimGuildChestReward", ClaimChest);
        }

        // A claim of the guild chest. When the user's guild holds no unlock within the chest's loot period (the guilds
        // config), the claim unlocks the chest: the config's unlock rewards. Otherwise it is a claim of the unlocked
        // chest: the config's looted rewards, refused when the user has claimed since the guild's latest unlock. The
        // rewards' resources are added to the user's; the claim is kept as a row on the guild ("chestRewards") and
        // answered with the guild's rows, an unlock also as the user's unlock, with the user's metadata.
        static object ClaimChest(IDictionary<string, object> p)
        {
            var guild = Metadata().GetValueOrDefault("guild") is ParseObject g ? ParseServer.Objects[g.ObjectId] : null;
            var rows = ((List<object>)guild?["chestRewards"])?.Cast<Dictionary<string, object>>().ToList();
            var config = Config("guilds");
            var latest = rows?.LastOrDefault(c => true.Equals(c["unlock"])
                && System.Convert.ToInt64(c["timestamp"]) + (long)config["chestLootPeriod"] > ParseServer.ServerTime);
            bool unlock = latest == null;
            if (rows == null || !unlock && rows.Any(c => (string)((Dictionary<string, object>)c["user"])["objectId"] == ParseServer.CurrentUser.ObjectId
                && System.Convert.ToInt64(c["timestamp"]) >= System.Convert.ToInt64(latest["timestamp"])))
                return Refuse("NoGuildChestReward");
            var rewards = (Dictionary<string, object>)Conversion.Normalize(config[unlock ? "chestUnlockRewards" : "chestLootedRewards"]);
            GameFunctions.AddRewards(ParseServer.CurrentUser.ObjectId, rewards);
            var metadata = new ParseObject("UserMetadata") { ObjectId = "metadata-" + ParseServer.CurrentUser.ObjectId };
            foreach (var field in Metadata()) metadata[field.Key] = field.Value;
            var row = new ParseObject("GuildChestReward") { ObjectId = "chest-" + ParseServer.ServerTime };
            row["user"] = new Dictionary<string, object> { ["objectId"] = ParseServer.CurrentUser.ObjectId };
            row["rewards"] = rewards;
            row["timestamp"] = ParseServer.ServerTime;
            row["unlock"] = unlock;
            ((List<object>)guild["chestRewards"]).Add(new Dictionary<string, object>(row.fields) { ["objectId"] = row.ObjectId });
            var answer = new Dictionary<string, object> { ["guildChestRewards"] = GuildFunctions.ChestRewards(guild), ["metadata"] = metadata };
            if (unlock) answer["guildChestUnlock"] = row;
            return Answer(answer);
        }

        static Dictionary<string, object> State() => GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId);
        static Dictionary<string, object> Metadata() => (Dictionary<string, object>)State()["metadata"];
        static object Answer(object data) => new Dictionary<string, object> { ["data"] = data ?? new Dictionary<string, object>() };

        static object Refuse(string message)
            => new Dictionary<string, object> { ["success"] = false, ["error"] = new Dictionary<string, object> { ["message"] = message, ["code"] = message } };

        internal static JToken Config(string name)
        {
            string file = Path.Combine(Engine.ResourcesPath, "data", "config", name + ".json");
            return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : new JArray();
        }

        static JToken Named(string config, object name)
        {
            foreach (JToken t in Config(config)) if ((string)t["name"] == name?.ToString()) return t;
            return null;
        }

        // A new item of the user with the reward item's fields (its name, a rank), kept in the user's items and answered as the server's row.
        static ParseObject GiveItem(JToken reward)
        {
            var items = (List<object>)State()["items"];
            var fields = (Dictionary<string, object>)Conversion.Normalize(reward);
            var row = new ParseObject("Item") { ObjectId = "item-" + (items.Count + 1) + "-" + fields["name"] };
            foreach (var field in fields) row[field.Key] = field.Value;
            items.Add(new Dictionary<string, object>(fields) { ["objectId"] = row.ObjectId });
            return row;
        }

        // A free pack's claim starts its timers (the user's metadata timers that its genericTimer prereqs name).
        static void StartTimers(JToken shopItem)
        {
            var metadata = Metadata();
            if (!(metadata.TryGetValue("timers", out object timers) && timers is Dictionary<string, object>)) metadata["timers"] = timers = new Dictionary<string, object>();
            foreach (JToken prereq in shopItem?["prereqs"] ?? new JArray())
                if ((string)prereq["type"] == "genericTimer") ((Dictionary<string, object>)timers)[(string)prereq["metadataTimer"]] = ParseServer.ServerTime;
        }

        // The pack's rolls, each the first item of that rarity in the pack's sets.
        static object PackItems(IDictionary<string, object> p)
        {
            JToken pack = Named("item_packs", Named("shop_items", p["shopItemName"])?["actionParams"]?["itemPackName"]);
            if (pack == null) return Refuse("UnknownShopItem");
            var items = new List<object>();
            foreach (JProperty roll in ((JObject)pack["rolls"]).Properties())
                foreach (JToken set in pack["sets"])
                {
                    JToken names = Named("item_sets", (string)set)?["items"]?[roll.Name];
                    if (names == null || !names.HasValues) continue;
                    for (int i = 0; i < (int)roll.Value; i++) items.Add(GiveItem(new JObject { ["name"] = names[0] }));
                    break;
                }
            return Answer(new Dictionary<string, object> { ["items"] = items, ["shopItemName"] = p["shopItemName"] });
        }

        // The rewards of the bundle whose store product was bought, once the store holds that purchase.
        static object Provision(IDictionary<string, object> p)
        {
            string productId = (string)p["productId"];
            GooglePurchase bought = GoogleIAB.owned.Find(x => x.originalJson == (string)p["pd"] && x.signature == (string)p["vc"]);
            if (bought == null || bought.productId != productId) return Refuse("PurchaseNotVerified");
            foreach (JToken bundle in Config("iap_bundles"))
                if (p["bundleId"] + "." + bundle["androidProductId"] == productId)
                    return Answer(new Dictionary<string, object> { ["rewards"] = bundle["rewards"] });
            return Refuse("UnknownProduct");
        }

        // Each pull takes the next box item not yet pulled in full; the box's progress is kept in the user's boxes. The pull
        // that takes the box's last item completes the box: its boxRewards' items are awarded, its complete count goes up
        // by one and its pulled items are cleared.
        static object Pull(IDictionary<string, object> p)
        {
            string name = (string)p["gachaBoxName"];
            JToken box = Named("gacha_boxes", name);
            if (box == null) return Refuse("UnknownGachaBox");
            var boxes = (List<object>)State()["userGachaBoxes"];
            var user = (Dictionary<string, object>)boxes.Find(b => (string)((Dictionary<string, object>)b)["name"] == name);
            if (user == null) boxes.Add(user = new Dictionary<string, object> { ["name"] = name, ["completeCount"] = 0L, ["pulledItems"] = new Dictionary<string, object>() });
            var pulled = (Dictionary<string, object>)user["pulledItems"];
            var items = new List<object>();
            int count = (bool)p["isMultiPull"] ? (int)box["multiPullCount"] : 1;
            foreach (JProperty entry in ((JObject)box["boxItems"]).Properties())
                for (long n; items.Count < count && (n = pulled.TryGetValue(entry.Name, out object v) ? (long)v : 0L) < (int)entry.Value["count"];)
                {
                    pulled[entry.Name] = n + 1;
                    items.Add(GiveItem(entry.Value["rewards"]["items"][0]));
                }
            var answer = new Dictionary<string, object> { ["itemsPulled"] = items };
            if (((JObject)box["boxItems"]).Properties().All(e => pulled.TryGetValue(e.Name, out object v) && (long)v >= (int)e.Value["count"]))
            {
                answer["itemsAwarded"] = box["boxRewards"]["items"].Select(i => (object)GiveItem(i)).ToList();
                user["completeCount"] = System.Convert.ToInt64(user["completeCount"]) + 1;
                pulled.Clear();
            }
            var row = new ParseObject("UserGachaBox");
            foreach (var field in user) row[field.Key] = field.Value;
            answer["userGachaBox"] = row;
            return Answer(answer);
        }
    }
}
