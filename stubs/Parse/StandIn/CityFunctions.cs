// Stands in for the city's cloud functions (building, upgrades, design mode, harvest, defenders, crafting, research,
// inventory) on the server stand-in. Each keeps in the signed-in user's state (GameFunctions.StateOf: "items",
// "metadata") the item as the client sent it, and answers what the client reads back: SaveCity the new item's
// objectId, ClaimCraftedGoods the loots that the recipe's config gives. No game rules run here.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Parse.Internal;
using UnityEngine;

namespace Parse.StandIn
{
    public static class CityFunctions
    {
        static int s_lastId;

        internal static void Register()
        {
            ParseServer.On("SaveCity", SaveCity);
            foreach (string name in new[] { "OnConstructionComplete", "StartUpgrade", "CancelUpgrade", "ChangeGate", "Harvest", "InvestBuildingResearch" })
                ParseServer.On(name, p => { Store(p["item"]); return Ok(); });
            ParseServer.On("BatchHarvest", p =>
            {
                foreach (Dictionary<string, object> t in (List<object>)p["batch"]) Store(((Dictionary<string, object>)t["parameters"])["item"]);
                return Ok();
            });
            ParseServer.On("CancelConstruction", p => { Items().RemoveAll(i => Id(i) == Id(p["item"])); return Ok(); });
            ParseServer.On("AddDefenderToBuilding", p => Defend(p, Id(p["item"]), p["spawnPosition"]));
            ParseServer.On("RemoveDefenderFromBuilding", p => Defend(p, null, -1));
            ParseServer.On("StartCrafting", p =>
            {
                var building = Store(p["item"]);
                building["craftingRecipe"] = p["recipeName"];
                building["craftingStartTime"] = p["transactionTime"];
                return Ok();
            });
            ParseServer.On("ClaimCraftedGoods", p =>
            {
                var building = Find(Id(p["item"]));
                var recipe = (JObject)Config("crafting")["recipes"][(string)building["craftingRecipe"]];
                building["craftingRecipe"] = null;
                building["craftingStartTime"] = 0;
                var loots = new List<object>();
                foreach (var r in (JObject)recipe["output"]["resources"] ?? new JObject())
                    loots.Add(new Dictionary<string, object> { ["type"] = "Resource", ["resourceType"] = r.Key, ["amount"] = (int)r.Value });
                return Ok(new Dictionary<string, object> { ["loots"] = loots });
            });
            ParseServer.On("UpgradeInventory", p =>
            {
                var metadata = GameFunctions.MetadataOf(User());
                if (!(metadata.TryGetValue("counters", out object c) && c is Dictionary<string, object> counters)) metadata["counters"] = counters = new Dictionary<string, object>();
                string counter = (string)p["type"] == "UnitItemModel" ? "InventoryLevelUnits" : "InventoryLevelEquipment";
                counters[counter] = Convert.ToInt32(counters.TryGetValue(counter, out object level) ? level : 0) + 1;
                return Ok();
            });
        }

        static string User() => ParseServer.CurrentUser?.ObjectId ?? throw new ParseException(ParseException.ErrorCode.SessionMissing, "No signed-in user.");

        static List<object> Items() => (List<object>)GameFunctions.StateOf(User())["items"];

        static string Id(object item) => ((Dictionary<string, object>)item).TryGetValue("objectId", out object id) ? id as string : null;

        static Dictionary<string, object> Find(string objectId) =>
            (Dictionary<string, object>)Items().Find(i => Id(i) == objectId) ?? throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No item " + objectId + ".");

        static Dictionary<string, object> Ok(object data = null) => new Dictionary<string, object> { ["data"] = data ?? new Dictionary<string, object>() };

        // The item's fields as the client sent them, over the kept item (added when the user has none with its id).
        static Dictionary<string, object> Store(object sent)
        {
            var fields = (Dictionary<string, object>)Conversion.Normalize(sent);
            var kept = (Dictionary<string, object>)Items().Find(i => Id(i) == Id(fields));
            if (kept == null) Items().Add(kept = new Dictionary<string, object>());
            foreach (var field in fields) kept[field.Key] = field.Value;
            return kept;
        }

        // SaveCity: the new item gets its objectId and is answered back as the server's object; moved items and the road
        // are kept as sent.
        static object SaveCity(IDictionary<string, object> p)
        {
            var data = new Dictionary<string, object>();
            if (p.TryGetValue("newItem", out object sent) && sent != null)
            {
                var item = (Dictionary<string, object>)Conversion.Normalize(sent);
                item["objectId"] = "item-" + ++s_lastId;
                Items().Add(item);
                var row = new ParseObject("Item") { ObjectId = (string)item["objectId"] };
                foreach (var field in item) if (field.Key != "objectId") row[field.Key] = field.Value;
                data["newItem"] = row;
            }
            if (p.TryGetValue("items", out object items) && items != null) foreach (object item in (List<object>)items) Store(item);
            if (p.TryGetValue("road", out object road) && road != null) Store(road);
            return Ok(data);
        }

        // The unit assigned to (or removed from) the building, as the client set it.
        static object Defend(IDictionary<string, object> p, string buildingId, object spawnPosition)
        {
            Store(p["item"]);
            var unit = Find((string)p["unitObjectId"]);
            unit["buildingObjectId"] = buildingId;
            unit["spawnPosition"] = spawnPosition;
            return Ok();
        }

        static JObject Config(string key) => JObject.Parse(Resources.Load<TextAsset>("data/config/" + key).text);
    }
}
