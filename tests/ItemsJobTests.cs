using System;
using System.Collections.Generic;
using System.Linq;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Parse.StandIn;
using StartGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Units and items (issue 10): each job reached from the city that the game boots into (as the start boots it), through
// the handler its button calls, with the result in the user's items, on the dialog and in what reached the server.
public class ItemsJobTests : IDisposable
{
    // A returning user of level 12 (tutorial done, today's login bonus had): the start's knight in the squad, two
    // paladins of level 10, a legendary sword and a rare ring; `edit` changes that state before the boot.
    static void BootToCity(Action<Dictionary<string, object>, List<object>> edit = null)
    {
        ParseServer.Reset();
        GameFunctions.Register();
        var user = AndroidActivity.DeviceUser();
        var metadata = GameFunctions.MetadataOf(user.ObjectId);
        metadata["level"] = 12L;
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        metadata["resources"] = new Dictionary<string, object> { ["Gold"] = 5000L, ["Premium"] = 50L, ["DustRareIce"] = 40L };
        var items = (List<object>)GameFunctions.StateOf(user.ObjectId)["items"];
        items.Add(Item("paladin-1", "Order_Paladin", 10));
        items.Add(Item("paladin-2", "Order_Paladin", 10));
        items.Add(Item("sword", "LegendarySword", 1, 2));
        items.Add(Item("ring", "SilverRing"));
        edit?.Invoke(metadata, items);
        Messenger.Cleanup();
        PlatformBindings.callbacks.Clear();
        Host.Boot();
        ConfigManager.GetInstance().UpdateConfig();
        Assert.True(Host.RunUntilArrived(3000));
        RunUntil(() => Dialog is AttackDialog);
        Engine.Do(() => Dialog.OnCloseButtonClick());
    }

    static Dictionary<string, object> Item(string id, string name, long level = 1, long rank = 1)
        => new Dictionary<string, object> { ["objectId"] = id, ["name"] = name, ["level"] = level, ["rank"] = rank };

    static BaseDialog Dialog => DialogManager.instance.currentDialog;
    static T Model<T>(string objectId) where T : ItemModel => UserManager.instance.items.FindItemByObjectId<T>(objectId);
    static ParseServer.Call[] CallsOf(string function) => ParseServer.Calls.Where(c => c.Name == function).ToArray();
    static Dictionary<string, object> Stored(string objectId) =>
        ((List<object>)GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId)["items"]).Cast<Dictionary<string, object>>()
            .FirstOrDefault(i => (string)i["objectId"] == objectId);

    static void RunUntil(Func<bool> done, int maxFrames = 1000)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
        Assert.True(done());
    }

    // A button's handler, then frames for what it starts (coroutines, the server's answer).
    static void Click(Action handler, int frames = 30)
    {
        Engine.Do(handler);
        Engine.Run(frames);
    }

    static T Open<T>(Action handler) where T : BaseDialog
    {
        Click(handler);
        return Assert.IsType<T>(Dialog);
    }

    static List<T> Items<T>(Component parent) where T : Component =>
        parent.GetComponentsInChildren<T>(true).Where(c => c.gameObject != parent.gameObject).ToList();

    static void ListItem(string name) =>
        Dialog.GetComponentsInChildren<UnityEngine.UI.Button>(true).Single(b => b.name == name).onClick.Invoke();

    // The select dialog's grid item of the user's item.
    static ExperientialItemGridItem Pick(ExperientialItemSelectDialog select, string objectId) =>
        Items<ExperientialItemGridItem>(select).Single(g => g.model?.objectId == objectId);

    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void TheSquadTakesAUnitFromTheSelectDialogAndSwapsIt()
    {
        BootToCity();
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var squad = Open<SquadDialog>(() => ListItem("UnitItemEditSquad"));
        var slot = Items<SquadUnitGridItem>(squad)[1];
        Assert.Null(slot.model);
        var select = Open<ExperientialItemSelectDialog>(() => slot.OnAddButtonClick());
        Engine.Do(() => { Pick(select, "paladin-1").OnClick(); });
        Engine.Run(30);
        Assert.Same(squad, Dialog);
        Assert.Equal((true, 1), (Model<UnitItemModel>("paladin-1").isInSquad, Model<UnitItemModel>("paladin-1").squadPosition));
        Assert.Equal("paladin-1", CallsOf("AddUnitToSquad").Single().Parameters["objectId"]);
        Assert.Equal(1L, Stored("paladin-1")["squadPosition"]);

        select = Open<ExperientialItemSelectDialog>(() => slot.OnSwapButtonClick());
        Click(() => Pick(select, "paladin-2").OnClick());
        Assert.Same(Model<UnitItemModel>("paladin-2"), slot.model);
        Assert.False(Model<UnitItemModel>("paladin-1").isInSquad);
        Assert.Equal("paladin-2", CallsOf("ReplaceUnitInSquad").Single().Parameters["objectId2"]);
        Assert.Equal((true, 1L), ((bool)Stored("paladin-2")["isInSquad"], Stored("paladin-2")["squadPosition"]));
    }
}
