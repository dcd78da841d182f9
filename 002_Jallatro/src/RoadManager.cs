/*
 * Draws, edits and tints a single road on the city grid, a list of cells running from a start item
 * to an end item. Populate stores the models and places the fixed start and end tiles, and the
 * Refresh methods rebuild road tiles, fences and gates from the current grid path. Tapping toggles
 * selection, which opens the context menu, overlays border tiles and tints the road. Editing is a
 * drag sequence: StartDraw, then Draw for each touched cell, then EndDraw. EndDraw splices the
 * drawn stretch into the path when it joins two road cells and passes validation. SaveState and
 * RestoreState let a design session be rolled back.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Data.Models;
using Jallatro.Utils;

/// <summary>
/// The component must sit beside a GridSystemManager, while most grid queries below go through
/// GridSystemManager.instance rather than a component lookup.
/// </summary>
[RequireComponent(typeof(GridSystemManager))]
public class RoadManager : MonoBehaviour, IHUDContextMenuButtonHelper
{
    /// <summary>
    /// Records a grid item already met by CreateFences and the side of the road cell it was first
    /// met from, so later contacts from another side can be told apart.
    /// </summary>
    protected class VisitedItem {
        public GameObject item;
        public PlotEdge edge;
    }

    /// <summary>
    /// Side of a road cell that faces a neighbouring cell: LowerX is the neighbour at x - 1,
    /// HigherZ the one at z + 1, and so on.
    /// </summary>
    protected enum PlotEdge {
        LowerX,
        HigherX,
        LowerZ,
        HigherZ
    }

    /// <summary>
    /// Identifier passed to HUDContextMenuButton.Instantiate and matched in every
    /// IHUDContextMenuButtonHelper callback below.
    /// </summary>
    public const string MOVE_BUTTON_NAME = "MoveButton";

    public GameObject selectionBorderPrefab;
    public GameObject drawTilePrefab;

    /// <summary>
    /// Set in Awake, so it refers to the most recently woken RoadManager.
    /// </summary>
    private static RoadManager m_instance;

    private UserCitySceneController m_sceneController;

    /// <summary>
    /// Copy of the grid path taken by SaveState, compared by IsRoadModified and reapplied by
    /// RestoreState, then set to null once restored.
    /// </summary>
    private List<GridCoordinates> m_savedState;

    private RoadItemModel m_roadItemModel;
    private GridItemModel m_startItemModel;
    private GridItemModel m_endItemModel;

    private bool m_isSelected;
    /// <summary>
    /// Pooled overlay tiles shown while selected; null whenever the selection border is hidden.
    /// </summary>
    private List<RoadDrawTile> m_selectionBorders;
    private bool m_isDrawing;
    /// <summary>
    /// Kept index-aligned with m_drawPath while drawing: Draw removes the last entry of both
    /// together when undrawing.
    /// </summary>
    private List<RoadDrawTile> m_drawTiles;
    /// <summary>
    /// Cells touched during the current drag, in drag order; index 0 is where StartDraw began.
    /// </summary>
    private List<GridCoordinates> m_drawPath = new List<GridCoordinates>();

    /// <summary>
    /// Parent objects created in Awake; ReleaseChildrenToPool empties them before anything is
    /// rebuilt.
    /// </summary>
    private GameObject m_roadContainer;
    private GameObject m_fenceContainer;
    private GameObject m_gateContainer;
    private EnvironmentTheme m_theme;

    /// <summary>
    /// Fixed tiles at the start and end item cells; they stay out of the pulse tint and survive
    /// DestroyRoads.
    /// </summary>
    private GameObject m_startRoadTile;
    private GameObject m_endRoadTile;

    public static RoadManager instance
    {
        get
        {
            return m_instance;
        }
    }

    public RoadItemModel roadItemModel
    {
        get
        {
            return m_roadItemModel;
        }
    }

    public bool isSelected
    {
        get
        {
            return m_isSelected;
        }
    }

    public bool isDrawing
    {
        get
        {
            return m_isDrawing;
        }
    }

    /// <summary>
    /// Tile shape chosen per road cell and passed to the theme to pick a prefab.
    /// </summary>
    public enum RoadTileType
    {
        End,
        Corner,
        Straight
    }

    private void Awake()
    {
        // Set before anything else, so other objects reading instance during their own startup
        // find this manager.
        m_instance = this;
        m_sceneController = GameHelper.GetGameManagerComponent<UserCitySceneController>();

        // Created without a parent, so all three containers sit at the scene root.
        m_roadContainer = new GameObject();
        m_roadContainer.name = "roadContainer";

        m_fenceContainer = new GameObject();
        m_fenceContainer.name = "fenceContainer";

        m_gateContainer = new GameObject();
        m_gateContainer.name = "gateContainer";
    }

    /// <summary>
    /// Resets the road for a new model: pooled children of all three containers are released first,
    /// so calling it again does not stack tiles. Only the start and end tiles are built here; road
    /// tiles, fences and gates come from the Refresh methods. Start and end models are dereferenced
    /// without a null check, so both must be supplied.
    /// </summary>
    public void Populate(RoadItemModel roadItemModel, GridItemModel startItemModel, GridItemModel endItemModel, EnvironmentTheme theme)
    {
		ReleaseChildrenToPool(m_roadContainer);
		ReleaseChildrenToPool(m_fenceContainer);
		ReleaseChildrenToPool(m_gateContainer);

        m_roadItemModel = roadItemModel;
        m_startItemModel = startItemModel;
        m_endItemModel = endItemModel;
        m_theme = theme;

        // Each road cell is registered with the decorator as a 1 by 1 item, the same footprint
        // RestoreState and SetNewGridPath add and remove.
        if (m_roadItemModel != null)
        {
            foreach (GridCoordinates coords in m_roadItemModel.gridPath)
            {
                MonoBehaviourSingleton<GridDecoratorManager>.instance.AddItem(coords.x, coords.z, 1, 1);
            }
        }

        // Start and end tiles are always Straight, turned -90 and 90 degrees so they face opposite
        // ways.
        m_startRoadTile = InstantiateRoadTile(m_startItemModel.coords, RoadTileType.Straight, -90, true);
        m_startRoadTile.name = "startRoad";

        m_endRoadTile = InstantiateRoadTile(m_endItemModel.coords, RoadTileType.Straight, 90, true);
        m_endRoadTile.name = "endRoad";
    }

    /// <summary>
    /// Returns the model's live list, not a copy, so changes made by a caller reach the road model.
    /// </summary>
    public List<GridCoordinates> GetGridPath()
    {
        return m_roadItemModel.gridPath;
    }

    /// <summary>
    /// Picks the tile shape and Y rotation for a cell from its neighbours on either side. Three
    /// cells sharing x give Straight at 180, sharing z give Straight at 270. Otherwise the corner
    /// is chosen from which sides the neighbours lie on, symmetric in previous and next. Example:
    /// previous (0,0), cell (1,0), next (1,1): previous.x &lt; cell.x and cell.z &lt; next.z, so
    /// Corner at 270. If no branch matches, the defaults Straight and 0 are returned.
    /// </summary>
    private RoadTileType GetRoadTileType(GridCoordinates previousCoordinate, GridCoordinates coords, GridCoordinates nextCoordinate, out int rotation)
    {
        RoadTileType tileType = RoadTileType.Straight;
        rotation = 0;

        if (previousCoordinate.x == coords.x && coords.x == nextCoordinate.x)
        {
            tileType = RoadTileType.Straight;
            rotation = 180;
        }
        else if (previousCoordinate.z == coords.z && coords.z == nextCoordinate.z)
        {
            tileType = RoadTileType.Straight;
            rotation = 270;
        }
        else if ((previousCoordinate.x < coords.x && coords.z < nextCoordinate.z) ||
                (nextCoordinate.x < coords.x && coords.z < previousCoordinate.z))
        {
            tileType = RoadTileType.Corner;
            rotation = 270;
        }
        else if ((previousCoordinate.x < coords.x && coords.z > nextCoordinate.z) ||
                (nextCoordinate.x < coords.x && coords.z > previousCoordinate.z))
        {
            tileType = RoadTileType.Corner;
            rotation = 180;
        }
        else if ((previousCoordinate.x > coords.x && coords.z < nextCoordinate.z) ||
                (nextCoordinate.x > coords.x && coords.z < previousCoordinate.z))
        {
            tileType = RoadTileType.Corner;
            rotation = 0;
        }
        else if ((previousCoordinate.x > coords.x && coords.z > nextCoordinate.z) ||
                (nextCoordinate.x > coords.x && coords.z > previousCoordinate.z))
        {
            tileType = RoadTileType.Corner;
            rotation = 90;
        }

        return tileType;
    }

    /// <summary>
    /// Fetches a pooled tile for the theme's prefab and places it at the cell with the given Y
    /// rotation. Returns null if the pool yields nothing, and callers check for that.
    /// </summary>
    private GameObject InstantiateRoadTile(GridCoordinates coords, RoadTileType tileType, int rotation, bool useContainer = true)
    {
        // Deterministic per cell, so a cell keeps the same prefab choice across rebuilds: (3,7)
        // gives 3007.
        int randomSeed = coords.x * 1000 + coords.z;
        string path = m_theme.PickRandomRoadPrefabPath(tileType, randomSeed);

        GameObject go = null;
        // Holds the path actually used, so TileProperties records the override variant when one
        // was found.
        string texturePath = path;
        // Each override tag is tried in order as a suffix, path plus underscore plus tag, and the
        // first one that exists in the asset database and comes back from the pool wins; otherwise
        // the plain path is used.
        if(m_theme.textureOverrides != null)
        {
            foreach(string dateTag in m_theme.textureOverrides)
            {
                string tempPath = path + "_" + dateTag;
                if(MonoBehaviourSingleton<UltraAssetManager>.instance.CheckAssetDatabase(tempPath))
                {
                    go = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(tempPath);
                    if(go != null)
                    {
                        texturePath = tempPath;
                        break;
                    }
                }
            }
        }

        if(go == null)
        {
            go = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(texturePath);
        }
        
        if(go)
        {
            // Recording the prefab path on the object keeps the path it was obtained under
            // available to later code.
            TileProperties tileProperties = GameObjectUtil.GetOrCreateComponent<TileProperties>(go);
            tileProperties.prefabPath = texturePath;

            GridUtil.RepositionItem(go, coords, 1);
            go.transform.Translate(0, 0, 0);
            // Rotation is zeroed before turning, because a pooled object may still carry the
            // rotation from its last use.
            go.transform.eulerAngles = Vector3.zero;
            go.transform.Rotate(Vector3.up, (float)rotation);

            // Stops any tween still running on the reused object so it cannot move the tile after
            // placement.
            iTween.Stop(go);

            // Restores the original materials, clearing a tint such as the grey StartPulse
            // applies, which a pooled object could otherwise bring back.
            CachedRendererMaterial cachedRendererMaterial = GameObjectUtil.GetOrCreateComponent<CachedRendererMaterial>(go);
            cachedRendererMaterial.ResetMaterials();

			// Tiles made with useContainer false are left unparented, so ReleaseChildrenToPool on
			// the road container will not reclaim them.
			if(m_roadContainer != null && useContainer) {
				go.transform.SetParent(m_roadContainer.transform);
			}

            if(m_theme != null)
            {
                m_theme.OnInstantiateGameObject(go);
            }
        }

        return go;
    }

    /// <summary>
    /// Joins GetRoadTileType and InstantiateRoadTile for one path cell given its two neighbours.
    /// </summary>
    private GameObject InstantiateRoadTitle(GridCoordinates previousCoordinate, GridCoordinates coords, GridCoordinates nextCoordinate)
    {
        int rotation = 0;
        RoadTileType tileType = GetRoadTileType(previousCoordinate, coords, nextCoordinate, out rotation);

        GameObject go = InstantiateRoadTile(coords, tileType, rotation);

        return go;
    }

    /// <summary>
    /// Fence placement and shape come from FenceHelper; this manager only decides which cell pairs
    /// get one and supplies the fence container as parent.
    /// </summary>
    private GameObject CreateFence(GridCoordinates coords, GridCoordinates neighbor) {
        return FenceHelper.CreateFence(coords, neighbor, m_fenceContainer);
    }

    /// <summary>
    /// Releases every road tile except the start and end tiles, which are detached first so the
    /// release loop cannot see them, then put back with their world positions kept.
    /// </summary>
    private void DestroyRoads()
    {
        m_startRoadTile.transform.parent = null;
        m_endRoadTile.transform.parent = null;

        ReleaseChildrenToPool(m_roadContainer);

        m_startRoadTile.transform.SetParent(m_roadContainer.transform, true);
        m_endRoadTile.transform.SetParent(m_roadContainer.transform, true);
    }

    private void DestroyFences()
    {
        ReleaseChildrenToPool(m_fenceContainer);
    }

    private void DestroyGates()
    {
        ReleaseChildrenToPool(m_gateContainer);
    }

    /// <summary>
    /// Returns the selection border tiles to the pool when the manager goes away.
    /// </summary>
    private void OnDestroy()
    {
        HideSelectionBorder();
    }

    /// <summary>
    /// Empties a container by handing each child back to the object pool.
    /// </summary>
    private void ReleaseChildrenToPool(GameObject container) {
		// Runs backwards because each reparented child leaves the container, which shifts the
		// indices of the ones after it.
		for (int i = (container.transform.childCount - 1); i >= 0; i--) {
			Transform t = container.transform.GetChild(i);

			// Moves the child to the container's own parent, the scene root for these containers,
			// before it goes back to the pool.
			t.SetParent(t.parent.parent);
			// Parks the object far above the scene so nothing pooled is left visible where it
			// stood.
			t.position = new Vector3(0, 50000, 0);
			MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(t.gameObject, 0.0f);
		}
    }

    /// <summary>
    /// The three Refresh methods each clear their container and rebuild it from the current model,
    /// so they can be called in any order after the path changes.
    /// </summary>
    public void RefreshFences()
    {
        DestroyFences();
        CreateFences();
    }

    public void RefreshGates()
    {
        DestroyGates();
        CreateGates();
    }

    public void RefreshRoads()
    {
        DestroyRoads();
        CreateRoads();
    }

    /// <summary>
    /// Gates need all three models; with any one missing a warning is logged and the gate container
    /// is left empty.
    /// </summary>
    private void CreateGates()
    {
        if (m_roadItemModel == null)
        {
            Debug.LogWarning("Invalid gate - no road");
            return;
        }

        if (m_endItemModel == null)
        {
            Debug.LogWarning("Invalid gate - no end");
            return;
        }

        if (m_startItemModel == null)
        {
            Debug.LogWarning("Invalid gate - no start");
            return;
        }

        // GateGenerator receives the path, both end coordinates and the gate container as parent,
        // so any gates it makes end up there.
        GateGenerator gateGenerator = new GateGenerator();
        gateGenerator.GenerateGates(m_roadItemModel.gridPath, m_startItemModel.coords, m_endItemModel.coords, m_gateContainer);
    }

    /// <summary>
    /// Builds one tile per path cell. Shapes depend on neighbours: the first cell's previous
    /// neighbour is the start item and the last cell's next neighbour is the end item. Example:
    /// start (0,0), path [(1,0),(2,0)], end (3,0): both cells have z 0 on all three positions, so
    /// both are Straight at 270.
    /// </summary>
    private void CreateRoads()
    {
        if (m_roadItemModel == null)
        {
            Debug.LogWarning("Invalid road - no road");
            return;
        }

        if (m_endItemModel == null)
        {
            Debug.LogWarning("Invalid road - no end");
            return;
        }

        if (m_startItemModel == null)
        {
            Debug.LogWarning("Invalid road - no start");
            return;
        }

        // The path holds only the cells between start and end, not the start and end cells
        // themselves.
        List<GridCoordinates> gridPath = m_roadItemModel.gridPath;

        GridCoordinates previousCoordinate = m_startItemModel.coords;

        if (m_roadItemModel != null)
        {
            for (int i = 0; i < gridPath.Count; i++)
            {
                GridCoordinates coords = gridPath[i];

                GridCoordinates nextCoordinate;
                if (i == gridPath.Count - 1)
                {
                    nextCoordinate = m_endItemModel.coords;
                }
                else
                {
                    nextCoordinate = gridPath[i + 1];
                }

                // Each tile is named by its path index, road_0 upwards.
                GameObject goRoad = InstantiateRoadTitle(previousCoordinate, coords, nextCoordinate);
                if(goRoad != null)
                {
                    goRoad.name = "road_" + i;
                }

                // Carried forward so the next cell sees this one as its previous neighbour.
                previousCoordinate = coords;
            }
        }
    }

    /// <summary>
    /// Places fences between road cells and the cells around them. A road cell's neighbours on the
    /// path either side, earlier processed cells, cells outside buildable bounds and neighbours
    /// that are neither road nor occupied never get a fence. An occupied non-road neighbour gets
    /// none from the first side it is met from or any repeat of that side, only from a different
    /// side later. A neighbour with no items, such as a road cell with nothing on it, always gets
    /// one.
    /// </summary>
    private void CreateFences()
    {
        if (m_roadItemModel == null)
        {
            Debug.LogWarning("Invalid fences - no road");
            return;
        }

        if (m_endItemModel == null)
        {
            Debug.LogWarning("Invalid fences - no end");
            return;
        }

        if (m_startItemModel == null)
        {
            Debug.LogWarning("Invalid fences - no start");
            return;
        }

        if(GridSystemManager.instance == null)
        {
            Debug.LogWarning("Invalid createfences - no gridsystemmanager");
            return;
        }

        // Offsets and edges are parallel arrays: index 0 is x - 1 with LowerX, 1 is z - 1 with
        // LowerZ, 2 is x + 1 with HigherX, 3 is z + 1 with HigherZ.
        int[] xPlusMinusOne = new int[] { -1, 0, 1, 0 };
        int[] zPlusMinusOne = new int[] { 0, -1, 0, 1 };
        PlotEdge[] plotEdges = new PlotEdge[] {
            PlotEdge.LowerX, 
            PlotEdge.LowerZ, 
            PlotEdge.HigherX, 
            PlotEdge.HigherZ
        };

        List<GridCoordinates> gridPath = m_roadItemModel.gridPath;

        // Path cells already handled; a pair of road cells that touch without being consecutive is
        // fenced only once, from whichever is processed first.
        List<GridCoordinates> visitedCoords = new List<GridCoordinates>();
        // The walk runs from the path's end back to its start, so the cell just handled, beginning
        // with the end item, is the road neighbour on the far side.
        GridCoordinates previousCoordinates = m_endItemModel.coords;
        // Holds items seen from the road with the edge they were first seen from; road cells are
        // never added.
        List<VisitedItem> visitedItems = new List<VisitedItem>();

        if (m_roadItemModel != null)
        {
            for (int i = gridPath.Count - 1; i >= 0; i--)
            {
                GridCoordinates coords = gridPath[i];

                GridCoordinates neighborPathCoordinates;
                // At index 0 the earlier neighbour is the start item, so no fence blocks the
                // road's joint with it.
                if (i == 0)
                {
                    neighborPathCoordinates = m_startItemModel.coords;
                }
                else
                {
                    neighborPathCoordinates = gridPath[i - 1];
                }


                for(int j = 0; j < xPlusMinusOne.Length; j++)
                {
                    int nearbyX = coords.x + xPlusMinusOne[j];
                    int nearbyZ = coords.z + zPlusMinusOne[j];

                    // The two cells the road runs through on either side are never fenced off.
                    if(neighborPathCoordinates.x == nearbyX && neighborPathCoordinates.z == nearbyZ)
                    {
                        continue;
                    }

                    if(previousCoordinates.x == nearbyX && previousCoordinates.z == nearbyZ)
                    {
                        continue;
                    }

                    bool skip = false;
                    foreach (GridCoordinates visited in visitedCoords)
                    {
                        if (visited.x == nearbyX && visited.z == nearbyZ)
                        {
                            skip = true;
                            break;
                        }
                    }

                    if (skip)
                    {
                        continue;
                    }

                    GridCoordinates nearbyCoords = new GridCoordinates(nearbyX, nearbyZ);
                    if(!GridHelper.instance.AreCoordinatesWithinBuildableBounds(nearbyCoords))
                    {
                        continue;
                    }

                    bool isRoadAtCoordinates = IsRoadAtCoordinates(nearbyCoords);
                    // A neighbour that is neither road nor occupied is empty ground and gets no
                    // fence.
                    if(!isRoadAtCoordinates && !GridSystemManager.instance.AreCoordinatesOccupied(nearbyCoords))
                    {
                        continue;
                    }

                    List<GameObject> itemsAtCoordinates = GridSystemManager.instance.GetItemsAtCoordinates(nearbyCoords);
                    // Edge of the current road cell that faces this neighbour, used to decide
                    // whether an item was first met from this side.
                    PlotEdge currPlotEdge = plotEdges[j];
                    // With no items here the block is skipped and a fence is always made.
                    if(itemsAtCoordinates != null && itemsAtCoordinates.Count > 0)
                    {
                        bool shouldSkip = false;
                        foreach(GameObject obj in itemsAtCoordinates)
                        {
                            // Items carrying DisableFenceTile are ignored; if only such items
                            // stand here, no fence is made.
                            if(obj.GetComponent<DisableFenceTile>() != null)
                            {
                                continue;
                            }

                            // Example: a building first met from road cell (4,5) on HigherX is
                            // recorded there and gets no fence; met again from (5,4) on HigherZ,
                            // the edge differs and a fence goes between (5,4) and it.
                            bool alreadyVisitedThisRoadItem = false;
                            foreach (VisitedItem visitedItem in visitedItems) {
                                if (visitedItem != null && obj == visitedItem.item) {
                                    alreadyVisitedThisRoadItem = true;
                                    PlotEdge visitedEdge = visitedItem.edge;
                                    if (visitedEdge != currPlotEdge) {
                                        shouldSkip = true;
                                    }
                                    break;
                                }
                            }

                            // Only the first edge an item is met from is recorded, so later
                            // comparisons are always against that first side.
                            if (!alreadyVisitedThisRoadItem && !isRoadAtCoordinates) {
                                visitedItems.Add(new VisitedItem {
                                    item = obj,
                                    edge = currPlotEdge
                                });
                            }

                            if(shouldSkip)
                            {
                                break;
                            }
                        }

                        // Unless some item was earlier met from another side, this neighbour gets
                        // no fence.
                        if(!shouldSkip)
                        {
                            continue;
                        }
                    }

                    // Fence is named after the index of the road cell it borders.
                    GameObject goFence = CreateFence(coords, nearbyCoords);
                    if(goFence != null)
                    {
                        goFence.name = "fence_" + i;
                    }
                }

                // Marked only after all four neighbours are checked, so this cell is skipped by
                // neighbours processed later.
                visitedCoords.Add(coords);
                previousCoordinates = coords;
            }
        }
    }

    /// <summary>
    /// Linear scan of the path using Equals; returns false when there is no model or path.
    /// </summary>
    public bool IsRoadAtCoordinates(GridCoordinates coords)
    {
        bool found = false;
        if(m_roadItemModel != null && m_roadItemModel.gridPath != null)
        {
            foreach (GridCoordinates roadCoord in roadItemModel.gridPath)
            {
                if (roadCoord.Equals(coords))
                {
                    found = true;
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Returns a point between the start and end items: x is the midpoint of their grid x scaled by
    /// 10, z is the start item's z scaled by 10. Example: start (0,4), end (8,4) give (40, 0, 40).
    /// With either model missing it returns the zero vector.
    /// </summary>
    public Vector3 GetCenterPosition()
    {
        Vector3 position = Vector3.zero;

        if(m_startItemModel != null && m_endItemModel != null)
        {
			float x = (m_startItemModel.coords.x + m_endItemModel.coords.x) / 2.0f * 10f;
            float z = (m_startItemModel.coords.z) * 10f;
            position = new Vector3(x, 0, z);
        }

        return position;
    }

    /// <summary>
    /// A simple tap toggles selection and plays the matching sound.
    /// </summary>
    public void OnSimpleTap()
    {
        if (m_isSelected)
        {
            Deselect();
            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.RoadDeselect, false);
        }
        else
        {
            Select();
            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.RoadSelect, false);
        }
    }

    /// <summary>
    /// A long tap only ever selects; it never deselects an already selected road.
    /// </summary>
    public void OnLongTap()
    {
        if (!m_isSelected)
        {
            Select();
            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.RoadSelect, false);
        }
    }

    /// <summary>
    /// Selection needs a model and permission from RoadHelper.CanEditRoads; otherwise it returns
    /// with nothing shown.
    /// </summary>
    public void Select()
    {
        if (m_roadItemModel != null)
        {
            bool canEdit = RoadHelper.instance.CanEditRoads();
            if (!canEdit)
            {
                Debug.Log("You need a higher keep level before you can edit roads");
                return;
            }

            // Clears any other selected object first, so only the road is selected.
            if (SelectableObjectBehaviour.currentObject != null)
            {
                SelectableObjectBehaviour.currentObject.Deselect();
            }

            // Flag set before the menu and border are shown, so isSelected already reads true
            // while they are built.
            m_isSelected = true;

            ShowContextMenu();
            ShowSelectionBorder();
            StartPulse();

            RoadSelectionTween();
        }
    }

    /// <summary>
    /// Undoes every effect of Select, including cancelling the looping alpha tween run on this
    /// object.
    /// </summary>
    public void Deselect()
    {
        m_isSelected = false;

        HideContextMenu();
        HideSelectionBorder();
        StopPulse();
        // Stops the ping-pong loop started by RoadSelectionTween, which otherwise never ends.
        LeanTween.cancel(this.gameObject);
    }

    private void Scale()
    {
        SelectionUtil.ScaleSelection(m_roadContainer.gameObject);
    }

    /// <summary>
    /// Tween from 0 to 1 over 0.3 seconds with an overshooting ease, looping back and forth until
    /// cancelled in Deselect.
    /// </summary>
    public void RoadSelectionTween()
    {
        LeanTween.value(this.gameObject, OnRoadSelectionTween, 0f, 1f, 0.3f).
            setEase(LeanTweenType.easeOutBack).setLoopType(LeanTweenType.pingPong);
    }

    /// <summary>
    /// Receives each tween value and sets the alpha of every selection border image.
    /// </summary>
    public void OnRoadSelectionTween(float tweenValue)
    {
        if(m_selectionBorders != null)
        {
            //Selection borders may be null if you are moving a preexisting road
            foreach (RoadDrawTile roadDrawTile in m_selectionBorders)
            {
                UnityEngine.UI.Image selectionBorderImage = roadDrawTile.GetComponent<UnityEngine.UI.Image>();
                Color color = selectionBorderImage.color;
                // Maps the tween range 0 to 1 onto alpha 0.3 to 0.8, for example 0.5 gives 0.55;
                // the easeOutBack overshoot can push it briefly past 0.8.
                color.a = tweenValue * 0.5f + 0.3f;
                selectionBorderImage.color = color;
            }
        }
    }

    /// <summary>
    /// Outside design mode the menu offers a Move button; in design mode it has no buttons and
    /// shows the localized drag hint as its description.
    /// </summary>
    private void ShowContextMenu()
    {
        List<HUDContextMenuButton> buttons = new List<HUDContextMenuButton>();

        bool designMode = GameHelper.IsDesignMode();

        if (!designMode)
        {
            buttons.Add(HUDContextMenuButton.Instantiate(this, MOVE_BUTTON_NAME, false));
        }

        string descriptionText = designMode ? LocalizationHelper.Instance.GetText("DesignModeRoadDrag") : string.Empty;

        if (HUDManager.instance)
        {
            // The null argument fills a slot of ShowContextMenu between the buttons and the title.
            HUDManager.instance.ShowContextMenu(buttons, null, LocalizationHelper.Instance.GetText("Road"), descriptionText);
        }
    }

    private void HideContextMenu()
    {
        if (HUDManager.instance && HUDManager.instance.isContextMenuVisible)
        {
            HUDManager.instance.HideContextMenu();
        }
    }

    public void RefreshContextMenu()
    {
        //First hide so only one context menu refresh happens
        HideContextMenu();
        ShowContextMenu();
    }

    //Returns true if the button is interactable
    public bool IsContextMenuButtonEnabled(string buttonName)
    {
        // Unknown button names are enabled.
        bool enabled = true;
		
		switch (buttonName)
        {
		    case MOVE_BUTTON_NAME:
			    //Dont allow moving when transitioning between city states
			    if (m_sceneController) {
				    // With no scene controller found in Awake the Move button stays enabled.
				    enabled = !m_sceneController.isTransitioningBetweenModes;
			    } else {
				    enabled = true;
			    }
			    break;
        }

        return enabled;
    }

    /// <summary>
    /// Move is the only button with an icon; any other name gets an empty string.
    /// </summary>
    public string GetContextMenuButtonIconName(string buttonName)
    {
        string iconName = string.Empty;

        switch (buttonName)
        {
            case MOVE_BUTTON_NAME:
                iconName = "MoveIcon";
                break;
        }

        return iconName;
    }

    /// <summary>
    /// Buttons show no text; they rely on their icons.
    /// </summary>
    public string GetContextMenuButtonText(string buttonName)
    {
        return string.Empty;
    }

    /// <summary>
    /// Move asks the scene controller to enter design mode, then rebuilds the menu so it reflects
    /// whichever mode is now active.
    /// </summary>
    public void OnContextMenuButtonClick(string buttonName)
    {
        switch (buttonName)
        {
            case MOVE_BUTTON_NAME:
				if(m_sceneController) {
					m_sceneController.StartDesignMode();
				}
                // Runs even without a scene controller, which just redraws the same menu.
                RefreshContextMenu();
                break;
        }
    }

    /// <summary>
    /// Road buttons never show a red dot.
    /// </summary>
    public bool ShouldShowRedDot(string buttonName)
    {
        return false;
    }

    /// <summary>
    /// Lays one pooled border tile over each path cell, each told its neighbours so it can draw the
    /// connecting shape.
    /// </summary>
    private void ShowSelectionBorder()
    {
        // Replaces the list outright, so the previous border must be hidden first, as EndDraw
        // does.
        m_selectionBorders = new List<RoadDrawTile>();

        if (m_roadItemModel != null)
        {
            if (selectionBorderPrefab)
            {
                // The first cell gets a default value as its previous neighbour and the last cell
                // a default value as its next one.
                GridCoordinates invalidCoords = new GridCoordinates();
                GridCoordinates previousCoords = invalidCoords;

                for(int i = 0; i < m_roadItemModel.gridPath.Count; i++)
                {
                    GridCoordinates coords = m_roadItemModel.gridPath[i];
                    GridCoordinates nextCoords = i + 1 < m_roadItemModel.gridPath.Count ? m_roadItemModel.gridPath[i + 1] : default(GridCoordinates);

                    GameObject go = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(selectionBorderPrefab);

                    Vector3 transformPosition = GridUtil.GetTransformPosition(coords, 1);
                    // Set slightly above the ground at height 1.35, lower than the draw tiles
                    // placed at 15.
                    go.transform.localPosition = new Vector3(transformPosition.x, 1.35f, transformPosition.z);
                    // Turning 90 degrees about X lays the UI image flat on the ground; its 10 by
                    // 10 size matches the 10 unit cell spacing used by GetCenterPosition.
                    go.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
                    RectTransform rt = go.GetComponent<RectTransform>();
                    rt.sizeDelta = new Vector2(10f, 10f);

                    RoadDrawTile roadDrawTile = GameObjectUtil.GetComponent<RoadDrawTile>(go);
                    if (roadDrawTile)
                    {
                        roadDrawTile.Populate(coords, previousCoords, nextCoords);
                        m_selectionBorders.Add(roadDrawTile);
                    }

                    previousCoords = coords;
                }
            }
            else
            {
                Debug.LogWarning("Selection Border Prefab is not set.");
            }
        }
    }

    /// <summary>
    /// Returns every border tile to the pool and drops the list so OnRoadSelectionTween skips it.
    /// </summary>
    private void HideSelectionBorder()
    {
        if (m_selectionBorders != null)
        {
            foreach(RoadDrawTile roadDrawTile in m_selectionBorders)
            {
                if(roadDrawTile != null)
                {
                    MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(roadDrawTile.gameObject, 0.0f);
                }
            }

            // Nulling the list is what lets ShowSelectionBorder and OnRoadSelectionTween tell that
            // no border is shown.
            m_selectionBorders = null;	
        }
    }

    /// <summary>
    /// Tints every road tile grey at 75 percent, except the start and end tiles, as the selected
    /// look.
    /// </summary>
    private void StartPulse()
    {
        // we don't want to pulse the starting tile and the ending tile
        for (int i = 0; i < m_roadContainer.transform.childCount; i++)
        {
            GameObject child = m_roadContainer.transform.GetChild(i).gameObject;
            if (child != m_startRoadTile && child != m_endRoadTile)
            {
                RendererUtil.SetRendererColor(child, new Color(0.75f, 0.75f, 0.75f));
            }
        }
    }

    /// <summary>
    /// Undoes StartPulse by restoring each tile's cached original materials, skipping the same two
    /// tiles.
    /// </summary>
    private void StopPulse()
    {
        // we don't want to pulse the starting tile and the ending tile
        for (int i = 0; i < m_roadContainer.transform.childCount; i++)
        {
            GameObject child = m_roadContainer.transform.GetChild(i).gameObject;
            if (child != m_startRoadTile && child != m_endRoadTile)
            {
                CachedRendererMaterial cachedRendererMaterial = GameObjectUtil.GetOrCreateComponent<CachedRendererMaterial>(child);
                cachedRendererMaterial.ResetMaterials();
            }
        }
    }

    /// <summary>
    /// Snapshots the path as a separate list, so the path can be edited and compared against this
    /// copy.
    /// </summary>
    public void SaveState()
    {
        if (m_roadItemModel != null)
        {
            m_savedState = m_roadItemModel.gridPath.GetRange(0, m_roadItemModel.gridPath.Count);
        }
    }

    /// <summary>
    /// Rolls back to the snapshot only when the path differs from it; otherwise the snapshot is
    /// kept.
    /// </summary>
    public void RestoreState()
    {
        if (IsRoadModified())
        {
            // Cells of the current path that hold no grid item are removed from the decorator;
            // cells that hold items are left as they are.
            foreach (GridCoordinates coords in m_roadItemModel.gridPath)
            {
                List<GameObject> itemsAtCoordinates = GridSystemManager.instance.GetItemsAtCoordinates(coords);
                if(itemsAtCoordinates == null || itemsAtCoordinates.Count == 0)
                {
                    MonoBehaviourSingleton<GridDecoratorManager>.instance.RemoveItem(coords.x, coords.z, 1, 1);
                }
            }

            // A fresh copy is assigned, so the road model never shares a list with the snapshot.
            m_roadItemModel.gridPath = m_savedState.GetRange(0, m_savedState.Count);
            m_savedState = null;

            // Registers every restored cell with the decorator again, then rebuilds fences, road
            // tiles and gates in that order.
            foreach (GridCoordinates coords in m_roadItemModel.gridPath)
            {
                MonoBehaviourSingleton<GridDecoratorManager>.instance.AddItem(coords.x, coords.z, 1, 1);
            }

            RefreshFences();
            RefreshRoads();
            RefreshGates();
        }
    }

    /// <summary>
    /// False when there is no model or no snapshot; otherwise true when the length or any cell,
    /// compared in order, differs.
    /// </summary>
    public bool IsRoadModified()
    {
        bool isModified = false;
        if (m_roadItemModel != null && m_savedState != null)
        {
            if (m_roadItemModel.gridPath.Count != m_savedState.Count)
            {
                isModified = true;
            }
            else
            {
                for (int i = 0; i < m_roadItemModel.gridPath.Count; i++)
                {
                    if (!m_roadItemModel.gridPath[i].Equals(m_savedState[i]))
                    {
                        isModified = true;
                        break;
                    }
                }
            }
        }

        return isModified;
    }

    /// <summary>
    /// Begins a drag at one cell: the draw path and its overlay tiles start with that cell alone.
    /// </summary>
    public void StartDraw(GridCoordinates coords)
    {
        m_isDrawing = true;
        // Clears cells left from an earlier drag; the draw tile list is already null, since
        // HideDrawTiles runs at the end of each drag.
        m_drawPath.Clear();

        m_drawPath.Add(coords);

        AddDrawTile(coords);

        GridSystemManager.instance.HardenGridLines(false);

        MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.RoadDrawStart, false);
    }

    /// <summary>
    /// Handles one touched cell during a drag. A cell already on the draw path and reachable back
    /// along a straight run undraws to it; otherwise a cell inside buildable bounds is appended,
    /// with cells filled in after a skip. After any change the tiles are recoloured: green when the
    /// drag forms a valid path within the keep level limit, yellow when too long, red when no valid
    /// path results.
    /// </summary>
    public void Draw(GridCoordinates coords)
    {
        bool didUpdate = false;
        bool undrew = false;

        // The drag's current tip, the most recently added cell.
        GridCoordinates trueLatestDrawGridCoord = m_drawPath[m_drawPath.Count - 1];
        if (!coords.Equals(trueLatestDrawGridCoord))
        {
            if (AreCoordinatesEligibleToUndraw(coords))
            {
                // Tiles to drop are those after the touched cell: with a draw path of 5 cells and
                // a touch on index 2, 5 - 2 - 1 = 2 tiles are removed.
                int numTilesToUndraw = m_drawPath.Count - m_drawPath.IndexOf(coords) - 1;
                for(int i = 0; i < numTilesToUndraw; i++)
                {
                    // Indexing the path by the tile count relies on both lists having the same
                    // length.
                    m_drawPath.RemoveRange(m_drawTiles.Count - 1, 1);

                    RoadDrawTile latestTile = m_drawTiles[m_drawTiles.Count - 1];
                    
                    MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(latestTile.gameObject, 0.0f);

                    m_drawTiles.RemoveRange(m_drawTiles.Count - 1, 1);

                    // The new tail loses its forward link so it is drawn as the end of the stroke.
                    RoadDrawTile latestTileBeforeTail = m_drawTiles[m_drawTiles.Count - 1];
                    latestTileBeforeTail.nextCoords = default(GridCoordinates);
                }
                
                didUpdate = true;
                undrew = true;
            }
            else if (GridHelper.instance.AreCoordinatesWithinBuildableBounds(coords))
            {
                // Set when a fill-in step lands on a cell already in the draw path; the touched
                // cell is then not added.
                bool justUndid = false;
                List<GridCoordinates> newCoords = new List<GridCoordinates>();
                if (!coords.IsAdjacent(trueLatestDrawGridCoord))
                {
                    //Someone is dragging their finger a little too fast and skipped some grid coords
                    //Need to fill it in
                    GridCoordinates tempCoords = trueLatestDrawGridCoord;
                    // Fill-in steps close x first, then z, one cell at a time, for at most 10
                    // steps. From (0,0) toward (3,2) it steps to (1,0), (2,0), (3,0), (3,1),
                    // stopping sooner as soon as the stepped cell is adjacent to the target.
                    for (int i = 0; i < 10 && !coords.IsAdjacent(tempCoords); i++)
                    {
                        //Move toward closer coords
                        if (coords.x > tempCoords.x)
                        {
                            tempCoords = new GridCoordinates(tempCoords.x + 1, tempCoords.z);
                        }
                        else if (coords.x < tempCoords.x)
                        {
                            tempCoords = new GridCoordinates(tempCoords.x - 1, tempCoords.z);
                        }
                        else if (coords.z > tempCoords.z)
                        {
                            tempCoords = new GridCoordinates(tempCoords.x, tempCoords.z + 1);
                        }
                        else
                        {
                            tempCoords = new GridCoordinates(tempCoords.x, tempCoords.z - 1);
                        }

                        // Filled cells are queued only while new; hitting the existing stroke ends
                        // the fill.
                        if (!AreCoordinatesPartOfDrawPath(tempCoords))
                        {
                            //Add corners if needed
                            newCoords.Add(tempCoords);
                        }
                        else
                        {
                            justUndid = true;
                            break;
                        }
                    }
                }
                
                if (!justUndid && !AreCoordinatesPartOfDrawPath(coords))
                {
                    newCoords.Add(coords);
                }

                // Each new cell links the current tail to itself, joins the path and gets its own
                // tile pointing back to the tail, keeping path and tiles aligned.
                if (newCoords.Count > 0)
                {
                    //Method of drawing replacement
                    for(int i = 0; i < newCoords.Count; i++)
                    {
                        GridCoordinates newCoord = newCoords[i];
                        RoadDrawTile previousTile = m_drawTiles[m_drawTiles.Count - 1];
                        previousTile.nextCoords = newCoord;
                        
                        m_drawPath.Add(newCoord);
                        AddDrawTile(newCoord, previousTile.coords);
                    }

                    didUpdate = true;
                }
            }
        }
        
        if (didUpdate)
        { 
            // Builds the path that would result from this stroke without applying it; only the
            // colour and HUD text depend on it here.
            List<GridCoordinates> newGridPath = CalculateNewGridPath();
            Color colorIndicator = Color.red;
            if (newGridPath != null)
            {
                // Limit comes from RoadHelper's keep level; a valid path longer than it is shown
                // yellow rather than accepted.
                if (newGridPath.Count <= RoadHelper.instance.GetKeepLevelLimit())
                {
                    colorIndicator = Color.green;
                    HUDManager.instance.UpdateRoadCountText(LocalizationHelper.Instance.GetText("Road_Connected"), colorIndicator);
                }
                else
                {
                    colorIndicator = Color.yellow;
                    HUDManager.instance.UpdateRoadCountText(LocalizationHelper.Instance.GetText("Road_Connected_Too_Long"), colorIndicator);
                }
            }
            else
            {
                HUDManager.instance.UpdateRoadCountText(LocalizationHelper.Instance.GetText("Road_Not_Connected"), colorIndicator);
            }

            SetDrawTilesColor(colorIndicator);

            // Undoing plays the erase clip; extending plays the draw clip.
            AudioClipName audioClipName = undrew ? AudioClipName.RoadDrawErase : AudioClipName.RoadDraw;
            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(audioClipName, false);
        }
    }

    /// <summary>
    /// Ends a drag. A release point that is a new cell next to the tip is appended to the path
    /// without a tile. A valid path within the limit is then committed and every dependent view
    /// refreshed; otherwise the road is left as it was. Either way the road count is updated, the
    /// draw tiles removed and drawing mode ended.
    /// </summary>
    public void EndDraw(GridCoordinates coords)
    {
        // A release on the tip itself, on a cell that is not adjacent, or on a cell already in the
        // path adds nothing.
        GridCoordinates trueLatestDrawGridCoord = m_drawPath[m_drawPath.Count - 1];
        if (!coords.Equals(trueLatestDrawGridCoord) && 
            coords.IsAdjacent(trueLatestDrawGridCoord))
        {
            bool pathContainsCoords = false;
            foreach (GridCoordinates drawGridCoord in m_drawPath)
            {
                if (coords.Equals(drawGridCoord))
                {
                    pathContainsCoords = true;
                    break;
                }
            }

            if (!pathContainsCoords)
            {
                m_drawPath.Add(coords);
            }
        }

        // Recomputed from the final stroke, so the release cell appended above takes part.
        List<GridCoordinates> newGridPath = CalculateNewGridPath();
        if (newGridPath != null && newGridPath.Count <= RoadHelper.instance.GetKeepLevelLimit())
        {
            // SetNewGridPath reads m_drawPath again, so it must run before the draw path is
            // cleared below.
            SetNewGridPath(newGridPath);
            HideSelectionBorder();
            ShowSelectionBorder();
            // The road tiles were rebuilt with plain materials, so the tint is removed and
            // reapplied to the new tiles.
            StopPulse();
            StartPulse();

            // Grid validation and item facing are refreshed after the path changes.
            GridSystemManager.instance.RefreshValidationState();
            RotateItemsToRoad(GridSystemManager.instance.items);

            if (MonoBehaviourSingleton<GridDecoratorManager>.instance) { 
                MonoBehaviourSingleton<GridDecoratorManager>.instance.RefreshTerrain();
			}

            UserCitySceneController sceneController = GameHelper.GetGameManagerComponent<UserCitySceneController>();
            if(sceneController != null)
            {
               sceneController.RefreshAcceptButtonInteractable();
            }
            

            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.RoadDrawComplete, false);
        }
        else
        {
            MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.RoadDrawCancel, false);
        }

        // Uses the road model's path, so after a rejected stroke it shows the unchanged length.
        HUDManager.instance.SetRoadCount(roadItemModel.gridPath.Count);

        GridSystemManager.instance.SoftenGridLines(false);

        HideDrawTiles();
        // Clearing last leaves m_drawPath empty for the next StartDraw, which clears it again
        // anyway.
        m_drawPath.Clear();

        m_isDrawing = false;
    }

    /// <summary>
    /// Linear membership test over the current stroke using Equals.
    /// </summary>
    private bool AreCoordinatesPartOfDrawPath(GridCoordinates coords)
    {
        bool alreadyExistInPath = false;
        foreach(GridCoordinates drawGridCoord in m_drawPath)
        {
            if(coords.Equals(drawGridCoord))
            {
                alreadyExistInPath = true;
                break;
            }
        }

        return alreadyExistInPath;
    }

    /// <summary>
    /// True when the cell is on the stroke and every later stroke cell shares its x or its z.
    /// Example: stroke (0,0),(1,0),(2,0),(2,1): touching (2,0) is eligible because (2,1) shares x
    /// 2, while touching (1,0) is not because (2,1) differs in both.
    /// </summary>
    private bool AreCoordinatesEligibleToUndraw(GridCoordinates coords)
    {
        bool eligibleToUndraw = false;
        // A one-cell stroke can never undraw, so the starting cell always stays.
        if(m_drawPath.Count > 1)
        {
            for(int i = m_drawPath.Count - 1; i >= 0; i--)
            {
                GridCoordinates pathCoords = m_drawPath[i];
                if (coords.Equals(pathCoords))
                {
                    eligibleToUndraw = true;
                    break;
                }
                else 
                {
                    // Scanning stops at the first later cell off both the touched cell's row and
                    // column.
                    if (pathCoords.x != coords.x && pathCoords.z != coords.z)
                    {
                        break;
                    }
                }
            }
        }

        return eligibleToUndraw;
    }

    /// <summary>
    /// Adds one pooled overlay tile hovering above a stroke cell and records it; returns null and
    /// adds nothing when the prefab is missing.
    /// </summary>
    private RoadDrawTile AddDrawTile(GridCoordinates coords, GridCoordinates previousCoords = default(GridCoordinates))
    {
        RoadDrawTile drawTile = null;
        // The list is created lazily, since HideDrawTiles sets it to null after each drag.
        if (m_drawTiles == null)
        {
            m_drawTiles = new List<RoadDrawTile>();
        }

        if (drawTilePrefab)
        {
            GameObject go = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(drawTilePrefab);

            if (MonoBehaviourSingleton<GridDecoratorManager>.instance.theme != null)
            {
                MonoBehaviourSingleton<GridDecoratorManager>.instance.theme.OnInstantiateGameObject(go);
            }

            Vector3 transformPosition = GridUtil.GetTransformPosition(coords, 1);
            // Placed at height 15, well above the selection border tiles at 1.35.
            go.transform.localPosition = new Vector3(transformPosition.x, 15, transformPosition.z);
            go.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(10f, 10f);

            RoadDrawTile roadDrawTile = GameObjectUtil.GetComponent<RoadDrawTile>(go);
            if (roadDrawTile)
            {
                // The first tile of a stroke receives the default value as its previous cell.
                roadDrawTile.Populate(coords, previousCoords);
                m_drawTiles.Add(roadDrawTile);
                drawTile = roadDrawTile;
            }
        }
        else
        {
            Debug.LogWarning("Draw Tile Prefab is not set.");
        }

        return drawTile;
    }

    /// <summary>
    /// Splices the stroke into the current path and returns the result, or null when that is not
    /// possible. The stroke needs at least two cells and must begin and end on two different cells
    /// of the road. Example: path A,B,C,D,E and a stroke D,X,Y,B: indices 3 and 1 are swapped, the
    /// stroke reversed, and the result is A,B,Y,X,D,E.
    /// </summary>
    private List<GridCoordinates> CalculateNewGridPath()
    {
        List<GridCoordinates> newGridPath = null;
        if (m_roadItemModel != null)
        {
            if (m_drawPath.Count >= 2)
            {
                //Prevent user from adjusting start and end
                GridCoordinates firstDraw = m_drawPath[0];
                GridCoordinates lastDraw = m_drawPath[m_drawPath.Count - 1];

                // int.MinValue stands for not found, so the later test for values at least 0 fails
                // unless a match occurs.
                int replaceStartIndex = int.MinValue;
                int replaceEndIndex = int.MinValue;

                // The scan does not stop early, so with a repeated cell the last matching index is
                // kept.
                for (int i = 0; i < m_roadItemModel.gridPath.Count; i++)
                {
                    GridCoordinates coord = m_roadItemModel.gridPath[i];
                    if (firstDraw.Equals(coord))
                    {
                        replaceStartIndex = i;
                    }
                    if (lastDraw.Equals(coord))
                    {
                        replaceEndIndex = i;
                    }
                }

                // A stroke starting and ending on the same road cell is rejected.
                if (replaceStartIndex >= 0 && replaceEndIndex >= 0 && replaceStartIndex != replaceEndIndex)
                {
                    //Found at least one index in the original path and both occupy different indexes
                    List<GridCoordinates> replaceGridPath = m_drawPath.GetRange(0, m_drawPath.Count);

                    // Reversing the stroke with the indices keeps the spliced segment in path
                    // order.
                    if (replaceStartIndex > replaceEndIndex)
                    {
                        //Assume start < end
                        int tempCopyValue = replaceStartIndex;
                        replaceStartIndex = replaceEndIndex;
                        replaceEndIndex = tempCopyValue;
                        replaceGridPath.Reverse();
                    }

                    // Old cells before the start index, then the whole stroke including both
                    // endpoints, then old cells after the end index.
                    List<GridCoordinates> constructedGridPath = new List<GridCoordinates>();
                    if (replaceStartIndex > 0)
                    {
                        constructedGridPath.AddRange(m_roadItemModel.gridPath.GetRange(0, replaceStartIndex));
                    }

                    constructedGridPath.AddRange(replaceGridPath);

                    if (replaceEndIndex < m_roadItemModel.gridPath.Count - 1)
                    {
                        // Count is path length - 1 - end index: with 5 cells and end index 3 this
                        // copies the single cell at index 4.
                        constructedGridPath.AddRange(m_roadItemModel.gridPath.GetRange(replaceEndIndex + 1, m_roadItemModel.gridPath.Count - 1 - replaceEndIndex));
                    }

                    //Sanity check that the path is sequential and has no duplicates
                    bool treatAsValid = true;
                    // Cells are keyed by their ToString text to detect duplicates.
                    Dictionary<string, bool> lookup = new Dictionary<string, bool>();
                    GridCoordinates previousCoords = default(GridCoordinates);
                    for (int i = 0; i < constructedGridPath.Count; i++)
                    {
                        GridCoordinates coord = constructedGridPath[i];

                        // Any gap between consecutive cells, such as a stroke bulging into road
                        // left in place, rejects the whole path.
                        if (i > 0 && !coord.IsAdjacent(previousCoords))
                        {
                            treatAsValid = false;
                            break;
                        }

                        string coordString = coord.ToString();
                        if (lookup.ContainsKey(coordString))
                        {
                            treatAsValid = false;
                            break;
                        }
                        else
                        {
                            lookup[coordString] = true;
                        }

                        previousCoords = coord;
                    }

                    // Only a fully adjacent, duplicate-free path is returned; anything else gives
                    // null.
                    if (treatAsValid)
                    {
                        newGridPath = constructedGridPath;
                    }
                }
            }
        }

        return newGridPath;
    }

    /// <summary>
    /// Commits a path from CalculateNewGridPath. It relies on that call having succeeded with the
    /// same stroke, so both end indices are found here again. The old interior cells are
    /// unregistered from the decorator before the stroke's interior is registered, so a cell
    /// present in both ends up registered.
    /// </summary>
    private void SetNewGridPath(List<GridCoordinates> newGridPath)
    {
        // Endpoints of the stroke; they already belong to the road and are neither removed nor
        // added below.
        GridCoordinates firstDraw = m_drawPath[0];
        GridCoordinates lastDraw = m_drawPath[m_drawPath.Count - 1];

        int replaceStartIndex = int.MinValue;
        int replaceEndIndex = int.MinValue;

        for (int i = 0; i < m_roadItemModel.gridPath.Count; i++)
        {
            GridCoordinates coord = m_roadItemModel.gridPath[i];
            if (firstDraw.Equals(coord))
            {
                replaceStartIndex = i;
            }
            if (lastDraw.Equals(coord))
            {
                replaceEndIndex = i;
            }
        }

        // Same swap and reversal as CalculateNewGridPath, so the copy runs in path order.
        List<GridCoordinates> replaceGridPath = m_drawPath.GetRange(0, m_drawPath.Count);

        if (replaceStartIndex > replaceEndIndex)
        {
            int tempCopyValue = replaceStartIndex;
            replaceStartIndex = replaceEndIndex;
            replaceEndIndex = tempCopyValue;
            replaceGridPath.Reverse();
        }

        // Runs over the old cells strictly between the two endpoints, the stretch the stroke
        // replaces.
        for (int i = replaceStartIndex + 1; i < replaceEndIndex; i++)
        {
            GridCoordinates coords = m_roadItemModel.gridPath[i];

            List<GameObject> gameObjectsAtCoords = GridSystemManager.instance.GetItemsAtCoordinates(coords);
            if (gameObjectsAtCoords != null && gameObjectsAtCoords.Count > 0)
            {
                // A cell holding grid items gets a ground tile created from the last item in the
                // list instead of being unregistered.
                MonoBehaviourSingleton<GridDecoratorManager>.instance.CreateGroundTile(coords, gameObjectsAtCoords[gameObjectsAtCoords.Count - 1]);
            }
            else
            {
                // A cell with no items is simply unregistered from the decorator.
                MonoBehaviourSingleton<GridDecoratorManager>.instance.RemoveItem(coords.x, coords.z, 1, 1);
            }
        }

        //Create new terrain from start to end
        for (int i = 1; i < replaceGridPath.Count - 1; i++)   
        {
            GridCoordinates coords = replaceGridPath[i];

            MonoBehaviourSingleton<GridDecoratorManager>.instance.AddItem(coords.x, coords.z, 1, 1);
        }
        

        // Fences and tiles are rebuilt from the new path, while gates are left as they were.
        m_roadItemModel.gridPath = newGridPath;
        RefreshFences();
        RefreshRoads();
        RotateItemsToRoad(GridSystemManager.instance.items);
    }

    /// <summary>
    /// Applies one colour to every draw tile of the stroke.
    /// </summary>
    private void SetDrawTilesColor(Color color)
    {
        if (m_drawTiles != null)
        {
            foreach (RoadDrawTile roadDrawTile in m_drawTiles)
            {
                roadDrawTile.SetTileColor(color);
            }
        }
    }

    /// <summary>
    /// Returns all draw tiles to the pool and nulls the list so the next drag starts fresh.
    /// </summary>
    private void HideDrawTiles()
    {
        if (m_drawTiles != null)
        {
            foreach (RoadDrawTile roadDrawTile in m_drawTiles)
            {
                MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(roadDrawTile.gameObject, 0.0f);
            }

            m_drawTiles = null;
        }
    }

    /// <summary>
    /// Strips every grid item standing on a road cell: each is taken off the grid, destroyed and
    /// logged as an error.
    /// </summary>
    public void RemoveAnyItemsOnRoad()
    {
        List<GridCoordinates> gridPath = instance.roadItemModel.gridPath;
        // Goes through the static instance's model, not this object's, and dereferences it with no
        // null check.
        for(int i = gridPath.Count - 1; i >= 0; i--)
        {
            GridCoordinates coords = gridPath[i];
            List<GameObject> gameObjectsAtCoords = GridSystemManager.instance.GetItemsAtCoordinates(coords);
            if (gameObjectsAtCoords != null && gameObjectsAtCoords.Count > 0)
            {
                // Walks backwards so that entries dropping out of the list as items leave the grid
                // do not shift those still to be visited.
                for (int j = gameObjectsAtCoords.Count - 1; j >= 0; j--)
                {
                    GameObject goItem = gameObjectsAtCoords[j];
                    Debug.LogError("Found bad building. Removing " + goItem.name);
                    GridSystemManager.instance.RemoveItemFromGrid(goItem, false);
                    GameObject.Destroy(goItem);
                }
            }
        }
    }

    /// <summary>
    /// Turns an item to face the road. The path is searched from its last cell back to the first
    /// for a road cell that the item does not cover but touches on one of the four orthogonal
    /// sides. The item then looks from its nearest covered cell toward that road cell. Items with
    /// DisableRotateToRoad and the start, end and keep items are never turned.
    /// </summary>
    public void RotateItemToRoad(GameObject item)
    {
        if (item != null)
        {
            //Do not rotate certain buildings
            if (item.GetComponent<DisableRotateToRoad>() == null &&
                item != GridSystemManager.instance.startItem &&
                item != GridSystemManager.instance.endItem &&
                item != GridSystemManager.instance.keepItem)
            {
                // Reads the model through the static instance, which is normally this object.
                if (instance && instance.roadItemModel != null)
                {
                    // Set when a touching road cell is found, which ends the search.
                    bool newLookWasSet = false;
                    Vector3 newLookRelativePosition = Vector3.zero;
                    List<GridCoordinates> gridPath = instance.roadItemModel.gridPath;
                    // Searching from the path's end means the contact nearest the end item wins
                    // when an item touches the road in several places.
                    for (int i = gridPath.Count - 1; i >= 0; i--)
                    {
                        GridCoordinates coord = gridPath[i];

                        // A road cell the item itself covers is passed over.
                        if (!GridSystemManager.instance.IsItemAtCoords(item, coord))
                        {
                            if (GridSystemManager.instance.IsItemAtCoords(item, new GridCoordinates(coord.x, coord.z - 1)))
                            {
                                //Up
                                newLookWasSet = true;
                            }
                            else if (GridSystemManager.instance.IsItemAtCoords(item, new GridCoordinates(coord.x - 1, coord.z)))
                            {
                                //Left
                                newLookWasSet = true;
                            }
                            else if (GridSystemManager.instance.IsItemAtCoords(item, new GridCoordinates(coord.x, coord.z + 1)))
                            {
                                //Down
                                newLookWasSet = true;
                            }
                            else if (GridSystemManager.instance.IsItemAtCoords(item, new GridCoordinates(coord.x + 1, coord.z)))
                            {
                                //Right
                                newLookWasSet = true;
                            }
                        }

                        if (newLookWasSet)
                        {
                            // Uses the item cell nearest the road cell, which matters for items
                            // covering several cells.
                            GridCoordinates closestCoords = GridSystemManager.instance.GetClosestCoordsOnItemToOtherCoordinate(item, coord);
                            Vector3 transformPosition = GridUtil.GetTransformPosition(closestCoords, 1);
                            Vector3 pathTransformPosition = GridUtil.GetTransformPosition(coord, 1);
                            // Example: item cell (2,3) and road cell (2,4) give a vector one cell
                            // along positive z.
                            newLookRelativePosition = pathTransformPosition - transformPosition;
                            Vector3 newLookAbsolutePosition = item.transform.position + newLookRelativePosition;
                            // Adding the vector to the item's own position turns it toward that
                            // side of the grid without moving it.
                            item.transform.LookAt(newLookAbsolutePosition, Vector3.up);
                            break;
                        }
                    }
                }
                else 
                {
                    Debug.LogWarning("RoadManager instance is not set.");
                }
            }
        }
        else
        {
            Debug.LogWarning("Item is null.");
        }
    }

    /// <summary>
    /// Applies RotateItemToRoad to every item in the list; a null list only logs a warning.
    /// </summary>
    public void RotateItemsToRoad(List<GameObject> items)
    {
        if (items != null)
        {
            foreach (GameObject item in items)
            {
                RotateItemToRoad(item);
            }
        }
        else
        {
            Debug.LogWarning("Items are not null.");
        }
    }
}
