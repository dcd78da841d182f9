using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using Jallatro;
using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using Object = UnityEngine.Object;

public class UltraAssetManager : MonoBehaviourSingleton<UltraAssetManager> 
{
	private const bool USE_BUNDLE_ASSETS = true;

	private bool m_initialized = false;
	private bool m_initializing = false;

	private bool m_dataDownloaded = false;
	private bool m_backgroundDLCComplete = false;

	private List<UltraAssetManagerCallback> m_initCallbacks = new List<UltraAssetManagerCallback>();
    private Dictionary<string, string> assetManifest = new Dictionary<string, string>();
    private Dictionary<string, string> rawConfigs = new Dictionary<string, string>();
    private bool m_useBundles = USE_BUNDLE_ASSETS;
    private Dictionary<string, UnityEngine.Object> m_resourceCache = new Dictionary<string, UnityEngine.Object>();

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public bool IsUniqueResource(string resource)
    {
        bool b = assetManifest.ContainsKey(resource);
        return b;
    }

    /// <summary>
    /// The initialize function starts the coroutine, which performs a series of blocking tasks in sequence until all is complete.
    /// It can take a callback that will be fired as soon as all the resources/configuration is complete
    /// </summary>
    public void Init(UltraAssetManagerCallback callback = null)
    {
        if (!m_initialized)
        {
            if (callback != null)
            {
                if (!m_initCallbacks.Contains(callback))
                {
                    m_initCallbacks.Add(callback);
                }
            }
            if (!m_initializing)
            {
                m_initializing = true;
                StartCoroutine("Initialize");
            }
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }

    }

    /// <summary>
    /// This function quickly calls back, basically making this object immediately available to the client for resource loading
    /// </summary>
    public void EarlyInit(UltraAssetManagerCallback callback)
    {
        callback();
    }

    IEnumerator Initialize()
    {
        m_useBundles = USE_BUNDLE_ASSETS;

        if (m_useBundles)
        {
            DownloadManager dl = DownloadManager.instance;
            while (!dl.ConfigLoaded)
            {
                yield return null;
            }
        }
        if (m_useBundles)
        {
            DownloadManager dl = DownloadManager.instance;
            int timeSinceStart = System.Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
            AnalyticsHelper.TrackPublisherEvent("loading_ends", new Dictionary<string, object>{{"load_time_ms", timeSinceStart}, {"loading_type", "asset_config_received"}});

            string[] bundlesToInitialize = dl.GetBundleGroup("dataonly"); 
            UltraLoadManager.LoadAssets(bundlesToInitialize, ()=>{
                timeSinceStart = System.Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
                AnalyticsHelper.TrackPublisherEvent("loading_ends", new Dictionary<string, object>{{"load_time_ms", timeSinceStart}, {"loading_type", "data_download_complete"}});
                
                foreach (string b in bundlesToInitialize)
                {
                    ParseBundleAssets(b, dl.GetWWW(b).assetBundle.GetAllAssetNames());
                }

                FinishInit();
            },false,false);
        }
        else
        {
            FinishInit();
		}


        yield return null;
    }

    private void FinishInit()
    {
        m_initialized = true;
        m_initializing = false;
        
        // now load up all the initial assets required, localization, sprite index
        TextAsset localizationAsset = GetConfig("Localization", true);
        if (localizationAsset != null)
        {
            Localization.LoadCSV(localizationAsset);
        }

        TextAsset spriteConfigAsset = GetConfig("Sprites", true);
        if (spriteConfigAsset != null)
        {
            SpriteHelper.instance.UpdateConfig(spriteConfigAsset);
        }

        m_dataDownloaded = true;

        foreach (UltraAssetManagerCallback c in m_initCallbacks)
        {
            if (c != null)
            {
                c.Invoke();
            }
        }

        m_initCallbacks.Clear();

        if (m_useBundles)
        {
            DownloadManager dl = DownloadManager.instance;
            UltraLoadManager.LoadAssets(dl.BundlesInBuild, ()=>{
                foreach (string b in dl.BundlesInBuild)
                {
                    ParseBundleAssets(b, dl.GetWWW(b).assetBundle.GetAllAssetNames());
                }

                int timeSinceStart = System.Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
                AnalyticsHelper.TrackPublisherEvent("loading_ends", new Dictionary<string, object>{{"load_time_ms", timeSinceStart}, {"loading_type", "asset_download_complete"}});
            
                m_backgroundDLCComplete = true;
            },false,true);
        }
        else
        {
            m_backgroundDLCComplete = true;
        }
    }

