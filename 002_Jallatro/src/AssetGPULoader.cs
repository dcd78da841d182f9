/*
 * Pre-loader that ObjectPoolManager keeps on a child object at the world origin. PreLoadObject
 * takes the materials of every renderer under an object, inactive ones included, and holds on to
 * them, so their textures and shaders stay loaded for the copies the game makes later, even after
 * the object itself is destroyed. The object's active state is never touched.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetGPULoader : MonoBehaviour
{
	private List<Material> m_materials = new List<Material>();

	public void PreLoadObject(GameObject go)
	{
		foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material material in renderer.sharedMaterials)
			{
				if (material != null && !m_materials.Contains(material))
				{
					m_materials.Add(material);
				}
			}
		}
	}
}
