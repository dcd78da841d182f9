// Stand-in for the Unity engine: Rect, RectOffset, Bounds, Ray and Plane (plain geometry, computed for real).
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float m_x, m_y, m_width, m_height;
        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_width = width; m_height = height; }

        /// <summary>
        /// Rect's x, y, width and height are read-only in this stub. Unity's Rect has setters for
        /// them. Here only xMin, yMin, xMax and yMax can be assigned.
        /// </summary>
        public float x => m_x;
        public float y => m_y;
        public float width => m_width;
        public float height => m_height;
        public Vector2 size => new Vector2(m_width, m_height);
        public float xMin { get => m_x; set { float max = xMax; m_x = value; m_width = max - m_x; } }
        public float yMin { get => m_y; set { float max = yMax; m_y = value; m_height = max - m_y; } }
        public float xMax { get => m_x + m_width; set => m_width = value - m_x; }
        public float yMax { get => m_y + m_height; set => m_height = value - m_y; }

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height);
    }

    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public struct Bounds
    {
        Vector3 m_center, m_extents;
        public Bounds(Vector3 center, Vector3 size) { m_center = center; m_extents = size * 0.5f; }

        public Vector3 center => m_center;
        public Vector3 size => m_extents * 2f;
        public Vector3 extents => m_extents;

        public void Encapsulate(Bounds bounds)
        {
            Vector3 a = m_center - m_extents, b = m_center + m_extents;
            Vector3 c = bounds.m_center - bounds.m_extents, d = bounds.m_center + bounds.m_extents;
            Vector3 min = new Vector3(Mathf.Min(a.x, c.x), Mathf.Min(a.y, c.y), Mathf.Min(a.z, c.z));
            Vector3 max = new Vector3(Mathf.Max(b.x, d.x), Mathf.Max(b.y, d.y), Mathf.Max(b.z, d.z));
            m_extents = (max - min) * 0.5f;
            m_center = min + m_extents;
        }

        public float SqrDistance(Vector3 point)
        {
            Vector3 d = point - m_center;
            float x = Mathf.Max(Mathf.Abs(d.x) - m_extents.x, 0f), y = Mathf.Max(Mathf.Abs(d.y) - m_extents.y, 0f), z = Mathf.Max(Mathf.Abs(d.z) - m_extents.z, 0f);
            return x * x + y * y + z * z;
        }

        public bool Intersects(Bounds bounds)
        {
            Vector3 d = m_center - bounds.m_center, e = m_extents + bounds.m_extents;
            return Mathf.Abs(d.x) <= e.x && Mathf.Abs(d.y) <= e.y && Mathf.Abs(d.z) <= e.z;
        }

        public override string ToString() => string.Format("Center: {0}, Extents: {1}", m_center, m_extents);
    }

    public struct Ray
    {
        Vector3 m_origin, m_direction;
        public Ray(Vector3 origin, Vector3 direction) { m_origin = origin; m_direction = direction.normalized; }

        public Vector3 origin => m_origin;
        public Vector3 direction => m_direction;
        public Vector3 GetPoint(float distance) => m_origin + m_direction * distance;

        public override string ToString() => string.Format("Origin: {0}, Dir: {1}", m_origin, m_direction);
    }

    public struct Plane
    {
        Vector3 m_normal;
        float m_distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { m_normal = inNormal.normalized; m_distance = -Vector3.Dot(m_normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { m_normal = inNormal.normalized; m_distance = d; }

        // Not used by the game; the GeometryUtility stand-in reads them.
        public Vector3 normal => m_normal;
        public float distance => m_distance;

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, m_normal);
            float toPlane = -Vector3.Dot(ray.origin, m_normal) - m_distance;
            if (Mathf.Approximately(along, 0f)) { enter = 0f; return false; }
            enter = toPlane / along;
            return enter > 0f;
        }
    }
}
