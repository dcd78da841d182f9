// Stand-in for Unity rendering (Renderer kinds, MeshFilter, Camera, Light, ParticleSystem, GL, GeometryUtility,
// CombineInstance, StaticBatchingUtility, GUI/GUIStyle): plain state, nothing is drawn.
// Camera math is real (a perspective camera at its transform, the screen at Screen.width x Screen.height).
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Renderers hand out one lazily made blank material array. Camera converts between world and
    /// screen from its field of view and the screen size. GeometryUtility builds and tests frustum
    /// planes with that same camera math.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials;
        [SerializeField] string m_SortingLayerName = "Default";

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Always false here; in Unity it is true while any camera sees the renderer.
        /// </summary>
        public bool isVisible => false;
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        // No per-renderer copies: material and sharedMaterial are the same blank material.
        public Material material { get => Materials()[0]; set => Materials()[0] = value; }
        public Material sharedMaterial { get => Materials()[0]; set => Materials()[0] = value; }
        public Material[] materials { get => (Material[])Materials().Clone(); set => m_Materials = value; }
        public Material[] sharedMaterials { get => (Material[])Materials().Clone(); set => m_Materials = value; }

        Material[] Materials()
        {
            if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
            if (m_Materials[0] == null) m_Materials[0] = new Material(Shader.Find("Standard"));
            return m_Materials;
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        Transform m_RootBone;

        // Unset: the renderer's own transform.
        public Transform rootBone { get => m_RootBone != null ? m_RootBone : transform; set => m_RootBone = value; }
        public Mesh sharedMesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;
        public float time { get => m_Time; set => m_Time = value; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        /// <summary>
        /// Unlike Unity, where mesh gives the filter its own copy, mesh and sharedMesh here are one
        /// object, so changing one changes the other.
        /// </summary>
        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
        public Mesh sharedMesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public class Camera : Behaviour
    {
        internal const float NearClip = 0.3f, FarClip = 1000f;
        [SerializeField] float m_FieldOfView = 60f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled && go.activeInHierarchy) return cam;
                }
                return null;
            }
        }

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        internal float TanHalfFov => Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up), z = Vector3.Dot(d, t.forward);
            float depth = Mathf.Abs(z) < 1e-6f ? 1e-6f : z, tan = TanHalfFov;
            return new Vector3((x / (depth * tan * aspect) + 1f) * 0.5f * pixelWidth, (y / (depth * tan) + 1f) * 0.5f * pixelHeight, z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + ViewDirection(position) * position.z;

        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, ViewDirection(position));

        // Direction through a screen point, scaled so that its forward part is 1.
        Vector3 ViewDirection(Vector3 screen)
        {
            Transform t = transform;
            float tan = TanHalfFov;
            float nx = (pixelWidth > 0 ? screen.x / pixelWidth * 2f - 1f : 0f) * tan * aspect;
            float ny = (pixelHeight > 0 ? screen.y / pixelHeight * 2f - 1f : 0f) * tan;
            return t.forward + t.right * nx + t.up * ny;
        }
    }

    public class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
    }

    // Plays as plain state: Play/Stop set isPlaying; no particles are made.
    public class ParticleSystem : Component
    {
        [SerializeField] float m_PlaybackSpeed = 1f;
        bool m_Playing;

        public bool isPlaying => m_Playing;
        public float playbackSpeed { get => m_PlaybackSpeed; set => m_PlaybackSpeed = value; }
        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
        /// <summary>
        /// Empty: Unity advances the system by t seconds, but here nothing changes.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart) { }
    }

    public struct CombineInstance
    {
        Mesh m_Mesh;
        Matrix4x4 m_Transform;
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
        public Matrix4x4 transform { get => m_Transform; set => m_Transform = value; }
    }

    public sealed class StaticBatchingUtility
    {
        /// <summary>
        /// Empty: Unity combines the static meshes under the root, but here the renderers stay as
        /// they are.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public static class GeometryUtility
    {
        // The six frustum planes of the camera (left, right, bottom, top, near, far), normals pointing inward.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 p = t.position, f = t.forward, r = t.right, u = t.up;
            float tv = camera.TanHalfFov, th = tv * camera.aspect;
            return new[]
            {
                new Plane(r + f * th, p), new Plane(f * th - r, p), new Plane(u + f * tv, p), new Plane(f * tv - u, p),
                new Plane(f, p + f * Camera.NearClip), new Plane(f * -1f, p + f * Camera.FarClip),
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane pl in planes)
            {
                Vector3 n = pl.normal;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                if (Vector3.Dot(n, c) + pl.distance < -reach) return false;
            }
            return true;
        }
    }

    public static class GL
    {
        public const int LINES = 1;
        public static void Begin(int mode) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(UnityEngine.Color c) { }
        public static void End() { }
    }

    public class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public int fontSize { get; set; }
    }
}
