/*
 * Converts between world positions and grid cells 10 world units wide on the x-z plane, and moves
 * items so their square footprint sits on whole cells. A footprint origin is the lowest-x,
 * lowest-z cell of the footprint, while the item's world position is the footprint's center.
 * GetFootprintOrigin and GetTransformPosition are inverses for centered items. SnapItemToGrid
 * chains them to pull a freely placed item onto the nearest cells, and RepositionItem places an
 * item from the coordinates stored in its model.
 */
using UnityEngine;
using Jallatro.Data.Models;

namespace Jallatro.Utils
{
	public class GridUtil
	{
		public GridUtil()
		{
		}

		// Snap a Unity position to a grid coordinate.
		public static GridCoordinates SnapToGrid(Vector3 position)
		{
			GridCoordinates result = new GridCoordinates(SnapToGrid(position.x), SnapToGrid(position.z));
			return result;
		}

		// Snap a Unity position value to a grid coordinate one.
		public static int SnapToGrid(float units)
		{
			// Floors rather than truncates, so negative positions map to negative cells: 25 gives
			// 2 and -5 gives -1.
			return Mathf.FloorToInt(units / 10f);
		}

		public static bool AreCoordinatesWithinGridBounds(GridCoordinates coords)
		{
			// Valid cells run from 0 to 30 on x and from 0 to 24 on z, inclusive.
			return coords.x >= 0 && coords.z >= 0 && coords.x < 31 && coords.z < 25;
		}

		public static int GetFootprintOriginValue(float transformPositionValue, int footprintSize)
		{
			// Subtracts half the footprint from the center and rounds, so position 30 with size 2
			// gives 3 - 1 = 2. RoundToInt sends .5 to the even integer, so position 25 with size 2
			// (1.5) gives 2.
			return Mathf.RoundToInt(transformPositionValue / 10f - footprintSize / 2f);
		}

		public static GridCoordinates GetFootprintOrigin(Vector3 itemPosition, int footprintSize)
		{
			GridCoordinates footprintOrigin = new GridCoordinates(GetFootprintOriginValue(itemPosition.x, footprintSize), GetFootprintOriginValue(itemPosition.z, footprintSize));
			return footprintOrigin;
		}

		public static GridCoordinates GetFootprintOrigin(GameObject item, int footprintSize)
		{
			return GetFootprintOrigin(item.transform.position, footprintSize);
		}

		public static Vector3 GetTransformPosition(GridCoordinates coords, int footprintSize)
		{
			// Inverse of GetFootprintOriginValue: cell 2 with size 2 gives (2 + 1) * 10 = 30; y is
			// always 0.
			float x = (coords.x + footprintSize / 2f) * 10f;
			float z = (coords.z + footprintSize / 2f) * 10f;
			Vector3 position = new Vector3(x, 0f, z);
			return position;
		}

		public static void RepositionItem(GameObject item)
		{
			// Does nothing when the item has no GridItemModel; a missing GridFootprint is warned
			// about both here and by GameObjectUtil.GetComponent.
			GridItemModel itemModel = ItemUtil.GetItemModel(item) as GridItemModel;

			if (itemModel != null)
			{
				GridFootprint gridFootprint = GameObjectUtil.GetComponent<GridFootprint>(item);

				if (gridFootprint != null)
				{
					RepositionItem(item, itemModel.coords, gridFootprint.FootprintSize);
				}
				else
				{
					UnityEngine.Debug.LogWarning("Item does not have a GridFootprint component.");
				}
			}
		}

		public static void RepositionItem(GameObject item, GridCoordinates coords, int footprintSize)
		{
			item.transform.position = GetTransformPosition(coords, footprintSize);
		}

		public static void SnapItemToGrid(GameObject item)
		{
			GridFootprint gridFootprint = GameObjectUtil.GetComponent<GridFootprint>(item);

			if (gridFootprint != null)
			{
				GridCoordinates footprintOrigin = GetFootprintOrigin(item, gridFootprint.FootprintSize);
				RepositionItem(item, footprintOrigin, gridFootprint.FootprintSize);
			}
			else
			{
				UnityEngine.Debug.LogWarning("Item does not have a GridFootprint component.");
			}
		}
	}
}
