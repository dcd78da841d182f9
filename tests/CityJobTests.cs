using static Frames;
using System;
using System.Collections.Generic;
using System.Linq;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using Parse.StandIn;
using StartGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The city's jobs, each reached as the player reaches it in the booted city: the HUD's context menu of a
// tapped building, the dialogs its buttons open, the shop, design mode's accept and cancel, the harvest indicator.
public class CityJobTests
{
    Dictionary<string, object> m_metadata;

    // A returning user whose tutorial is done, with these extra items in the server's state, booted into the city (the
    // attack dialog that greets them closed) until the buildings stand.
    void BootCity(params string[] items) => BootCityWith(null, items);

    void BootCityWith(Action<Dictionary<string, object>> change, string[] items)
    {
        ParseServer.Reset();
        var user = AndroidActivity.DeviceUser();
        var state = GameFunctions.StateOf(user.ObjectId);
        m_metadata = (Dictionary<string, object>)state["metadata"];
        m_metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }.ToDictionary(f => f, f => (object)true);
        m_metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        foreach (string item in items) ((List<object>)state["items"]).Add(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(item));
        change?.Invoke(state);
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000), "not arrived: " + Host.ActiveScene + " frame " + Time.frameCount);
        for (int frame = 0; frame < 300; frame++)   // closing the attack dialog that greets the player
        {
            if (DialogManager.instance.currentDialog is AttackDialog attack) Engine.Do(() => attack.OnCloseButtonClick());
            Engine.Step();
        }
        Assert.True(City.cityLoaded);
        Assert.Null(DialogManager.instance.currentDialog);
    }

    static GameObject Building(string name) => GridSystemManager.instance.items.First(go => go.name == name);

    // The player's finger taps the building where the city's camera shows it (EasyTouch's tap: UserCityControls).
    static void Tap(string building)
    {
        PanTo(Building(building).transform.position);
        var at = Camera.main.WorldToScreenPoint(Building(building).transform.position);
        Assert.True(InView(at));
        Engine.Do(() => EasyTouch.Tap(at));
        Engine.Step();
    }

    // A spot out of view: the player's finger drags the city until it shows it in the middle of the screen.
    static void PanTo(Vector3 spot)
    {
        var centre = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        var at = Camera.main.WorldToScreenPoint(spot);
        if (InView(at)) return;
        Drag(Enumerable.Range(0, 21).Select(i => Vector3.Lerp(centre - (centre - at) / 2, centre + (centre - at) / 2, i / 20f)).ToArray());
        Engine.Run(30);
    }

    static bool InView(Vector3 screen) => screen.x >= 0 && screen.y >= 0 && screen.x <= Screen.width && screen.y <= Screen.height;

    // The player's finger pressed at the first point of the screen, dragged over the others (a frame each), lifted: EasyTouch's
    // swipe, by which UserCityControls pans the camera, drags a building or draws the road.
    static void Drag(params Vector3[] points)
    {
        Assert.All(points, point => Assert.True(InView(point)));
        Engine.Do(() => EasyTouch.Press(points[0]));
        foreach (var point in points.Skip(1)) { Engine.Do(() => EasyTouch.Drag(point)); Engine.Step(); }
        Engine.Do(() => EasyTouch.Release());
        Engine.Step();
    }

    // Where the city's camera shows a grid cell (the middle of a footprint of that size at it).
    static Vector3 OnScreen(int x, int z, int size = 1) => Camera.main.WorldToScreenPoint(GridUtil.GetTransformPosition(new GridCoordinates(x, z), size));

    // Taps the building and clicks its context menu's button.
    static void ContextButton(string building, string button)
    {
        Tap(building);
        var buttons = HUDManager.instance.contextMenu.buttonGrid.GetComponentsInChildren<HUDContextMenuButton>();
        Assert.Contains(button, buttons.Select(b => b.name));
        Engine.Do(() => buttons.First(b => b.name == button).OnClick());
        Engine.Run(5);
    }

    static int Resource(string type) => ResourceHelper.instance.GetAmount(type);

    static List<ParseServer.Call> Calls(string name) => ParseServer.Calls.Where(c => c.Name == name).ToList();

    static IDictionary<string, object> Item(ParseServer.Call call) => (IDictionary<string, object>)call.Parameters["item"];

    // A lumber mill just harvested (no harvest indicator over it), or never harvested (full).
    static string Mill => FullMill.Replace("}}", "}, 'lastHarvestedTime': " + ParseServer.ServerTime + "}");
    const string FullMill = "{'objectId': 'mill', 'name': 'lumber_mill_lv1', 'isInWorld': true, 'coords': {'x': 20, 'z': 10}}";
    const string Workshop = "{'objectId': 'workshop', 'name': 'workshop_lv1', 'isInWorld': true, 'coords': {'x': 5, 'z': 15}}";
    const string Barracks = "{'objectId': 'barracks', 'name': 'barracks_lv1', 'isInWorld': true, 'coords': {'x': 22, 'z': 15}}";

    UserCitySceneController City => UnityEngine.Object.FindObjectOfType<UserCitySceneController>();

    void SetResource(string type, int amount) => ((Dictionary<string, object>)m_metadata["resources"])[type] = amount;

    // The shop's building category (the HUD's build button) and its one building's button.
    void BuyFromShop()
    {
        Engine.Do(() => HUDManager.instance.OnBuildButtonClick());
        Engine.Run(5);
        var shop = Assert.IsType<ShopDialog>(DialogManager.instance.currentDialog);
        Engine.Do(() => shop.itemsGrid.GetComponentsInChildren<ShopGridItem>().Single().OnButtonClick());
        RunUntil(() => ConstructableObjectBehaviour.CurrentPreviewObject != null && !City.isTransitioningBetweenModes);
    }

    // The HUD's accept button of design mode.
    void AcceptDesignMode()
    {
        Engine.Do(() => HUDManager.instance.OnAcceptButtonClick());
        RunUntil(() => !City.isDesignMode && !City.isTransitioningBetweenModes);
    }

    static void Accept<T>() where T : BaseDialog
    {
        var dialog = Assert.IsType<T>(DialogManager.instance.currentDialog);
        Engine.Do(() => dialog.OnAcceptButtonClick());
        Engine.Run(5);
    }

    // Time passes on the client's clock of the server's time.
    static void Later(int seconds)
    {
        TimeHelper.instance.serverTime += seconds;
        Engine.Run(90);
    }

    [Fact]
    public void BuildALumberMillFromTheShop()
    {
        BootCity();
        BuyFromShop();
        AcceptDesignMode();
        Engine.Run(10);

        Assert.Equal(400, Resource("Gold"));
        var sent = (IDictionary<string, object>)Assert.Single(Calls("SaveCity")).Parameters["newItem"];
        Assert.Equal("lumber_mill_lv1", sent["name"]);
        var mill = (BuildingItemModel)ItemUtil.GetItemModel(Building("lumber_mill_lv1"));
        var kept = ((List<object>)GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId)["items"]).Cast<Dictionary<string, object>>().Single(i => (string)i["name"] == "lumber_mill_lv1");
        Assert.Equal(kept["objectId"], mill.objectId);
        Assert.Contains(mill, UserManager.instance.items);
        Assert.True(mill.startTime > 0);

        Later(60);
        Assert.Equal(0, mill.startTime);
        Assert.Equal(mill.objectId, Item(Assert.Single(Calls("OnConstructionComplete")))["objectId"]);
    }

    // A finished construction shows the building again: its construction prefab is gone.
    [Fact]
    public void AFinishedConstructionTakesItsScaffoldAway()
    {
        BootCity();
        BuyFromShop();
        AcceptDesignMode();
        Engine.Run(10);
        var mill = Building("lumber_mill_lv1");
        Assert.Contains(mill.transform.Cast<Transform>(), t => t.name == "construction_2x2");
        Later(60);
        Assert.Equal(0, ((BuildingItemModel)ItemUtil.GetItemModel(mill)).startTime);
        Assert.DoesNotContain(mill.transform.Cast<Transform>(), t => t.name == "construction_2x2");
    }

    // The context menu's cancel of a building under construction takes it out of the city and the server, so another
    // one placed after it is kept.
    [Fact]
    public void CancelAConstructionThenBuildAnother()
    {
        BootCity();
        BuyFromShop();
        AcceptDesignMode();
        ContextButton("lumber_mill_lv1", "CancelButton");
        Assert.DoesNotContain(UserManager.instance.items, i => i.name == "lumber_mill_lv1");
        Assert.Single(Calls("CancelConstruction"));
        BuyFromShop();
        AcceptDesignMode();
        Engine.Run(10);
        Assert.Equal(2, Calls("SaveCity").Count);
        Assert.Single(GridSystemManager.instance.items, go => go.name == "lumber_mill_lv1");
        Assert.Single(((List<object>)GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId)["items"]).Cast<Dictionary<string, object>>(), i => (string)i["name"] == "lumber_mill_lv1");
    }

    [Fact]
    public void BuildWithTooLittleGoldBuysTheRestAndFinishesEarlyWithPremium()
    {
        BootCity();
        SetResource("Gold", 50);
        Engine.Do(() => ResourceHelper.instance.SetAmount("Gold", 50, true));
        BuyFromShop();
        Engine.Do(() => HUDManager.instance.OnAcceptButtonClick());
        Engine.Run(5);
        Accept<PurchaseConfirmDialog>();   // 50 gold short: 2 premium
        RunUntil(() => !City.isDesignMode && !City.isTransitioningBetweenModes);
        var remaining = (IDictionary<string, object>)Assert.Single(Calls("PurchaseRemaining")).Parameters["resources"];
        Assert.Equal((2L, -50L), (Convert.ToInt64(remaining["Premium"]), Convert.ToInt64(remaining["Gold"])));
        Assert.Equal((0, 48), (Resource("Gold"), Resource("Premium")));
        Engine.Run(10);

        ContextButton("lumber_mill_lv1", "CompleteButton");
        Accept<PurchaseConfirmDialog>();
        var complete = Assert.Single(Calls("OnConstructionComplete")).Parameters;
        Assert.Equal((true, 2L), ((bool)complete["isPayToComplete"], Convert.ToInt64(complete["costToComplete"])));   // under a minute left: interpolated toward the minute's 2
        Assert.Equal(46, Resource("Premium"));
    }

    [Fact]
    public void ASecondLumberMillIsRefusedAtKeepLevelOne()
    {
        BootCity(Mill);
        Engine.Do(() => HUDManager.instance.OnBuildButtonClick());
        Engine.Run(5);
        var item = ((ShopDialog)DialogManager.instance.currentDialog).itemsGrid.GetComponentsInChildren<ShopGridItem>().Single();
        Assert.True(item.lockedContainer.activeSelf);
        Engine.Do(() => ShopHelper.instance.BuyBuildingItem("lumber_mill_lv1"));
        Engine.Run(30);
        Assert.False(ConstructableObjectBehaviour.CurrentPreviewObject);
        Assert.False(City.isDesignMode);
    }

    // The keep's upgrade sped up with premium to its last level, keep_lv2, which offers no further upgrade.
    [Fact]
    public void UpgradeTheKeepToItsLastLevel()
    {
        BootCity();
        ContextButton("keep_lv1", "UpgradeButton");
        var dialog = Assert.IsType<BuildingInfoDialog>(DialogManager.instance.currentDialog);
        Engine.Do(() => dialog.OnAcceptButtonClick());
        Engine.Run(10);
        Assert.Equal(200, Resource("Gold"));
        Assert.Equal("keep_lv1", Item(Assert.Single(Calls("StartUpgrade")))["name"]);

        ContextButton("keep_lv1", "CompleteButton");
        Accept<PurchaseConfirmDialog>();
        Engine.Run(10);
        Assert.True((bool)Assert.Single(Calls("OnConstructionComplete")).Parameters["isPayToComplete"]);
        Assert.Equal("keep_lv2", Item(Calls("OnConstructionComplete")[0])["name"]);
        Tap("keep_lv2");
        Assert.DoesNotContain("UpgradeButton", HUDManager.instance.contextMenu.buttonGrid.GetComponentsInChildren<HUDContextMenuButton>().Select(b => b.name));
    }

    // The HUD's guild button without a guild hall: its confirm puts the hall in design mode; accepting buys and places it.
    [Fact]
    public void BuyAndPlaceTheGuildHallFromTheHUD()
    {
        BootCity();
        Engine.Do(() => HUDManager.instance.OnGuildButtonClick());
        Engine.Run(5);
        Accept<ConfirmDialog>();
        RunUntil(() => ConstructableObjectBehaviour.CurrentPreviewObject != null && !City.isTransitioningBetweenModes);
        AcceptDesignMode();
        Engine.Run(10);
        Assert.Equal(300, Resource("Gold"));
        Assert.Equal("guild_hall_lv1", ((IDictionary<string, object>)Assert.Single(Calls("SaveCity")).Parameters["newItem"])["name"]);
        Assert.True(GuildHelper.instance.HasBuiltGuildBuilding());
    }

    // The cancel handlers of a construction and of an upgrade: the new building is gone (its cost is not refunded), the
    // keep stays at its level.
    [Fact]
    public void CancelAConstructionAndAnUpgrade()
    {
        BootCity();
        BuyFromShop();
        AcceptDesignMode();
        Engine.Run(10);
        var mill = Building("lumber_mill_lv1");
        string id = ItemUtil.GetItemModel(mill).objectId;
        Engine.Do(() => mill.GetComponent<ConstructableObjectBehaviour>().OnContextMenuButtonClick("CancelButton"));
        Engine.Run(5);
        Assert.False(mill);   // destroyed
        Assert.Equal(id, Item(Assert.Single(Calls("CancelConstruction")))["objectId"]);
        Assert.Equal(400, Resource("Gold"));

        ContextButton("keep_lv1", "UpgradeButton");
        Accept<BuildingInfoDialog>();
        Engine.Run(60);
        var keep = Building("keep_lv1").GetComponent<UpgradableObjectBehaviour>();
        Engine.Do(() => keep.OnContextMenuButtonClick("CancelButton"));
        Later(3600);
        Assert.False(keep.IsInProgress());
        Assert.Equal("keep_lv1", Item(Assert.Single(Calls("CancelUpgrade")))["name"]);
        Assert.Empty(Calls("OnConstructionComplete"));

        // the builder is free again: another upgrade starts (its 200 Gold short topped up with gems), finishing none
        ContextButton("keep_lv1", "UpgradeButton");
        Accept<BuildingInfoDialog>();
        Accept<PurchaseConfirmDialog>();
        Assert.Equal(2, Calls("StartUpgrade").Count);
        Assert.Empty(Calls("OnConstructionComplete"));
        Assert.True(keep.IsInProgress());
    }

    // Design mode: a building swiped to a free spot, the road redrawn around a bend, then accepted.
    [Fact]
    public void MoveABuildingAndRedrawTheRoadInDesignMode()
    {
        BootCity(Mill);
        ContextButton("lumber_mill_lv1", "MoveButton");
        RunUntil(() => City.isDesignMode && !City.isTransitioningBetweenModes);
        Swipe(Building("lumber_mill_lv1"), 24, 13);
        PanTo(GridUtil.GetTransformPosition(new GridCoordinates(4, 12), 1));
        Engine.Do(() => EasyTouch.Tap(OnScreen(4, 12)));   // the road, selected
        Engine.Step();
        Drag(new[] { (4, 12), (4, 13), (5, 13), (6, 13), (7, 13), (7, 12), (8, 12) }.Select(c => OnScreen(c.Item1, c.Item2)).ToArray());
        AcceptDesignMode();
        Engine.Run(5);

        var save = Assert.Single(Calls("SaveCity")).Parameters;
        var moved = (IDictionary<string, object>)Assert.Single((List<object>)save["items"]);
        Assert.Equal(("mill", 24L, 13L), ((string)moved["objectId"], Convert.ToInt64(((IDictionary<string, object>)moved["coords"])["x"]), Convert.ToInt64(((IDictionary<string, object>)moved["coords"])["z"])));
        var path = ((List<object>)((IDictionary<string, object>)save["road"])["gridPath"]).Cast<IDictionary<string, object>>().Select(c => (Convert.ToInt32(c["x"]), Convert.ToInt32(c["z"]))).ToList();
        Assert.Contains((5, 13), path);
        Assert.DoesNotContain((5, 12), path);
    }

    // The harmless mistake: a building dropped on another makes the grid invalid; accepting undoes the move and saves nothing.
    [Fact]
    public void ABuildingDroppedOnAnotherIsPutBackAndNothingIsSaved()
    {
        BootCity(Mill);
        ContextButton("lumber_mill_lv1", "MoveButton");
        RunUntil(() => City.isDesignMode && !City.isTransitioningBetweenModes);
        var mill = Building("lumber_mill_lv1");
        Swipe(mill, 10, 9);   // onto the gold mine
        Assert.False(GridSystemManager.instance.IsGridValid());
        AcceptDesignMode();
        Assert.Equal(new GridCoordinates(20, 10), ((GridItemModel)ItemUtil.GetItemModel(mill)).coords);
        Assert.Empty(Calls("SaveCity"));
    }

    // The player's finger drags the building to a cell.
    static void Swipe(GameObject item, int x, int z) => Drag(Camera.main.WorldToScreenPoint(item.transform.position), OnScreen(x, z, 2));

    // The city's camera: the player's drag pans it (as far as the grid's clamp) to the workshop out of view, which a tap
    // then selects; two fingers pinching zoom it within its bounds.
    [Fact]
    public void TheCameraPansToABuildingOutOfViewAndPinchZooms()
    {
        BootCity(Workshop);
        Assert.False(InView(Camera.main.WorldToScreenPoint(Building("workshop_lv1").transform.position)));
        Tap("workshop_lv1");   // once dragged into view
        Assert.Same(Building("workshop_lv1"), HUDManager.instance.contextMenu.selectedItem);

        Drag(Enumerable.Range(0, 21).Select(i => new Vector3(640, 100 + 25 * i, 0)).ToArray());   // far towards the city's start
        Engine.Run(60);
        Assert.Equal(20f, CameraUtil.GetCameraFocusCoordinates(Camera.main).x, 1);   // the clamp's padding of 2 cells

        foreach (int spread in new[] { 1, -1 })   // apart (closer), then together (farther)
        {
            Engine.Do(() => EasyTouch.Press(new Vector2(340, 360), new Vector2(940, 360)));
            for (int i = 1; i <= 10; i++) { Engine.Do(() => EasyTouch.Drag(new Vector2(340 - spread * 15 * i, 360), new Vector2(940 + spread * 15 * i, 360))); Engine.Step(); }
            Engine.Do(() => EasyTouch.Release());
            Engine.Run(60);
            Assert.Equal(spread > 0 ? 100f : 180f, CameraUtil.GetCurrentDistanceFromFocus(Camera.main), 1);   // the zoom's bounds
        }
    }

    [Fact]
    public void OpenAGateOnABuilding()
    {
        BootCity(Mill);
        ContextButton("lumber_mill_lv1", "AddGateButton");
        Assert.True(((BuildingItemModel)ItemUtil.GetItemModel(Building("lumber_mill_lv1"))).hasGate);
        Assert.Equal(true, Item(Assert.Single(Calls("ChangeGate")))["hasGate"]);
    }

    // Harvest by the player's taps on the full buildings: the mill holds 300 wood but the storage has room for 100; the
    // gold mine's 300 gold fit.
    [Fact]
    public void HarvestWoodCappedByStorageAndTheGoldMine()
    {
        BootCity(FullMill);
        SetResource("Wood", 900);
        Engine.Do(() => ResourceHelper.instance.SetAmount("Wood", 900, true));
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<HarvestIndicator>().Length == 2);
        foreach (var building in new[] { "lumber_mill_lv1", "gold_mine_lv1" }) { Tap(building); Engine.Run(90); }
        Assert.Equal((1000, 800), (Resource("Wood"), Resource("Gold")));
        var sent = Calls("Harvest").Select(Item).ToDictionary(i => (string)i["objectId"], i => Convert.ToInt64(i["harvestRemainder"]));
        Assert.Equal((200L, 0L), (sent["mill"], sent["gold-mine"]));
    }

    // HarvestManager's harvest of every producer (the player's long press on a full one) sends the harvests as one batch.
    [Fact]
    public void HarvestAllSendsOneBatch()
    {
        BootCity(FullMill, FullMill.Replace("'mill'", "'mill2'").Replace("'x': 20", "'x': 24"));
        Engine.Do(() => HarvestManager.instance.HarvestAll());
        Engine.Run(120);
        Assert.Equal(1000, Resource("Wood"));
        var batch = (List<object>)Assert.Single(Calls("BatchHarvest")).Parameters["batch"];
        Assert.Equal(new[] { "Harvest", "Harvest", "Harvest" }, batch.Cast<IDictionary<string, object>>().Select(t => (string)t["name"]));
        Assert.Empty(Calls("Harvest"));
    }

    // HarvestHelper's harvest of every full producer returns the sum of what each gave: the mill's and the gold mine's.
    [Fact]
    public void HarvestHelperCountsEveryHarvest()
    {
        BootCity(FullMill);
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<HarvestIndicator>().Length == 2);
        int harvested = 0;
        Engine.Do(() => harvested = HarvestHelper.instance.HarvestAll());
        Assert.Equal((700, 800, 600), (Resource("Wood"), Resource("Gold"), harvested));
    }

    // The player's long press (EasyTouch's long tap: UserCityControls) on the full mill harvests it and every other full
    // building (HarvestManager.HarvestAll: the gold mine), each once; held on a building when nothing is full, it harvests
    // and selects nothing; on the road, it selects the road.
    [Fact]
    public void ALongPressHarvestsAllAndSelectsTheRoad()
    {
        BootCity(FullMill);
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<HarvestIndicator>().Length == 2);
        LongPress(Building("lumber_mill_lv1").transform.position);
        Assert.Equal((700, 800), (Resource("Wood"), Resource("Gold")));
        Assert.Equal(new object[] { "gold-mine", "mill" }, Harvested().OrderBy(id => id));
        LongPress(Building("gold_mine_lv1").transform.position);
        Assert.Equal((700, 800, 2), (Resource("Wood"), Resource("Gold"), Harvested().Count()));
        Assert.False(SelectableObjectBehaviour.currentObject);   // (none, or a destroyed one of an earlier boot)
        LongPress(GridUtil.GetTransformPosition(new GridCoordinates(4, 12), 1));
        Assert.True(RoadManager.instance.isSelected);
    }

    // The road tapped, selected (its border pulses), then tapped again: deselected, its border stops pulsing.
    [Fact]
    public void ARoadTappedTwiceIsDeselectedAndItsBorderStopsPulsing()
    {
        BootCity();
        PanTo(GridUtil.GetTransformPosition(new GridCoordinates(4, 12), 1));
        Engine.Do(() => EasyTouch.Tap(OnScreen(4, 12)));
        Engine.Step();
        Assert.True(RoadManager.instance.isSelected && LeanTween.isTweening(RoadManager.instance.gameObject));
        Engine.Do(() => EasyTouch.Tap(OnScreen(4, 12)));
        Engine.Run(30);
        Assert.False(RoadManager.instance.isSelected);
        Assert.False(LeanTween.isTweening(RoadManager.instance.gameObject));
    }

    // The player's finger held still on a spot of the city for three seconds, then lifted.
    static void LongPress(Vector3 spot)
    {
        PanTo(spot);
        Engine.Do(() => EasyTouch.Press(Camera.main.WorldToScreenPoint(spot)));
        Engine.Run(90);
        Engine.Do(() => EasyTouch.Release());
        Engine.Run(90);
    }

    // The items whose harvests the server received, alone or in a batch.
    static IEnumerable<object> Harvested() => Calls("Harvest").Select(Item).Concat(Calls("BatchHarvest").SelectMany(c => ((List<object>)c.Parameters["batch"])
        .Select(t => (IDictionary<string, object>)((IDictionary<string, object>)((IDictionary<string, object>)t)["parameters"])["item"]))).Select(i => i["objectId"]);

    // Two heroes take the barracks' two slots (each spawned there), then one is removed.
    [Fact]
    public void AssignTwoDefendersAndRemoveOne()
    {
        BootCity(Barracks, "{'objectId': 'unit-paladin', 'name': 'Order_Paladin', 'level': 1, 'rank': 1}");
        ContextButton("barracks_lv1", "ChangeDefendersButton");
        var dialog = Assert.IsType<ChangeDefendersDialog>(DialogManager.instance.currentDialog);
        foreach (var unit in dialog.availableUnitsGrid.GetComponentsInChildren<ExperientialItemGridItem>().Where(i => i.model.objectId != "unit-arcane-archer").OrderBy(i => i.model.objectId))
            Engine.Do(() => unit.OnClick());
        Engine.Run(5);
        var adds = Calls("AddDefenderToBuilding").Select(c => ((string)c.Parameters["unitObjectId"], Convert.ToInt64(c.Parameters["spawnPosition"])));
        Assert.Equal(new[] { ("unit-knight", 0L), ("unit-paladin", 1L) }, adds);
        var barracks = (BuildingItemModel)ItemUtil.GetItemModel(Building("barracks_lv1"));
        Assert.Equal(new[] { "unit-knight", "unit-paladin" }, barracks.defenderObjectIds);
        Assert.Equal(new[] { "Order_Knight", "Order_Paladin" }, Building("barracks_lv1").GetComponentsInChildren<SpawnPoint>().Select(p => p.spawnedUnit.name));

        Engine.Do(() => dialog.activeUnitsGrid.GetComponentsInChildren<DefenderUnitGridItem>().First(i => i.model != null).OnRemoveButtonClick());
        Engine.Run(5);
        Assert.Equal("unit-knight", Assert.Single(Calls("RemoveDefenderFromBuilding")).Parameters["unitObjectId"]);
        Assert.Equal(new[] { "unit-paladin" }, barracks.defenderObjectIds);
    }

    [Fact]
    public void CraftGoldBarsAndClaimThem()
    {
        BootCity(Workshop);
        ContextButton("workshop_lv1", "CraftingButton");
        var menu = Assert.IsType<BuildingCraftingMenuDialog>(DialogManager.instance.currentDialog);
        Engine.Do(() => menu.itemLayout.GetComponentsInChildren<BuildingCraftingMenuItem>().Single().OnClick());
        var info = Assert.IsType<BuildingCraftingInfoDialog>(DialogManager.instance.currentDialog);
        Engine.Do(() => info.OnClick());
        Engine.Run(5);
        Assert.Equal("gold_bars", Assert.Single(Calls("StartCrafting")).Parameters["recipeName"]);
        Assert.Equal(300, Resource("Wood"));

        Later(300);
        Engine.Do(() => info.OnClick());
        Engine.Run(10);
        Assert.Single(Calls("ClaimCraftedGoods"));
        Assert.Equal(750, Resource("Gold"));
        Assert.Null(info.buildingModel.craftingRecipe);
    }

    const string Keep2 = "keep_lv2";

    void BootWithKeepLevel2(params string[] items)
    {
        BootCityWith(state => ((Dictionary<string, object>)((List<object>)state["items"]).Cast<Dictionary<string, object>>().First(i => (string)i["name"] == "keep_lv1"))["name"] = Keep2, items);
    }

    [Fact]
    public void InvestInBuildingResearch()
    {
        BootWithKeepLevel2(Workshop);
        ContextButton("workshop_lv1", "ResearchButton");
        var menu = Assert.IsType<BuildingResearchMenuDialog>(DialogManager.instance.currentDialog);
        Engine.Do(() => menu.itemLayout.GetComponentsInChildren<BuildingResearchMenuItem>().Single().OnClick());
        var info = Assert.IsType<BuildingResearchInfoDialog>(DialogManager.instance.currentDialog);
        Engine.Do(() => info.OnInvestButtonClick(info.investButtons[0]));
        Engine.Run(5);
        var sent = Assert.Single(Calls("InvestBuildingResearch")).Parameters;
        Assert.Equal(("HarvestAmountPerHourlumber_mill", 50L), ((string)sent["bonusType"], Convert.ToInt64(sent["amount"])));
        Assert.Equal(450, Resource("Gold"));
        Assert.Equal(50, BuildingResearchHelper.instance.GetInvestment("workshop_lv1", "HarvestAmountPerHourlumber_mill"));
    }

    // The research prerequisite (keep level 2) holds: at keep level 1 the workshop offers crafting but no research.
    [Fact]
    public void ResearchNeedsKeepLevelTwo()
    {
        BootCity(Workshop);
        Tap("workshop_lv1");
        var names = HUDManager.instance.contextMenu.buttonGrid.GetComponentsInChildren<HUDContextMenuButton>().Select(b => b.name).ToList();
        Assert.Contains("CraftingButton", names);
        Assert.DoesNotContain("ResearchButton", names);
    }

    [Fact]
    public void UpgradeTheUnitInventory()
    {
        BootCity();
        Engine.Do(() => InventoryHelper.instance.UpgradeInventory(typeof(UnitItemModel)));
        Engine.Run(5);
        Accept<ConfirmDialog>();
        Assert.Equal("UnitItemModel", Assert.Single(Calls("UpgradeInventory")).Parameters["type"]);
        Assert.Equal(400, Resource("Gold"));
        Assert.Equal(6, InventoryHelper.instance.GetItemMaxOfType(typeof(UnitItemModel)));
    }

    // The selected building's context menu, and the city panel of the attack dialog that greets the player.
    [Fact]
    public void ContextMenuAndCityProgressPanel()
    {
        BootCityWith(state => ((List<object>)state["items"]).Cast<Dictionary<string, object>>().Single(i => (string)i["objectId"] == "gold-mine")["lastHarvestedTime"] = ParseServer.ServerTime, new[] { Mill });
        Engine.Do(() => HUDManager.instance.OnAttackButtonClick());
        CityProgressPanel panel = null;
        RunUntil(() => (panel = DialogManager.instance.currentDialog.GetComponentsInChildren<CityProgressPanel>(true).FirstOrDefault()) != null);
        Engine.Run(10);
        Assert.Equal("1 upgrade available", panel.upgradesAvailableTexfield.text);   // the keep
        Engine.Do(() => DialogManager.instance.currentDialog.OnCloseButtonClick());
        Engine.Run(5);
        Tap("lumber_mill_lv1");
        var menu = HUDManager.instance.contextMenu;
        Assert.Same(Building("lumber_mill_lv1"), menu.selectedItem);
        Assert.Equal(new[] { "InfoButton", "MoveButton", "AddGateButton" }, menu.buttonGrid.GetComponentsInChildren<HUDContextMenuButton>().Select(b => b.name));

        ContextButton("gold_mine_lv1", "InfoButton");   // the gold mine's info, from its menu
        Assert.Equal("Gold Mine - Level 1", Assert.IsType<BuildingInfoDialog>(DialogManager.instance.currentDialog).itemName.text);
    }
}


