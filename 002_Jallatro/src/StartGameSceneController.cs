/*
 * Boots the game: Awake prepares purchases and the transaction manager, Start runs the launch
 * coroutine, and its callback opens a session. A coroutine then waits for the platform, starts
 * asset and user loading, and passes control to a one-shot handler that sets up crash reporting,
 * shows the username, and either resumes the tutorial campaign or loads the user city.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Jallatro;
using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Helpers;

public class StartGameSceneController : BaseSceneController
{
	/// <summary>
	/// Set in the Inspector and copied into the transaction manager in Awake, before any session
	/// starts.
	/// </summary>
	public LogType transactionManagerDebugLogLevel = LogType.Error;

	public StartGameSceneController()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		IAPHelper.instance.Initialize();

		MonoBehaviourSingleton<TransactionManager>.instance.offlineMode = false;
		MonoBehaviourSingleton<TransactionManager>.instance.debugLogLevel = transactionManagerDebugLogLevel;
	}

	public override void Start()
	{
		base.Start();

		// PostLaunchApplication is passed as the callback, so session and user setup begin only
		// after launch finishes.
		StartCoroutine(MonoBehaviourSingleton<UltraLoadManager>.instance.LaunchApplication(PostLaunchApplication));
	}

	private void PostLaunchApplication()
	{
		// Start the transaction session. This must start before we init user.
		MonoBehaviourSingleton<SessionManager>.instance.SessionStart();

		// Ready to do init process for game.
		PostSessionStart();
	}

	private void PostSessionStart()
	{
		StartCoroutine(PostLoadInitialization());
	}

	private IEnumerator PostLoadInitialization()
	{
		Debug.Log("POST LOAD INIT");

		// Yielding null resumes on the next frame, so readiness is checked once per frame.
		while (PlatformBindings.IsReadyForStartup() == false)
		{
			Debug.Log("Platform bindings not ready");
			yield return null;
		}

		Debug.Log("Will init user");
		MonoBehaviourSingleton<UltraAssetManager>.instance.Init(delegate() {
		});
		
		// Subscribing before Initialize keeps the handler attached even if initialization finishes
		// during that call.
		MonoBehaviourSingleton<UserManager>.instance.OnInitializedListeners += OnUserManagerInitialized;
		MonoBehaviourSingleton<UserManager>.instance.Initialize(true);
	}

	private void OnUserManagerInitialized()
	{
		// Unsubscribing first makes this handler run once, even if the event fires again.
		MonoBehaviourSingleton<UserManager>.instance.OnInitializedListeners -= OnUserManagerInitialized;

		// Used for tracking "session" data for init crashes
		// We always report this even on restarts, because by then, we will have a user id to associate the crash report to
		// Gotta init & call this after user manager init; since we rely on having the usermanager data to associate w/ crash report

		// init crash reporting
		if (!SessionManager.sessionRestart)
		{
			CrashLog.CrashReporting.Init(
				(string)ConfigManager.GetInstance()["Unity"]["PerformanceProjectId"],
				SystemInfoHelper.instance.versionInfo["bundleVersion"],
				MonoBehaviourSingleton<UserManager>.instance.currentUser.username
			);
		}

		// quick hook to set the first username on the HUD
		if (HUDManager.instance)
		{
			HUDManager.instance.SetUsername(MonoBehaviourSingleton<UserManager>.instance.currentUser.username);
		}
		
// While the tutorial campaign is unfinished, the next battle starts and the city is not loaded.
if (!MonoBehaviourSingleton<FTUEManager>.instance.IsFTUECampaignDone())
{
	MonoBehaviourSingleton<FTUEManager>.instance.StartNextFTUECampaignBattle();
	return;
}

List<string> items = new List<string>();

foreach (ItemModel im in MonoBehaviourSingleton<UserManager>.instance.items)
	items.Add(im.name);

AnalyticsHelper.TrackMaterialsBalanceEvent(MonoBehaviourSingleton<UserManager>.instance.metadata.resources);

	UltraLoadManager.LoadLevel("user_city");
	UltraLoadManager.StopIndeterminateLoading();
	}
}
