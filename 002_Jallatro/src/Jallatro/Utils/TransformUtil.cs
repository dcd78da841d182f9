/*
 * Lookups in a transform hierarchy by name or layer. They return null, or an empty list, when
 * nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Utils
{
	public static class TransformUtil
	{
		/// <summary>
		/// A direct child, or a deeper one by a slash-separated path such as "a/b".
		/// </summary>
		public static Transform FindChild(Transform parent, string childName)
		{
			return parent.Find(childName);
		}

		/// <summary>
		/// Searches all descendants depth-first, so the first match in hierarchy order wins; also
		/// an extension method, as in transform.FindInChildren(name).
		/// </summary>
		public static Transform FindInChildren(this Transform parent, string childName)
		{
			foreach (Transform child in parent)
			{
				if (child.name == childName)
				{
					return child;
				}

				Transform result = FindInChildren(child, childName);

				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// The object itself and all its descendants, inactive ones included, whose layer is layer.
		/// </summary>
		public static List<Transform> FindChildrenWithLayer(GameObject go, int layer)
		{
			List<Transform> result = new List<Transform>();

			foreach (Transform tran in go.GetComponentsInChildren<Transform>(true))
			{
				if (tran.gameObject.layer == layer)
				{
					result.Add(tran);
				}
			}

			return result;
		}
	}
}
