/*
 * On start, adds a mesh filter holding a flat horizontal plane SizeX by SizeZ, and a renderer with
 * a new material built from the shader, texture and tint. It falls back to the Particles/Additive
 * shader when none is assigned.
 */
using UnityEngine;

public class HorizontalTexturedQuad : MonoBehaviour
{
    public Color Tint = Color.white;
    public Shader MaterialShader;
    public Texture2D Texture;

    public float SizeX = 1;
    public float SizeZ = 1;

    private MeshFilter m_meshFilter;
    private MeshRenderer m_meshRenderer;

    // Use this for initialization
    void Start()
    {
        // The components are added here, so the object must not already carry a MeshFilter or
        // MeshRenderer.
        m_meshFilter = gameObject.AddComponent<MeshFilter>();
        m_meshFilter.mesh = MeshUtil.CreateHorizontalPlane(0, SizeX, SizeZ);

        m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
        if (MaterialShader == null)
        {
            MaterialShader = Shader.Find("Particles/Additive");
        }
        Material material = new Material(MaterialShader);
        material.mainTexture = Texture;
        material.color = Tint;

        // The tint is written to both _TintColor and _Color so it takes effect whichever of the
        // two the shader uses.
        material.SetColor("_TintColor", Tint);
        material.SetColor("_Color", Tint);

        m_meshRenderer.material = material;
    }
}
