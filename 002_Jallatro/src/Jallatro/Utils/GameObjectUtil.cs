/*
 * Static helpers over Unity's scene hierarchy: they look up parents, children and components, load
 * and instantiate prefabs, copy components by reflection, toggle active and enabled state, and
 * destroy objects or components. Lookup helpers return null on failure and log a warning unless
 * suppressDebugLog is set, so callers can chain them and test the result once. Destroy helpers
 * choose between immediate and end-of-frame destruction through a flag, and the default for that
 * flag differs between methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using Jallatro.Data.Models;

namespace Jallatro.Utils
{
	/// <summary>
	/// GetParent, FindChild, DestroyChildren, the component lookups and the forwarders at the end are
	/// also extension methods on GameObject, so go.GetParent() and GameObjectUtil.GetParent(go) are
	/// the same call.
	/// </summary>
	public static class GameObjectUtil
	{
		/// <summary>
		/// Callback invoked once for each child that IterateChildren visits.
		/// </summary>
		public delegate void IterateChildHandler(GameObject child);

		/// <summary>
		/// Returns null both for a root object and for a null argument, and logs a warning in
		/// either case unless suppressed.
		/// </summary>
		public static GameObject GetParent(this GameObject go, bool suppressDebugLog = false)
		{
			GameObject result = null;

			if (go != null)
			{
				Transform tran = go.transform.parent;

				if (tran != null)
				{
					result = tran.gameObject;
				}
				else if (!suppressDebugLog)
				{
					Debug.LogWarning("Could not find parent of " + go.name);
				}
			}
			else if (!suppressDebugLog)
			{
				Debug.LogWarning("GameObject is null");
			}

			return result;
		}

		public static void IterateChildren(GameObject gameObject, IterateChildHandler childHandler, bool recursive = false)
		{
			DoIterate(gameObject, childHandler, recursive);
		}

		/// <summary>
		/// Visits depth-first in preorder, so the handler sees a child before any of its
		/// descendants; with recursive false only direct children are visited.
		/// </summary>
		private static void DoIterate(GameObject gameObject, IterateChildHandler childHandler, bool recursive = false)
		{
			foreach (Transform child in gameObject.transform)
			{
				childHandler(child.gameObject);

				if (recursive)
					DoIterate(child.gameObject, childHandler, true);
			}
		}
			
		/// <summary>
		/// The cast yields null when the loaded asset is missing or is not a GameObject, so both
		/// cases give the same warning and a null result.
		/// </summary>
		public static GameObject LoadResource(string resourcePath)
		{
			GameObject go = UltraAssetManager.Load(resourcePath, typeof(GameObject)) as GameObject;

			if (go == null)
			{
				Debug.LogWarning("Could not load resource \"" + resourcePath + "\".");
			}

			return go;
		}

		/// <summary>
		/// Places the copy at the world origin with no rotation, and returns null when the resource
		/// could not be loaded.
		/// </summary>
		public static GameObject InstantiateGameObject(string resourcePath)
		{
			GameObject result = null;
			GameObject go = LoadResource(resourcePath);

			if (go != null)
			{
				result = GameObject.Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
				StripCloneFromGameObjectName(result);
			}

			return result;
		}

		public static void StripCloneFromGameObjectName(GameObject go)
		{
			if (go)
			{
				// Unity appends "(Clone)" to instantiated copies; Replace drops every occurrence,
				// so "Orc(Clone)(Clone)" becomes "Orc".
				go.name = go.name.Replace("(Clone)", string.Empty);
			}
		}

		/// <summary>
		/// Only root objects are destroyed, and their children go with them; FindObjectsOfType does
		/// not return inactive objects, so inactive roots survive, as do objects listed in
		/// exceptions.
		/// </summary>
		public static void DestroyAllGameObjects(bool immediate = false, List<GameObject> exceptions = null)
		{
			GameObject[] oArray = GameObject.FindObjectsOfType<GameObject>();

			foreach (GameObject go in oArray)
			{
				// With immediate destruction, children of an already destroyed root are still in
				// the array and compare equal to null, so the null test keeps their transform from
				// being read.
				if (go != null && go.transform.parent == null)
				{
					if ((exceptions == null || !exceptions.Contains(go)))
					{
						if (immediate)
						{
							GameObject.DestroyImmediate(go);
						}
						else
						{
							GameObject.Destroy(go);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes only the first T on the object itself and does nothing if there is none; unlike
		/// DestroyAllGameObjects, destruction here is immediate by default.
		/// </summary>
		public static void DestroyComponent<T>(GameObject go, bool immediate = true) where T : Component
		{
			T c = go.GetComponent<T>();

			if (c != null)
			{
				if (immediate)
				{
					GameObject.DestroyImmediate(c);
				}
				else
				{
					GameObject.Destroy(c);
				}
			}
		}

		public static void DestroyComponentsInChildren<T>(GameObject go, bool immediate = true) where T : Component
		{
			// Without the includeInactive flag this covers the object itself and its active
			// descendants only.
			T[] cArray = go.GetComponentsInChildren<T>();

			foreach (T c in cArray)
			{
				if (immediate)
				{
					GameObject.DestroyImmediate(c);
				}
				else
				{
					GameObject.Destroy(c);
				}
			}
		}

		public static void EnableCollidersInChildren<T>(GameObject go, bool enabled) where T : Collider
		{
			// Passing true also reaches colliders on inactive descendants.
			T[] cArray = go.GetComponentsInChildren<T>(true);

			foreach (T c in cArray)
			{
				c.enabled = enabled;
			}
		}

		public static void EnableComponentsInChildren<T>(GameObject go, bool enabled) where T : Behaviour
		{
			// Passing true includes inactive descendants, unlike EnableComponentInChildren below,
			// which reaches only active ones.
			T[] cArray = go.GetComponentsInChildren<T>(true);		
		
			foreach (T c in cArray)
			{
				c.enabled = enabled;
			}
		}	
		
		public static void EnableComponentInChildren<T>(GameObject go, bool enabled) where T : Behaviour
		{
			T[] cArray = go.GetComponentsInChildren<T>();
			
			foreach (T c in cArray)
			{
				c.enabled = enabled;
			}
		}

		public static void DestroyChildren(this GameObject go)
		{
			if (go != null)
			{
				// Counts down from the last index so indices stay valid if the child list shrinks;
				// Destroy is deferred to the end of the frame, so the children are still present
				// right after this returns.
				int len = go.transform.childCount;

				for (int i = len - 1; i >= 0; --i)
				{
					Transform tran = go.transform.GetChild(i);

					if (tran)
					{
						GameObject.Destroy(tran.gameObject);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the object or the component is missing; DisableBehaviour and
		/// EnableBehaviour below behave the same way with a fixed value.
		/// </summary>
		public static void SetBehaviourEnabled<T>(GameObject go, bool enabled) where T : Behaviour
		{
			if (go != null)
			{
				Behaviour b = go.GetComponent<T>() as Behaviour;

				if (b != null)
				{
					b.enabled = enabled;
				}
			}
		}

		public static void DisableBehaviour<T>(GameObject go) where T : Behaviour
		{
			if (go != null)
			{
				Behaviour b = go.GetComponent<T>() as Behaviour;
				
				if (b != null)
				{
					b.enabled = false;
				}
			}
		}

		public static void EnableBehaviour<T>(GameObject go) where T : Behaviour
		{
			if (go != null)
			{
				Behaviour b = go.GetComponent<T>() as Behaviour;
				
				if (b != null)
				{
					b.enabled = true;
				}
			}
		}

		public static void DisableAllBehaviours(GameObject go)
		{
			// Disables only Behaviours on this object; components that are not Behaviours, such as
			// colliders and renderers, are left as they are, and so are all children.
			Component[] bArray = go.GetComponents(typeof(Behaviour));

			foreach (Component c in bArray)
			{
				(c as Behaviour).enabled = false;
			}
		}

		/// <summary>
		/// Compares world-space axis-aligned bounds, so rotated boxes are tested by their enclosing
		/// boxes; returns false when either object lacks a BoxCollider.
		/// </summary>
		public static bool DoObjectsIntersect(GameObject go1, GameObject go2)
		{
			bool b = false;

			BoxCollider col1 = go1.GetComponent<BoxCollider>();
			BoxCollider col2 = go2.GetComponent<BoxCollider>();

			if (col1 != null && col2 != null) 
			{
				if (col1.bounds.Intersects(col2.bounds)) 
				{
					b = true;
				}
			}

			return b;
		}

		/// <summary>
		/// Returns the existing T when there is one, so each call adds at most one T.
		/// </summary>
		public static T GetOrCreateComponent<T>(this GameObject go) where T : Component
		{
			T result = go.GetComponent<T>();

			if (result == null)
			{
				result = go.AddComponent<T>();
			}

			return result;
		}

		public static Component GetOrCreateComponent(GameObject go, Type compType)
		{
			Component result = go.GetComponent(compType);
			
			if (result == null)
			{
				result = go.AddComponent(compType);
			}
			
			return result;
		}

		/// <summary>
		/// layer is a layer index, not a bitmask; FindObjectsOfType skips inactive objects, so they
		/// never appear in the result.
		/// </summary>
		public static List<GameObject> FindGameObjectsWithLayer(int layer)
		{
			GameObject[] goList = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];
			List<GameObject> filteredList = new List<GameObject>();

			for (int i = 0; i < goList.Length; i++)
			{
				if (goList[i].layer == layer)
				{
					filteredList.Add(goList[i]);
				}
			}

			return filteredList;
		}	

		public static GameObject FindChild(this GameObject go, string childName, bool suppressDebugLog = false)
		{
			GameObject result = null;
			
			if (go != null)
			{
				// Searches direct children by name; a slash-separated path such as "a/b" reaches
				// deeper descendants.
				Transform tran = go.transform.FindChild(childName);
				
				if (tran != null)
				{
					result = tran.gameObject;
				}
				else if (!suppressDebugLog)
				{
					Debug.LogWarning("Could not find child \"" + childName + "\" of " + go.name);
				}
			}
			else if (!suppressDebugLog)
			{
				Debug.LogWarning("GameObject is null");
			}
			
			return result;
		}

		public static T GetComponent<T>(this GameObject go, bool suppressDebugLog = false) where T : Component
		{
			T result = null;
			
			if (go != null)
			{
				T component = go.GetComponent<T>();

				if (component != null)
				{
					result = component;
				}
				else if (!suppressDebugLog)
				{
					// Passing go as the context lets the console entry select the object.
					Debug.LogWarning(go.name + " does not have a " + typeof(T).Name + " component.", go);
				}
			}
			else if (!suppressDebugLog)
			{
				Debug.LogWarning("GameObject is null", go);
			}
			
			return result;
		}

		/// <summary>
		/// Objects without T are skipped silently, so the result can be shorter than goList and its
		/// indices do not line up with the input.
		/// </summary>
		public static List<T> GetComponents<T>(List<GameObject> goList, bool suppressDebugLog = false) where T : Component
		{
			List<T> result = new List<T>();
			
			if (goList != null)
			{
				foreach (GameObject go in goList)
				{
					T component = go.GetComponent<T>();
					
					if (component != null)
					{
						result.Add(component);
					}
				}
			}
			else if (!suppressDebugLog)
			{
				Debug.LogWarning("GameObject list is null");
			}
			
			return result;
		}

		/// <summary>
		/// A missing child and a missing component each log their own warning, through FindChild
		/// and GetComponent.
		/// </summary>
		public static T GetChildComponent<T>(this GameObject go, string childName, bool suppressDebugLog = false) where T : Component
		{
			T result = null;
			GameObject childGO = FindChild(go, childName, suppressDebugLog);

			if (childGO != null)
			{
				result = GetComponent<T>(childGO, suppressDebugLog);
			}

			return result;
		}

		/// <summary>
		/// Adds a new component of the same runtime type to target, then copies state by
		/// reflection. It copies every instance field returned for that type and, only for built-in
		/// components that are not MonoBehaviour scripts, every writable public property. GetFields
		/// does not return private fields declared in base classes, so those are not copied.
		/// </summary>
		public static Component CopyComponent(Component component, GameObject target)
		{
			Type type = component.GetType();
			Component newComponent = target.AddComponent(type);
			FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			foreach (FieldInfo field in fields) 
			{
				object value = field.GetValue(component);

				field.SetValue(newComponent, ReflectionUtil.GetCopy(value));
			}

			if (!(component is MonoBehaviour)) 
			{
				PropertyInfo[] pinfos = type.GetProperties();
		
				foreach (PropertyInfo pinfo in pinfos) 
				{
					// name is skipped because setting a component's name renames its whole
					// GameObject; hideFlags and playbackTime are also excluded by name.
					if (pinfo.CanWrite &&
					    pinfo.Name != "name" &&
					    pinfo.Name != "hideFlags" &&
					    pinfo.Name != "playbackTime")
					{
						object value = pinfo.GetValue(component, null);
						pinfo.SetValue(newComponent, ReflectionUtil.GetCopy(value), null);
					}
				}
			}			

			return newComponent;
		}

		/// <summary>
		/// Returns the child whose active state was set, or null when it was not found.
		/// </summary>
		public static GameObject SetChildActive(GameObject go, string childName, bool activeValue, bool suppressDebugLog = false)
		{
			GameObject result = null;
			GameObject child = FindChild(go, childName, suppressDebugLog);

			if (child != null)
			{
				child.SetActive(activeValue);
				result = child;
			}

			return result;
		}

		/// <summary>
		/// Affects direct children only, not go itself and not deeper descendants.
		/// </summary>
		public static void SetChildrenActive(GameObject go, bool activeValue, bool suppressDebugLog = false)
		{
			if (go != null)
			{
				int len = go.transform.childCount;

				for (int i = 0; i < len; i++)
				{
					GameObject child = go.transform.GetChild(i).gameObject;

					if (child)
					{
						child.SetActive(activeValue);
					}
				}
			}
			else if (!suppressDebugLog)
			{
				Debug.LogWarning("GameObject is null");
			}
		}

		public static GameObject AttachChild(this GameObject parent, GameObject child, bool worldPositionStays = false)
		{
			return UIUtil.AttachChild(parent, child, worldPositionStays);
		}

		public static GameObject SetNotificationDotVisibility(this GameObject parent, bool visible, Color color)
		{
			return UIUtil.SetNotificationDotVisibility(parent, visible, color);
		}

		public static PlayMakerFSM GetPlayMakerFSM(this GameObject go, string fsmName)
		{
			return PlayMakerUtil.GetPlayMakerFSM(go, fsmName);
		}

		public static ItemStats GetItemStats(this GameObject go)
		{
			return ItemUtil.GetItemStats(go);
		}

		/// <summary>
		/// Logs one message that lists the object's components, numbered from 1 in the order
		/// GetComponents returns them.
		/// </summary>
		public static void LogComponents(GameObject go)
		{
			if (go != null)
			{
				int count = 1;
				string s = go.GetType().ToString() + ": " + go.name;
				Component[] cArray = go.GetComponents<Component>();
				
				foreach (Component c in cArray)
				{
					s += "\n" + count + ": " + c.GetType().ToString();
					count++;
				}
				
				Debug.Log(s);
			}
			else
			{
				Debug.LogWarning("GameObject is null");
			}
		}
	}

	/// <summary>
	/// Item helpers called on item names and item lists; each hands on to the Util class that holds it.
	/// </summary>
	public static class ItemExtensions
	{
		public static string StripItemLevel(this string itemName)
		{
			return BuildingItemUtil.StripItemLevel(itemName);
		}

		public static List<GridItemModel> FilterGridItemsInWorld(this List<ItemModel> items)
		{
			return ItemUtil.FilterGridItemsInWorld(items);
		}

		public static List<ItemModel> ConvertItems(this List<Dictionary<string, object>> items)
		{
			return ItemUtil.ConvertItems(items);
		}
	}
}
