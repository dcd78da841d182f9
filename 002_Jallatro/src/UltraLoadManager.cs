/*
 * Queues scene loads and asset downloads as coroutine actions that run one after another, and
 * drives a single shared loader widget and progress bar while they run. LoadLevel and LoadAssets
 * feed LoaderActions into m_executionQueue, and Update starts FlushQueue to run them in order.
 * Separately, PreloadTheSceneData queues per-scene transactions that MonitorQueue sends one at a
 * time, storing results that GetSceneData later returns. Scene loads wait while their scene is
 * still in pending. m_loadingSteps and m_stepsCompleted split the bar into equal segments across
 * these steps until NotifySceneReady resets them, and LaunchApplication gates startup on the
 * remote config checked by RefreshConfig.
 */
using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Persistent singleton: Awake keeps its GameObject across scene loads, so the queues, step
/// counters and stored scene data outlive every load they drive.
/// </summary>
public class UltraLoadManager : MonoBehaviourSingleton<UltraLoadManager>
{

	//Local Members
	private Queue<SceneDataObject> preloadRequestQueue = new Queue<SceneDataObject>();
	/// <summary>
	/// Set by SendTransaction and cleared by OnTransactionResult; SendTransaction polls it to know
	/// when the result has arrived.
	/// </summary>
	private bool transactionInProgress = false;
	/// <summary>
	/// Key under which OnTransactionResult stores the next result; only one transaction is ever in
	/// flight, so a single field is enough.
	/// </summary>
	private string currentTransactionName;
	/// <summary>
	/// Scene names whose preload transactions are still running; AsyncLoadRoutine and LoadRoutine
	/// poll this before loading that scene.
	/// </summary>
	private List<string> pending = new List<string>();
	/// <summary>
	/// The request MonitorQueue is currently sending; OnTransactionResult reads its scene name and
	/// transactions, so it must be set whenever a result can arrive.
	/// </summary>
	private SceneDataObject processingSDO = null;
	/// <summary>
	/// Stored results; OnTransactionResult removes a scene's entry before re-adding it, so that
	/// path keeps one entry per scene.
	/// </summary>
	private List<SceneDataObject> loadedSDOs = new List<SceneDataObject>();

	/// <summary>
	/// Hash of the scene being loaded, or 0 when idle; AsyncLoadLevel drops a request whose hash
	/// matches it.
	/// </summary>
	private int m_loadingLevelHash = 0;
	private int m_indeterminateLoadingHash = 0;
	/// <summary>
	/// Number of equal segments the progress bar is split into: 2 by default, one more per
	/// non-standalone asset load, 1 for a standalone one, and one fewer for the two scenes checked
	/// in AsyncLoadLevel.
	/// </summary>
	private int m_loadingSteps = 2;
	private bool m_interdeterminateLoadingInProgress = false;
	/// <summary>
	/// Actions run strictly one after another by FlushQueue, so a scene load and a blocking asset
	/// download never drive the bar at the same time.
	/// </summary>
	private Queue<LoaderAction> m_executionQueue = new Queue<LoaderAction>();
	/// <summary>
	/// Stops Update from starting a second FlushQueue, and stops StopIndeterminate from hiding the
	/// widget a queued action is using.
	/// </summary>
	private bool m_flushInProgress = false;
	private GameObject m_sceneLoader;
	/// <summary>
	/// Kept so ShowDownloadProgressBar can stop an earlier polling routine before starting a new
	/// one.
	/// </summary>
	private Coroutine m_dlcProgressRoutine;

	//When we attempt to load something, queue it's hash such that when an UpdateFrame is called in the Progress Bar We don't disable the IL panel
	private int m_frameQueued = 0;

	//Flags for app key
	private bool m_applicationLoadCompleted = false;
	private bool m_applicationLaunchIsUpgrade = false;
	private bool m_applicationLaunchIsFirstLaunch = false;
	
	//public members
	public bool ApplicationLoadComplete
	{
		get { return m_applicationLoadCompleted; }
	}

	public bool ApplicationLaunchIsUpgrade
	{
		get { return m_applicationLaunchIsUpgrade; }
	}

	public bool ApplicationIsFirstLaunch
	{
		get { return m_applicationLaunchIsFirstLaunch; }
	}

