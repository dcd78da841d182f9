// Stand-in for Unity downloads and asset bundles (WWW, WWWForm, AssetBundle, AssetBundleManifest). There is no
// network here; every request is answered at once (isDone is true as soon as the WWW exists).
//
// How a URL maps to this machine:
// - A file: URL (file:///abs/path) names a path on this machine. new WWW(url) reads that file: text, bytes, texture
//   (a blank Texture2D); error is null. If the path is a folder, `assetBundle` opens that folder as a bundle.
//   A path that does not exist answers error "Couldn't open file <path>". A relative file: URL (file:bundles/x, as
//   the game's config may name a folder that ships with it) is resolved against the Resources folder
//   (UnityEngine.StandIn.Engine.ResourcesPath).
// - WWW.LoadFromCacheOrDownload(url, hash or version) is the same as new WWW(url): nothing is cached, the folder is
//   read in place. So file:///data/bundles/1.0/Android/units is the bundle folder /data/bundles/1.0/Android/units.
// - Any other URL (http:, https:, ...) fails as on a machine with no network: error "Cannot resolve destination host",
//   text "", empty bytes, texture and assetBundle null. The request is logged ("WWW not sent: <url>" and the form's
//   fields as name=value lines).
//
// An AssetBundle is a folder of the game's files, read like Resources:
// - GetAllAssetNames(): each file's path inside the folder, lowercase, '/'-separated; a prefab view file
//   "x.prefab.json" is listed as "x.prefab" (as Unity names a prefab asset).
// - LoadAsset(name[, type]): the file whose path inside the folder or whose file name equals `name`, with or without
//   its extension, in any case. A file named "AssetBundleManifest" (any extension) gives the AssetBundleManifest, a
//   prefab view file the GameObject (or its component of the asked type), images (.png .tga .jpg .psd) a blank
//   Texture2D, sounds (.mp3 .wav .ogg) a blank AudioClip, .mat a blank Material, any other file a TextAsset. An art
//   file asked for as another art type (a Sprite from a .png) gives a blank object of that type. Null when no file
//   matches or the asset does not fit the asked type. The same name gives the same object until Unload.
//   A prefab view in a bundle is built by the Resources loader with the view's folder as its root, so its
//   "@prefab:" references name files of that folder.
// - Unload(bool): the bundle is closed; LoadAsset answers null afterwards.
//
// An AssetBundleManifest is a plain list of bundles: a text file with one bundle name per line, optionally followed
// by ':' and the bundles it depends on (separated by spaces or commas). Blank lines and lines starting with '#' are
// skipped. GetAllDependencies follows dependencies of dependencies; GetAssetBundleHash(name) is the MD5 of the name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public override string ToString() => string.Concat(m_Fields.Select(f => "\n" + f.Key + "=" + f.Value));
    }

    public sealed class WWW : IDisposable
    {
        readonly string m_Path;      // local path of a file: URL that exists, else null
        readonly string m_Error;
        AssetBundle m_Bundle;
        Texture2D m_Texture;

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            string path = null;
            if (url != null && url.StartsWith("file:") && !url.StartsWith("file:/")) path = Path.Combine(StandIn.Engine.ResourcesPath, url.Substring(5));
            else if (Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri) && uri.IsFile) path = uri.LocalPath;
            if (path == null) { m_Error = "Cannot resolve destination host"; Debug.Log("WWW not sent: " + url + form); }
            else if (File.Exists(path) || Directory.Exists(path)) m_Path = path;
            else m_Error = "Couldn't open file " + path;
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

        public string url { get; }
        public bool isDone => true;
        public float progress => 1f;
        public string error => m_Error;
        public ThreadPriority threadPriority { get; set; }
        public byte[] bytes => m_Path != null && File.Exists(m_Path) ? File.ReadAllBytes(m_Path) : new byte[0];
        public string text => m_Path != null && File.Exists(m_Path) ? File.ReadAllText(m_Path) : "";

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Path != null && File.Exists(m_Path))
                    m_Texture = new Texture2D { name = Path.GetFileNameWithoutExtension(m_Path) };
                return m_Texture;
            }
        }

        public AssetBundle assetBundle =>
            m_Bundle ??= m_Path != null && Directory.Exists(m_Path) ? new AssetBundle(m_Path) : null;

        public void Dispose() { }
    }

    public sealed class AssetBundle : Object
    {
        static readonly string[] Images = { ".png", ".tga", ".jpg", ".jpeg", ".psd" }, Sounds = { ".mp3", ".wav", ".ogg" };
        const string ViewSuffix = ".prefab.json";

        string m_Folder;
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        internal AssetBundle(string folder) { m_Folder = folder; name = Path.GetFileName(folder.TrimEnd('/', '\\')); }

        IEnumerable<string> Files() => m_Folder == null ? Enumerable.Empty<string>()
            : Directory.GetFiles(m_Folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal);

        static string AssetName(string relative)
        {
            string n = relative.Replace('\\', '/').ToLowerInvariant();
            return n.EndsWith(ViewSuffix) ? n.Substring(0, n.Length - ".json".Length) : n;
        }

        public string[] GetAllAssetNames() => Files().Select(f => AssetName(Path.GetRelativePath(m_Folder, f))).ToArray();

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type)
        {
            string file = Find(name);
            if (file == null) return null;
            if (!m_Loaded.TryGetValue(file, out Object asset)) m_Loaded[file] = asset = Read(file);
            if (asset == null || type == null || type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            bool art = !(asset is TextAsset || asset is GameObject || asset is AssetBundleManifest);
            if (art && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) return Blank(type, asset.name);
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects) { m_Folder = null; m_Loaded.Clear(); }

        string Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string want = name.Replace('\\', '/').ToLowerInvariant();
            foreach (string f in Files())
            {
                string asset = AssetName(Path.GetRelativePath(m_Folder, f));
                string file = asset.Substring(asset.LastIndexOf('/') + 1);
                if (want == asset || want == file || want == Strip(asset) || want == Strip(file)) return f;
            }
            return null;
        }

        static string Strip(string n)
        {
            int dot = n.LastIndexOf('.'), slash = n.LastIndexOf('/');
            return dot > slash ? n.Substring(0, dot) : n;
        }

        static Object Read(string file)
        {
            string lower = file.ToLowerInvariant(), ext = Path.GetExtension(lower), baseName = Path.GetFileNameWithoutExtension(file);
            if (Path.GetFileNameWithoutExtension(lower) == "assetbundlemanifest") return new AssetBundleManifest(File.ReadAllText(file)) { name = "AssetBundleManifest" };
            if (lower.EndsWith(ViewSuffix)) return LoadView(file);
            if (Images.Contains(ext)) return Blank(typeof(Texture2D), baseName);
            if (Sounds.Contains(ext)) return Blank(typeof(AudioClip), baseName);
            if (ext == ".mat") return Blank(typeof(Material), baseName);
            return new TextAsset(File.ReadAllBytes(file)) { name = baseName };
        }

        // A prefab view file is built by the Resources loader, pointed for the moment at the file's folder.
        static GameObject LoadView(string file)
        {
            string saved = StandIn.Engine.ResourcesPath;
            try
            {
                StandIn.Engine.ResourcesPath = Path.GetDirectoryName(file);
                string name = Path.GetFileName(file);
                return Resources.Load(name.Substring(0, name.Length - ViewSuffix.Length), typeof(GameObject)) as GameObject;
            }
            finally { StandIn.Engine.ResourcesPath = saved; }
        }

        static Object Blank(Type type, string name)
        {
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> m_Bundles = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string listText)
        {
            foreach (string raw in listText.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int colon = line.IndexOf(':');
                string bundle = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                m_Bundles[bundle] = colon < 0 ? new string[0]
                    : line.Substring(colon + 1).Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public string[] GetAllAssetBundles() => m_Bundles.Keys.ToArray();

        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var todo = new Stack<string>(new[] { assetBundleName });
            while (todo.Count > 0)
                if (m_Bundles.TryGetValue(todo.Pop(), out string[] deps))
                    foreach (string d in deps)
                        if (d != assetBundleName && !all.Contains(d)) { all.Add(d); todo.Push(d); }
            return all.ToArray();
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            byte[] h = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(assetBundleName ?? ""));
            return new Hash128(BitConverter.ToUInt32(h, 0), BitConverter.ToUInt32(h, 4), BitConverter.ToUInt32(h, 8), BitConverter.ToUInt32(h, 12));
        }
    }
}
