using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Helpers;

public class DownloadManager : MonoBehaviourSingleton<DownloadManager> {
	public bool ClientVersionHasPatch { get { return m_contentVersionHasPatch; } }
	string m_contentVersion = string.Empty;
	string m_rootUrl = string.Empty;
	AssetBundleManifest m_manifest;
	WWW m_manifestRemoteObject;
	Dictionary<string, string> m_headers = new Dictionary<string, string>();
	class WWWRequest
	{
		public WWW www;
		public string url = string.Empty;
		public string bundleName = string.Empty;

		private Hash128 m_bundleHash;

		public WWWRequest( string bundleName, string rootUrl)
		{
			this.url = rootUrl + "/" + bundleName;
			this.bundleName = bundleName;
		}

		public WWWRequest( string bundleName, string rootUrl, Hash128 hash )
		{
			this.url = rootUrl + "/" + bundleName;
			this.bundleName = bundleName;
			m_bundleHash = hash;
		}

		public Hash128 BundleHash
		{
			set { m_bundleHash = value; }
		}

		public void Send()
		{
			var alreadyDownloaded = Caching.IsVersionCached(url, m_bundleHash);
			www = WWW.LoadFromCacheOrDownload(url, m_bundleHash);
			if( !MonoBehaviourSingleton<DownloadManager>.instance.DownloadingInBackground )
				MonoBehaviourSingleton<UltraLoadManager>.instance.NotifyDownloadInProgress( alreadyDownloaded );
			else
				www.threadPriority = ThreadPriority.Low;

			/* This is not to prevent the crash loop. This is supposed to protect us from running out of memory by throwing an error to the user to clear out out some space */
			if(!alreadyDownloaded)
			{
				var hasMinimumSpace = PlatformBindings.HasStorageAvailableForBytes(MINIMUM_BYTES_REQUIRED);
				if(!hasMinimumSpace && !MonoBehaviourSingleton<DownloadManager>.instance.lowStorageDetected)
				{
					MonoBehaviourSingleton<DownloadManager>.instance.lowStorageDetected = true;
					MonoBehaviourSingleton<UltraLoadManager>.instance.BlockApplication(LocalizationHelper.Instance.GetText("Low_Storage_Detected"));
				}
			}
		}
	}

	public bool lowStorageDetected = false;
	bool m_isDownloadingInBackground;
	string[] m_prioritizedBundles;
	Dictionary<string, WWWRequest> processingRequest = new Dictionary<string, WWWRequest>();
	Dictionary<string, WWWRequest> succeedRequest = new Dictionary<string, WWWRequest>();
	Dictionary<string, WWWRequest> failedRequest = new Dictionary<string, WWWRequest>();
	List<WWWRequest> waitingRequests = new List<WWWRequest>();
	List<WWWRequest> requestedBeforeInit = new List<WWWRequest>();

	static long ASSETBUNDLE_CACHE_SIZE = 500000000; // ~500mb
	static int ASSETBUNDLE_EXPIRATION_DELAY = 2592000; // 30 days
	static long MINIMUM_BYTES_REQUIRED = 100000000; // ~100 mb
	bool m_contentVersionHasPatch = false;

	private void Awake() 
	{
		DontDestroyOnLoad( gameObject );
	}
	
	IEnumerator Start() 
	{
		yield return StartCoroutine( CheckManifest() );
	}

