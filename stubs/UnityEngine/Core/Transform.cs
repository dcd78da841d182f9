// Stand-in for the Unity engine: Transform (hierarchy, sibling order, Find, local/world position, rotation and scale
// computed for real through the parent chain) and RectTransform (its UI members as plain state over the local position).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero, m_localScale = Vector3.one;
        internal Quaternion m_localRotation = Quaternion.identity;

        protected internal Transform() { }

        // hierarchy
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_parent) if (t == parent) return true; return false; }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_parent) return;
            for (var p = parent; p != null; p = p.m_parent) if (p == this) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            Engine.ChangeActivation(m_gameObject, () =>
            {
                m_parent?.m_children.Remove(this);
                m_parent = parent;
                parent?.m_children.Add(this);
            });
            if (!worldPositionStays) return;
            position = pos; rotation = rot;
            Vector3 ps = m_parent != null ? m_parent.lossyScale : Vector3.one;
            m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;

        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.m_children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string name) => Find(name);

        List<Transform> Siblings => m_parent != null ? m_parent.m_children : null;
        public int GetSiblingIndex() => Siblings != null ? Siblings.IndexOf(this) : Engine.RootIndex(this);
        /// <summary>
        /// Unity also reorders root objects in the scene; this stub changes order only under a
        /// parent and does nothing for a root transform.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            var s = Siblings; if (s == null) return;
            s.Remove(this); s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // local state
        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

        // world state through the parent chain
        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Unity exposes lossyScale publicly; this stub keeps it internal.
        /// </summary>
        internal Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }
        /// <summary>
        /// Unity's InverseTransformPoint is public; this stub keeps it internal.
        /// </summary>
        internal Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(p.x, m_localScale.x), Div(p.y, m_localScale.y), Div(p.z, m_localScale.z));
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Translate(Vector3 translation) => position += rotation * translation;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 eulerAngles) => m_localRotation = m_localRotation * Quaternion.Euler(eulerAngles);
        public void Rotate(Vector3 axis, float angle) => m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            if (relativeTo == Space.Self) Rotate(xAngle, yAngle, zAngle);
            else rotation = Quaternion.Euler(xAngle, yAngle, zAngle) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    // The anchored position is the local position (anchors and pivot at the centre); rect is the size around the pivot.
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_localPosition.x, m_localPosition.y);
            set => m_localPosition = new Vector3(value.x, value.y, m_localPosition.z);
        }
        public Vector3 anchoredPosition3D { get => m_localPosition; set => m_localPosition = value; }
        public Rect rect => new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y);
    }
}
