/*
 * Puts a gate across the road beside each building that has one (BuildingItemModel.hasGate): on
 * the first road cell, counted from the road's start, that touches a side of the building's
 * footprint, turned across the road there. A road cell takes one gate only. The building's boss
 * spawn point, or else its first one, holds the gate's key, so the gate opens once that unit dies.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class GateGenerator
{
	public const string GATE_PREFAB_PATH = "Gate";

	public void GenerateGates(List<GridCoordinates> gridPath, GridCoordinates startCoords, GridCoordinates endCoords, GameObject container)
	{
		if (gridPath == null || GridSystemManager.instance == null)
		{
			return;
		}

		List<int> gatedIndices = new List<int>();

		foreach (GameObject item in GridSystemManager.instance.items)
		{
			BuildingItemModel model = ItemUtil.GetItemModel(item, true) as BuildingItemModel;
			GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(item, true);

			if (model == null || !model.hasGate || footprint == null)
			{
				continue;
			}

			int index = gridPath.FindIndex(coords => IsBesideFootprint(coords, model.coords, footprint.FootprintSize));
			if (index < 0 || gatedIndices.Contains(index))
			{
				continue;
			}

			gatedIndices.Add(index);

			GridCoordinates previous = (index > 0) ? gridPath[index - 1] : startCoords;
			GridCoordinates next = (index < gridPath.Count - 1) ? gridPath[index + 1] : endCoords;
			GameObject gate = CreateGate(gridPath[index], previous, next, container);

			if (gate != null)
			{
				GiveKey(item, gate);
			}
		}
	}

	private static bool IsBesideFootprint(GridCoordinates coords, GridCoordinates origin, int size)
	{
		bool alongX = coords.x >= origin.x && coords.x < origin.x + size;
		bool alongZ = coords.z >= origin.z && coords.z < origin.z + size;

		return (alongX && (coords.z == origin.z - 1 || coords.z == origin.z + size)) || (alongZ && (coords.x == origin.x - 1 || coords.x == origin.x + size));
	}

	private static GameObject CreateGate(GridCoordinates coords, GridCoordinates previous, GridCoordinates next, GameObject container)
	{
		GameObject gate = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(GATE_PREFAB_PATH);

		if (gate != null)
		{
			gate.transform.SetParent(container.transform, false);
			gate.transform.position = GridUtil.GetTransformPosition(coords, 1);

			// The road runs along x when its ends differ only in x; on a corner the way in counts.
			bool roadAlongX = (previous.z == next.z) || (previous.x != next.x && previous.z == coords.z);
			gate.transform.rotation = Quaternion.Euler(0f, roadAlongX ? 90f : 0f, 0f);

			EnvironmentTheme theme = MonoBehaviourSingleton<GridDecoratorManager>.instance.theme;
			if (theme != null)
			{
				theme.OnInstantiateGameObject(gate);
			}
		}

		return gate;
	}

	private static void GiveKey(GameObject building, GameObject gate)
	{
		SpawnPoint keyHolder = null;

		foreach (SpawnPoint spawnPoint in building.GetComponentsInChildren<SpawnPoint>())
		{
			if (keyHolder == null || (spawnPoint.IsBoss && !keyHolder.IsBoss))
			{
				keyHolder = spawnPoint;
			}
		}

		if (keyHolder != null)
		{
			keyHolder.SetGate(gate);
		}
	}
}
