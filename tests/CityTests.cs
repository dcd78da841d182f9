using System.Collections.Generic;
using System.Linq;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Placing buildings on the city grid as the city scene does: the theme from its config, GridSystemManager populated
// with the road, a building instantiated from its item config (GridFootprint 2) and placed through
// MoveToPlacementPosition/AddItemToGrid, moved by DraggableObjectBehaviour's swipe; GridDecoratorManager lays the
// ground under it and the border tiles around it (test tiles under tests/Data/Resources/tiles).
public class CityTests : TestBoot
{
    const int RoadZ = 5;

    static void Config<T>(string directory, string key) =>
        GameConfigManager.instance.UpdateConfigCache<T>(directory, key, Resources.Load<TextAsset>(directory + "/" + key));

    // The city of UserCitySceneController.LoadCity: a road along z = 5 from the start (0,5) to the end (30,5).
    static void LoadCity()
    {
        Config<EnvironmentThemeConfig>("themes", "city_theme");
        foreach (var item in new[] { "start", "road_end", "farm" }) Config<ItemConfig>("items", item);
        new GameObject("GridSystem").AddComponent<GridSystemManager>();
        new GameObject("Roads").AddComponent<RoadManager>();
        var road = new RoadItemModel { name = "road", gridPath = Enumerable.Range(1, 29).Select(x => new GridCoordinates(x, RoadZ)).ToList() };
        Engine.Do(() =>
        {
            MonoBehaviourSingleton<GridDecoratorManager>.instance.UseEnvironmentTheme(EnvironmentTheme.Create("city_theme"));
            GridSystemManager.instance.Populate(new List<ItemModel> { road }, true);
        });
        Engine.Run(10);
    }

    // A new building placed as UserCitySceneController.PlaceNewItem does, aimed at the cell origin.
    static GameObject Place(string name, int x, int z)
    {
        GameObject item = null;
        Engine.Do(() =>
        {
            item = ItemUtil.InstantiateItem(name);
            var grid = GridSystemManager.instance;
            Assert.True(grid.MoveToPlacementPosition(item, GridUtil.GetTransformPosition(new GridCoordinates(x, z), 2)));
            grid.AddItemToGrid(item, reposition: false);
        });
        Engine.Step();
        return item;
    }

    static GridCoordinates Coords(GameObject item) => ((GridItemModel)ItemUtil.GetItemModel(item)).coords;

    // The active decoration tile on a cell, by name ("" when the cell has none).
    static string Decoration(int x, int z)
    {
        var container = GridDecoratorManager.instance.transform.Find("decorationContainer");
        var centre = GridUtil.GetTransformPosition(new GridCoordinates(x, z), 1);
        foreach (Transform tile in container)
            if (tile.gameObject.activeSelf && Vector3.Distance(tile.position, centre) < 0.01f) return tile.name;
        return "";
    }

    static string[] Ground(int x, int z, int size) =>
        GridDecoratorManager.instance.GetTilesAt(new GridCoordinates(x, z), size).Select(t => t.name).ToArray();

    [Fact]
    public void PlacedBuildingTakesItsFootprintWithGroundUnderAndBorderAround()
    {
        LoadCity();
        var farm = Place("farm", 10, 6);

        Assert.Equal(new GridCoordinates(10, 6), Coords(farm));
        var grid = GridSystemManager.instance;
        foreach (var (x, z) in new[] { (10, 6), (11, 6), (10, 7), (11, 7) }) Assert.True(grid.IsItemAtCoords(farm, new GridCoordinates(x, z)));
        Assert.False(grid.AreCoordinatesOccupied(new GridCoordinates(12, 6)));
        grid.RefreshValidationState();
        Assert.True(grid.IsGridValid());

        Assert.Equal(new[] { "ground_corner", "ground_corner", "ground_corner", "ground_corner" }, Ground(10, 6, 2));
        Assert.Equal("corner", Decoration(9, 6));   // between the farm and the road
        Assert.Equal("edge", Decoration(9, 7));
        Assert.Equal("edge", Decoration(10, 8));
        Assert.Equal("outer_corner", Decoration(12, 8));
        Assert.Equal("", Decoration(11, 7));
        Assert.Equal("", Decoration(11, RoadZ));
        Assert.Equal("wilderness", Decoration(20, 15));
    }

