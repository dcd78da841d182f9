/*
 * Builds a serialization snapshot of a GameObject: its name under "PrefabName" and, under
 * "Components", one entry per whitelisted component found on it. SetGameObject must be called
 * before GetObjectData, or nothing is written. Each component is wrapped by a ComponentSerializer
 * found by naming convention, or added directly if it is ISerializable itself; components with
 * neither are skipped.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Jallatro.Serialization
{
	/// <summary>
	/// Serialization data container that uses the prefab name to associate the object and a whitelist
	/// of components for which data to serialize.
	/// </summary>
	public class GameObjectSerializer : SerializerBase
	{
		protected GameObject m_gameObject;

		public GameObjectSerializer() { }

		public static string[] GetComponentsWhitelist()
		{
			// Only these component type names are looked up, in this order.
			string[] components = { "Transform",
										"ConstructableObjectBehaviour", "HarvestableObjectBehaviour", "UpgradableObjectBehaviour" };
			return components;
		}

		public void SetGameObject(GameObject go) { m_gameObject = go; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (m_gameObject != null)
			{
				info.AddValue("PrefabName", m_gameObject.name);

				string[] components = GetComponentsWhitelist();
				if (components != null)
				{
					List<ISerializable> serializableComponents = new List<ISerializable>();
					foreach (string componentName in components)
					{
						Component component = m_gameObject.GetComponent(componentName);
						if (component != null)
						{
							// Example: a Transform is paired with
							// Jallatro.Serialization.TransformSerializer.
							string serializerName = "Jallatro.Serialization." + componentName + "Serializer";
							// With an assembly-unqualified name, Type.GetType searches only the
							// calling assembly and mscorlib.
							Type serializerType = Type.GetType(serializerName);
							if (serializerType != null)
							{
								ComponentSerializer serializer =
									(ComponentSerializer)Activator.CreateInstance(serializerType);
								if (serializer != null)
								{
									serializer.SetComponent(component);
									serializableComponents.Add(serializer);
								}
							}
							else if (component is ISerializable)
							{
								// The component itself goes into the array and serializes through
								// its own GetObjectData.
								serializableComponents.Add(component as ISerializable);
							}
						}
					}

					// Written even when empty, so readers always find a Components array when a
					// GameObject was set.
					info.AddValue("Components", serializableComponents.ToArray());
				}
			}
		}
	}
}
