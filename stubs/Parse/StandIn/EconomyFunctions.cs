// The server stand-in's answers to the economy's cloud functions: shop packs and resources, premium top-ups, in-app
// purchase provisioning, gacha boxes, the login bonus and x-promo rewards. What it hands out comes from the game's own
// configs as shipped (the server holds the same data); a store purchase is provisioned only when the billing stand-in
// holds it with that signature. The client applies costs and resources itself; the server keeps the items it gives.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine.StandIn;

namespace Parse.StandIn
{
    public static class EconomyFunctions
    {
        internal static void Register()
        {
            ParseServer.On("PurchaseItemPack", PackItems);
            ParseServer.On("ClaimItemPack", PackItems);
            ParseServer.On("PurchaseResources", p => new Dictionary<string, object>());
            ParseServer.On("PurchaseRemaining", p => new Dictionary<string, object>());
            ParseServer.On("ProvisionRewards", Provision);
            ParseServer.On("GetGachaBoxData", p => new Dictionary<string, object> { { "userGachaBoxes", new List<object>(s_boxes.Values) } });
            ParseServer.On("PullGachaBox", Pull);
            ParseServer.On("ClaimLoginBonus", p => new Dictionary<string, object>());
            ParseServer.On("ClaimXPromoReward", p => new Dictionary<string, object> { { "loots", new List<object>() } });
        }

        static readonly Dictionary<string, ParseObject> s_boxes = new Dictionary<string, ParseObject>();

        static JToken Config(string name)
        {
            string file = Path.Combine(Engine.ResourcesPath, "data", "config", name + ".json");
            return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : new JArray();
        }

        static JObject Named(string config, object name)
        {
            foreach (JToken t in Config(config)) if ((string)t["name"] == (string)name) return (JObject)t;
            return null;
        }

        static ParseObject NewItem(string name)
        {
            ParseObject item = new ParseObject("Item") { ObjectId = "item" + (++s_items) };
            item["name"] = name;
            return item;
        }
        static int s_items;

        // The pack's rolls, each the first item of that rarity in the pack's sets.
        static object PackItems(IDictionary<string, object> p)
        {
            JObject shopItem = Named("shop_items", p["shopItemName"]);
            JObject pack = shopItem == null ? null : Named("item_packs", shopItem["actionParams"]?["itemPackName"]);
            if (pack == null) throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Unknown shop item.");
            List<object> items = new List<object>();
            foreach (JProperty roll in ((JObject)pack["rolls"]).Properties())
                foreach (JToken set in pack["sets"])
                {
                    JToken names = Named("item_sets", (string)set)?["items"]?[roll.Name];
                    if (names == null || !names.HasValues) continue;
                    for (int i = 0; i < (int)roll.Value; i++) items.Add(NewItem((string)names[0]));
                    break;
                }
            return new Dictionary<string, object> { { "items", items }, { "shopItemName", p["shopItemName"] } };
        }

        // Rewards of the bundle whose store product was bought, once the store holds that purchase.
        static object Provision(IDictionary<string, object> p)
        {
            GooglePurchase bought = GoogleIAB.owned.Find(x => x.originalJson == (string)p["pd"] && x.signature == (string)p["vc"]);
            string productId = (string)p["productId"], bundleId = (string)p["bundleId"];
            if (bought == null || bought.productId != productId) return Refuse("PurchaseNotVerified");
            foreach (JToken bundle in Config("iap_bundles"))
                if (bundleId + "." + (string)bundle["androidProductId"] == productId)
                    return new Dictionary<string, object> { { "rewards", bundle["rewards"] } };
            return Refuse("UnknownProduct");
        }

        static object Refuse(string message)
        {
            return new Dictionary<string, object> { { "success", false }, { "error", new Dictionary<string, object> { { "message", message }, { "code", message } } } };
        }

        // Each pull takes the next box item not yet pulled in full; the box's progress is kept per user.
        static object Pull(IDictionary<string, object> p)
        {
            string name = (string)p["gachaBoxName"];
            JObject box = Named("gacha_boxes", name) ?? throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Unknown gacha box.");
            if (!s_boxes.TryGetValue(name, out ParseObject user))
            {
                user = s_boxes[name] = new ParseObject("UserGachaBox");
                user["name"] = name; user["completeCount"] = 0L; user["pulledItems"] = new Dictionary<string, object>();
            }
            Dictionary<string, object> pulled = (Dictionary<string, object>)user["pulledItems"];
            List<object> items = new List<object>();
            int count = (bool)p["isMultiPull"] ? (int)box["multiPullCount"] : 1;
            foreach (JProperty entry in ((JObject)box["boxItems"]).Properties())
                while (items.Count < count && (pulled.TryGetValue(entry.Name, out object n) ? (long)n : 0L) < (int)entry.Value["count"])
                {
                    pulled[entry.Name] = (pulled.TryGetValue(entry.Name, out n) ? (long)n : 0L) + 1;
                    items.Add(NewItem((string)entry.Value["rewards"]["items"][0]["name"]));
                }
            return new Dictionary<string, object> { { "itemsPulled", items }, { "userGachaBox", user } };
        }
    }
}