    // Design mode's overlay (UserCitySceneController.StartDesignMode), then a swipe of the building to a cell origin.
    static void ShowOverlay()
    {
        var grid = GridSystemManager.instance;
        grid.GridLinesPrefab = Resources.Load<GameObject>("gui/GridLines");
        grid.GridValidationPrefab = Resources.Load<GameObject>("gui/GridValidation");
        Engine.Do(() => { grid.SaveState(); grid.ShowOverlay(); });
    }

    // A swipe in progress (its end selects the building, which opens the HUD's context menu: not part of the grid).
    static void Drag(GameObject item, int x, int z)
    {
        var drag = item.GetComponent<DraggableObjectBehaviour>();
        var from = item.transform.position;
        var to = GridUtil.GetTransformPosition(new GridCoordinates(x, z), 2);
        Engine.Do(() => { drag.OnSwipeStart(from, from); drag.OnSwipe(to); });
        Engine.Step();
    }

    [Fact]
    public void DraggedBuildingTakesItsGroundAndBorderAlong()
    {
        LoadCity();
        var farm = Place("farm", 10, 6);
        ShowOverlay();

        Drag(farm, 14, 6);
        Assert.Equal(new GridCoordinates(14, 6), Coords(farm));
        Assert.False(GridSystemManager.instance.AreCoordinatesOccupied(new GridCoordinates(10, 7)));
        Assert.Empty(Ground(10, 6, 2));
        Assert.Equal(4, Ground(14, 6, 2).Length);
        Assert.Equal("wilderness", Decoration(10, 7));
        Assert.Equal("edge", Decoration(13, 7));
        Assert.True(GridSystemManager.instance.IsGridValid());
    }

    [Fact]
    public void NewBuildingAimedAtAnOccupiedSpotIsPlacedBesideIt()
    {
        LoadCity();
        var first = Place("farm", 10, 6);
        var second = Place("farm", 10, 6);

        var at = Coords(second);
        Assert.NotEqual(new GridCoordinates(10, 6), at);
        for (int x = at.x; x < at.x + 2; x++)
            for (int z = at.z; z < at.z + 2; z++)
                Assert.False(GridSystemManager.instance.IsItemAtCoords(first, new GridCoordinates(x, z)));
        GridSystemManager.instance.RefreshValidationState();
        Assert.True(GridSystemManager.instance.IsGridValid());
    }

    static List<Color> SquareColours() =>
        Object.FindObjectsOfType<GridValidationSquare>().Select(s => s.GetComponent<UnityEngine.UI.Image>().color).ToList();

    [Fact]
    public void DraggingOntoAnotherBuildingMarksTheGridInvalid()
    {
        LoadCity();
        var first = Place("farm", 10, 6);
        var second = Place("farm", 14, 6);
        ShowOverlay();

        Drag(second, 11, 6);
        Assert.False(GridSystemManager.instance.IsGridValid());
        Assert.Equal(2, SquareColours().Count);
        Assert.All(SquareColours(), c => Assert.True(c.r == 1f && c.g == 0f));   // both farms red

        Drag(second, 14, 6);
        Assert.True(GridSystemManager.instance.IsGridValid());
        Assert.All(SquareColours(), c => Assert.True(c.r == 0f && c.g == 1f));
    }

    [Fact]
    public void DragOffTheBuildableAreaIsRefused()
    {
        LoadCity();
        var farm = Place("farm", 1, 6);
        ShowOverlay();

        Drag(farm, 0, 6);
        Assert.Equal(new GridCoordinates(1, 6), Coords(farm));
        Assert.True(GridSystemManager.instance.IsItemAtCoords(farm, new GridCoordinates(1, 6)));
    }
}
