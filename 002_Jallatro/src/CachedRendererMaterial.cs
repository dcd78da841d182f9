/*
 * Records each child renderer's shared material at Awake, keyed by instance id, and ResetMaterials
 * later restores those, so temporary material swaps can be undone.
 */
using UnityEngine;
using System.Collections.Generic;

public class CachedRendererMaterial : MonoBehaviour {

    private Dictionary<int, Material> m_originalMaterials = new Dictionary<int, Material>();

    private void Awake() {
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in childRenderers) {
            m_originalMaterials[renderer.GetInstanceID()] = renderer.sharedMaterial;
        }
    }

    public void ResetMaterials() {
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in childRenderers) {
            // Renderers added after Awake and renderers whose current shared material is null are
            // left unchanged.
            if (renderer.sharedMaterial != null && m_originalMaterials.ContainsKey(renderer.GetInstanceID())) {
                renderer.sharedMaterial = m_originalMaterials[renderer.GetInstanceID()];
            }
        }
    }
}
