/*
 * Lays the ground and the decoration of the grid for the current EnvironmentTheme. Grid items and
 * road cells are marked occupied through AddItem and RemoveItem. The theme's wall decorator then
 * puts border pieces on the free cells around them and fills the rest of the grid with its
 * catch-all brushes; a theme with a terrain decorator also has it fill the cells away from items,
 * out to the theme's fill margin around the grid. Ground tiles lie under the cells of each item,
 * picked by the cell's place in the item's footprint. Between QueueChanges and
 * StopQueuingChangesAndFlush changes are only recorded, and painted once at the flush.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GridDecoratorManager : MonoBehaviourSingleton<GridDecoratorManager>
{
	private const int DESIGN_MODE_PREWARM_COUNT = 4;

	private EnvironmentTheme m_theme;
	private bool[,] m_occupied = new bool[GridSystemConstants.GRID_SIZE_X, GridSystemConstants.GRID_SIZE_Z];
	private Dictionary<GridCoordinates, GameObject> m_groundTiles = new Dictionary<GridCoordinates, GameObject>();
	private bool m_isQueuing;
	private bool m_isDirty;
	private bool m_clearOpenArea;
	private Transform m_groundContainer;
	private Transform m_decorationContainer;

	public EnvironmentTheme theme
	{
		get { return m_theme; }
	}

	private Transform groundContainer
	{
		get
		{
			if (m_groundContainer == null)
			{
				m_groundContainer = CreateContainer("groundTileContainer");
			}
			return m_groundContainer;
		}
	}

	private Transform decorationContainer
	{
		get
		{
			if (m_decorationContainer == null)
			{
				m_decorationContainer = CreateContainer("decorationContainer");
			}
			return m_decorationContainer;
		}
	}

	private Transform CreateContainer(string containerName)
	{
		GameObject container = new GameObject(containerName);
		container.transform.SetParent(transform, false);
		return container.transform;
	}

	#region Theme

	/// <summary>
	/// Takes away what the previous theme laid and starts over with an empty grid.
	/// </summary>
	public void UseEnvironmentTheme(EnvironmentTheme theme)
	{
		if (m_theme != null)
		{
			m_theme.wallDecorator.Clear();

			if (m_theme.terrainDecorator != null)
			{
				m_theme.terrainDecorator.Clear();
			}
		}

		foreach (GridCoordinates coords in new List<GridCoordinates>(m_groundTiles.Keys))
		{
			ClearGroundTile(coords);
		}

		m_theme = theme;
		m_occupied = new bool[GridSystemConstants.GRID_SIZE_X, GridSystemConstants.GRID_SIZE_Z];
		m_clearOpenArea = false;
		m_isDirty = false;
	}

	/// <summary>
	/// Design mode lays and clears ground tiles at every move, so the pool gets some of each
	/// ground tile of the theme ready.
	/// </summary>
	public void OptimizeForDesignMode()
	{
		if (m_theme == null)
		{
			return;
		}

		foreach (EnvironmentTheme.GroundTileType groundTileType in Enum.GetValues(typeof(EnvironmentTheme.GroundTileType)))
		{
			string path = m_theme.PickGroundPrefabPath(groundTileType);
			if (!string.IsNullOrEmpty(path))
			{
				MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm(path, DESIGN_MODE_PREWARM_COUNT);
			}
		}
	}

	#endregion

	#region Occupied cells

	public void QueueChanges()
	{
		m_isQueuing = true;
	}

	public void StopQueuingChangesAndFlush()
	{
		m_isQueuing = false;

		if (m_isDirty)
		{
			RefreshTerrain();
		}
	}

	public void AddItem(int x, int z, int width, int depth)
	{
		SetOccupied(x, z, width, depth, true);
	}

	public void RemoveItem(int x, int z, int width, int depth)
	{
		SetOccupied(x, z, width, depth, false);
	}

	private void SetOccupied(int x, int z, int width, int depth, bool occupied)
	{
		for (int i = x; i < x + width; i++)
		{
			for (int j = z; j < z + depth; j++)
			{
				if (GridUtil.AreCoordinatesWithinGridBounds(new GridCoordinates(i, j)))
				{
					m_occupied[i, j] = occupied;
				}
			}
		}

		m_isDirty = true;

		if (!m_isQueuing)
		{
			RefreshTerrain();
		}
	}

	private bool IsOccupied(int x, int z)
	{
		return GridUtil.AreCoordinatesWithinGridBounds(new GridCoordinates(x, z)) && m_occupied[x, z];
	}

	#endregion

	#region Decoration

	/// <summary>
	/// From now on the free cells of the buildable area get the open ground brush, or nothing,
	/// instead of wilderness. They are repainted now, or at the next flush.
	/// </summary>
	public void ClearOpenArea(bool refreshNow)
	{
		m_clearOpenArea = true;
		m_isDirty = true;

		if (refreshNow)
		{
			RefreshTerrain();
		}
	}

	public void RefreshTerrain()
	{
		m_isDirty = false;

		if (m_theme == null)
		{
			return;
		}

		int fillX = m_theme.usesTerrainDecorator ? m_theme.fillX : 0;
		int fillZ = m_theme.usesTerrainDecorator ? m_theme.fillZ : 0;

		for (int x = -fillX; x < GridSystemConstants.GRID_SIZE_X + fillX; x++)
		{
			for (int z = -fillZ; z < GridSystemConstants.GRID_SIZE_Z + fillZ; z++)
			{
				GridCoordinates coords = new GridCoordinates(x, z);
				bool isClearedOpen = m_clearOpenArea && GridHelper.instance.AreCoordinatesWithinBuildableBounds(coords);

				if (GridUtil.AreCoordinatesWithinGridBounds(coords))
				{
					m_theme.wallDecorator.Decorate(x, z, IsOccupied, isClearedOpen, decorationContainer, m_theme);
				}

				if (m_theme.usesTerrainDecorator)
				{
					m_theme.terrainDecorator.Decorate(x, z, IsOccupied, isClearedOpen, decorationContainer, m_theme);
				}
			}
		}
	}

	/// <summary>
	/// Fills the theme's fill margin around the grid with wilderness, for themes whose terrain
	/// decorator does not already cover it.
	/// </summary>
	public void FillInAroundItems()
	{
		if (m_theme == null)
		{
			return;
		}

		for (int x = -m_theme.fillX; x < GridSystemConstants.GRID_SIZE_X + m_theme.fillX; x++)
		{
			for (int z = -m_theme.fillZ; z < GridSystemConstants.GRID_SIZE_Z + m_theme.fillZ; z++)
			{
				if (!GridUtil.AreCoordinatesWithinGridBounds(new GridCoordinates(x, z)))
				{
					m_theme.wallDecorator.Paint(x, z, TownTileSet.WILDERNESS, 0, decorationContainer, m_theme);
				}
			}
		}
	}

	#endregion

	#region Ground tiles

	public void CreateGroundTile(GridCoordinates coords, GameObject item)
	{
		ClearGroundTile(coords);

		if (m_theme == null)
		{
			return;
		}

		int rotation;
		string path = m_theme.PickGroundPrefabPath(GetGroundTileType(coords, item, out rotation));
		GameObject tile = string.IsNullOrEmpty(path) ? null : MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(path);

		if (tile != null)
		{
			tile.transform.SetParent(groundContainer, false);
			tile.transform.position = GridUtil.GetTransformPosition(coords, 1);
			tile.transform.rotation = Quaternion.Euler(0f, rotation * 90f, 0f);
			m_theme.OnInstantiateGameObject(tile);

			m_groundTiles[coords] = tile;
		}
	}

	public void ClearGroundTile(GridCoordinates coords)
	{
		GameObject tile;

		if (m_groundTiles.TryGetValue(coords, out tile) && tile != null)
		{
			MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(tile);
		}

		m_groundTiles.Remove(coords);
	}

	/// <summary>
	/// The ground tiles under a footprint of size cells from coords.
	/// </summary>
	public List<GameObject> GetTilesAt(GridCoordinates coords, int size)
	{
		List<GameObject> tiles = new List<GameObject>();

		for (int x = coords.x; x < coords.x + size; x++)
		{
			for (int z = coords.z; z < coords.z + size; z++)
			{
				GameObject tile;
				if (m_groundTiles.TryGetValue(new GridCoordinates(x, z), out tile) && tile != null)
				{
					tiles.Add(tile);
				}
			}
		}

		return tiles;
	}

	/// <summary>
	/// A one-cell item (or a cell of no known item) takes the single tile. In a larger footprint
	/// the corner cells take the corner tile, the other border cells the edge tile and the inner
	/// cells the center tile, turned as the tile sets' sides (-x, +z, +x, -z) and corners.
	/// </summary>
	private EnvironmentTheme.GroundTileType GetGroundTileType(GridCoordinates coords, GameObject item, out int rotation)
	{
		rotation = 0;

		GridItemModel model = ItemUtil.GetItemModel(item, true) as GridItemModel;
		GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item, true);

		if (model == null || footprint == null || footprint.FootprintSize <= 1)
		{
			return EnvironmentTheme.GroundTileType.Single;
		}

		int last = footprint.FootprintSize - 1;
		bool minX = coords.x == model.coords.x;
		bool maxX = coords.x == model.coords.x + last;
		bool minZ = coords.z == model.coords.z;
		bool maxZ = coords.z == model.coords.z + last;

		if ((minX || maxX) && (minZ || maxZ))
		{
			rotation = minX ? (maxZ ? 0 : 3) : (maxZ ? 1 : 2);
			return EnvironmentTheme.GroundTileType.Corner;
		}

		if (minX || maxX || minZ || maxZ)
		{
			rotation = minX ? 0 : (maxZ ? 1 : (maxX ? 2 : 3));
			return EnvironmentTheme.GroundTileType.Edge;
		}

		return EnvironmentTheme.GroundTileType.Center;
	}

	#endregion
}