	private IEnumerator CheckManifest(DownloadManagerCallback callback = null)
	{
		yield return StartCoroutine( UltraLoadManager.RefreshConfig() );
		BuildPlatform platform    = getRuntimePlatform();
		string buildVersion       = Jallatro.Helpers.SystemInfoHelper.instance.bundleVersion;
		buildVersion              = buildVersion.Replace(".", "_");
		string downloadURL    	  = (string)ConfigManager.GetInstance()["downloadUrls"][platform.ToString()];

		string dlcClientVersion   = null;
		string dlcDefaultVersion  = null;
		Parse.ParseConfig.CurrentConfig.TryGetValue("DLC_" + platform.ToString() + "_" + buildVersion, out dlcClientVersion);
		Parse.ParseConfig.CurrentConfig.TryGetValue("DLC_" + platform.ToString() + "_Default", out dlcDefaultVersion);
		string dlcVersion         = !string.IsNullOrEmpty(dlcClientVersion) ? dlcClientVersion : dlcDefaultVersion;

#if !UNITY_IPHONE
		bool disableCacheCleanup = false;
		Parse.ParseConfig.CurrentConfig.TryGetValue("CacheCleanupDisabled", out disableCacheCleanup);
		if(!disableCacheCleanup)
		{
	        while (!Caching.ready)
	        {
	            yield return new WaitForSeconds(0.1f);
	        }

	        long assetBundleMaxCacheSize = 0;
	        Parse.ParseConfig.CurrentConfig.TryGetValue<long>("AssetBundleCacheSize", out assetBundleMaxCacheSize);
	        if (assetBundleMaxCacheSize > 0)
	        	Caching.maximumAvailableDiskSpace = assetBundleMaxCacheSize;
	        else
	        	Caching.maximumAvailableDiskSpace = ASSETBUNDLE_CACHE_SIZE;

	        if (Caching.spaceOccupied >= Caching.maximumAvailableDiskSpace)
	        {
	            int assetBundleExpirationTime = 0;
	            Parse.ParseConfig.CurrentConfig.TryGetValue<int>("AssetBundleExpirationTime", out assetBundleExpirationTime);
	            if (assetBundleExpirationTime > 0)
	                Caching.expirationDelay = assetBundleExpirationTime;
	            else
	                Caching.expirationDelay = ASSETBUNDLE_EXPIRATION_DELAY;
	        }
		}
#endif

		if (string.IsNullOrEmpty(dlcVersion))
		{
			var currentVersionWWW = new WWW(downloadURL + "/versions/" + platform + "_current.info", null, m_headers);
			yield return currentVersionWWW;

			if (!string.IsNullOrEmpty(currentVersionWWW.error))
			{
				LogError("DownloadManager WWW Error (" + currentVersionWWW.url + "): " + currentVersionWWW.error);
				currentVersionWWW.Dispose();
				if (callback != null)
					callback(false, false);
				yield break;
			}

			dlcVersion = currentVersionWWW.text;
			currentVersionWWW.Dispose();
		}

		bool updateRequired = !m_contentVersion.Equals(dlcVersion);
		if (updateRequired)
		{
			m_contentVersion = dlcVersion;
			m_rootUrl = downloadURL + "/" + m_contentVersion + "/" + platform.ToString();
			yield return StartCoroutine( PrepareForUpdate() );
			string manifestPath  = "/" + platform.ToString() + ".unity3d";
			string initUrl = m_rootUrl + manifestPath;

			int i = 0;
			bool manifestBundleValid = false;
			string error = string.Empty;
			while( i < 3 )
			{
				var initDataWWW = new WWW(initUrl, null, m_headers);
				while (!initDataWWW.isDone)
				{
					yield return new WaitForEndOfFrame();
				}
				
				if (!string.IsNullOrEmpty(initDataWWW.error))
				{
					error = initDataWWW.error;
					initDataWWW.Dispose();
					initDataWWW = null;
					string errMessage = "DownloadManager WWW Error (" + initUrl + "): " + error + "  Retries: " + (2 - i) + " remain";
					
					if(i == 2)
					{		
						errMessage = LocalizationHelper.Instance.GetText("DLC_Not_Available");
						MonoBehaviourSingletons.instances.Add(MonoBehaviourSingleton<DownloadManager>.instance);
					}
					LogError(errMessage, i == 2);

					yield return new WaitForSeconds(2f);
				}
				else
				{
					m_manifestRemoteObject = initDataWWW;
					manifestBundleValid = true;
					break;
				}
				i++;
			}
			
			if(manifestBundleValid)
			{
				m_manifest = m_manifestRemoteObject.assetBundle.LoadAsset("AssetBundleManifest") as AssetBundleManifest;
				if (m_manifest == null) 
				{
					var errMessage = "AssetBundleManifest could not be loaded from the " + platform + ".unity3d file";
					LogError(errMessage, true);

					if (callback != null)
						callback(false, false);
				} 
				else 
				{
					if (callback != null)
						callback(true, updateRequired);
				}
			}
			else
			{
				m_contentVersion = string.Empty;
				if (callback != null)
					callback(false, false);
			}
		}
		else if (callback != null)
			callback(false, false);
		
		yield return new WaitForEndOfFrame();
	}

	public void UnloadBundle(string bundleName)
	{
		WWW www = GetWWW(bundleName);
		if (www != null) 
		{
			www.assetBundle.Unload(true);
			succeedRequest.Remove(bundleName);
			string[] dependencies = m_manifest.GetAllDependencies(bundleName);
			foreach (var item in dependencies)
			{
				www = GetWWW(item);
				if (www != null)
				{
					www.assetBundle.Unload(true);
					succeedRequest.Remove(item);
				}
			}
		}
	}

	public void UnloadDataBundles()
	{
		if (ConfigLoaded) 
		{
			foreach (var item in BundlesInBuild)
			{
				if (item.Contains("data"))
					UnloadBundle(item);
			}
		}
	}

	public bool DownloadingInBackground
	{
		get { return m_isDownloadingInBackground; }
		set { m_isDownloadingInBackground = value; }
	}

