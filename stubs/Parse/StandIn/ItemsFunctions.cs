// Stands in for the game's cloud functions of units and items (squad, equipment, fusion, promotion, abilities) on the
// server stand-in: each keeps the signed-in user's items (GameFunctions' state "items") as the client sent them or
// changed them itself, and answers what the client reads back (the fusions' callback reads a data dictionary). The
// server's own rules (XP and dust that fusions grant) are not run: the client applies its own values.
using System;
using System.Collections.Generic;

namespace Parse.StandIn
{
    public static class ItemsFunctions
    {
        internal static void Register()
        {
            // The item as the client packed it (its squad state, ability levels, promotion).
            foreach (string name in new[] { "AddUnitToSquad", "RemoveUnitFromSquad", "LevelUpAbility", "PromoteItem" })
                ParseServer.On(name, p => Saved(p));
            // The leaving unit as sent; the arriving one takes its squad position, as the client sets it.
            ParseServer.On("ReplaceUnitInSquad", p =>
            {
                var arriving = Item(p["objectId2"]);
                arriving["isInSquad"] = true;
                arriving["squadPosition"] = ((Dictionary<string, object>)p["item"])["squadPosition"];
                return Saved(p);
            });
            // The equipment is lent to the unit's slot (taken from any other unit); unequipped, it is free again.
            ParseServer.On("EquipItem", p =>
            {
                var equipment = Unequip(p["equipmentObjectId"]);
                equipment["unitObjectId"] = p["unitObjectId"];
                Slots(Item(p["unitObjectId"]))[Convert.ToString(p["equipmentSlot"])] = p["equipmentObjectId"];
                return Data();
            });
            ParseServer.On("UnequipItem", p => { Unequip(p["equipmentObjectId"]); return Data(); });
            // Fusions: the fused items are gone, the item is kept as sent.
            ParseServer.On("LevelUpItem", p =>
            {
                foreach (object id in (List<object>)p["objectIds"]) Items().Remove(Item(id));
                return Saved(p);
            });
            ParseServer.On("RankUpItem", p => { Items().Remove(Item(p["objectId2"])); return Saved(p); });
        }

        static List<object> Items() => (List<object>)GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId)["items"];

        static Dictionary<string, object> Item(object objectId)
        {
            foreach (Dictionary<string, object> item in Items())
                if (Equals(item["objectId"], objectId)) return item;
            throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No item " + objectId + ".");
        }

        static Dictionary<string, object> Slots(Dictionary<string, object> unit)
        {
            if (!(unit.TryGetValue("equipmentObjectIds", out object slots) && slots is Dictionary<string, object>))
                unit["equipmentObjectIds"] = slots = new Dictionary<string, object>();
            return (Dictionary<string, object>)slots;
        }

        // Frees the equipment from the unit that holds it.
        static Dictionary<string, object> Unequip(object equipmentObjectId)
        {
            var equipment = Item(equipmentObjectId);
            foreach (Dictionary<string, object> item in Items())
                if (item.TryGetValue("equipmentObjectIds", out object slots) && slots is Dictionary<string, object> bySlot)
                    foreach (string slot in new List<string>(bySlot.Keys))
                        if (Equals(bySlot[slot], equipmentObjectId)) bySlot.Remove(slot);
            equipment.Remove("unitObjectId");
            return equipment;
        }

        static object Saved(IDictionary<string, object> p)
        {
            var stored = Item(p["objectId"]);
            foreach (var field in (Dictionary<string, object>)p["item"]) stored[field.Key] = field.Value;
            return Data();
        }

        static Dictionary<string, object> Data() => new Dictionary<string, object> { ["data"] = new Dictionary<string, object>() };
    }
}
