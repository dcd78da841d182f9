// Stand-in for the Unity engine's object runtime (not a Unity API): the scene's objects, component messages found by
// reflection (private ones too), activation, Destroy, SendMessage, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        [ThreadStatic] static int s_limbo;
        class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; public bool dead; }

        // Objects made while loading a prefab view are assets: not in the scene, no messages.
        internal static bool BuildingLimbo => s_limbo > 0;
        internal static T InLimbo<T>(Func<T> make) { s_limbo++; try { return make(); } finally { s_limbo--; } }

        internal static void Register(GameObject go) => s_objects.Add(go);
        internal static List<GameObject> SceneObjects() => s_objects;
        internal static void Attach(GameObject go, Component c) { c.m_gameObject = go; go.m_components.Add(c); }
        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (var go in s_objects) { if (go.m_transform == t) return i; if (go.m_transform.m_parent == null) i++; }
            return 0;
        }

        internal static List<Object> FindObjects(Type type)
        {
            var found = new List<Object>();
            foreach (var go in s_objects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.m_components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        // components and messages
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + type + "' is not a concrete component type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return type == typeof(RectTransform) ? UseRectTransform(go) : go.m_transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            Attach(go, c);
            if (c is MonoBehaviour b && !go.m_limbo)
            {
                s_behaviours.Add(b);
                if (go.activeInHierarchy) Wake(b);
            }
            return c;
        }

        // Swaps a GameObject's Transform for a RectTransform (as Unity does when a UI component is added).
        internal static RectTransform UseRectTransform(GameObject go)
        {
            if (go.m_transform is RectTransform rt) return rt;
            var old = go.m_transform;
            rt = new RectTransform { m_parent = old.m_parent, m_localPosition = old.m_localPosition, m_localRotation = old.m_localRotation, m_localScale = old.m_localScale };
            rt.m_children.AddRange(old.m_children);
            foreach (var child in rt.m_children) child.m_parent = rt;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            rt.m_gameObject = go;
            go.m_components[go.m_components.IndexOf(old)] = rt;
            go.m_transform = rt;
            old.m_destroyed = true;
            return rt;
        }

        internal class MessageSet { public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnLevelWasLoaded; }
        static readonly Dictionary<Type, MessageSet> s_messages = new Dictionary<Type, MessageSet>();

        internal static MessageSet Messages(MonoBehaviour b)
        {
            var t = b.GetType();
            if (!s_messages.TryGetValue(t, out var m))
                s_messages[t] = m = new MessageSet
                {
                    Awake = FindMethod(t, "Awake", null), OnEnable = FindMethod(t, "OnEnable", null), Start = FindMethod(t, "Start", null),
                    FixedUpdate = FindMethod(t, "FixedUpdate", null), Update = FindMethod(t, "Update", null), LateUpdate = FindMethod(t, "LateUpdate", null),
                    OnLevelWasLoaded = FindMethod(t, "OnLevelWasLoaded", typeof(int)),
                    OnDisable = FindMethod(t, "OnDisable", null), OnDestroy = FindMethod(t, "OnDestroy", null),
                };
            return m;
        }

        // A message method: most derived first, any visibility; argType null = no parameters.
        internal static MethodInfo FindMethod(Type t, string name, Type argType)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (argType == null ? ps.Length == 0 : ps.Length == 1 && (ps[0].ParameterType.IsAssignableFrom(argType) || argType == typeof(void) && !ps[0].ParameterType.IsValueType)) return m;
                }
            return null;
        }

        // Calls a message; exceptions are logged (as Unity does) and the loop goes on.
        internal static object Call(MonoBehaviour b, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null); }
            catch (Exception e) { Debug.LogException(e, b); return null; }
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.m_awoken) { b.m_awoken = true; Call(b, Messages(b).Awake); }
            if (b.m_enabled && !b.m_onEnabled && !b.m_destroyed && b.m_gameObject.activeInHierarchy) { b.m_onEnabled = true; Call(b, Messages(b).OnEnable); }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (b.m_onEnabled) { b.m_onEnabled = false; Call(b, Messages(b).OnDisable); }
        }

        internal static void EnabledChanged(Behaviour be)
        {
            if (!(be is MonoBehaviour b) || b.m_gameObject == null || b.m_destroyed || !b.m_gameObject.activeInHierarchy) return;
            if (b.m_enabled) Wake(b); else Sleep(b);
        }

        static void Subtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.m_transform.m_children) Subtree(child.m_gameObject, into);
        }

        // Applies a change that may (de)activate a hierarchy, then runs Awake/OnEnable or OnDisable where it did.
        internal static void ChangeActivation(GameObject go, Action change)
        {
            if (go == null) { change(); return; }
            var list = new List<GameObject>();
            Subtree(go, list);
            var before = list.ConvertAll(o => o.activeInHierarchy);
            change();
            for (int i = 0; i < list.Count; i++)
            {
                var o = list[i];
                bool now = o.activeInHierarchy;
                if (now == before[i]) continue;
                foreach (var c in o.m_components.ToArray())
                {
                    if (!(c is MonoBehaviour b) || b.m_destroyed) continue;
                    if (now) { if (!o.activeInHierarchy) break; Wake(b); }
                    else { Sleep(b); StopCoroutines(b, _ => true); }
                }
            }
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasValue, bool requireReceiver = true)
        {
            if (!go.activeInHierarchy) return;
            bool received = false;
            foreach (var c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.m_destroyed) continue;
                MethodInfo m = hasValue ? FindMethod(b.GetType(), name, value?.GetType() ?? typeof(void)) : null;
                if (m != null) { received = true; Call(b, m, value); continue; }
                m = FindMethod(b.GetType(), name, null);
                if (m != null) { received = true; Call(b, m); }
            }
            if (!received && requireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // destroy
        internal static void RequestDestroy(Object obj, float delay)
        {
            if (obj is null || obj.m_destroyed) return;
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = s_pendingDestroy.FindAll(p => p.Value <= Time.time);
                if (due.Count == 0) return;
                s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        static readonly HashSet<Object> s_dying = new HashSet<Object>();

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed || !s_dying.Add(obj)) return;
            try { Destroying(obj); } finally { s_dying.Remove(obj); }
            s_objects.RemoveAll(o => o.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            foreach (var co in s_coroutines) if (co.m_owner.m_destroyed) co.m_done = true;
            foreach (var inv in s_invokes) if (inv.owner.m_destroyed) inv.dead = true;
        }

        static void Destroying(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    var list = new List<GameObject>();
                    Subtree(go, list);
                    foreach (var o in list) if (o.activeInHierarchy) foreach (var c in o.m_components.ToArray()) if (c is MonoBehaviour b) Sleep(b);
                    foreach (var o in list) foreach (var c in o.m_components.ToArray()) if (c is MonoBehaviour b && b.m_awoken && !b.m_destroyed) { b.m_awoken = false; Call(b, Messages(b).OnDestroy); }
                    go.m_transform.m_parent?.m_children.Remove(go.m_transform);
                    go.m_transform.m_parent = null;
                    foreach (var o in list) { o.m_destroyed = true; foreach (var c in o.m_components) c.m_destroyed = true; }
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the game object instead.");
                    return;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        if (mb.m_gameObject.activeInHierarchy) Sleep(mb);
                        if (mb.m_awoken) { mb.m_awoken = false; Call(mb, Messages(mb).OnDestroy); }
                    }
                    c.m_destroyed = true;
                    c.m_gameObject?.m_components.Remove(c);
                    break;
                default:
                    obj.m_destroyed = true;
                    return;
            }
        }

        /// <summary>
        /// Marks the root of the object's hierarchy as kept even when the target is a child;
        /// Unity's DontDestroyOnLoad works only on root GameObjects (or their components) and warns
        /// for others.
        /// </summary>
        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_gameObject;
            if (go != null) go.m_transform.root.m_gameObject.m_keep = true;
        }

        // coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string method)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (b.m_destroyed || b.m_gameObject == null || !b.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = b, m_routine = routine, m_method = method };
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static Coroutine StartCoroutineByName(MonoBehaviour b, string methodName)
        {
            var m = FindMethod(b.GetType(), methodName, null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Call(b, m) is IEnumerator routine ? StartCoroutine(b, routine, methodName) : null;
        }

        internal static void StopCoroutines(MonoBehaviour b, Predicate<Coroutine> which)
        {
            foreach (var c in s_coroutines) if (c.m_owner == b && which(c)) c.m_done = true;
        }

        // Each coroutine waiting at the start of this phase resumes at most once in it.
        static int s_phase;
        static void Resume(Predicate<Coroutine> due)
        {
            int phase = ++s_phase;
            foreach (var c in s_coroutines.FindAll(c => !c.m_done && due(c)))
                if (!c.m_done && c.m_phase < phase && due(c)) Advance(c);
        }

        // Runs a coroutine to its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            var owner = c.m_owner;
            if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy) { c.m_done = true; return; }
            bool more;
            try { more = c.m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, owner); more = false; }
            if (c.m_done) return;
            if (!more) { Finish(c); return; }
            c.m_frame = Time.frameCount;
            c.m_phase = s_phase;
            c.m_kind = Coroutine.Next;
            switch (c.m_routine.Current)
            {
                case WaitForSeconds w: c.m_kind = Coroutine.Seconds; c.m_until = Time.time + w.m_seconds; break;
                case WaitForEndOfFrame _: c.m_kind = Coroutine.EndOfFrame; break;
                case WaitForFixedUpdate _: c.m_kind = Coroutine.Fixed; break;
                case AsyncOperation op: c.m_kind = Coroutine.Async; c.m_async = op; break;
                case Coroutine other: WaitFor(c, other); break;
                case IEnumerator nested: WaitFor(c, StartCoroutine(owner, nested, null)); break;
            }
        }

        static void WaitFor(Coroutine c, Coroutine other)
        {
            if (other == null || other.m_done) return;
            c.m_kind = Coroutine.Child;
            other.m_waiters.Add(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            foreach (var w in c.m_waiters) if (!w.m_done && w.m_kind == Coroutine.Child) Advance(w);
        }

        // Invoke
        internal static void AddInvoke(MonoBehaviour b, string method, float time, float repeat)
            => s_invokes.Add(new Invocation { owner = b, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour b, string method)
        {
            foreach (var i in s_invokes) if (i.owner == b && (method == null || i.method == method)) i.dead = true;
        }
        internal static bool IsInvoking(MonoBehaviour b, string method) => s_invokes.Exists(i => !i.dead && i.owner == b && i.method == method);

        static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (i.dead || Time.time < i.at) continue;
                if (i.owner.m_destroyed) { i.dead = true; continue; }
                if (i.repeat < 0f) i.dead = true; else i.at = Math.Max(i.at + i.repeat, Time.time + 1e-5f);
                var m = FindMethod(i.owner.GetType(), i.method, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(i.owner, m);
            }
            s_invokes.RemoveAll(i => i.dead);
        }
    }
}