	IEnumerator PrepareForUpdate()
	{
		if( MonoBehaviourSingleton<UltraLoadManager>.instance.ApplicationLoadComplete )
			UnloadDataBundles();
		yield return new WaitForEndOfFrame();
		if (m_manifest != null && m_manifestRemoteObject != null) 
		{
			m_manifestRemoteObject.assetBundle.Unload(true);
			m_manifestRemoteObject = null;
			m_manifest = null;
			m_prioritizedBundles = null;
		}
		yield return new WaitForEndOfFrame();
	}

	void OnDestroy() 
	{
		if (BundlesInBuild != null) 
		{
			foreach (var item in BundlesInBuild)
			{
				UnloadBundle(item);
			}
		}

		if (m_manifest != null && m_manifestRemoteObject != null) 
		{
			m_manifestRemoteObject.assetBundle.Unload(true);
			m_manifestRemoteObject = null;
			m_manifest = null;
		}
	}

	void Update()
	{
		if( !ConfigLoaded )
			return;

		if (requestedBeforeInit.Count > 0)
		{
			foreach (var item in requestedBeforeInit)
				download(item.bundleName);
			requestedBeforeInit.Clear();
		}

		if( m_isDownloadingInBackground )
		{
			if( MonoBehaviourSingleton<UltraAssetManager>.instance.BackgroundDLCComplete )
				m_isDownloadingInBackground = false;
		}

		List<string> successList = new List<string>();
		List<string> failedList = new List<string>();
		foreach (var item in processingRequest.Values)
		{
			if (item.www.error != null)
			{
				failedList.Add(item.bundleName);
				Debug.LogError("Download " + item.url + " failed with \nError: " + item.www.error);
			}
			else if (item.www.isDone)
			{
				successList.Add(item.bundleName);
                MonoBehaviourSingleton<UltraAssetManager>.instance.NotifyBackgroundBundleDownloaded(item.bundleName, item.www.assetBundle.GetAllAssetNames());
			}
		}

		foreach (var item in successList)
		{
			succeedRequest.Add(item, processingRequest[item]);
			processingRequest.Remove(item);
		}

		foreach (var item in failedList)
		{
			if (!failedRequest.ContainsKey(item))
				failedRequest.Add(item, processingRequest[item]);
			processingRequest.Remove(item);
		}

		while (processingRequest.Count < concurrentDownloadsAllowed && waitingRequests.Count > 0)
		{
			var item = waitingRequests[0];
			waitingRequests.Remove(item);
			item.Send();
			processingRequest.Add(item.bundleName, item);
		}
	}

	public int concurrentDownloadsAllowed
	{
		get
		{
			var downloads = 3;
			if (QualitySettingsUtil.IsLowEndDevice())
				downloads = 2;
			return downloads;
		}
	}

	public IEnumerator RefreshDLC(DownloadManagerCallback callback = null)
	{
		yield return (StartCoroutine( CheckManifest(callback) ));
	}

	public WWW GetWWW( string bundleName)
	{
		if(!ConfigLoaded)
			return null;

		if(succeedRequest.ContainsKey(bundleName))
		{
			return succeedRequest[bundleName].www;
		}

		return null;
	}

	static string[] PrioritizeBundles( string[] bundleNames)
	{
		var lowpri = new List<string>();
		var highpri = new List<string>();
		foreach (var item in bundleNames)
		{
			if (item.Contains("gacha"))
				highpri.Add(item);
			else
				lowpri.Add(item);
		}
		highpri.AddRange(lowpri);
		return highpri.ToArray();
	}

	public string[] BundlesInBuild
	{
		get
		{
			if (ConfigLoaded)
			{
				if( m_prioritizedBundles == null )
					m_prioritizedBundles = PrioritizeBundles(m_manifest.GetAllAssetBundles());

				return m_prioritizedBundles;
			}
			return null;
		}
	}

	public int DownloadCount
	{
		get { return succeedRequest.Count; }
	}

	public string[] GetBundleAssets(string bundleName) 
	{
		return null;
	}

	public string[] GetBundleGroup(string type)
	{
		var list = new List<string>();
		foreach (var item in BundlesInBuild)
		{
			if (item.Contains(type) || item.Contains("data"))
			{
				if (!list.Contains(item)) 
				{
					list.Add(item);
					string[] dependencies = m_manifest.GetAllDependencies(item);
					foreach (var dependItem in dependencies)
					{
						if (!list.Contains(dependItem)) 
						{
							list.Add(dependItem);
						}
					}
				}
			}
		}
		return list.ToArray();
	}

	public bool ConfigLoaded
	{
		get {
			return m_manifest != null;
		}
	}

	public AssetBundleManifest Manifest
	{
		get {
			return m_manifest;
		}
	}

	public void StartDownload(string bundleName, bool background = false)
	{
		m_isDownloadingInBackground = background;
		var request = new WWWRequest(bundleName, m_rootUrl)
		{
			bundleName = bundleName
		};

		if (!ConfigLoaded) 
		{
			if (!isInBeforeInitList(bundleName))
				requestedBeforeInit.Add(request);
		} 
		else 
		{
			download(bundleName);
		}
	}