    public bool GameDataInitialized
    {
        get { return m_dataDownloaded; }
    }

    public bool BackgroundDLCComplete
    {
        get { return m_useBundles ? m_backgroundDLCComplete : true; }
    }

    public void CheckRestartRequired(UltraAssetManagerDLCStatusCallback callback = null)
    {
        if (!m_useBundles)
        {
            if (callback != null)
            {
                callback(false);
            }
            return;
        }

        DownloadManager dl = DownloadManager.instance;
        StartCoroutine(dl.RefreshDLC(new DownloadManagerCallback(delegate(bool success, bool needsUpdate) 
        {
            if (callback != null)
            {
                callback(needsUpdate);
            }
            return;
        })));

        return;
    }

    public void CheckAndDownloadMissingContent(UltraAssetManagerCallback callback = null, bool requireRestart = false, bool standalone = false)
    {
        if (!m_useBundles)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

        DownloadManager dl = DownloadManager.instance;
        StartCoroutine(dl.RefreshDLC(new DownloadManagerCallback(delegate(bool success, bool needsUpdate)
        {
            if (success)
            {
                if (needsUpdate && requireRestart == false)
                {
                    m_dataDownloaded = false;
                    m_backgroundDLCComplete = false;

                    UltraLoadManager.LoadAssets(dl.BundlesInBuild, ()=>{
                    
                        m_resourceCache.Clear();
                        foreach (string b in dl.BundlesInBuild)
                        {
                            ParseBundleAssets(b, dl.GetWWW(b).assetBundle.GetAllAssetNames());
                        }
                        // now load up all the initial assets required, localization, sprite index
                        TextAsset localizationAsset = GetConfig("Localization", true);
                        if (localizationAsset != null)
                        {
                            Localization.LoadCSV(localizationAsset);
                        }

                        TextAsset spriteConfigAsset = GetConfig("Sprites", true);
                        if (spriteConfigAsset != null)
                        {
                            SpriteHelper.instance.UpdateConfig(spriteConfigAsset);
                        }
                
                        m_dataDownloaded = true;
                        m_backgroundDLCComplete = true;

                        if (callback != null)
                        {
                            callback();
                        }
                    },standalone,false);
                }
                else if (needsUpdate && requireRestart == true) 
                {
                    RequireSessionRestart();
                }
                else
                {
                    if (callback != null)
                    {
                        callback();
                    }
                    return;
                }
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
        })));
    }

    public Object ResourcesLoad(string path)
    {
        if (m_resourceCache.ContainsKey(path)) {
            return m_resourceCache[path];
        }

        Object item = Resources.Load("intro/" + Path.GetFileNameWithoutExtension(path));
        if (item == null)
        {
            item = Resources.Load(path);
        }
        if (item != null)
        {
            m_resourceCache[path] = item;
        }
        return item;
    }

    public Object ResourcesLoad(string path, Type typeReference)
    {
        if (m_resourceCache.ContainsKey(path) && typeReference.IsInstanceOfType(m_resourceCache[path])) {
            return m_resourceCache[path];
        }

        Object item = Resources.Load("intro/" + Path.GetFileNameWithoutExtension(path), typeReference);
        if (item == null)
        {
            item = Resources.Load(path, typeReference);
        }
        if (item != null)
        {
            m_resourceCache[path] = item;
        }
        return item;
    }

    public bool CheckAssetDatabase(string path)
    {
        path = FormatAssetName(path);
        string name = Path.GetFileName(path);
        return assetManifest.ContainsKey(name);
    }

    /// <summary>
    /// If using bundles, this function tells the asset manager loader to try to pull a resource by name from the Asset Manifest
    /// Asset Manifest is a dictionary where the keys are the names of local resources (path removed) and the value is a bundle. this function loads the object from that bundle
    /// otherwise, this simply calls the helper Resources.Load
    /// </summary>
    public Object GetResource(string path)
    {
		Object item = null;
		if (!m_useBundles || (m_useBundles && !DownloadManager.instance.ClientVersionHasPatch))
        {
        	item = ResourcesLoad(path);
		}
        // if the asset manager game data hasn't yet been received, just return what was loaded locally. don't try to do any version resource management
        if (!m_initialized) {
            return item;
        }

        if (item == null)
        {
            // disregard the path the client is passing in
            // get the original resource name. it should still match the key for the resource in the manifest
            // then, regardless of where the resource originated in our project, it should match the resource name <-> bundle as it was packaged

            string name = Path.GetFileName(path);
            name = FormatAssetName(name);

            string bundleName = string.Empty;
            if (assetManifest.ContainsKey(name))
            {
                bundleName = assetManifest[name];
            }
            if (!bundleName.Equals(string.Empty) && item == null)
            {
                if(m_useBundles)
                {
                    DownloadManager dl = DownloadManager.instance;
                    WWW bundle = dl.GetWWW(bundleName);
                    if (bundle != null)
                    {
                        item = bundle.assetBundle.LoadAsset(name);
                        if (item != null)
                        {
                            m_resourceCache[path] = item;
                        }
                    }
                }
            }
		}

        if ((!m_useBundles || (m_useBundles && DownloadManager.instance.ClientVersionHasPatch)))
        {
            if (item == null)
            {
                item = ResourcesLoad(path);
            }
        }
		return item;
    }

    public Object GetResource(string path, Type typeReference)
    {
		Object item = null;
		if (!m_useBundles || (m_useBundles && !DownloadManager.instance.ClientVersionHasPatch))
        {
        	item = ResourcesLoad(path, typeReference);
		}
        // if the asset manager game data hasn't yet been received, just return what was loaded locally. don't try to do any version resource management
        if (!m_initialized) {
            return item;
        }

        if (item == null)
        {
            // disregard the path the client is passing in
            // get the original resource name. it should still match the key for the resource in the manifest
            // then, regardless of where the resource originated in our project, it should match the resource name <-> bundle as it was packaged

            string name = Path.GetFileName(path);
            name = FormatAssetName(name);

            string bundleName = string.Empty;
            if (assetManifest.ContainsKey(name))
            {
                bundleName = assetManifest[name];
            }
            if (!bundleName.Equals(string.Empty) && item == null)
            {
                if(m_useBundles)
                {
                    DownloadManager dl = DownloadManager.instance;
                    WWW bundle = dl.GetWWW(bundleName);
                    if (bundle != null)
                    {
                        item = bundle.assetBundle.LoadAsset(name, typeReference);
                        if (item != null)
                        {
                            m_resourceCache[path] = item;
                        }
                    }
                }
            }
		}

        if ((!m_useBundles || (m_useBundles && DownloadManager.instance.ClientVersionHasPatch)))
        {
            if (item == null)
            {
                item = ResourcesLoad(path, typeReference);
            }
        }
		return item;
    }

    public TextAsset GetConfig(string path, bool forceBundleCheck = false)
    {
        TextAsset item = null;

        // try to disk-load it first unless a bundle check is forced
        if (!m_useBundles || !forceBundleCheck) item = ResourcesLoad(path, typeof(TextAsset)) as TextAsset;

        // if the asset manager game data hasn't yet been received, just return what was loaded locally. don't try to do any version resource management
        if (!m_initialized) {
            return item;
        }

        if (item == null)
        {
            // get the original resource name. it should still match the key for the resource in the manifest
            // then, regardless of where the resource originated in our project, it should match the resource name <-> bundle as it was packaged

            string name = Path.GetFileName(path);
            name = FormatAssetName(name);

            string bundleName = string.Empty;
            if (rawConfigs.ContainsKey(name))
            {
                bundleName = rawConfigs[name];
            }
            if (!bundleName.Equals(string.Empty))
            {
				DownloadManager dl = DownloadManager.instance;
				WWW bundle = dl.GetWWW(bundleName);
				if (bundle != null)
				{
	                item = bundle.assetBundle.LoadAsset(name, typeof(TextAsset)) as TextAsset;
				}
            }
		}
		return item;
    }

    public void RequireSessionRestart()
    {
        string message = LocalizationHelper.Instance.GetText("DLC_Required_Message");
        // prevent use of application except in the purchase store and the [ok] button
        MonoBehaviourSingleton<UltraLoadManager>.instance.BlockApplication(message,null,true,false);
    }

    public Boolean ExperientialItemAvailableOnClient(ExperientialItemModel model)
    {
        bool b = false;
        if (m_useBundles)
        {
            List<string> paths = ItemUtil.GetResourcePaths(model);
            foreach (string p in paths)
            {
                GameObject go = ResourcesLoad(p) as GameObject;
                string itm = Path.GetFileName(p);
                itm = FormatAssetName(itm);
                if (go != null || assetManifest.ContainsKey(itm))
                {
                    b = true;
                    break;
                }
            }
        }
        else
        {
            b = true;
        }
        return b;
    }

    public void PreloadResources(string[] resources, UltraAssetManagerCallback callback = null)
    {
        string[] bundles = GetBundlesForResources(resources);
        if (bundles.Length > 0)
        {
            UltraLoadManager.LoadAssets(bundles, ()=>{
                if (callback != null)
                {
                    callback();
                }
                return;
            });
        }
        else
        {
            if (callback != null) callback();
        }
    }

    public string[] GetBundlesForResources(string[] resources)
    {
        List<string> bundles = new List<string>();
        if (m_useBundles)
        {
            for (int i = 0; i < resources.Length; i++)
            {
                string bundleName = null;
                if (assetManifest.ContainsKey(resources[i]))
                {
                    bundleName = assetManifest[resources[i]];
                }
                if (bundleName != null)
                {
                    DownloadManager dl = DownloadManager.instance;
                    WWW bundle = dl.GetWWW(bundleName);
                    if (bundle == null)
                    {
                        bundles.Add(bundleName);
                    }
                }
            }
        } 
        return bundles.ToArray();
    }
	
	public void NotifyBackgroundBundleDownloaded(string bundleName, string[] data)
	{
		ParseBundleAssets(bundleName,data);
	}
    
    private void ParseBundleAssets(string bundleName, string[] data)
    {
        foreach (string d in data)
        {
            string itm = FormatAssetName(d);
            if (Path.GetFileName(itm).Contains(".json") || Path.GetFileName(itm).Contains(".csv"))
            {
                string resourcePath = Path.GetFileNameWithoutExtension(itm);
                if (!rawConfigs.ContainsKey(resourcePath))
                {
                    rawConfigs.Add(resourcePath, bundleName);
                } else {
                    rawConfigs[resourcePath] = bundleName;
                }
            }
            else if (Path.GetFileName(itm).Contains(".tga") || Path.GetFileName(itm).Contains(".png") || Path.GetFileName(itm).Contains(".prefab") || Path.GetFileName(itm).Contains(".mp3"))
            {
                if (!assetManifest.ContainsKey(Path.GetFileNameWithoutExtension(itm)))
                {
                    assetManifest.Add(Path.GetFileNameWithoutExtension(itm), bundleName);
                } else {
                    assetManifest[Path.GetFileNameWithoutExtension(itm)] = bundleName;
                }
            }
        }
    }

    private string FormatAssetName(string name)
    {
        return name.ToLower();        
    }

    public static UnityEngine.Object Load(string resourcePath, Type typeReference)
    {
        return instance.GetResource(resourcePath,typeReference);
    }

    public static UnityEngine.Object Load(string resourcePath)
    {
        return instance.GetResource(resourcePath);
    }

    public static TextAsset LoadConfig(string key, bool forceBundleCheck = false)
    {
        return instance.GetConfig(key, forceBundleCheck);
    }

    public static GameObject Instantiate(string resourcePath)
    {
        return Instantiate(resourcePath, Vector3.zero);
    }

    public static GameObject Instantiate(string resourcePath, Vector3 position)
    {
        GameObject created = null;
        GameObject loaded = Load(resourcePath) as GameObject;	
        if (loaded != null) 
        {
            created = Instantiate(loaded, position, Quaternion.identity) as GameObject;
            created.name = Path.GetFileName(resourcePath);
        }
        return created;
    }

    /// <summary>
    /// When we have to load a resource from resources on the fly after bundles have already been enabled,
    /// we have to construct the path to the raw resource outside of the bundle's representation of the resource
    /// </summary>
    private static string ModifyPathForLocalResourceLoad(string path)
    {
        string newPath = path.Replace("Assets/BundledResources/Resources/",string.Empty);
        string name = Path.GetFileName(path);
        string nameNoExt = Path.GetFileNameWithoutExtension(path);
        newPath = newPath.Replace(name, nameNoExt);
        return newPath;
    }
}