	/// <summary>
	/// Starts MonitorQueue once; it loops for the life of the object, so preload requests are
	/// served in every scene.
	/// </summary>
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		StartCoroutine(MonitorQueue());
	}

	/// <summary>
	/// Starts a drain whenever actions are waiting and none is running. m_frameQueued is
	/// incremented per request and dropped by one per frame down to 0, so two requests in one frame
	/// keep it above 0 for two Updates.
	/// </summary>
	void Update()
	{
		if (!m_flushInProgress && m_executionQueue.Count > 0)
		{
			StartCoroutine(FlushQueue());
		}

		//Decrement 
		m_frameQueued = Math.Max(0, m_frameQueued - 1);
	}

	public static void StartIndeterminateLoading(string sceneName = null)
	{
		instance.StartIndeterminate(sceneName);
	}

	public static void StopIndeterminateLoading()
	{
		instance.StopIndeterminate();
	}

	/// <summary>
	/// A null additives array becomes the empty default, because AsyncLoadRoutine iterates it
	/// without a null check.
	/// </summary>
	public static void LoadLevel(string sceneName, string[] additives = null, string[] resources = null)
	{
		if (additives == null)
			additives = DEFAULT_ADDITIVES;
		// Once the user is initialized, missing content is checked and downloaded first; the load
		// is only queued from the completion callback, which also ends the indeterminate loader.
		if (UserManager.instance.initialized)
		{
			UltraAssetManager.instance.CheckAndDownloadMissingContent(delegate {
				instance.AsyncLoadLevel(sceneName, additives, resources);
				StopIndeterminateLoading();
			}, false, false);
		}
		else
			instance.AsyncLoadLevel(sceneName, additives, resources);
	}

	public static void LoadAssets(string[] bundleNames, UltraAssetManagerCallback callback = null, bool standalone = false, bool background = false)
	{
		instance.InvokeAssetLoading(bundleNames, callback, standalone, background);
	}

	public static void PreLoadSceneData(string sceneName, Transaction[] requiredTransactions, bool refresh = false)
	{
		instance.PreloadTheSceneData(sceneName, requiredTransactions, refresh);
	}

	public static void ResetData()
	{
		instance.ResetAllSceneData();
	}

	public int LoadingSceneHash
	{
		get { return m_loadingLevelHash; }
	}

	public int IndeterminateLoadingHash
	{
		get { return m_indeterminateLoadingHash; }
	}

	public Dictionary<string, TransactionResult> GetSceneData()
	{
		return GetSceneData(SceneManager.GetActiveScene().name);
	}

	/// <summary>
	/// Returns null when no results are stored for the scene, not an empty dictionary.
	/// </summary>
	public Dictionary<string, TransactionResult> GetSceneData(string sceneName)
	{
		Dictionary<string, TransactionResult> transactionResults = (GetSDO(sceneName) == null) ? null : GetSDO(sceneName).transactionResults;
		return transactionResults;
	}

	public void AsyncLoadLevel(string sceneName, string[] additives, string[] resources)
	{
		// Counted before the duplicate check, so even a dropped request briefly keeps
		// StopIndeterminate from hiding the widget.
		m_frameQueued++;

		if (sceneName.GetHashCode() == m_loadingLevelHash)
			return;

		// These two scenes use one fewer bar segment; from the default of 2 that leaves a single
		// segment, so the scene load fills the whole bar.
		if (sceneName.Equals("user_city") || sceneName.Equals("level_editor"))
			--m_loadingSteps;

		m_loadingLevelHash = sceneName.GetHashCode();

		// The argument order here is the order AsyncLoadRoutine reads them back by index.
		LoaderAction loaderAction = new LoaderAction
		{
			executor = AsyncLoadRoutine,
			actionArgs = new object[]
			{
				sceneName,
				additives,
				resources
			}
		};

		m_executionQueue.Enqueue(loaderAction);
	}

	/// <summary>
	/// Loads the main scene and then each additive scene synchronously, one frame apart, behind an
	/// indeterminate panel, then hides the widget and broadcasts SCENES_LOADED if anyone listens.
	/// Additives must not be null.
	/// </summary>
	public IEnumerator LoadRoutine(params object[] args)
	{
		string sceneName = args.Length > 0 ? args[0] as string : null;
		string[] additives = args.Length > 1 ? args[1] as string[] : null;

		GameObject LoadingPanel = DisplayLoaderWidget();

		//keep the loader widget alive through scene loads
		DontDestroyOnLoad(LoadingPanel);

		SceneLoaderWidget slw = LoadingPanel.GetComponent<SceneLoaderWidget>();
		slw.ShowLoadingPanel(false);

		// Holds the load until MonitorQueue has finished every preload transaction for this scene.
		while (pending.Contains(sceneName))
		{
			yield return new WaitForSeconds(.5f);
		}

		// load the scene
		SceneManager.LoadScene(sceneName);

		foreach (string scene in additives)
		{
			SceneManager.LoadScene(scene, LoadSceneMode.Additive);
			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForEndOfFrame();
		DisableLoaderWidget();

		yield return new WaitForEndOfFrame();

		if (Messenger.HasListener("SCENES_LOADED"))
		{
			Messenger.Broadcast("SCENES_LOADED");
		}

		m_loadingLevelHash = 0;
	}

	/// <summary>
	/// Non-background loads are queued behind any pending scene load; background loads start at
	/// once, outside the queue and without touching the widget or step counters.
	/// </summary>
	public void InvokeAssetLoading(string[] bundleNames, UltraAssetManagerCallback callback = null, bool standalone = false, bool background = false)
	{
		m_frameQueued++;
		if (!background)
		{
			LoaderAction loaderAction = new LoaderAction
			{
				executor = AsyncLoadAssets,
				actionArgs = new object[]
				{
					bundleNames,
					callback,
					standalone,
					background
				}
			};

			m_executionQueue.Enqueue(loaderAction);
		}
		else
		{
			StartCoroutine(AsyncLoadAssets(new object[]
			{
				bundleNames,
				callback,
				standalone,
				background
			}));
		}
	}

	/// <summary>
	/// Loads the main scene with activation held back, then each additive, moving the bar through
	/// the current segment. After optional resource bundles it clears the loading hash and hands
	/// off to WaitForListener, which marks the step done and broadcasts SCENES_LOADED.
	/// </summary>
	public IEnumerator AsyncLoadRoutine(params object[] args)
	{
		//We should probably have a preinitialized a bunch of GameObjects + MonoBehaviours, ready for injection into the scene at start

		int loadPosition = m_loadingSteps - 1;

		string sceneName = args.Length > 0 ? args[0] as string : null;
		string[] additives = args.Length > 1 ? args[1] as string[] : null;
		string[] resources = args.Length > 2 ? args[2] as string[] : null;
		
		GameObject LoadingPanel = DisplayLoaderWidget();
		SceneLoaderWidget slw = LoadingPanel.GetComponent<SceneLoaderWidget>();
		slw.ShowLoadingPanel(true, null);

		// Waits for preload transactions of this scene before starting the load.
		while (pending.Contains(sceneName))
		{ 
			yield return new WaitForSeconds(.5f);
		}

		ProgressBarBehaviour progressBar = LoadingPanel.GetComponentInChildren<ProgressBarBehaviour>();
		if (progressBar != null)
		{
			progressBar.wholeNumbers = false;
			progressBar.textFormatter = GetProgressBarText;
			progressBar.maxValue = 100;
			LoadingPanel.SetActive(true);
			progressBar.enabled = true;

			// With a single segment the bar starts from zero for this load.
			if (m_loadingSteps == 1)
			{
				progressBar.currentValue = 0f;
			}
		}
		// The main scene and each additive get an equal share of the current segment.
		int levels = 1 + additives.Length;

		AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(sceneName);
		// With activation held back, Unity reports progress up to 0.9 only, so the loop below ends
		// at 0.9 instead of waiting for isDone.
		sceneAsync.allowSceneActivation = false;

		while (sceneAsync.progress < 0.9f)
		{
			// Example with 2 steps, 0 completed and no additives: progress 0.45 gives 0 + 100 ×
			// 0.45 / 1 / 2 = 22.5.
			progressBar.currentValue = GetLoadPercentage(sceneAsync.progress, levels, loadPosition);
			yield return null;
		}

		yield return new WaitForEndOfFrame();
		sceneAsync.allowSceneActivation = true;

		// The main scene's full share is floored; with 2 steps and one additive that is 100 / 2 /
		// 2 = 25.
		progressBar.currentValue = (int)Math.Floor(GetLoadPercentage(1f, levels, loadPosition));

		float currentProgress = progressBar.currentValue;

		foreach (string scene in additives)
		{
			AsyncOperation additiveAsync = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);

			while (!additiveAsync.isDone)
			{
				// Each additive's progress is added on top of what earlier scenes already filled;
				// in the example above the additive runs the bar from 25 to 50.
				progressBar.currentValue = GetLoadPercentage(additiveAsync.progress, levels, loadPosition) + currentProgress;
				yield return null;
			}

			progressBar.currentValue = (GetLoadPercentage(1f, levels, loadPosition) + currentProgress);
			yield return new WaitForEndOfFrame();
			currentProgress = progressBar.currentValue;
		}

		// load any necessary resource bundles

		if (resources != null && resources.Length > 0)
		{
			string[] bundlesToLoad = UltraAssetManager.instance.GetBundlesForResources(resources);

			if (bundlesToLoad.Length > 0)
			{
				// Called with bundle names only, so it counts as neither standalone nor
				// background: it adds a segment and marks one complete when done.
				yield return StartCoroutine(AsyncLoadAssets(new object[] { bundlesToLoad }));
			}
		}

		//Clear the hash
		m_loadingLevelHash = 0;

		// Analytics for the first scene load are only sent until NotifySceneReady marks the
		// application load complete.
		if (!m_applicationLoadCompleted)
		{
			int timeSinceStart = Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
			AnalyticsHelper.TrackPublisherEvent("loading_ends", new Dictionary<string, object>()
			{
				{ "load_time_ms", timeSinceStart },
				{ "loading_type", "first_scene_loaded" }
			});
		}

		// Not awaited: this routine finishes while the broadcast waits for a listener.
		StartCoroutine(WaitForListener());

	}

	/// <summary>
	/// Polls once per second until every listed bundle reports full progress, writing the current
	/// segment's share into the bar if one was found.
	/// </summary>
	public IEnumerator UpdateDLCProgressBar(ProgressBarBehaviour progressBar, string[] bundles)
	{
		DownloadManager dl = DownloadManager.instance;
		
		float progressOfBundles = 0f;

		do
		{
			progressOfBundles = dl.ProgressOfBundles(bundles);

			if(progressBar != null)
			{
				progressBar.currentValue = GetLoadPercentage(progressOfBundles, 1, 1);
			}

			yield return new WaitForSeconds(1f);
			
		} while (progressOfBundles < 1f);
	}

	/// <summary>
	/// Polls every half second for a SCENES_LOADED listener, then counts the load step as done and
	/// broadcasts once; it keeps polling for as long as none registers.
	/// </summary>
	private IEnumerator WaitForListener()
	{
		bool hasListener = false;
		while (!hasListener)
		{
			if (Messenger.HasListener("SCENES_LOADED"))
			{
				m_stepsCompleted++;
				Messenger.Broadcast("SCENES_LOADED");
				hasListener = true;
				yield break;
			}

			yield return new WaitForSeconds(.5f);
		}
	}

	/// <summary>
	/// Ends a load cycle. The first call marks the application load complete, and every call
	/// restores the default 2 segments and 0 completed so the next load starts a fresh bar.
	/// </summary>
	public void NotifySceneReady()
	{
		if (!m_applicationLoadCompleted)
		{
			int timeSinceStart = Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
			AnalyticsHelper.TrackPublisherEvent("loading_ends", new Dictionary<string, object>()
			{
				{ "load_time_ms", timeSinceStart },
				{ "loading_type", "first_scene_initialization_complete" }
			});
			m_applicationLoadCompleted = true;
		}
		m_loadingSteps = 2;
		m_stepsCompleted = 0;
		// The widget stays up if a block message is showing, since DisableLoaderWidget refuses to
		// hide it then.
		DisableLoaderWidget();
		PlayMakerUtil.SendGlobalEvent("SCENE_READY");

		if (Messenger.HasListener("SCENE_READY"))
		{
			Messenger.Broadcast("SCENE_READY");
		}
	}

	public void NotifyDownloadInProgress(bool isCached)
	{
		GameObject LoadingPanel = DisplayLoaderWidget();
		SceneLoaderWidget slw = LoadingPanel.GetComponent<SceneLoaderWidget>();

		// A cached check shows the checking text; only a real download adds the Wi-Fi alert.
		string message = (isCached) ? LocalizationHelper.Instance.GetText("Checking_Content") : LocalizationHelper.Instance.GetText("Downloading_Content");
		slw.ShowLoadingPanel(true, message);
		if (!isCached)
		{
			slw.DisplayAlertMessage(LocalizationHelper.Instance.GetText("WIFI_Recommended"));
		}
	}

	/// <summary>
	/// Moves downloads to the foreground and restarts the progress poller, so only one routine
	/// writes to the bar.
	/// </summary>
	public void ShowDownloadProgressBar()
	{
		Debug.Log("Show download progress");
		DownloadManager.instance.DownloadingInBackground = false;
		GameObject LoadingPanel = DisplayLoaderWidget();
		ProgressBarBehaviour progressBar = LoadingPanel.GetComponentInChildren<ProgressBarBehaviour>();

		if (m_dlcProgressRoutine != null)
		{
			StopCoroutine(m_dlcProgressRoutine);
		}
		m_dlcProgressRoutine = StartCoroutine(UpdateDLCProgressBar(progressBar, DownloadManager.instance.BundlesInBuild));
	}

	/// <summary>
	/// Up to two decimals: 37.5 shows as "37.5%", 50 as "50%".
	/// </summary>
	public string GetProgressBarText(ProgressBarBehaviour progressBar)
	{
		return progressBar.currentValue.ToString("0.##") + "%";
	}

	/// <summary>
	/// Arguments by position are bundle names, callback, standalone and background; missing
	/// trailing ones default to null or false.
	/// </summary>
	public IEnumerator AsyncLoadAssets(params object[] args)
	{

		//We should probably have a pool of progressbars attached to a persistant loader scene.
		string[] bundleNames = args.Length > 0 ? args[0] as string[] : null;
		UltraAssetManagerCallback callback = args.Length > 1 ? args[1] as UltraAssetManagerCallback : null;
		bool standalone = args.Length > 2 && (bool)args[2];
		bool background = args.Length > 3 && (bool)args[3];

		// A non-standalone load adds one segment to the current cycle, while a standalone one
		// takes the whole bar. Background loads leave the step counters alone.
		if (!background)
		{
			if (!standalone)
			{
				m_loadingSteps++;
			}
			else
			{
				m_loadingSteps = 1;
			}
		}

		DownloadManager dl = DownloadManager.instance;

		//start Downloads
		ProgressBarBehaviour progressBar = null;
		GameObject LoadingPanel = null;

		if (!background)
		{
			LoadingPanel = DisplayLoaderWidget();
			SceneLoaderWidget slw = LoadingPanel.GetComponent<SceneLoaderWidget>();
			slw.ShowLoadingPanel(true, LocalizationHelper.Instance.GetText("Checking_Content"));

			progressBar = LoadingPanel.GetComponentInChildren<ProgressBarBehaviour>();
			if (progressBar != null)
			{
				progressBar.wholeNumbers = false;
				progressBar.maxValue = 100;
				progressBar.currentValue = 0;
				progressBar.textFormatter = GetProgressBarText;
			}
		}
		// Starts every download first, then polls their combined progress.
		if (bundleNames != null)
		{
			//Somehow we need to track the position of the progress bar...Might not work when called from a Loadrequest.
			foreach (string bundleName in bundleNames)
			{
				dl.StartDownload(bundleName, background);
			}

			float progressOfBundles = 0f;

			//Update progress until bundles are finished downloading
			do
			{
				progressOfBundles = dl.ProgressOfBundles(bundleNames);
				if (!background && progressBar != null)
				{
					progressBar.currentValue = GetLoadPercentage(progressOfBundles, 1, 1);
				}

				// The poll waits a second even when progress is already complete, so each call
				// takes at least one second.
				yield return new WaitForSeconds(1f);

			} while (progressOfBundles < 1f);

		}
		else
		{
			// With no bundles the bar is still filled and the callback still runs.
			Debug.LogWarning("We were not given any assets to async preload");
		}

		//We are done, finish the progress bar
		if (!background && progressBar != null)
		{
			// Fills the current segment: completed steps plus one full share.
			progressBar.currentValue = GetLoadPercentage(1, 1, 1);
		}

		//Call a callback now that we are finished.
		if (callback != null)
		{
			// Runs before the step is counted, so bar maths done in the callback still sees this
			// step as in progress.
			callback();
		}


		if (!background)
		{
			// Standalone loads own the whole bar, so they reset the counters to defaults and hide
			// the widget themselves.
			m_stepsCompleted++;

			if (standalone)
			{
				m_loadingSteps = 2;
				m_stepsCompleted = 0;
				DisableLoaderWidget();
			}
		}
	}

	/// <summary>
	/// Shows the loader with the initializing text; uses sceneLoader directly, so the widget is
	/// created here if none exists.
	/// </summary>
	public void BeginSceneInitialization()
	{
		GameObject LoadingPanel = instance.sceneLoader;
		LoadingPanel.SetActive(true);
		SceneLoaderWidget slw = LoadingPanel.GetComponent<SceneLoaderWidget>();
		slw.ShowLoadingPanel(true, LocalizationHelper.Instance.GetText("Initializing"));
	}

	public void UpdateSceneInitializationProgress(int amountLoaded, int totalAmount)
	{
		GameObject LoadingPanel = DisplayLoaderWidget();
		SceneLoaderWidget slw = LoadingPanel.GetComponent<SceneLoaderWidget>();

		// Also routes totalAmount 0 to the else branch, since amountLoaded 0 is not below it,
		// which avoids dividing by zero.
		if(amountLoaded < totalAmount)
		{
			//(100/m_loadingSteps) == progress bar amount for initialization step
			//(amountLoaded/totalAmount) == current progress of initialization
			// * 100 == percentage --- This value represents the progress of the inner step
			float initializationAmount = ((float)amountLoaded / (float)totalAmount) * (100 / m_loadingSteps);

			//Add 100 - (100/m_loadingSteps) because we know the Resource loading step is complete.
			//So the display amount is equal to the inner step progress of 100/2 -> 50 (if there are 2 steps) + 20 / 50 for total progress of 70%
			float displayAmount = 100 - (100 / m_loadingSteps) + (int)initializationAmount;
			// With 3 steps, 1 of 4 loaded: 100 / 3 is 33 in integer maths, 0.25 × 33 = 8.25, so
			// the display shows 100 − 33 + 8 = 75.
			slw.UpdateLoadingPanel(displayAmount, false);
		}
		else
		{
			// Reaching or passing the total shows 100 and counts the initialization step as
			// completed.
			slw.UpdateLoadingPanel(100, true);
			m_stepsCompleted++;
		}
	}

	/// <summary>
	/// If the widget waits for a tap, the callback runs only when the user taps; otherwise it runs
	/// at once.
	/// </summary>
	public void EndSceneInitialization(UnityAction callback)
	{
		GameObject LoadingPanel = instance.sceneLoader;
		SceneLoaderWidget slw = LoadingPanel.GetComponent<SceneLoaderWidget>();
		if (slw.tapToExit)
		{
			slw.RegisterTapToExit(callback);
		}
		else
		{
			callback();
		}
	}

	/// <summary>
	/// Queues a fresh request only when the scene has no stored results or refresh is set, and
	/// ignores null transactions. Stored results stay readable until new ones replace them, and
	/// results under names not sent again are kept.
	/// </summary>
	public void PreloadTheSceneData(string sceneName, Transaction[] requiredTransactions, bool refresh)
	{
		SceneDataObject sdo = GetSDO(sceneName);

		if (sdo == null || refresh)
		{
			if (requiredTransactions != null)
			{
				sdo = new SceneDataObject(requiredTransactions);
				sdo.sceneName = sceneName;
				preloadRequestQueue.Enqueue(sdo);
			}
		}
	}

	/// <summary>
	/// Only stored results are dropped; queued and in-flight requests still complete and store new
	/// entries.
	/// </summary>
	public void ResetAllSceneData()
	{
		loadedSDOs.Clear();
	}

	/// <summary>
	/// A null scene name leaves any earlier indeterminate hash in place.
	/// </summary>
	public void StartIndeterminate(string sceneName = null)
	{
		if (sceneName != null)
		{ 
			m_indeterminateLoadingHash = sceneName.GetHashCode();
		}
		m_interdeterminateLoadingInProgress = true;
		GameObject loadingPanel = DisplayLoaderWidget();
		if (loadingPanel != null)
		{
			SceneLoaderWidget slw = loadingPanel.GetComponent<SceneLoaderWidget>();
			slw.ShowLoadingPanel(false);
		}
		PlayMakerUtil.SendGlobalEvent("LOADING_SCREEN_DISPLAYED");
	}

	public void StopIndeterminate()
	{
		// Hides the widget only when no queued action is running and no load request came in
		// recently, so a load that has just started keeps its panel.
		if (!m_flushInProgress && m_frameQueued == 0)
		{
			DisableLoaderWidget();
		}
		m_indeterminateLoadingHash = 0;
		m_interdeterminateLoadingInProgress = false;
	}

	/// <summary>
	/// Shared empty array, so a default call iterates no additive scenes.
	/// </summary>
	private static readonly string[] DEFAULT_ADDITIVES = new string[0];