	private bool isInBeforeInitList(string bundleName) 
	{
		foreach (var item in requestedBeforeInit)
		{
			if (item.bundleName == bundleName)
				return true;
		}
		return false;
	}

	public float ProgressOfBundles(string[] bundleNames) 
	{
		if (!ConfigLoaded) return 0;
		var isAllDownloaded = true;
		var requests = new List<string>();
		var downloaded = new List<string>(succeedRequest.Keys);
		foreach (var item in bundleNames)
		{
			if (isAllDownloaded && !downloaded.Contains(item))
			{
				isAllDownloaded = false;
			}
			requests.Add(item);
		}

		var bundles = new HashSet<string>();
		foreach (var item in requests)
		{
			foreach (var dependItem in m_manifest.GetAllDependencies(item))
			{
				if (!bundles.Contains(dependItem))
					bundles.Add(dependItem);
			}

			if (!bundles.Contains(item))
				bundles.Add(item);
		}

		var progress = 0f;
		if (bundles.Count > 0)
		{
			float percent = 1f / System.Convert.ToSingle(bundles.Count);
			foreach (var item in bundles)
			{
				if (processingRequest.ContainsKey(item)) 
				{
					progress += processingRequest[item].www.progress * percent;
				}
				if (succeedRequest.ContainsKey(item)) 
				{
					progress += percent;
				}
			}
		}

		if (progress >= 1 && processingRequest.Count > 0)
		{
			progress = .99f;
		}
		else if (progress < 1 && isAllDownloaded)
		{
			progress = 1;
		}
        
		return progress;
	}

	private BuildPlatform getRuntimePlatform() 
	{
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
            return BuildPlatform.Standalones;
        else if (Application.platform.ToString().Contains("WebPlayer"))
            return BuildPlatform.WebPlayer;
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
            return BuildPlatform.IOS;
        else if (Application.platform == RuntimePlatform.Android)
            return BuildPlatform.Android;
        Debug.LogError("Platform " + Application.platform + " is not supported.");

        return BuildPlatform.Standalones;
    }

    public string DLCVersion {
    	get{
    		return m_contentVersion;
    	}
    }

	void LogError(string error, bool showDialog = false)
	{
		Debug.LogError(error);
		AnalyticsHelper.TrackError("transaction", new Dictionary<string, object> { {"message", error} });
		if(showDialog)
			DialogHelper.DisplayErrorDialog( error );
	}
    
	private bool manifestContainsBundle(string bundleName)
	{
		bool contains = false;
		foreach (var item in m_manifest.GetAllAssetBundles())
		{
			if (bundleName.Equals(item))
			{
				contains = true;
				break;
			}
		}
		return contains;
	}

	void download( string bundleName)
	{
		if (isDownloadingWWW(bundleName) || succeedRequest.ContainsKey(bundleName)) return;

		if(!manifestContainsBundle( bundleName ))
		{
			Debug.LogError("Cannot download bundle [" + bundleName + "]. It's not in the bundle manifest.");
			return;
		}

		if(bundleName.Contains("resourcespatch"))
		{
			var version = SystemInfoHelper.instance.bundleVersion;
			version = version.Replace(".", "_");
			if(bundleName.Contains(version))
				m_contentVersionHasPatch = true;
		}

		/* 	If the client version has the patch - then the patch folder will have content to apply with it */
		if(m_contentVersionHasPatch || (!m_contentVersionHasPatch && !bundleName.Contains("resourcespatch")))	
		{
			string[] dependencies = m_manifest.GetAllDependencies(bundleName);
			foreach (var item in dependencies)
			{
				if (!processingRequest.ContainsKey(item) && !succeedRequest.ContainsKey(item))
				{
					var request = new WWWRequest(item, m_rootUrl, m_manifest.GetAssetBundleHash(item));
					addRequestToWaitingList(request);
				}
			}

			var mainRequest = new WWWRequest(bundleName, m_rootUrl, m_manifest.GetAssetBundleHash(bundleName));
			addRequestToWaitingList(mainRequest);
		}
	}

	bool isInWaitingList(string bundleName)
	{
		foreach (var item in waitingRequests)
		{
			if (item.bundleName == bundleName) {
				return true;
			}
		}
		return false;
	}

	void addRequestToWaitingList(WWWRequest request)
	{
		if (succeedRequest.ContainsKey(request.bundleName) || isInWaitingList(request.bundleName)) return;

		waitingRequests.Add(request);
	}

	bool isDownloadingWWW(string bundleName)
	{
		foreach (var item in waitingRequests)
		{
			if (item.bundleName == bundleName) {
				return true;
			}
		}
		return processingRequest.ContainsKey(bundleName);
	}
}
