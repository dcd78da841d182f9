// Stand-in for the Unity engine: UnityEngine.Object (instance IDs, names, the destroyed-is-null comparison, Destroy,
// Instantiate, DontDestroyOnLoad, FindObject(s)OfType), ScriptableObject, HideFlags, the field/class attributes and
// Unity's exception types. Lifetimes are kept by UnityEngine.StandIn.Engine.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_id = NextId();
        static int NextId() => System.Threading.Interlocked.Increment(ref s_nextId);
        internal bool m_destroyed;
        string m_name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) => m_name = value ?? "";
        public HideFlags hideFlags { get; set; }
        internal Object CloneAsset() { var o = (Object)MemberwiseClone(); o.m_id = NextId(); o.m_destroyed = false; o.name = name + "(Clone)"; return o; }

        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? Compare(this, o) : other == null && m_destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.m_destroyed;
        static bool Compare(Object a, Object b)
        {
            if (a is null || b is null) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object x, Object y) => Compare(x, y);
        public static bool operator !=(Object x, Object y) => !Compare(x, y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static void Destroy(Object obj) => Engine.RequestDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.RequestDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.KeepOnLoad(target);

        public static Object Instantiate(Object original) => Engine.Clone(original, null, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Engine.Clone(original, position, rotation);

        // As Unity's, an array of the requested type (callers cast it, e.g. `as GameObject[]`).
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Engine.FindObjects(type);
            var array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).ConvertAll(o => (T)o).ToArray();
        public static T FindObjectOfType<T>() where T : Object { var l = Engine.FindObjects(typeof(T)); return l.Count > 0 ? (T)l[0] : null; }
    }

    /// <summary>
    /// Unlike Unity, this stub has no ScriptableObject.CreateInstance, so scriptable objects can
    /// only be made with new here.
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Unity's RequireComponent also has constructors taking two and three types; this stub has
        /// only the one-type constructor, so m_Type1 and m_Type2 always stay null.
        /// </summary>
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
