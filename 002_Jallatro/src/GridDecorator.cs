/*
 * Paints one tile set over grid cells: each cell holds at most one tile, from the object pool,
 * chosen by the tile set from the cell's occupied neighbours. A cell whose pick has not changed
 * keeps its tile, so repainting the whole grid only touches the cells that changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Utils;

public class GridDecorator
{
	private TownTileSet m_tileSet;
	private Dictionary<GridCoordinates, GameObject> m_tiles = new Dictionary<GridCoordinates, GameObject>();
	private Dictionary<GridCoordinates, string> m_tileKeys = new Dictionary<GridCoordinates, string>();

	public void Initialize(TownTileSet tileSet)
	{
		m_tileSet = tileSet;
	}

	/// <summary>
	/// An occupied cell is cleared; a free one gets the brush its neighbours call for.
	/// </summary>
	public void Decorate(int x, int z, Func<int, int, bool> isOccupied, bool isClearedOpen, Transform container, EnvironmentTheme theme)
	{
		string brushName = null;
		int rotation = 0;

		if (!isOccupied(x, z))
		{
			bool[] sides = { isOccupied(x - 1, z), isOccupied(x, z + 1), isOccupied(x + 1, z), isOccupied(x, z - 1) };
			bool[] corners = { isOccupied(x - 1, z + 1), isOccupied(x + 1, z + 1), isOccupied(x + 1, z - 1), isOccupied(x - 1, z - 1) };
			brushName = m_tileSet.PickBrush(sides, corners, isClearedOpen, out rotation);
		}

		Paint(x, z, brushName, rotation, container, theme);
	}

	public void Paint(int x, int z, string brushName, int rotation, Transform container, EnvironmentTheme theme)
	{
		GridCoordinates coords = new GridCoordinates(x, z);
		string path = m_tileSet.PickPrefabPath(brushName, x * 1000 + z);
		string key = (path != null) ? path + "@" + rotation : null;
		string oldKey;

		m_tileKeys.TryGetValue(coords, out oldKey);
		if (key == oldKey)
		{
			return;
		}

		Erase(coords);

		if (path != null)
		{
			m_tileKeys[coords] = key;

			GameObject tile = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(path);
			if (tile != null)
			{
				tile.transform.SetParent(container, false);
				tile.transform.position = GridUtil.GetTransformPosition(coords, 1);
				tile.transform.rotation = Quaternion.Euler(0f, rotation * 90f, 0f);

				if (theme != null)
				{
					theme.OnInstantiateGameObject(tile);
				}

				m_tiles[coords] = tile;
			}
		}
	}

	public void Clear()
	{
		foreach (GridCoordinates coords in new List<GridCoordinates>(m_tileKeys.Keys))
		{
			Erase(coords);
		}
	}

	private void Erase(GridCoordinates coords)
	{
		GameObject tile;

		if (m_tiles.TryGetValue(coords, out tile) && tile != null)
		{
			MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(tile);
		}

		m_tiles.Remove(coords);
		m_tileKeys.Remove(coords);
	}
}
