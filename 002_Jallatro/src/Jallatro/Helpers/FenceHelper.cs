/*
 * Fences between two neighbouring grid cells: the current theme's fence prefab, from the object
 * pool, standing on the border of the two cells and running along it.
 */
using UnityEngine;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class FenceHelper
	{
		public static GameObject CreateFence(GridCoordinates coords, GridCoordinates neighbor, GameObject container)
		{
			EnvironmentTheme theme = MonoBehaviourSingleton<GridDecoratorManager>.instance.theme;
			GameObject fence = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(theme.fencePrefab);

			if (fence != null)
			{
				fence.transform.SetParent(container.transform, false);
				fence.transform.position = (GridUtil.GetTransformPosition(coords, 1) + GridUtil.GetTransformPosition(neighbor, 1)) * 0.5f;

				// A border between cells that differ in x runs along z.
				fence.transform.rotation = Quaternion.Euler(0f, (coords.x != neighbor.x) ? 90f : 0f, 0f);

				theme.OnInstantiateGameObject(fence);
			}

			return fence;
		}
	}
}
