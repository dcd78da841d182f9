// Stand-in for the Unity engine's asset loading and Instantiate (not a Unity API): Resources paths resolved
// case-insensitively under Engine.ResourcesPath; prefab view files (<path>.prefab.json, see below) built into inactive
// asset hierarchies; Instantiate copies a hierarchy with its components' serialized fields, remapping references
// inside the copy.
//
// Prefab view file: {"name":"ShopDialog","active":true,"tag":"Untagged","layer":5,"rect":true,
//   "components":[{"type":"ShopDialog","enabled":true,"fields":{"itemPrefab":"@prefab:ui/items/ShopGridItem",
//     "title":"@child:Header/Title","count":3,"label":"x","self":"@self"}},{"type":"UnityEngine.UI.Text"}],
//   "children":[{"name":"Header","children":[...]}]}
// Types by full or simple name; "fields" may also name settable properties; a serializable class's fields (in
// objects and arrays) may hold references too. "rect" (default true) gives the object a
// RectTransform. "@prefab:<path>" is any resource (a prefab's GameObject or component, or an art placeholder).
// Serialized GameObject/Transform/component fields left null get a blank child placeholder (two levels deep); a field
// given null in "fields" stays null.
// A ScriptableObject asset (e.g. an FSM template) takes its fields from a JSON file at its path, if there is one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static readonly Dictionary<(Type, bool), List<FieldInfo>> s_fields = new Dictionary<(Type, bool), List<FieldInfo>>();

        internal static void ClearResources()
        {
            foreach (var a in s_assets.Values)
                if (a is GameObject go) { var l = new List<GameObject>(); Subtree(go, l); foreach (var o in l) o.m_destroyed = true; }
            s_assets.Clear();
        }

        internal static Object LoadResource(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (type == null || type == typeof(Object)) return (Object)LoadPrefab(path) ?? LoadText(path);
            if (type == typeof(GameObject)) return LoadPrefab(path);
            if (typeof(Component).IsAssignableFrom(type)) return LoadPrefab(path)?.GetComponent(type);
            if (type == typeof(TextAsset)) return LoadText(path);
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
            string key = type.FullName + "|" + path.ToLowerInvariant();
            if (s_assets.TryGetValue(key, out var asset)) return asset;
            // For any concrete Object type not handled above, an instance is made and cached even
            // if no file exists at the path, so Load<Sprite>("missing") gives a blank sprite named
            // "missing"; Unity's Resources.Load returns null when nothing is at the path.
            try { asset = (Object)Activator.CreateInstance(type, true); } catch (Exception) { return null; }
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            if (asset is ScriptableObject && LoadText(path) is TextAsset data) JsonConvert.PopulateObject(data.text, asset);
            return s_assets[key] = asset;
        }

        // A file under ResourcesPath whose name matches; directories and names compare case-insensitively (exact first).
        static string ResolveFile(string path, Func<string, string, bool> nameMatches)
        {
            string dir = ResourcesPath;
            var parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) return null;
                string next = Path.Combine(dir, parts[i]);
                if (!Directory.Exists(next))
                {
                    next = null;
                    foreach (var d in Directory.GetDirectories(dir))
                        if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) { next = d; break; }
                    if (next == null) return null;
                }
                dir = next;
            }
            if (!Directory.Exists(dir)) return null;
            string last = parts[parts.Length - 1], loose = null;
            foreach (var f in Directory.GetFiles(dir))
            {
                string name = Path.GetFileName(f);
                if (nameMatches(name, last)) return f;
                if (loose == null && nameMatches(name.ToLowerInvariant(), last.ToLowerInvariant())) loose = f;
            }
            return loose;
        }

        static TextAsset LoadText(string path)
        {
            string file = ResolveFile(path, (name, last) => !name.EndsWith(".prefab.json") && !name.EndsWith(".meta")
                && (name == last || Path.GetFileNameWithoutExtension(name) == last));
            if (file == null) return null;
            if (s_assets.TryGetValue(file, out var a)) return (TextAsset)a;
            var text = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            s_assets[file] = text;
            return text;
        }

        internal static GameObject LoadPrefab(string path)
        {
            string file = ResolveFile(path, (name, last) => name == last + ".prefab.json");
            return file != null ? LoadView(file) : null;
        }

        // A prefab view file (by its full path), built once into an inactive asset hierarchy.
        internal static GameObject LoadView(string file)
        {
            if (s_assets.TryGetValue(file, out var a) && a) return (GameObject)a;
            JObject json;
            try { json = JObject.Parse(File.ReadAllText(file)); }
            catch (Exception e) { Debug.LogError("Prefab view " + file + ": " + e.Message); return null; }
            return InLimbo(() =>
            {
                var refs = new List<(Component, MemberInfo, JToken)>();
                var made = new List<Component>();
                var root = BuildNode(file, json, null, refs, made);
                s_assets[file] = root;
                foreach (var (c, member, value) in refs) SetMember(file, root, c, member, value);
                var keepNull = new HashSet<(Component, MemberInfo)>();
                foreach (var (c, member, value) in refs) if (value.Type == JTokenType.Null) keepNull.Add((c, member));
                foreach (var c in made) FillPlaceholders(c, 0, keepNull);
                return root;
            });
        }

        static GameObject BuildNode(string file, JObject node, Transform parent, List<(Component, MemberInfo, JToken)> refs, List<Component> made)
        {
            var go = new GameObject((string)node["name"] ?? "GameObject");
            if ((bool?)node["rect"] ?? true) UseRectTransform(go);
            if (parent != null) { go.m_transform.m_parent = parent; parent.m_children.Add(go.m_transform); }
            go.m_activeSelf = (bool?)node["active"] ?? true;
            go.tag = (string)node["tag"];
            go.layer = (int?)node["layer"] ?? 0;
            foreach (var comp in node["components"] as JArray ?? new JArray())
            {
                string typeName = comp.Type == JTokenType.String ? (string)comp : (string)comp["type"];
                var type = FindComponentType(typeName);
                if (type == null) { Debug.LogError("Prefab view " + file + ": unknown component type '" + typeName + "'"); continue; }
                var existing = go.GetComponent(type);
                var c = existing != null && (existing is Transform || !made.Contains(existing)) ? existing : AddComponent(go, type);
                if (c == null) continue;
                made.Add(c);
                if (c is Behaviour b && comp is JObject && (bool?)comp["enabled"] == false) b.m_enabled = false;
                if (comp is JObject && comp["fields"] is JObject fields)
                    foreach (var p in fields.Properties())
                    {
                        var member = FindMember(c.GetType(), p.Name);
                        if (member == null) Debug.LogWarning("Prefab view " + file + ": " + type.Name + " has no field '" + p.Name + "'");
                        else refs.Add((c, member, p.Value));
                    }
            }
            foreach (var child in node["children"] as JArray ?? new JArray())
                if (child is JObject o) BuildNode(file, o, go.m_transform, refs, made);
            return go;
        }

        static MemberInfo FindMember(Type t, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
            {
                var f = x.GetField(name, all);
                if (f != null && !f.IsInitOnly) return f;
                var p = x.GetProperty(name, all);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static void SetMember(string file, GameObject root, Component c, MemberInfo member, JToken value)
        {
            Type type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
            try
            {
                object v = FromJson(root, c, type, value);
                if (member is FieldInfo fi) fi.SetValue(c, v); else ((PropertyInfo)member).SetValue(c, v);
            }
            catch (Exception e) { Debug.LogError("Prefab view " + file + ": " + c.GetType().Name + "." + member.Name + ": " + e.Message); }
        }

        static object FromJson(GameObject root, Component self, Type type, JToken value)
        {
            if (value.Type == JTokenType.String && ((string)value).StartsWith("@")) return Reference(root, self, type, (string)value);
            Type element = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (value is JObject obj && type.IsClass && !typeof(Object).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type))
            {   // a serializable class: its fields may hold references
                object o = Activator.CreateInstance(type, true);
                foreach (var p in obj.Properties())
                    if (FindMember(type, p.Name) is FieldInfo fi) fi.SetValue(o, FromJson(root, self, fi.FieldType, p.Value));
                return o;
            }
            if (value is JArray arr && element != null)
            {
                var items = new List<object>();
                foreach (var item in arr) items.Add(FromJson(root, self, element, item));
                if (type.IsArray) { var a = Array.CreateInstance(element, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            return value.ToObject(type);
        }

        static object Reference(GameObject root, Component self, Type type, string text)
        {
            if (text.StartsWith("@prefab:"))
            {
                string path = text.Substring(8);
                if (type != typeof(GameObject) && type != typeof(Object) && !typeof(Component).IsAssignableFrom(type)) return LoadResource(path, type);
                return Adapt(LoadPrefab(path) ?? throw new Exception("no prefab view at '" + path + "'"), type);
            }
            if (text == "@self") return Adapt(self.m_gameObject, type);
            if (text.StartsWith("@child:"))
            {
                var t = root.m_transform.Find(text.Substring(7));
                return Adapt(t != null ? t.m_gameObject : throw new Exception("no child '" + text.Substring(7) + "'"), type);
            }
            throw new Exception("unknown reference '" + text + "'");
        }

        static object Adapt(GameObject go, Type type)
            => type.IsAssignableFrom(typeof(GameObject)) ? go : (object)go.GetComponent(type) ?? throw new Exception(go.name + " has no " + type.Name);

        // Blank placeholders for serialized GameObject/Transform/component fields left null.
        static void FillPlaceholders(Component c, int depth, HashSet<(Component, MemberInfo)> keepNull = null)
        {
            if (depth >= 2) return;
            foreach (var f in SerializedFields(c.GetType(), false))
            {
                var t = f.FieldType;
                if (keepNull != null && keepNull.Contains((c, f))) continue;
                if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || IsSingleton(t))) continue;
                if (f.GetValue(c) is Object current && current) continue;
                var go = new GameObject(f.Name);
                if (c.transform is RectTransform) UseRectTransform(go);
                go.m_transform.m_parent = c.transform;
                c.transform.m_children.Add(go.m_transform);
                Object value = t == typeof(GameObject) ? go : t == typeof(RectTransform) ? UseRectTransform(go) : t == typeof(Transform) ? go.m_transform : AddComponent(go, t);
                f.SetValue(c, value);
                if (value is Component placed && !(value is Transform)) FillPlaceholders(placed, depth + 1);
            }
        }

        // The game's MonoBehaviourSingleton<T> classes would claim the singleton from a placeholder: left null.
        static bool IsSingleton(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.IsGenericType && t.Name.StartsWith("MonoBehaviourSingleton")) return true;
            return false;
        }

        // Unity's serialized fields (public or [SerializeField], not [NonSerialized]/readonly/static, of a type Unity
        // serializes). With allState, the stand-ins' own component types (this assembly) count all their instance
        // fields but delegates.
        static List<FieldInfo> SerializedFields(Type type, bool allState)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue((type, allState), out var list)) return list;
                list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (allState && t.Assembly == typeof(Engine).Assembly
                            || (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)) list.Add(f);
                    }
                return s_fields[(type, allState)] = list;
            }
        }

        static bool Serializable(Type t)
        {
            // Any value type counts here, but Unity serializes a custom struct only when it is
            // marked [Serializable].
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            // An array of arrays passes here because its element type is itself a rank-1 array;
            // Unity serializes neither jagged nor multidimensional arrays.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static Type FindComponentType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_types) if (s_types.TryGetValue(name, out var known)) return known;
            Type best = null;
            foreach (var asm in Assemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, x => x != null); }
                foreach (var t in types)
                {
                    if (!typeof(Component).IsAssignableFrom(t)) continue;
                    if (t.FullName == name) { best = t; goto found; }
                    if (t.Name == name && (best == null || string.IsNullOrEmpty(t.Namespace))) best = t;
                }
            }
        found:
            if (best != null) lock (s_types) s_types[name] = best;
            return best;
        }

        static List<Assembly> Assemblies()
        {
            var list = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                foreach (var n in entry.GetReferencedAssemblies())
                    if (!list.Exists(a => a.GetName().Name == n.Name)) try { list.Add(Assembly.Load(n)); } catch (Exception) { }
            return list;
        }

        // Instantiate
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            var copy = InLimbo(() => CopyTree(source, null, map));
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    foreach (var f in SerializedFields(from.GetType(), true)) f.SetValue(pair.Value, Remap(f.GetValue(from), map));
            var t = copy.m_transform;
            t.m_localPosition = position ?? source.m_transform.position;
            t.m_localRotation = rotation ?? source.m_transform.rotation;
            copy.name = source.name + "(Clone)";
            var list = new List<GameObject>();
            Subtree(copy, list);
            foreach (var o in list)
            {
                o.m_limbo = false;
                Register(o);
                foreach (var c in o.m_components) if (c is MonoBehaviour b) s_behaviours.Add(b);
            }
            foreach (var o in list)
                foreach (var c in o.m_components.ToArray())
                    if (c is MonoBehaviour b && !b.m_destroyed && o.activeInHierarchy) Wake(b);
            return original is Component ? map[original] : copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, hideFlags = source.hideFlags };
            go.m_activeSelf = source.m_activeSelf;
            var st = source.m_transform;
            var t = st is RectTransform srt ? UseRectTransform(go) : go.m_transform;
            if (t is RectTransform rt) rt.sizeDelta = ((RectTransform)st).sizeDelta;
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            map[source] = go; map[st] = t;
            foreach (var c in source.m_components)
            {
                if (c is Transform) continue;
                Component n;
                try { n = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (Exception e) { Debug.LogException(e is TargetInvocationException ti && ti.InnerException != null ? ti.InnerException : e); continue; }
                Attach(go, n);
                if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
                map[c] = n;
            }
            foreach (var child in st.m_children) CopyTree(child.m_gameObject, t, map);
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CloneEmpty();
                case string _: return value;
                case Array a:
                    var copy = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType) for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                    return copy;
                case IDictionary d:
                    var dict = (IDictionary)Activator.CreateInstance(d.GetType());
                    foreach (DictionaryEntry entry in d) dict[entry.Key] = Remap(entry.Value, map);
                    return dict;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(Remap(item, map));
                    return list;
                // Instances of serializable classes fall through to here and are shared by the
                // original and the copy; Unity's Instantiate gives the copy its own deep copy of
                // such fields.
                default: return value;
            }
        }
    }
}
