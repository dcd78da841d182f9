/*
 * Keeps a 31 by 25 occupancy grid of placed city items and drives their loading, placement checks
 * and overlay display. Populate or PopulateAsync resets the grid and hands the road data to
 * RoadManager. A coroutine then instantiates the item models in time-sliced batches, registers
 * each one through AddItemToGrid, and runs a staged finish that refreshes fences, roads and gates
 * before flushing queued GridDecoratorManager changes. AddItemToGrid and RemoveItemFromGrid keep
 * the grid cells, the item list, the fences between neighbouring items and the decorator's ground
 * data in step, and every move goes through them. Editing uses SaveState, RestoreState and
 * GetModifiedItems snapshots, while RefreshValidationState checks each draggable item against the
 * road and draws pooled squares while the grid lines are shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GridSystemManager : MonoBehaviour
{

	public const int EXTRA_ITEMS_LOADED = 6;
	
	public GameObject GridLinesPrefab;
	public GameObject GridValidationPrefab;
	
	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one the static accessor returns.
	/// </summary>
	private static GridSystemManager m_instance;

	/// <summary>
	/// Every item registered through AddItemToGrid. Adding has no duplicate check, so an item
	/// already in the list must be removed before it is re-added, as RefreshItemInGrid does.
	/// </summary>
	private List<GameObject> m_items = new List<GameObject>();
	/// <summary>
	/// Indexed [x, z]. Each cell holds the items whose footprint covers it. A cell stays null until
	/// the first item lands on it, so readers must handle both null and empty lists.
	/// </summary>
	private List<GameObject>[,] m_grid;
	/// <summary>
	/// Per-item model snapshots taken by SaveState. RestoreState and GetModifiedItems compare live
	/// models against them.
	/// </summary>
	private Dictionary<GameObject, GridItemModel> m_savedState = new Dictionary<GameObject, GridItemModel>();
	
	/// <summary>
	/// Built in SetupRoads from the start grid coordinates. It is always added to the instantiated
	/// models, so the start item exists even when the saved data has none.
	/// </summary>
	private GridItemModel m_startItemModel;
	private GridItemModel m_endItemModel;
	private RoadItemModel m_roadItemModel;
	private GameObject m_startItem;
	private GameObject m_endItem;
	private GameObject m_keepItem;
	private GameObject m_gridLines;
	
	/// <summary>
	/// Last result of IsItemAdjacentToRoadAndNonOverlapping for each item, written by
	/// RefreshValidationState and read by IsGridValid.
	/// </summary>
	private Dictionary<GameObject, bool> m_validationState;
	/// <summary>
	/// Pooled overlay squares, one per draggable item. Entries exist only while the overlay is
	/// visible; HideOverlay returns them to the pool and empties the map.
	/// </summary>
	private Dictionary<GameObject, GridValidationSquare> m_validationHighlights;
	
	/// <summary>
	/// Created once on the first populate and reused afterwards, so all fences between items share
	/// one parent object.
	/// </summary>
	private GameObject m_connectedItemsGameObjectContainer;
	
	/// <summary>
	/// Links two neighbouring items to the fence drawn between them, so the fence can be destroyed
	/// when either item leaves the grid.
	/// </summary>
	protected class ConnectedItem
	{
		public GameObject itemA;
		public GameObject itemB;
		public GameObject fence;
	}
	
	private List<ConnectedItem> m_connectedItems = new List<ConnectedItem>();
	
	/// <summary>
	/// Goes false at the start of each populate and true only after FinishSetup has run, so callers
	/// of the non-waiting Populate can poll it.
	/// </summary>
	public bool hasCompletedSetup {get { return m_hasCompletedSetup; }}
	private bool m_hasCompletedSetup = false;

	public List<GameObject> items
	{
		get
		{
			return m_items;
		}
	}
	
	public List<GameObject>[,] grid
	{
		get
		{
			return m_grid;
		}
	}
	
	public GameObject startItem
	{
		get
		{
			return m_startItem;
		}
	}
	
	public GameObject endItem
	{
		get
		{
			return m_endItem;
		}
	}
	
	public GameObject keepItem
	{
		get
		{
			return m_keepItem;
		}
	}
	
	public static GridSystemManager instance
	{
		get
		{
			return m_instance;
		}
	}
	
	private void Awake()
	{
		m_instance = this;
	}

	/// <summary>
	/// Items instantiated during the current load, in load order. Each populate replaces the list.
	/// </summary>
	public List<GameObject> addedGameObjects;

	/// <summary>
	/// Passed to ItemUtil.InstantiateItem for every model and triggers the decorator's design-mode
	/// setup.
	/// </summary>
	private bool m_isEditMode = false;

	/// <summary>
	/// Returns before loading finishes: InstantiateItems only starts the coroutine. Use
	/// PopulateAsync to wait, or poll hasCompletedSetup.
	/// </summary>
	public void Populate(List<ItemModel> models, bool editMode = false)
	{
		m_hasCompletedSetup = false;

		m_isEditMode = editMode;

		if (m_isEditMode) { 
			GridDecoratorManager.instance.OptimizeForDesignMode();	
		}

		// Decorator changes stay queued for the whole load. FinishSetup flushes them once, after
		// all items and road parts are in place.
		GridDecoratorManager.instance.QueueChanges();
		
		addedGameObjects = new List<GameObject>();
		// Old cell contents are dropped, but m_items, m_connectedItems and the start, end and keep
		// references are not reset here.
		m_grid = new List<GameObject>[31, 25];
		
		if (m_connectedItemsGameObjectContainer == null)
		{
			m_connectedItemsGameObjectContainer = new GameObject();
			m_connectedItemsGameObjectContainer.name = "ConnectedItemsContainer";
		}
		
		// With null models the grid is cleared but nothing is loaded, and FinishSetup never runs,
		// so hasCompletedSetup stays false.
		if (models != null)
		{
			SetupRoads(models);
			InstantiateItems(models);
		}

	}
	
	/// <summary>
	/// Same steps as Populate, but it yields until every item is instantiated and FinishSetup has
	/// completed.
	/// </summary>
	public IEnumerator PopulateAsync(List<ItemModel> models, bool editMode = false)
	{
		m_hasCompletedSetup = false;
		m_isEditMode = editMode;
		if (m_isEditMode) { 
			GridDecoratorManager.instance.OptimizeForDesignMode();	
		}
		GridDecoratorManager.instance.QueueChanges();
		
		addedGameObjects = new List<GameObject>();
		m_grid = new List<GameObject>[31, 25];
		
		if (m_connectedItemsGameObjectContainer == null)
		{
			m_connectedItemsGameObjectContainer = new GameObject();
			m_connectedItemsGameObjectContainer.name = "ConnectedItemsContainer";
		}
		
		if (models != null)
		{
			SetupRoads(models);
			yield return StartCoroutine(InstantiateItemsOverMultiFrames(models, true));
		}
	}

	/// <summary>
	/// Only in a PVP battle, as read from the user's battle manifest, are items sitting on road
	/// cells removed through RoadManager.
	/// </summary>
	private void PruneBadBuildings(){
		if(UserManager.instance != null && UserManager.instance.battleManifest != null && UserManager.instance.battleManifest.isPVPBattle ){
			RoadManager.instance.RemoveAnyItemsOnRoad();
		}
	}

	/// <summary>
	/// Runs the road refreshes in three phases, fences then roads then gates. A broadcast and an
	/// end-of-frame wait follow each phase, which spreads the work over frames and lets listeners
	/// update loading progress.
	/// </summary>
	private IEnumerator FinishSetup()
	{
		PruneBadBuildings();
		RoadManager.instance.RefreshFences();
		BroadcastItemFinishedLoading();

		yield return new WaitForEndOfFrame();

		RoadManager.instance.RefreshRoads();
		BroadcastItemFinishedLoading();

		yield return new WaitForEndOfFrame();
		
		RoadManager.instance.RefreshGates();
		BroadcastItemFinishedLoading();

		yield return new WaitForEndOfFrame();

		
		// The keep is found in ProcessItem by model type. A load without one only logs an error,
		// and setup carries on.
		if (m_keepItem == null)
		{
			Debug.LogError("No keep found");
		}

		System.DateTime gridDecoratorStartTime = System.DateTime.UtcNow;

		if (GridDecoratorManager.instance.theme.clearsOpenArea)
		{
			GridDecoratorManager.instance.ClearOpenArea(false);
		}
		// Pairs with the QueueChanges call made at the start of the populate, applying every
		// ground change gathered during loading.
		GridDecoratorManager.instance.StopQueuingChangesAndFlush();

		LogTimingMessage("Grid decorator took " + (System.DateTime.UtcNow - gridDecoratorStartTime).Milliseconds + "ms");
		
		BroadcastItemFinishedLoading();


		// Messenger is only called when a listener is registered, here and in
		// BroadcastItemFinishedLoading.
		if (Messenger.HasListener("WORLD_READY"))
			Messenger.Broadcast("WORLD_READY");

		// Themes that use the terrain decorator skip filling in around the items.
		if (!GridDecoratorManager.instance.theme.usesTerrainDecorator)
		{
			GridDecoratorManager.instance.FillInAroundItems();
		}
	}

	/// <summary>
	/// Writes the message to the Unity log only when the local showTimingLogs flag is true.
	/// </summary>
	private void LogTimingMessage(string timeMessage)
	{
		bool showTimingLogs = false;
		if (showTimingLogs)
		{
			Debug.Log(timeMessage);
		}
	}
	
	/// <summary>
	/// The first RoadItemModel in the list is used. Extra road items and a missing one are only
	/// logged, and with none RoadManager receives a null road model.
	/// </summary>
	public void SetupRoads(List<ItemModel> models)
	{
		RoadItemModel roadItemModel = null;

		List<RoadItemModel> filteredModels = ItemUtil.FilterItemsOfType<RoadItemModel>(models);

		if(filteredModels.Count > 0)
		{
			roadItemModel = (RoadItemModel)filteredModels[0];
			
			if(filteredModels.Count > 1)
			{
				Debug.LogWarning("User has more than one road item.  This is a problem.");
			}		
		}
		else
		{
			Debug.LogWarning("User has no road item.  This is a really big problem.");
		}





		// The start model is always built from GridHelper's start coordinates and never read from
		// the saved models.
		m_startItemModel = new GridItemModel()
		{
			name = "start",
			isInWorld = true,
				coords = GridHelper.instance.GetStartGridCoordinates()
		};
		
		// A saved model named "road_end" takes priority. Otherwise a default end model is built at
		// GridHelper's end coordinates.
		m_endItemModel = (GridItemModel)ItemUtil.FilterItemByName(models, "road_end");
		if (m_endItemModel == null)
		{
			m_endItemModel = new GridItemModel()
			{
				name = "road_end",
				isInWorld = true,
				coords = GridHelper.instance.GetEndGridCoordinates()
			};
		}
		
		m_roadItemModel = roadItemModel;
		
		RoadManager.instance.Populate(m_roadItemModel, m_startItemModel, m_endItemModel, GridDecoratorManager.instance.theme);
	}
	
	private void InstantiateItems(List<ItemModel> models)
	{
		StartCoroutine(InstantiateItemsOverMultiFrames(models, true));
	}

	/// <summary>
	/// Gravity is zeroed until one second after setup completes, so physics objects do not move
	/// while their surroundings are still being built. Loading works against a 50 ms budget: once
	/// that runs out it yields, then keeps going in the next slice.
	/// </summary>
	private IEnumerator InstantiateItemsOverMultiFrames(List<ItemModel> models, bool lazierLoad)
	{
		//Reset gravity until all items are fully loaded.




		Physics.gravity = Vector3.zero;
		
		yield return new WaitForEndOfFrame();

		GameObject cityGO = GameHelper.GetCityGameObject();

		// Only grid models placed in the world are loaded. The start and end models are added at
		// the end, so they are instantiated after all other items.
		List<GridItemModel> gridItemModels = ItemUtil.FilterGridItemsInWorld(models);
		gridItemModels.Add(m_startItemModel);
		gridItemModels.Add(m_endItemModel);

		int millisecondsBeforeYield = 50;

		System.DateTime timeOfInstantiateStart = System.DateTime.UtcNow;
		System.DateTime timeForNextYield = System.DateTime.UtcNow.AddMilliseconds(millisecondsBeforeYield);
		int loadCount = 0;
		int totalLoaded = 0;

		List<GameObject> gridItems = new List<GameObject>();

		foreach (GridItemModel gridItemModel in gridItemModels)
		{
			// In the user city scene, each item waits for DialogManager's interaction check before
			// instantiation.
			if(GameHelper.GetGameManagerComponent<UserCitySceneController>() != null)
			{
				yield return StartCoroutine(DialogManager.instance.CheckForDialogInteraction());
			}
			// A null result skips grid registration, but the item still counts towards the totals
			// and still triggers a broadcast.
			GameObject gridItem = ItemUtil.InstantiateItem(gridItemModel, m_isEditMode, GridDecoratorManager.instance.theme);
			if(gridItem != null){

				gridItems.Add(gridItem);

			}
			loadCount++;
			totalLoaded++;

			if (gridItem != null)
			{
				if (cityGO != null){
					gridItem.transform.parent = cityGO.transform; 
				}

				ProcessItem(gridItem);
				addedGameObjects.Add(gridItem);
				RoadManager.instance.RotateItemToRoad(gridItem);
			}




			// In lazier mode the wait is twice the time elapsed past the old deadline, capped at 3
			// seconds. Checked 20 ms after the deadline, the coroutine waits 0.04 s. Otherwise it
			// yields only until the end of the frame.
			if (System.DateTime.UtcNow > timeForNextYield)
			{

				LogTimingMessage("Loaded " + loadCount + " before needing to take a break");
				loadCount = 0;
				System.DateTime previousYieldDeadline = timeForNextYield;
				timeForNextYield = System.DateTime.UtcNow.AddMilliseconds(millisecondsBeforeYield);

				if (lazierLoad)
				{
					float timeToYield = Mathf.Min((float)System.DateTime.UtcNow.Subtract(previousYieldDeadline).TotalSeconds *2, 3);

					yield return new WaitForSeconds(timeToYield);
				}
				else
				{
					yield return new WaitForEndOfFrame();
				}
			}

			BroadcastItemFinishedLoading();
		}

		
		LogTimingMessage("Time of instantiate complete " + (System.DateTime.UtcNow - timeOfInstantiateStart).Milliseconds + "ms");
		// Runs after every model has been handled, because the fence, road and gate refreshes need
		// the full grid.
		yield return StartCoroutine(FinishSetup());

		m_hasCompletedSetup = true;

		// Gravity comes back one second after setup completes.
		yield return new WaitForSeconds(1);
		Physics.gravity = GameConstants.Gravity;
	}

	private void BroadcastItemFinishedLoading()
	{
		if(Messenger.HasListener("ITEM_FINISHED_LOADING"))
			Messenger.Broadcast("ITEM_FINISHED_LOADING");
	}
	
	/// <summary>
	/// Applies the model's stored rotation, records the item if it is the road start, road end or
	/// keep, and then places it. The keep is forced to rotation 3 whatever its saved rotation is.
	/// </summary>
	private void ProcessItem(GameObject gridItem)
	{
		GridItemModel itemModel = ItemUtil.GetItemModel(gridItem) as GridItemModel;
		ItemUtil.RotateItem(gridItem, itemModel.rotation);
		
		if (itemModel != null)
		{
			if (BuildingItemUtil.IsRoadStart(itemModel))
			{
				m_startItem = gridItem;
			}
			else if (BuildingItemUtil.IsRoadEnd(itemModel))
			{
				m_endItem = gridItem;
			}
			else if (BuildingItemUtil.IsKeep(itemModel))
			{
				m_keepItem = gridItem;
				ItemUtil.RotateItem(m_keepItem, 3);
			}
		}
		
		// Repositioned to its grid coordinates, with no validation refresh and no decorator
		// queuing of its own, because the load already holds the queue open.
		AddItemToGrid(gridItem, true, false, false);
	}
	
	/// <summary>
	/// Looks at the ring of cells just outside the item's square footprint, skipping the four
	/// corners, and creates a fence towards each neighbour found there. Start and end items, and
	/// items with DisableFenceTile, get no fences.
	/// </summary>
	private void AddPossibleConnectedItem(GameObject item)
	{
		if (item == m_endItem)
		{
			return;
		}

		if (item == m_startItem)
		{
			return;
		}

		if (item.GetComponent<DisableFenceTile>() != null)
		{
			return;
		}
		
		GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item);
		GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;
		
		// For a size 2 footprint at (5,5), the ring runs from 4 to 7 on both axes. The edge cells
		// checked are (4,5), (4,6), (7,5), (7,6), (5,4), (6,4), (5,7) and (6,7).
		int xMin = itemModel.coords.x - 1;
		int xMax = itemModel.coords.x + footprint.FootprintSize;
		int zMin = itemModel.coords.z - 1;
		int zMax = itemModel.coords.z + footprint.FootprintSize;
		
		for (int x = xMin; x <= xMax; x++)
		{
			for (int z = zMin; z <= zMax; z++)
			{
				// Together these two checks skip every cell that is not on the ring's outer
				// border. The four checks that follow drop the corners.
				if (x > xMin && x < xMax && z != zMin && z != zMax)
				{
					continue;
				}
				
				if (z > zMin && z < zMax && x != xMin && x != xMax)
				{
					continue;
				}
				
				if (x == xMin && z == zMin)
				{
					continue;
				}
				
				if (x == xMin && z == zMax)
				{
					continue;
				}
				
				if (x == xMax && z == zMin)
				{
					continue;
				}
				
				if (x == xMax && z == zMax)
				{
					continue;
				}
				
				GridCoordinates coordsToThisItem = new GridCoordinates(x, z);
				if (!GridUtil.AreCoordinatesWithinGridBounds(coordsToThisItem))
				{
					continue;
				}

				// Runs before AddItemToGrid writes this item's own cells, so only neighbours
				// already in the grid are found.
				List<GameObject> itemsAtCoordinates = m_grid[x, z];
				if (itemsAtCoordinates == null)
				{
					continue;
				}
				
				if (itemsAtCoordinates.Count == 0)
				{
					continue;
				}
				
				// Only the first item in each neighbouring cell gets a fence.
				GameObject itemWithFence = itemsAtCoordinates[0];
				
				if (itemWithFence == item)
				{
					continue;
				}

				// A neighbour with DisableFenceTile ends the whole scan. Fences made earlier in
				// the ring stay, and no more are added for this item.
				if (itemWithFence.GetComponent<DisableFenceTile>() != null)
				{   
					return; 
				}

				DraggableObjectBehaviour dragComponent = GameObjectUtil.GetComponent<DraggableObjectBehaviour>(itemWithFence, true);
				if (item == m_endItem && (dragComponent == null || !dragComponent.IsDraggable))
				{
					continue;
				}

				dragComponent = GameObjectUtil.GetComponent<DraggableObjectBehaviour>(item, true);
				if (itemWithFence == m_endItem && (dragComponent == null || !dragComponent.IsDraggable))
				{
					continue;
				}
				
				// Pulls the ring cell one step inward, onto this item's own edge cell. The fence
				// therefore runs from (5,5) to (4,5) for the ring cell (4,5).
				int xOffset = x;
				int zOffset = z;
				
				if (x == xMin)
				{
					xOffset += 1;
				}
				
				if (x == xMax)
				{
					xOffset -= 1;
				}
				
				if (z == zMin)
				{
					zOffset += 1;
				}
				
				if (z == zMax)
				{
					zOffset -= 1;
				}
				
				GridCoordinates coordsToOffsetItem = new GridCoordinates(xOffset, zOffset);
				GameObject fence = FenceHelper.CreateFence(coordsToOffsetItem, coordsToThisItem, m_connectedItemsGameObjectContainer);
				fence.name = "interplot_fence__from_ " + coordsToOffsetItem.x + "-" + coordsToOffsetItem.z + "_to_" + x + "-" + z;
				ConnectedItem connectedItem = new ConnectedItem()
				{
					itemA = item,
					itemB = itemWithFence,
					fence = fence
				};
				
				m_connectedItems.Add(connectedItem);
			}
		}
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not shift entries still to be visited. It destroys every
	/// fence where the item is on either side.
	/// </summary>
	private void RemovePossibleConnectedItem(GameObject item)
	{
		for (int i = m_connectedItems.Count - 1; i >= 0; i--)
		{
			ConnectedItem connectedItem = m_connectedItems[i];
			if (connectedItem.itemA == item || connectedItem.itemB == item)
			{
				if (connectedItem.fence != null)
				{
					Destroy(connectedItem.fence);
				}
				
				connectedItem.itemA = null;
				connectedItem.itemB = null;
				m_connectedItems.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Records the item in every in-bounds cell of its size by size footprint, starting at the
	/// model's coords. It also adds fences and tells the decorator about the area. An item with no
	/// GridItemModel or no GridFootprint is only logged, and nothing is changed.
	/// </summary>
	public void AddItemToGrid(GameObject item, bool reposition = false, bool refreshValidationState = false, bool queueDecoratorChanges = true)
	{
		if (m_grid != null)
		{
			
			if (item != null)
			{
				GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;
				if (itemModel != null)
				{
					GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item);
					if (footprint != null)
					{
						m_items.Add(item);
						
						// Called before the item's cells are filled, see AddPossibleConnectedItem.
						AddPossibleConnectedItem(item);
						
						// When false, the caller must already hold the decorator queue open and
						// flush it later, as the populate path does.
						if (queueDecoratorChanges)
						{
							GridDecoratorManager.instance.QueueChanges();
						}
						GridDecoratorManager.instance.AddItem(itemModel.coords.x, itemModel.coords.z, footprint.FootprintSize, footprint.FootprintSize);
						
						for (int i = itemModel.coords.x; i < itemModel.coords.x + footprint.FootprintSize; i++)
						{
							for (int j = itemModel.coords.z; j < itemModel.coords.z + footprint.FootprintSize; j++)
							{
								GridCoordinates itemCoordinates = new GridCoordinates(i, j);
								if (GridUtil.AreCoordinatesWithinGridBounds(itemCoordinates))
								{
									List<GameObject> itemsAtCoordinates = m_grid[i, j];
									if (itemsAtCoordinates == null)
									{
										itemsAtCoordinates = new List<GameObject>();
										m_grid[i, j] = itemsAtCoordinates;
									}

									if (!itemsAtCoordinates.Contains(item))
									{
										itemsAtCoordinates.Add(item);
										DisableGroundTile disableGroundTile = item.GetComponent<DisableGroundTile>();


										// Start and end items, items with DisableGroundTile and
										// road cells get no ground tile. Without a RoadManager,
										// every other cell gets one.
										if ((item!= m_startItem  && item!= m_endItem) && disableGroundTile == null) {

											if (!RoadManager.instance || !RoadManager.instance.IsRoadAtCoordinates(itemCoordinates))
											{
                                                GridDecoratorManager.instance.CreateGroundTile(itemCoordinates, item); 
                                            }
									}
									}								
								}	
								else
								{
									//This is ok if an object has an empty space.
								}
							}
						}
						
						if (reposition)
						{
							GridUtil.RepositionItem(item, itemModel.coords, footprint.FootprintSize);
						}
						
						if (refreshValidationState)
						{
							RefreshValidationState();
						}
						if (queueDecoratorChanges)
						{
							GridDecoratorManager.instance.StopQueuingChangesAndFlush();
						}
					}
					else
					{
						Debug.LogWarning("Item does not have a GridFootprint component.");
					}
				}
				else
				{
					Debug.LogWarning("Item model is not a GridModel.");
				}
			}
			else
			{
				Debug.LogWarning("Item is null.");
			}
		}
		else
		{
			Debug.LogWarning("Grid has not been initialized.");
		}
	}

	/// <summary>
	/// Removes the item by scanning all grid cells rather than its model coords. This still works
	/// after RestoreState has already changed those coords.
	/// </summary>
	public void RemoveItemFromGrid(GameObject item, bool refreshValidationState = false)
	{
		if (m_grid != null)
		{

			if (item != null)
			{
				GridDecoratorManager.instance.QueueChanges();

				for (int i = 0; i < m_grid.GetLength(0); i++)
				{
					for (int j = 0; j < m_grid.GetLength(1); j++)
					{
						List<GameObject> itemsAtCoordinates = m_grid[i, j];
						if (itemsAtCoordinates != null && itemsAtCoordinates.Contains(item))
						{
							itemsAtCoordinates.Remove(item);
							GridCoordinates itemCoordinates = new GridCoordinates(i, j);
							// Once a cell is empty its ground tile is cleared. The decorator is
							// told the 1 by 1 cell is free only when no road runs through it.
							if (itemsAtCoordinates.Count == 0)
							{
								GridDecoratorManager.instance.ClearGroundTile(itemCoordinates);
								if (!RoadManager.instance.IsRoadAtCoordinates(itemCoordinates))
								{
									GridDecoratorManager.instance.RemoveItem(itemCoordinates.x, itemCoordinates.z, 1, 1);
								}
							}
						}
					}
				}
				
				RemovePossibleConnectedItem(item);
				
				m_items.Remove(item);

				
				if (refreshValidationState)
				{
					RefreshValidationState();
				}

				GridDecoratorManager.instance.StopQueuingChangesAndFlush();

			}
			else
			{
				Debug.LogWarning("Item is null.");
			}
		}
		else
		{
			Debug.LogWarning("Grid has not been initialized.");
		}
	}

	/// <summary>
	/// Removing and re-adding picks up new model coords. Fences, gates and the item's road-facing
	/// rotation are refreshed afterwards, because the item's cells have changed.
	/// </summary>
	public void RefreshItemInGrid(GameObject item, bool reposition = false, bool refreshValidationState = false)
	{
		RemoveItemFromGrid(item);
		AddItemToGrid(item, reposition);

		if (RoadManager.instance)
		{
			RoadManager.instance.RefreshFences();
			RoadManager.instance.RefreshGates();
			RoadManager.instance.RotateItemToRoad(item);
		}

		if (refreshValidationState)
		{
			RefreshValidationState();
		}
	}
	
	/// <summary>
	/// Swaps the grid entry and moves any saved state, validation result and highlight square from
	/// the old object to the new one, so edit snapshots and the overlay keep following the
	/// replacement.
	/// </summary>
	public void ReplaceItemInGrid(GameObject oldItem, GameObject newItem)
	{
		RemoveItemFromGrid(oldItem);
		AddItemToGrid(newItem, true, false, true);
		
		if (m_savedState != null && m_savedState.ContainsKey(oldItem))
		{
			m_savedState.Remove(oldItem);
			m_savedState.Add(newItem, ItemUtil.GetItemModel(newItem) as GridItemModel);
		}
		
		if (m_validationState != null && m_validationState.Keys.Contains(oldItem))
		{
			m_validationState[newItem] = m_validationState[oldItem];
			m_validationState.Remove(oldItem);
		}
		
		if (m_validationHighlights != null && m_validationHighlights.Keys.Contains(oldItem))
		{
			m_validationHighlights[newItem] = m_validationHighlights[oldItem];
			m_validationHighlights.Remove(oldItem);
		}
		
		if (RoadManager.instance)
		{
			RoadManager.instance.RotateItemToRoad(newItem);
		}
	}
	
	/// <summary>
	/// Returns the grid's own cell list, not a copy, so changes to it change the grid. Returns null
	/// for cells out of bounds or never filled.
	/// </summary>
	public List<GameObject> GetItemsAtCoordinates(GridCoordinates coords)
	{
		List<GameObject> items = null;
		
		if (GridUtil.AreCoordinatesWithinGridBounds(coords))
		{
			if (coords.x < m_grid.GetLength(0) && coords.z < m_grid.GetLength(1))
			{
				items = m_grid[coords.x, coords.z];
			}
		}
		
		return items;
	}
	
	/// <summary>
	/// Counts only grid items. Road cells are not seen here, unlike in
	/// DoCoordinatesContainAnotherItem.
	/// </summary>
	public bool AreCoordinatesOccupied(GridCoordinates coords)
	{
		bool isOccupied = false;
		
		List<GameObject> itemsAtCoordinates = GetItemsAtCoordinates(coords);
		if (itemsAtCoordinates != null && itemsAtCoordinates.Count > 0)
		{
			isOccupied = true;
		}
		
		return isOccupied;
	}
	
	public bool IsItemAtCoords(GameObject item, GridCoordinates coords)
	{
		bool isItemAtCoords = false;
		
		List<GameObject> itemsAtCoordinates = GetItemsAtCoordinates(coords);
		if (itemsAtCoordinates != null)
		{
			foreach (GameObject itemAtCoordinates in itemsAtCoordinates)
			{
				if (itemAtCoordinates == item)
				{
					isItemAtCoords = true;
					break;
				}
			}
		}
		
		return isItemAtCoords;
	}

	/// <summary>
	/// True when the cell holds any item other than the given one, or when a road runs through it.
	/// Out-of-bounds coords return false.
	/// </summary>
	public bool DoCoordinatesContainAnotherItem(GridCoordinates coords, GameObject item)
	{
		bool isItemAtCoords = false;

		if (GridUtil.AreCoordinatesWithinGridBounds(coords))
		{
			List<GameObject> itemsAtCoordinates = m_grid[coords.x, coords.z];
			if (itemsAtCoordinates != null)
			{
				foreach (GameObject itemAtCoordinates in itemsAtCoordinates)
				{
					if (itemAtCoordinates != item)
					{
						isItemAtCoords = true;
						break;
					}
				}
			}
			
			if (isItemAtCoords == false && RoadManager.instance)
			{
				if (RoadManager.instance.IsRoadAtCoordinates(coords))
				{
					isItemAtCoords = true;
				}
			}
		}

		return isItemAtCoords;
	}
	
	/// <summary>
	/// Draggable items pass only when a road touches one of the four edges just outside the
	/// footprint, corners excluded, and every footprint cell is buildable and free of other items
	/// and roads. Items that are not draggable always pass. Without a RoadManager, draggable items
	/// fail.
	/// </summary>
	private bool IsItemAdjacentToRoadAndNonOverlapping(GameObject item)
	{
		bool isAdjacentToRoad = false;
		
		if (m_grid != null)
		{
			
			if (item != null)
			{
				
				DraggableObjectBehaviour draggableBehaviour = GameObjectUtil.GetComponent<DraggableObjectBehaviour>(item);
				if (!draggableBehaviour || !draggableBehaviour.IsDraggable)
				{
					isAdjacentToRoad = true;
				}
				else if (RoadManager.instance)
				{
					GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item);
					if (footprint != null)
					{
						GridCoordinates originCoords = GridUtil.GetFootprintOrigin(item, footprint.FootprintSize);
						
						bool isRoadFound = false;
						for (int x = originCoords.x; x < originCoords.x + footprint.FootprintSize; x++)
						{
							int y = originCoords.z - 1;
							if (RoadManager.instance.IsRoadAtCoordinates(new GridCoordinates(x, y)))
							{
								isRoadFound = true;
								break;
							}
							
							y = originCoords.z + footprint.FootprintSize;
							if (RoadManager.instance.IsRoadAtCoordinates(new GridCoordinates(x, y)))
							{
								isRoadFound = true;
								break;
							}
						}
						
						if (isRoadFound == false)
						{
							for (int z = originCoords.z; z < originCoords.z + footprint.FootprintSize; z++)
							{
								int x = originCoords.x - 1;
								if (RoadManager.instance.IsRoadAtCoordinates(new GridCoordinates(x, z)))
								{
									isRoadFound = true;
									break;
								}
								
								x = originCoords.x + footprint.FootprintSize;
								if (RoadManager.instance.IsRoadAtCoordinates(new GridCoordinates(x, z)))
								{
									isRoadFound = true;
									break;
								}
							}
						}
						
						if (isRoadFound)
						{
							bool isWithinBuildableBounds = true;
							bool isNonOverlapping = true;
							
							// Setting x to int.MaxValue - 1 before the break ends the outer loop
							// too. After the loop's x++, x becomes int.MaxValue, which fails the
							// loop test.
							for (int x = originCoords.x; x < originCoords.x + footprint.FootprintSize; x++)
							{
								for (int z = originCoords.z; z < originCoords.z + footprint.FootprintSize; z++)
								{
									GridCoordinates coords = new GridCoordinates(x, z);
									
									if (GridHelper.instance.AreCoordinatesWithinBuildableBounds(coords) == false)
									{
										isWithinBuildableBounds = false;
										x = int.MaxValue - 1;
										break;
									}
									
									if (DoCoordinatesContainAnotherItem(coords, item))
									{
										isNonOverlapping = false;
										x = int.MaxValue - 1;
										break;
									}
								}
							}
							
							
							if (isWithinBuildableBounds && isNonOverlapping)
							{
								isAdjacentToRoad = true;
							}
						}
					}
					else
					{
						isAdjacentToRoad = false;
						Debug.LogWarning("Item does not have a GridFootprint component.");
					}
				}
				else
				{
					Debug.LogWarning("RoadManager instance is not set.");
				}
			}
			else
			{
				isAdjacentToRoad = false;
				Debug.LogWarning("Item is null.");
			}
		}
		else
		{
			isAdjacentToRoad = false;
			Debug.LogWarning("Grid has not been initialized.");
		}
		
		return isAdjacentToRoad;
	}
	
	/// <summary>
	/// Rechecks every registered item, stores each result and returns false if any item fails.
	/// Highlight squares are only created or moved while the grid lines are active, so calling this
	/// while hidden only updates the stored results.
	/// </summary>
	public bool RefreshValidationState()
	{
		bool isGridValid = true;
		
		if (m_validationState == null)
		{
			m_validationState = new Dictionary<GameObject, bool>();
		}
		
		if (m_validationHighlights == null)
		{
			m_validationHighlights = new Dictionary<GameObject, GridValidationSquare>();
		}
		
		foreach (GameObject item in m_items)
		{
			bool isItemValid = IsItemAdjacentToRoadAndNonOverlapping(item);
			m_validationState[item] = isItemValid;
			if (!isItemValid)
			{
				isGridValid = false;
			}
			
			if (IsOverlayVisible)
			{
				DraggableObjectBehaviour draggableComponent = GameObjectUtil.GetComponent<DraggableObjectBehaviour>(item, true);
				if (draggableComponent && draggableComponent.IsDraggable)
				{
					GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item);
					if (footprint != null)
					{
						GridValidationSquare validationSquare = null;
						
						if (m_validationHighlights.ContainsKey(item))
						{
							validationSquare = m_validationHighlights[item];
						}
						else if (GridValidationPrefab != null)
						{
							GameObject overlay = ObjectPoolManager.instance.Get(GridValidationPrefab, Vector3.zero, Quaternion.identity);
							overlay.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
						
							validationSquare = GameObjectUtil.GetComponent<GridValidationSquare>(overlay);
							if (validationSquare)
							{
								m_validationHighlights[item] = validationSquare;
								// The square is sized footprint times 10 and placed at origin
								// times 10, at a height of 1, matching the grid-to-world scale
								// used here.
								validationSquare.SetSize(footprint.FootprintSize * 10);
							}
						}
						
						if (validationSquare != null)
						{
							GridCoordinates originCoords = GridUtil.GetFootprintOrigin(item, footprint.FootprintSize);
							validationSquare.transform.position = new Vector3(originCoords.x * 10, 1, originCoords.z * 10);
							
							bool isSelected = false;
							SelectableObjectBehaviour selectableComponent = item.GetComponent<SelectableObjectBehaviour>();
							DraggableObjectBehaviour draggableComponent2 = item.GetComponent<DraggableObjectBehaviour>();
							if (selectableComponent != null && draggableComponent2 != null)
							{
								// An item counts as selected while it is selected or being
								// dragged. Without both components it is never shown as selected.
								isSelected = selectableComponent.IsSelected || draggableComponent2.IsDragging;
							}
							validationSquare.UpdateGrid(isItemValid, isSelected);
						}
					}
				}
			}
		}
		
		return isGridValid;
	}
	
	/// <summary>
	/// Reads only the stored results, so RefreshValidationState must have run first, and
	/// m_validationState must exist. Items with no stored result count as invalid.
	/// </summary>
	public bool IsGridValid()
	{
		bool isValid = true;
		
		foreach (GameObject item in m_items)
		{
			bool isItemValid = false;
			m_validationState.TryGetValue(item, out isItemValid);
			if (!isItemValid)
			{
				isValid = false;
				break;
			}
		}
		
		return isValid;
	}
	
	/// <summary>
	/// Gathers the items in the cells bordering the four edges of the footprint. Union drops
	/// duplicates, so an item touching several edge cells appears once.
	/// </summary>
	private IEnumerable<GameObject> GetAdjacentItems(GameObject item)
	{
		IEnumerable<GameObject> items = new List<GameObject>();
		
		
		
		if (m_grid != null)
		{
			
			if (item != null)
			{
				
				GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item);
				if (footprint != null)
				{
					GridCoordinates originCoords = GridUtil.GetFootprintOrigin(item, footprint.FootprintSize);
					
					for (int x = originCoords.x; x < originCoords.x + footprint.FootprintSize; x++)
					{
						int z = originCoords.z - 1;
						items = items.Union(GetItemsAtCoordinates(new GridCoordinates(x, z)));
						
						z = originCoords.z + footprint.FootprintSize;
						items = items.Union(GetItemsAtCoordinates(new GridCoordinates(x, z)));
					}
					
					for (int z = originCoords.z; z < originCoords.z + footprint.FootprintSize; z++)
					{
						int x = originCoords.x - 1;
						items = items.Union(GetItemsAtCoordinates(new GridCoordinates(x, z)));
						
						x = originCoords.x + footprint.FootprintSize;
						items = items.Union(GetItemsAtCoordinates(new GridCoordinates(x, z)));
					}
				}
				else
				{
					Debug.LogWarning("Item does not have a GridFootprint component.");
				}
			}
			else
			{
				Debug.LogWarning("Item is null.");
			}
		}
		else
		{
			Debug.LogWarning("Grid has not been initialized.");
		}
		
		return items;
	}
	
	/// <summary>
	/// Linear search by objectId. Returns the first registered item that matches, or null.
	/// </summary>
	public GameObject GetGameObject(ItemModel itemModel)
	{
		GameObject gameObject = null;
		
		foreach (GameObject item in m_items)
		{
			ItemModel model = ItemUtil.GetItemModel(item);
			if (model.objectId == itemModel.objectId)
			{
				gameObject = item;
				break;
			}
		}
		
		return gameObject;
	}
	
	/// <summary>
	/// Compares straight-line distances from each footprint cell, starting from the origin, and
	/// keeps the first strictly closer one. For a size 2 item at (3,3) and target (6,3), (3,3) is 3
	/// away and (4,3) is 2, so the result is (4,3).
	/// </summary>
	public GridCoordinates GetClosestCoordsOnItemToOtherCoordinate(GameObject item, GridCoordinates otherCoordinate)
	{
		//get the item's coordinates and footprint.
		GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;
		GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item);
		
		GridCoordinates closestCoords = itemModel.coords;
		float closestDistance = Vector2.Distance(new Vector2((float)closestCoords.x, (float)closestCoords.z), new Vector2((float)otherCoordinate.x, (float)otherCoordinate.z));
		
		for (int i = itemModel.coords.x; i < itemModel.coords.x + footprint.FootprintSize; i++)
		{
			for (int j = itemModel.coords.z; j < itemModel.coords.z + footprint.FootprintSize; j++)
			{
				GridCoordinates itemCoordinates = new GridCoordinates(i, j);
				float distance = Vector2.Distance(new Vector2((float)itemCoordinates.x, (float)itemCoordinates.z), new Vector2((float)otherCoordinate.x, (float)otherCoordinate.z));
				if (distance < closestDistance)
				{
					closestDistance = distance;
					closestCoords = itemCoordinates;
				}
			}
		}
		
		return closestCoords;
	}
	
	/// <summary>
	/// Snaps the item to the placement position. If that spot fails the road and overlap check, it
	/// walks outward in a square spiral, 10 world units per step, for up to 500 steps. On success
	/// it marks the model in-world and stores the new footprint origin.
	/// </summary>
	public bool MoveToPlacementPosition(GameObject item, Vector3 placementPosition)
	{
		bool isMovedToAdjacentSpot = false;
		
		
		item.transform.position = placementPosition;
		
		GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item);
		if (footprint != null)
		{
			GridUtil.SnapItemToGrid(item);
			
			if (IsItemAdjacentToRoadAndNonOverlapping(item))
			{
				isMovedToAdjacentSpot = true;
			}
			else
			{
				// Spiral trace: step +x once, turn and step +z once, then -x twice, -z twice, +x
				// three times, and so on. Each turn maps (x, z) to (-z, x), and the arm grows by
				// one each time the step is along x again.
				int x = 10;
				int z = 0;
				
				int len = 1;
				int cnt = 0;
				for (int i = 0; i < 500; i++)
				{
					float posX = item.transform.position.x + x;
					float posZ = item.transform.position.z + z;
					
					// Each try also sets y to 0. A spot that is never found leaves the item
					// wherever the last step put it.
					item.transform.position = new Vector3(posX, 0, posZ);
					
					if (IsItemAdjacentToRoadAndNonOverlapping(item))
					{
						isMovedToAdjacentSpot = true;
						break;
					}
					
					cnt++;
					if (cnt == len)
					{
						cnt = 0;
						var tmp = x;
						x = -z;
						z = tmp;
						
						if (z == 0)
						{
							len++;
						}
					}
				}
			}
			
			if (isMovedToAdjacentSpot)
			{
				GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;
				if (itemModel != null)
				{
					itemModel.isInWorld = true;
					itemModel.coords = GridUtil.GetFootprintOrigin(item, footprint.FootprintSize);
				}
			}
		}
		else
		{
			Debug.LogWarning("Item does not have a GridFootprint component.");
		}
		
		return isMovedToAdjacentSpot;
	}
	
	/// <summary>
	/// Clones the model of each distinct non-null item found in the grid, then asks RoadManager to
	/// save its own state.
	/// </summary>
	public void SaveState()
	{
		m_savedState.Clear();
		for (int i = 0; i < m_grid.GetLength(0); i++)
		{
			for (int j = 0; j < m_grid.GetLength(1); j++)
			{
				List<GameObject> itemsAtCoordinates = m_grid[i, j];
				if (itemsAtCoordinates != null)
				{
					foreach (GameObject item in itemsAtCoordinates)
					{
						if (item != null && !m_savedState.ContainsKey(item))
						{
							GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;
							if (itemModel != null)
							{
								m_savedState.Add(item, itemModel.Clone() as GridItemModel);
							}
						}
					}
				}
			}
		}
		
		if (RoadManager.instance)
		{
			RoadManager.instance.SaveState();
		}
	}
	
	/// <summary>
	/// The road is restored first, so the road checks in the re-add path see the saved road. Only
	/// items whose coords or rotation differ are moved or rotated.
	/// </summary>
	public void RestoreState()
	{
		if (RoadManager.instance)
		{
			RoadManager.instance.RestoreState();
		}

		foreach (GameObject item in m_savedState.Keys)
		{
			if (item != null)
			{
				GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;
				GridItemModel savedItemModel = m_savedState[item];
				if (itemModel != null)
				{
					if(savedItemModel != null)
					{
						// The coords are changed before RefreshItemInGrid runs, which works
						// because RemoveItemFromGrid finds the item by scanning cells.
						if(itemModel.coords.x != savedItemModel.coords.x || itemModel.coords.z != savedItemModel.coords.z)
						{
							itemModel.coords.x = savedItemModel.coords.x;
							itemModel.coords.z = savedItemModel.coords.z;
							RefreshItemInGrid(item, true);
						}
						
						if(itemModel.rotation != savedItemModel.rotation)
						{
							itemModel.rotation = savedItemModel.rotation;
							ItemUtil.RotateItem(item, itemModel.rotation);
						}
					}
				}
				
				if (RoadManager.instance)
				{
					RoadManager.instance.RotateItemToRoad(item);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the live models, not the snapshots, of saved items whose x, z or rotation differs
	/// from the SaveState copy.
	/// </summary>
	public List<GridItemModel> GetModifiedItems()
	{
		List<GridItemModel> modifiedItems = new List<GridItemModel>();
		foreach (GameObject item in m_savedState.Keys)
		{
			GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;
			GridItemModel savedItemModel = m_savedState[item];
			if (itemModel != null && savedItemModel != null)
			{
				if (itemModel.coords.x != savedItemModel.coords.x || itemModel.coords.z != savedItemModel.coords.z || itemModel.rotation != savedItemModel.rotation)
				{
					modifiedItems.Add(itemModel);
				}
			}
		}
		
		return modifiedItems;
	}
	
	/// <summary>
	/// Scans occupied cells in x-major order, comparing each index against running bounds that
	/// start at the array lengths for the minimums and 0 for the maximums. With no occupied cell
	/// the minimums stay at 31 and 25.
	/// </summary>
	public Rect GetPopulatedGridRect()
	{
		Rect rect = new Rect();
		
		if (m_grid != null)
		{
			int xMin = m_grid.GetLength(0);
			int yMin = m_grid.GetLength(1);
			int xMax = 0;
			int yMax = 0;
			
			for (int x = 0; x < m_grid.GetLength(0); x++)
			{
				for (int y = 0; y < m_grid.GetLength(1); y++)
				{
					List<GameObject> itemsAtCoordinates = m_grid[x, y];
					if (itemsAtCoordinates != null && itemsAtCoordinates.Count > 0)
					{
						if (x < xMin)
						{
							xMin = x;
						}
						else if (x > xMax)
						{
							xMax = x;
						}
						
						if (y < yMin)
						{
							yMin = y;
						}
						else if (y > yMax)
						{
							yMax = y;
						}
					}
				}
			}
			
			rect.xMin = xMin;
			rect.xMax = xMax;
			rect.yMin = yMin;
			rect.yMax = yMax;
		}
		
		return rect;
	}

	/// <summary>
	/// The grid-line object doubles as the overlay's on/off state. RefreshValidationState draws
	/// highlights only while this is true.
	/// </summary>
	public bool IsOverlayVisible
	{
		get
		{
			return m_gridLines != null && m_gridLines.activeSelf;
		}
	}
	
	/// <summary>
	/// The first call builds the grid lines, sized to span the columns strictly between start and
	/// end. With start x 0 and end x 30, the width is 290 and the left edge sits at x 10. Later
	/// calls only reactivate them.
	/// </summary>
	public void ShowOverlay()
	{
		if (m_gridLines == null && GridLinesPrefab != null)
		{
			m_gridLines = Instantiate(GridLinesPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_gridLines.transform.position = new Vector3(0f, 7.61F, 0f);
			m_gridLines.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
			
			
			if (m_startItemModel != null && m_endItemModel != null)
			{
				RectTransform rectTransform = m_gridLines.GetComponent<RectTransform>();
				if (rectTransform)
				{
					int width = (m_endItemModel.coords.x - m_startItemModel.coords.x - 1) * 10;
					int height = 250;
					rectTransform.sizeDelta = new Vector2(width, height);
					
					int xPosition = (m_startItemModel.coords.x + 1) * 10;
					rectTransform.position = new Vector3(xPosition, rectTransform.position.y, rectTransform.position.z);
				}
			}
		}
		else
		{
			m_gridLines.SetActive(true);
		}
		
		SoftenGridLines(true);
		
		// Must run after the lines are active, because highlights are only drawn while the overlay
		// is visible.
		RefreshValidationState();
	}
	
	public void HideOverlay()
	{
		if (m_gridLines != null)
		{
			m_gridLines.SetActive(false);
		}
		
		if (m_validationHighlights != null)
		{
			foreach (GridValidationSquare validation in m_validationHighlights.Values)
			{
				if (validation != null)
				{
					validation.gameObject.SetActive(false);
					ObjectPoolManager.instance.Release(validation.gameObject);
				}
			}
			// Squares go back to the pool and the map is emptied, so the next ShowOverlay fetches
			// fresh ones.
			m_validationHighlights.Clear();
		}
	}
	
	/// <summary>
	/// Alpha 0, the resting look set by ShowOverlay.
	/// </summary>
	public void SoftenGridLines(bool instant = false)
	{
		ChangeGridLines(0.0F, instant);        
	}
	
	/// <summary>
	/// Alpha 0.3, the more visible state.
	/// </summary>
	public void HardenGridLines(bool instant = false)
	{
		ChangeGridLines(0.3F, instant);
	}
	
	/// <summary>
	/// Requires the grid lines to exist, so ShowOverlay must have run. Sets the CanvasGroup alpha
	/// directly, or tweens it from its current value over 0.25 s with LeanTween.
	/// </summary>
	private void ChangeGridLines(float value, bool instant)
	{
		float duration = 0.25f;
		
		CanvasGroup group = m_gridLines.GetComponent<CanvasGroup>();
		if (group != null)
		{
			if (instant)
			{
				group.alpha = value;
			}
			else
			{
				LeanTween
					.value(group.gameObject, group.alpha, value, duration)
					.setOnUpdate((float newAlpha) => {
						group.alpha = newAlpha;
					});
			}
		}
	}
}
