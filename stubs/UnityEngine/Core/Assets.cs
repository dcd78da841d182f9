// Stand-in for the Unity engine's assets: TextAsset, Sprite, Texture, Texture2D, Material, Shader, Mesh, AudioClip
// (blank placeholders with plain state: nothing is drawn or played) and Resources.Load, which reads the game's
// Resources folder (UnityEngine.StandIn.Engine.ResourcesPath): text files, prefab view files, art placeholders.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Engine.LoadResource(path, null);
        public static Object Load(string path, Type systemTypeInstance) => Engine.LoadResource(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => Engine.LoadResource(path, typeof(T)) as T;
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        internal TextAsset(string text) : this(new UTF8Encoding(false).GetBytes(text ?? "")) { }

        public byte[] bytes => m_bytes;
        public string text => new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public class Texture : Object
    {
        internal int m_width = 64, m_height = 64;
        internal Texture() { }
        public virtual int width => m_width;
        public virtual int height => m_height;
    }

    public sealed class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { m_width = width; m_height = height; }
    }

    public sealed class Sprite : Object
    {
        Rect m_rect = new Rect(0f, 0f, 64f, 64f);
        internal Texture2D m_texture;
        public Sprite() { }

        public Rect rect => m_rect;
        /// <summary>
        /// Ignores the pivot argument, whereas Unity keeps it as the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { m_texture = texture, m_rect = rect, name = texture != null ? texture.name : "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        internal Shader() { }
        /// <summary>
        /// Makes and caches a blank shader for any name, whereas Unity's Shader.Find returns null
        /// for a shader it can't find.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name ?? "", out var s)) s_shaders[name ?? ""] = s = new Shader { name = name };
                return s;
            }
        }
    }

    // Properties are plain values by name; every property exists (a placeholder shader has them all).
    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.m_props) m_props[p.Key] = p.Value; }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string propertyName) => true;
        public void SetColor(string propertyName, Color color) => m_props[propertyName] = color;
        public Color GetColor(string propertyName) => m_props.TryGetValue(propertyName, out var v) && v is Color c ? c : new Color(1f, 1f, 1f, 1f);
        public void SetFloat(string propertyName, float value) => m_props[propertyName] = value;
        public void SetTexture(string propertyName, Texture texture) => m_props[propertyName] = texture;
        public Texture GetTexture(string propertyName) => m_props.TryGetValue(propertyName, out var v) ? v as Texture : null;
        public bool SetPass(int pass) => true;
    }

    public sealed class Mesh : Object
    {
        public Mesh() { }
        public Bounds bounds { get; set; }
        /// <summary>
        /// These arrays are returned as stored, not copied as Unity's getters do, so editing an
        /// element edits the mesh.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        /// <summary>
        /// Empty here; Unity recomputes the normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(new Bounds(v, Vector3.zero));
            bounds = b;
        }
        /// <summary>
        /// Merges only the given meshes' bounds; Unity also combines their vertices and triangles
        /// into this mesh.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            bool first = true;
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                if (first) { bounds = c.mesh.bounds; first = false; }
                else { var b = bounds; b.Encapsulate(c.mesh.bounds); bounds = b; }
            }
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        /// <summary>
        /// Always 0 here; Unity gives the clip's length in seconds.
        /// </summary>
        public float length => 0f;
    }
}
