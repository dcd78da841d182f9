/*
 * Swaps material textures for postfixed variants at runtime and remembers each material's first
 * texture so it can be put back. The singleton survives scene loads. OverrideSharedMaterialTexture
 * walks a container's renderers and looks up a texture named after the current one plus the
 * postfix through the asset manager. It caches the material's texture before replacing it, and
 * CleanUp, triggered by OnDestroy, writes the cached textures back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MaterialManager : MonoBehaviourSingleton<MaterialManager>
{
    /// <summary>
    /// Keyed by material; the value is the texture it held before any override.
    /// </summary>
    private Dictionary<Material, Texture> m_materialTextureCache = new Dictionary<Material, Texture>();

    /// <summary>
    /// Only the first call per material is stored, so repeated overrides never replace the recorded
    /// texture.
    /// </summary>
    public void CacheMaterialTexture(Material material)
    {
        if (!m_materialTextureCache.ContainsKey(material))
        {
            m_materialTextureCache[material] = material.mainTexture;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        CleanUp();
    }

    /// <summary>
    /// Restores each cached material's texture; entries stay in the cache afterward.
    /// </summary>
    public void CleanUp()
    {
        if (m_materialTextureCache != null)
        {
            foreach (Material key in m_materialTextureCache.Keys)
            {
                key.mainTexture = m_materialTextureCache[key];
            }
        }
    }

    /// <summary>
    /// Returns true if at least one texture was replaced. When a renderer's shared-material array
    /// is non-null it is used and the single-material branches are skipped; otherwise the single
    /// shared material, then the instance material, is tried. Textures already ending in _postfix
    /// are left alone. For a texture Sword and postfix Mage the lookup key is Sword_Mage, and
    /// nothing changes if the asset manager returns null.
    /// </summary>
    public bool OverrideSharedMaterialTexture(GameObject container, string postfix)
    {
        bool changed = false;

        Renderer[] renderers = container.GetComponentsInChildren<Renderer>();

        if (renderers != null)
        {
            foreach (Renderer renderer in container.GetComponentsInChildren<Renderer>())
            {
                Material m = null;
                Material[] ms = null;

                if (renderer.sharedMaterials != null)
                {
                    ms = renderer.sharedMaterials;
                }
                else if (renderer.sharedMaterial != null)
                {
                    m = renderer.sharedMaterial;
                }
                else if (renderer.material != null)
                {
                    m = renderer.material;
                }
                else
                {
                    continue;
                }

                if (m != null && m.mainTexture != null)
                {
                    string textureName = m.mainTexture.name;

                    // Don't override the texture if it's for the right class
                    string corePostfix = "_" + postfix;

                    if (textureName.EndsWith(corePostfix))
                    {
                        continue;
                    }

                    string textureKey = textureName + corePostfix;

                    Texture texture = (Texture)MonoBehaviourSingleton<UltraAssetManager>.instance.GetResource(textureKey);

                    if (texture != null)
                    {
                        changed = true;

                        // Cache the material texture, if needed
                        MonoBehaviourSingleton<MaterialManager>.instance.CacheMaterialTexture(m);

                        // Replace the texture
                        m.mainTexture = texture;
                    }
                }
                else if (ms != null)
                {
                    foreach (Material m2 in ms)
                    {
                        if (m2 != null && m2.mainTexture != null)
                        {
                            string textureName = m2.mainTexture.name;

                            // Don't override the texture if it's for the right class
                            string corePostfix = "_" + postfix;

                            if (textureName.EndsWith(corePostfix))
                            {
                                continue;
                            }

                            string textureKey = textureName + corePostfix;

                            Texture texture = (Texture)MonoBehaviourSingleton<UltraAssetManager>.instance.GetResource(textureKey);

                            if (texture != null)
                            {
                                changed = true;

                                // Cache the material texture, if needed
                                MonoBehaviourSingleton<MaterialManager>.instance.CacheMaterialTexture(m2);

                                // Replace the texture
                                m2.mainTexture = texture;
                            }
                        }
                    }
                }
            }
        }

        return changed;
    }
}
