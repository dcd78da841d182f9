/*
 * Records the main texture of each shared material on this object's renderer in a static cache
 * keyed by material name, and writes those textures back when the object is destroyed. The first
 * instance to register a name keeps that entry, so texture changes made to shared materials in the
 * meantime are undone on destruction.
 */
using UnityEngine;
using System.Collections.Generic;

public class SharedMaterialOverride : MonoBehaviour 
{
	/// <summary>
	/// Static, so one cache is shared by every instance. Materials with the same name share a
	/// single entry.
	/// </summary>
	private static Dictionary<string, Texture> m_textureCache = new Dictionary<string, Texture>();

	void Awake()
	{
		Renderer rend = GetComponent<Renderer>();
		if(rend != null)
		{
			Material sharedMat = rend.sharedMaterial;
			if (sharedMat != null)
			{
				// Store the texture for the unique asset
				Texture originalTexture = sharedMat.mainTexture;
				if (!m_textureCache.ContainsKey(sharedMat.name))
				{
					m_textureCache[sharedMat.name] = originalTexture;
				}

				// Store the textures of all shared materials
				Material[] sharedMaterials = rend.sharedMaterials;
				if (sharedMaterials != null)
				{
					foreach (Material tempMat in sharedMaterials)
					{
						if (!m_textureCache.ContainsKey(tempMat.name))
						{
							m_textureCache[tempMat.name] = tempMat.mainTexture;
						}
					}
				}
			}
		}
	}

	void OnDestroy()
	{
		// Restore original shared material texture
		Renderer rend = GetComponent<Renderer>();
		if(rend != null)
		{
			Material sharedMat = rend.sharedMaterial;
			Material[] sharedMaterials = rend.sharedMaterials;
			if (sharedMat != null)
			{
				sharedMat.mainTexture = m_textureCache[sharedMat.name];
				int counter = 0;
				foreach (Material tempMat in sharedMaterials)
				{
					tempMat.mainTexture = m_textureCache[tempMat.name];
					counter++;
				}
			}
		}
	}	
}
