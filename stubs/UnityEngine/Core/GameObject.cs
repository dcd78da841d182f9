// Stand-in for the Unity engine: GameObject (components, active state, tag, layer, Find/FindWithTag, SendMessage).
// Plain state; activation messages are run by UnityEngine.StandIn.Engine.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Components are kept in a plain list and active state follows the parent chain; creation,
    /// activation and scene-wide searches go through Engine.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true, m_limbo, m_keep;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_limbo = Engine.BuildingLimbo;
            m_transform = new Transform();
            Engine.Attach(this, m_transform);
            if (!m_limbo) Engine.Register(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, and null becomes Untagged, unlike Unity, which throws for a
        /// tag that is not defined.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_limbo && !m_destroyed && ActiveChain;
        internal bool ActiveChain => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            Engine.ChangeActivation(this, () => m_activeSelf = value);
        }

        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in m_components) if (c.GetType().Name == type || c.GetType().FullName == type) return c; return null; }
        public T GetComponent<T>() { foreach (var c in m_components) if (c is T t) return t; return default; }
        public Component[] GetComponents(Type type) => m_components.FindAll(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in m_components) if (c is T t) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(this, l, includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(this, l, includeInactive, false); return l.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (t.m_gameObject.ActiveChain) foreach (var c in t.m_gameObject.m_components) if (c is T r) return r;
            return default;
        }

        static bool Collect<T>(GameObject go, List<T> into, bool includeInactive, bool first)
        {
            if (!includeInactive && !go.ActiveChain) return false;
            foreach (var c in go.m_components) if (c is T t) { into.Add(t); if (first) return true; }
            foreach (var child in go.m_transform.m_children) if (Collect(child.m_gameObject, into, includeInactive, first) && first) return true;
            return false;
        }

        public void SendMessage(string methodName) => Engine.SendMessage(this, methodName, null, false);
        public void SendMessage(string methodName, object value) => Engine.SendMessage(this, methodName, value, true);

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in Engine.SceneObjects())
            {
                if (go.name != first || !go.activeInHierarchy) continue;
                if (name.StartsWith("/") && go.m_transform.m_parent != null) continue;
                if (slash < 0) return go;
                var t = go.m_transform.Find(path.Substring(slash + 1));
                if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.SceneObjects()) if (go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.SceneObjects().FindAll(go => go.m_tag == tag && go.activeInHierarchy).ToArray();
    }
}