#region ProgressBarMagic
	/// <summary>
	/// Completed steps each count 100 / m_loadingSteps in integer maths, plus the fraction of the
	/// current step split across numAdditives scenes. With 3 steps, 1 completed and progress 0.5
	/// over one scene: 33 + 16.67 = 49.67. m_loadingSteps must stay above zero, since integer
	/// division by zero throws.
	/// </summary>
	private float GetLoadPercentage(float progress, int numAdditives, int loadPosition)
	{
		return ((100 / m_loadingSteps) * m_stepsCompleted) + (100 * progress / numAdditives / m_loadingSteps);
	}

#endregion ProgressBarMagic
	/// <summary>
	/// Segments finished in the current cycle, used by GetLoadPercentage as the bar's base.
	/// </summary>
	private int m_stepsCompleted = 0;

	/// <summary>
	/// Serves one request at a time and awaits each transaction in turn, because
	/// OnTransactionResult relies on the single processingSDO and currentTransactionName. The scene
	/// stays in pending for the whole request.
	/// </summary>
	IEnumerator MonitorQueue()
	{
		while(true)
		{ 
			while (preloadRequestQueue.Count > 0)
			{
				processingSDO = preloadRequestQueue.Dequeue();
				pending.Add(processingSDO.sceneName);
				// A request with no transactions only passes through pending and stores nothing.
				if (processingSDO.requiredTransactions.Length > 0)
				{
					foreach (Transaction transaction in processingSDO.requiredTransactions)
					{
						yield return StartCoroutine(SendTransaction(transaction));
					}
				}
				pending.Remove(processingSDO.sceneName);
				processingSDO = null;
				yield return new WaitForSeconds(.5f);
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Created from the resource path on first use and kept across scene loads. Unity treats a
	/// destroyed object as null, so a destroyed widget is recreated on next access.
	/// </summary>
	public GameObject sceneLoader
	{
		get
		{
			if (m_sceneLoader == null)
			{
				m_sceneLoader = UltraAssetManager.Instantiate("gui/widgets/SceneLoader");
				DontDestroyOnLoad(m_sceneLoader);
			}
			return m_sceneLoader;
		}
	}

	/// <summary>
	/// Precondition: the queue is not empty, which Update checks. Each action runs to completion
	/// before the next, and the do-while also picks up actions queued while earlier ones ran.
	/// </summary>
	IEnumerator FlushQueue()
	{
		m_flushInProgress = true;

		if (!sceneLoader.activeInHierarchy)
		{
			sceneLoader.SetActive(true);
		}

		//Dequeue
		do
		{
			LoaderAction action = m_executionQueue.Dequeue();
			yield return StartCoroutine(action.executor(action.actionArgs));
		}
		while (m_executionQueue.Count > 0);
		
		m_flushInProgress = false;
	}

	/// <summary>
	/// Pairs a coroutine method with the positional arguments it reads back by index.
	/// </summary>
	private class LoaderAction
	{
		public object[] actionArgs;
		public Func<object[], IEnumerator> executor;
	}

	/// <summary>
	/// While this panel is active, DisableLoaderWidget refuses to hide the widget, so the block
	/// survives later loads.
	/// </summary>
	public void BlockApplication(string message, string url = null, bool showActionButton = true, bool showGuestScreen = false)
	{
		GameObject loadingPanel = DisplayLoaderWidget();
		SceneLoaderWidget slw = loadingPanel.GetComponent<SceneLoaderWidget>();
		slw.ShowBlockMessagePanel(message, url, showActionButton, showGuestScreen);
	}

	public void HideBlockMessagePanel()
	{
		GameObject loadingPanel = DisplayLoaderWidget();
		SceneLoaderWidget slw = loadingPanel.GetComponent<SceneLoaderWidget>();
		slw.HideBlockMessagePanel();
	}

	//DO NOT USE, DEPRECATED
	public void DisplayFTUECutsceneClouds()
	{
		if (m_sceneLoader != null) // using null comparison instead of singleton so we don't create a new one
		{
			SceneLoaderWidget slw = m_sceneLoader.GetComponent<SceneLoaderWidget>();
			if (slw != null)
			{
				slw.ShowFTUECloudsPanel();
			}
		}
	}

	//DO NOT USE, DEPRECATED
	public void DisplayFTUECutsceneValeria()
	{
		if (m_sceneLoader != null) // using null comparison instead of singleton so we don't create a new one
		{
			SceneLoaderWidget slw = m_sceneLoader.GetComponent<SceneLoaderWidget>();
			if (slw != null)
			{
				slw.ShowFTUEValeriaPanel();
			}
		}
	}

	/// <summary>
	/// Creates the widget if needed, activates it and returns it; most callers rely on it never
	/// returning null.
	/// </summary>
	public GameObject DisplayLoaderWidget()
	{
		GameObject LoadingPanel = sceneLoader;
		LoadingPanel.SetActive(true);
		return LoadingPanel;
	}

	public void DisableLoaderWidget()
	{

		SceneLoaderWidget slw = sceneLoader.GetComponent<SceneLoaderWidget>();
		// A visible block message means an error is being shown, so hiding is skipped.
		if (slw != null && slw.blockMessagePanel != null && slw.blockMessagePanel.activeInHierarchy)
		{
			Debug.LogWarning("Loader widget has cancelled request to close because there has been an error.");
		}
		else
		{
			GameObject sceneLoaderObj = sceneLoader;

			if (sceneLoaderObj != null)
			{
				sceneLoaderObj.SetActive(false);
			}
		}
	}

	public void DestroyLoaderWidget()
	{
		// Reading the property creates a widget if none exists, which is then destroyed along with
		// every other tagged loader.
		GameObject sceneLoader = this.sceneLoader;

		if (sceneLoader != null)
		{
			Destroy(sceneLoader);
		}

		GameObject[] widgets = GameObject.FindGameObjectsWithTag("ultra_scene_loader");

		foreach (GameObject widget in widgets)
		{
			Destroy(widget);
		}
	}

	/// <summary>
	/// Hands the transaction to the manager with OnTransactionResult as callback and polls every
	/// 0.3 s; there is no timeout, so MonitorQueue waits for as long as no result arrives.
	/// </summary>
	private IEnumerator SendTransaction(Transaction transaction)
	{
		transaction.callback = OnTransactionResult;
		currentTransactionName = transaction.name;
		TransactionManager.instance.AddTransaction(transaction);
		transactionInProgress = true;
		while (transactionInProgress)
		{
			yield return new WaitForSeconds(.3f);
		}
		yield break;
	}

	private void OnTransactionResult(TransactionResult result)
	{
		// Reuses the scene's existing entry if present, removing it so the re-add keeps a single
		// entry per scene.
		SceneDataObject sdo = GetSDO(processingSDO.sceneName);
		if (loadedSDOs.Contains(sdo))
		{
			loadedSDOs.Remove(sdo);
		}
		if (sdo == null)
		{
			sdo = new SceneDataObject();
		}
		sdo.sceneName = processingSDO.sceneName;
		sdo.requiredTransactions = processingSDO.requiredTransactions;
		if (sdo.transactionResults == null)
		{
			sdo.transactionResults = new Dictionary<string, TransactionResult>();
		}
		// Results are keyed by transaction name, so a repeated name overwrites its older result.
		sdo.transactionResults[currentTransactionName] = result;
		currentTransactionName = null;
		loadedSDOs.Add(sdo);
		transactionInProgress = false;
	}

	/// <summary>
	/// Linear search that returns the first entry whose scene name matches, or null.
	/// </summary>
	private SceneDataObject GetSDO(string sceneName)
	{
		SceneDataObject currentSdo = null;
		foreach (SceneDataObject sdo in loadedSDOs)
		{
			if (sdo.sceneName.Equals(sceneName))
			{
				currentSdo = sdo;
				break;
			}
		}
		return currentSdo;
	}

	/// <summary>
	/// Holds one scene's transactions and the results gathered for them.
	/// </summary>
	class SceneDataObject
	{
		public string sceneName;
		public Transaction[] requiredTransactions;
		public Dictionary<string, TransactionResult> transactionResults;

		public SceneDataObject(Transaction[] requiredTransactions = null)
		{
			this.requiredTransactions = requiredTransactions;
		}
	}

	///Used to load config from trackingwait or launch error
	public static IEnumerator RefreshConfig()
	{
		//vars
		bool appDown = false;
		bool clientValid = true;
		IDictionary clientVersion = null;

		//verify config
		GameConfigInitializer gameConfigInit = FindObjectOfType<GameConfigInitializer>();
		// Waits for the config initializer, which must exist in the scene.
		while (!gameConfigInit.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}

		//retry until we have a config or until the app is fully loaded if we have to
		ParseConfig config = null;
		// Up to three fetch attempts; the loop stops at the first one that succeeds.
		for (int i = 0; i < 3; i++)
		{
			bool parsefault = false;
			// A failed or cancelled fetch falls back to the cached config and sets parsefault so
			// the loop retries. clientValid is cleared only when the check on i matches the last
			// index and the app has not finished loading.
			ParseConfig.GetAsync().ContinueWith(delegate (Task<ParseConfig> t)
			{
				if (t.IsFaulted || t.IsCanceled)
				{
					parsefault = true;
					config = ParseConfig.CurrentConfig;
					if (!instance.ApplicationLoadComplete && (i == 2))
					{
						//If we load times out load the last cached config, but mark the client as invalid
						config = ParseConfig.CurrentConfig;
						clientValid = false;
					}
				}
				else
				{
					config = t.Result;
				}
			});

			// The callback sets config on both success and failure, which ends this wait.
			while (config == null)
			{
				yield return new WaitForEndOfFrame();
			}

			if (config != null && !parsefault)
			{
				break;
			}

			// Cleared so the next attempt's wait loop waits for its own result.
			config = null;
			yield return new WaitForSeconds(0.1f);
		}

		//determine client valid 
		if (!instance.ApplicationLoadComplete && !clientValid)
		{
			Debug.Log("No network");
			string message = LocalizationHelper.Instance.GetText("No_Network_Available");
			instance.BlockApplication(message);
		}
		else
		{
			//determine app down
			ParseConfig.CurrentConfig.TryGetValue<bool>("AppDown", out appDown);
			if (appDown)
			{
				string message = LocalizationHelper.Instance.GetText("App_Down_Message");
				instance.BlockApplication(message);
			}
			else
			{
				//determine client valid 
				ParseConfig.CurrentConfig.TryGetValue<IDictionary>("ClientVersion", out clientVersion);
				// Without a ClientVersion entry, clientValid keeps its earlier value.
				if (clientVersion != null)
				{
					clientValid = IsClientVersionValid(clientVersion);
				}
				if (!clientValid)
				{
					string url = GetClientInstallURL(clientVersion);
					string message = LocalizationHelper.Instance.GetText("Update_Required_Message");
					instance.BlockApplication(message, url);
				}
			}
		}
		// Once blocked, neither flag changes again here, so this coroutine keeps waiting and
		// LaunchApplication never reaches its callback.
		while (appDown || !clientValid)
		{
			yield return new WaitForSeconds(5f);
		}
	}

	public IEnumerator LaunchApplication(UltraLoadManagerApplicationCallback callback = null)
	{
		//wait for game config initialization
		GameConfigInitializer gameConfigInit = FindObjectOfType<GameConfigInitializer>();
		while (!gameConfigInit.initialized)
		{
			yield return null;
		}

		//reset
		m_applicationLoadCompleted = false;

		//is this an upgrade?
		string clientVersionKey = "Version" + SystemInfoHelper.instance.bundleVersion;
		// A per-version flag: 0 means this bundle version has never launched on the device.
		int versionFlag = PlayerPrefs.GetInt(clientVersionKey, 0);
		string propsString = PlayerPrefs.GetString("commonProps");

		// Stored common props with an unseen version is an upgrade, no props with an unseen
		// version is a first launch, and a version seen before is neither.
		m_applicationLaunchIsUpgrade = !string.IsNullOrEmpty(propsString) && (versionFlag == 0);
		m_applicationLaunchIsFirstLaunch = string.IsNullOrEmpty(propsString) && (versionFlag == 0);
		PlayerPrefs.SetInt(clientVersionKey, 1);
		PlayerPrefs.Save();

		//start loading sequence
		StartIndeterminateLoading();

		//set language
		if (m_applicationLaunchIsFirstLaunch)
		{
			//attempt to set the user language from their system
			string userLanguage = "English"; //defaults to English
			// Picks the system language if its name matches a known language and saves it;
			// otherwise English is used but not saved.
			foreach (string language in Localization.knownLanguages)
			{
				if (Application.systemLanguage.ToString().Equals(language))
				{
					userLanguage = language;
					PlayerPrefs.SetString("Language", userLanguage);
					PlayerPrefs.Save();
					break;
				}
			}
			Localization.language = userLanguage;
		}
		else
		{
			//retrieve the previous language
			Localization.language = PlayerPrefs.GetString("Language", "English");
		}
		
		//call for the config right away, so our timeout process can be run
		int timeSinceStart = Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
		AnalyticsHelper.TrackPublisherEvent("loading_ends", new Dictionary<string, object>()
		{
			{ "load_time_ms", timeSinceStart },
			{ "loading_type", "requesting_application_config" }
		});

		// Startup waits here until the config check passes.
		yield return StartCoroutine(RefreshConfig());

		timeSinceStart = Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
		timeSinceStart = Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
		AnalyticsHelper.TrackPublisherEvent("loading_ends", new Dictionary<string, object>()
		{
			{ "load_time_ms", timeSinceStart },
			{ "loading_type", "application_config_received" }
		});

		//perform callback
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Compares dotted version parts numerically from the left, and the first differing part
	/// decides. Required 1.4.0 against client 1.3.9 fails at the second part; client 1.5 passes
	/// 1.4.2. A missing client part counts as 0, so 1.4 meets 1.4.0. A platform with no entry is
	/// valid.
	/// </summary>
	private static bool IsClientVersionValid(IDictionary clientVersion)
	{
		RuntimePlatform platform = SystemInfoHelper.instance.platform;
		bool valid = true;
		IDictionary<string, object> platformVersion = clientVersion[platform.ToString()] as IDictionary<string, object>;
		if (platformVersion != null)
		{
			string validVersion = platformVersion["version"] as string;
			string[] validParts = validVersion.Split(new string[] { "." }, StringSplitOptions.None);
			string[] clientParts = SystemInfoHelper.instance.bundleVersion.Split(new string[] { "." }, StringSplitOptions.None);
			for (int i = 0; i < validParts.Length; i++)
			{
				// Convert.ToInt32 throws on a part that is not a number.
				int validPart = Convert.ToInt32(validParts[i]);
				int clientPart = (i < clientParts.Length) ? Convert.ToInt32(clientParts[i]) : 0;
				if (clientPart > validPart)
				{
					break;
				}
				else if (clientPart < validPart)
				{
					valid = false;
					break;
				}
			}
		}
		return valid;
	}

	/// <summary>
	/// Returns the platform's update URL, or an empty string when the config has no entry for the
	/// platform.
	/// </summary>
	private static string GetClientInstallURL(IDictionary clientVersion)
	{
		string installURL = string.Empty;
		RuntimePlatform platform = SystemInfoHelper.instance.platform;
		IDictionary<string, object> platformVersion = clientVersion[platform.ToString()] as IDictionary<string, object>;
		if (platformVersion != null)
		{
			installURL = platformVersion["updateURL"] as string;
		}
		return installURL;
	}

	// resets the game
	public static void ResetGame()
	{
		// Reloads through LoadLevel, so the start scene goes through the content check and queued
		// load like any other.
		LoadLevel("start_game");
	}
}
