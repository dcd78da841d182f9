/*
 * Changes the visibility, color or texture of every Renderer on a GameObject and its descendants.
 */
using Jallatro.Data.Models;
using UnityEngine;

namespace Jallatro.Utils
{
    public class RendererUtil
    {
        public static void DisplayRenderers(GameObject go, bool show)
        {
            // Only this method checks for a null object.
            if (go != null)
            {
                Renderer[] rends = go.GetComponentsInChildren<Renderer>();
                foreach (Renderer rend in rends)
                {
                    rend.enabled = show;
                }
            }
        }

        public static void SetRendererColor(GameObject container, Color color)
        {
            Renderer[] renderers = container.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in renderers)
            {
                // Reading material gives the renderer its own material instance, so other objects
                // that shared the original material keep their color.
                rend.material.color = color;
            }
        }

        public static void SetSharedMaterialTexture(GameObject container, Texture mainTexture)
        {
            Renderer[] renderers = container.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                Renderer[] containers = container.GetComponentsInChildren<Renderer>();
                foreach (Renderer c in containers)
                {
                    // sharedMaterial is shared by every renderer using it, so the texture also
                    // changes on objects outside container.
                    c.sharedMaterial.mainTexture = mainTexture;
                }
            }
        }
    }
}
