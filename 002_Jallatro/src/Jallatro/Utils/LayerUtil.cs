/*
 * Layer tests and changes. A layer is an index from 0 to 31 (the constants of Layers); a layer mask
 * has bit 1 << layer set for each layer it includes.
 */
using UnityEngine;

namespace Jallatro.Utils
{
	public class LayerUtil
	{
		public static int IncludeLayers(params int[] layers)
		{
			int mask = 0;

			foreach (int layer in layers)
			{
				mask |= 1 << layer;
			}

			return mask;
		}

		public static bool IsInLayer(int layer, LayerMask mask)
		{
			return ((int)mask & (1 << layer)) != 0;
		}

		public static bool IsInLayerMask(GameObject go, LayerMask mask)
		{
			return IsInLayer(go.layer, mask);
		}

		/// <summary>
		/// With recursive set, every descendant moves to the layer as well.
		/// </summary>
		public static void SetLayer(GameObject go, int layer, bool recursive = false)
		{
			go.layer = layer;

			if (recursive)
			{
				foreach (Transform child in go.transform)
				{
					SetLayer(child.gameObject, layer, true);
				}
			}
		}
	}
}
