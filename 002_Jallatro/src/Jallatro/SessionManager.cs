/*
 * Keeps a single scene-persistent session object that starts the platform SDKs from config, tracks
 * the Parse user's auth state and restarts the game when needed. SessionStart reads the config
 * once and registers HandleKongregateEvent and HandleSwrveAction as SDK callbacks. Events that
 * arrive before the user is ready are queued and replayed from Update once config, game config and
 * a Parse user exist. Account changes found in CheckForNetworkVsAnonUser are recorded as flags
 * (restart, save network user, update user info), and Update acts on them in a later frame.
 * OnApplicationPause stores a background timestamp and, on resume, restarts the session if the app
 * stayed away too long.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using Jallatro;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

namespace Jallatro {
  public class SessionManager : MonoBehaviourSingleton<SessionManager>
  {

    public enum SessionState {
        NONE,
        INVALID,
        VALID
    }

    public enum AuthContext {
        ANONYMOUS,
        KONGREGATE,
        FACEBOOK,
        JALLATRO
    }

    /// <summary>
    /// Compared against the difference of two TimeUtil.GetDeviceTime readings, so it is in whatever
    /// unit that helper returns.
    /// </summary>
    protected const int APPLICATION_TIMEOUT_PERIOD = 120;

    GameConfigInitializer gameConfigInit;

    protected AuthContext m_authContext;
    protected SessionState m_sessionState;

    /// <summary>
    /// Event names and their JSON payloads are enqueued and dequeued together, so entry N of each
    /// queue belongs to the same event; touching one queue without the other would pair payloads
    /// with the wrong events.
    /// </summary>
    Queue<string> m_eventQueue = new Queue<string>();
    Queue<string> m_eventJsonQueue = new Queue<string>();
    Type m_launchedSceneControllerType;

    /// <summary>
    /// Stays -1 until SessionStart first runs, which is what makes the SDK setup in SessionStart
    /// happen only once.
    /// </summary>
    int m_sessionStartScene = -1;

    /// <summary>
    /// Set while CheckForNetworkVsAnonUser waits on an async account call, so a second
    /// token-changed event does not start an overlapping check.
    /// </summary>
    bool m_updateInProgress;
    bool m_restartSession;
    bool m_shouldUpdateUserInfo;
    bool m_shouldSaveNetworkUser;
    bool m_userInitialized;
    bool m_sessionStarted;

    long m_sessionStartTime;

    string m_currentPlayID;

    public static event Action OnKongregratePanelClosed;
    public static event Action OnKongregratePanelOpening;

    public bool m_allowRestartSession = true;
    /// <summary>
    /// Static so it survives the scene reload in RestartSession and can be read after scene 0 loads
    /// again.
    /// </summary>
    public static bool sessionRestart = false;

    bool m_blockAppDownMessaging;

    bool m_isProductionClient = false;

    /// <summary>
    /// Reports the flag that DisableAppBlockMessaging sets to true and EnableAppBlockMessaging sets
    /// to false.
    /// </summary>
    public bool appDownMessagingEnabled {
      get {
        return m_blockAppDownMessaging;
      }
    }

    public bool isProduction {
      get {
        return m_isProductionClient;
      }
    }

    public Type launchedSceneControllerType {
        get { return m_launchedSceneControllerType; }
    }

    /// <summary>
    /// Records only the first controller passed in; later scene loads do not overwrite it.
    /// </summary>
    public void SetLaunchedScene(BaseSceneController sceneController)
    {
        if (m_launchedSceneControllerType == null)
        {
            m_launchedSceneControllerType = sceneController.GetType();
        }
    }

    public bool UserInitialized {
      get { return m_userInitialized; }
    }

    public int StartLevel {
      get { return m_sessionStartScene; }
    }

    public bool Started {
      get { return m_sessionStarted; }
    }

    public long StartTime {
        get { return m_sessionStartTime; }
    }

    #region MonoBehaviour

    void Awake()
    {
      DontDestroyOnLoad( gameObject );

      // Milliseconds since 0001-01-01 UTC: DateTime ticks are 100 ns, so dividing by
      // TicksPerMillisecond (10,000) converts them.
      m_sessionStartTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
      gameConfigInit = FindObjectOfType<GameConfigInitializer>();
    }

    /// <summary>
    /// Applies, on the main loop, the flags that async callbacks set, then flushes queued SDK
    /// events once every required service is ready.
    /// </summary>
    void Update() {
        if (m_restartSession) {
            RestartSession();
        }

        if (m_shouldSaveNetworkUser) {
            SaveNetworkUserInfo();
        }

        if (m_shouldUpdateUserInfo) {
            UpdateUserInfo();
        }

        if (gameConfigInit == null) {
          gameConfigInit = FindObjectOfType<GameConfigInitializer>();
        }

         // wait for all necessary services to init prior to processing queued events
        if (ConfigManager.GetInstance().initialized && gameConfigInit.initialized && !m_restartSession && !m_userInitialized && ParseUser.CurrentUser != null) {
            m_userInitialized = true;
            // Runs only once, because m_userInitialized is set just before it. After that,
            // HandleKongregateEvent handles events directly instead of queueing them.
            while (m_eventQueue.Count > 0) {
                HandleKongregateEvent(m_eventQueue.Dequeue(), m_eventJsonQueue.Dequeue());
            }
        }
    }

    public IEnumerator OnApplicationPause(bool pause)
    {
      LogManager.instance.Breadcrumb( "SessionManager:OnApplicationPause:" + pause );

      int deviceTime = TimeUtil.GetDeviceTime();
      
      KongregateAPI kongregate = KongregateAPI.GetAPI();
      if( !pause )
      { 
        if( kongregate != null )
        {
          kongregate.OnResume();
        }
        Supersonic.Agent.onResume();

        // Build index 1 is the scene where a battle can be running; the battle is paused on resume
        // unless a tutorial flow is active.
        if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 1)
        {
          if(!FTUEManager.instance.IsAnyFTUEActive())
          {
            if(BattleManager.instance != null && BattleManager.instance.isBattleActive)
            {
              BattleManager.instance.PauseBattle();
            }
          }
        }
        // On user returns to app
        int deviceTimeOnApplicationPause = LocalStorage.Get( LocalStorageConstants.BACKGROUND_TIMESTAMP, 0 );
        // Example: backgrounded at 1000 and resumed at 1130 gives 130, which is at least 120 and
        // restarts the session; resuming at 1100 gives 100 and continues. With no stored timestamp
        // the default 0 makes the elapsed value equal the current device time.
        int elapsedTime = deviceTime - deviceTimeOnApplicationPause;

        // if app was in background for longer than timeout period - restart app
        if(elapsedTime >= APPLICATION_TIMEOUT_PERIOD && m_allowRestartSession) 
        {
          RestartSession();
        }

        FixBlueScreenError();

      } else {
        // Re-armed on every pause, so a restart is possible on the next resume even if something
        // cleared this flag.
        m_allowRestartSession = true;
        // on user leaves app - Save the time device goes to sleep
        LocalStorage.Set(LocalStorageConstants.BACKGROUND_TIMESTAMP, deviceTime, true);
        PlayEnds("app close");

        CommonPropertiesHelper.PersistAggregateProps();

        // Waits for notification preparation to finish before the SDKs are told the app is
        // pausing.
        yield return StartCoroutine( NotificationManager.instance.PrepareForSessionEnd() );

        if( kongregate != null )
        {
          kongregate.OnPause();
        }
        Supersonic.Agent.onPause();
      }

      yield return new WaitForFixedUpdate();
    }

    #endregion

    /// <summary>
    /// Maps the two facts, whether the Parse user carries a "kid" value and whether it is
    /// authenticated, onto the four combinations. For example, an authenticated user without "kid"
    /// becomes VALID/ANONYMOUS, and an unauthenticated user with "kid" becomes INVALID/KONGREGATE.
    /// With no Parse user, the previous values are kept.
    /// </summary>
    public void RefreshStateAndContext() {
        if(ParseUser.CurrentUser == null)
        {
          return;
        }
        string kid = ParseUser.CurrentUser.ContainsKey( "kid" ) ? ParseUser.CurrentUser.Get<string>( "kid" ) : null;
        if (kid != null && ParseUser.CurrentUser.IsAuthenticated) {
            m_sessionState = SessionState.VALID;
            m_authContext = AuthContext.KONGREGATE;
        } else if (kid == null && ParseUser.CurrentUser.IsAuthenticated) {
            m_sessionState = SessionState.VALID;
            m_authContext = AuthContext.ANONYMOUS;
        } else if (kid != null && !ParseUser.CurrentUser.IsAuthenticated) {
            m_sessionState = SessionState.INVALID;
            m_authContext = AuthContext.KONGREGATE;
        } else {
            m_sessionState = SessionState.INVALID;
            m_authContext = AuthContext.ANONYMOUS;
        }
    }

    private void FixBlueScreenError()
    {
      MonoBehaviourSingletons.DestroyInstancesAfterPause();
    }

    public void RestartSession() {

      LogManager.instance.Breadcrumb( "SessionManager:RestartSession" );

      // These two singletons are passed as exceptions so they keep running through the reset and
      // the reload of scene 0.
      var dontDestroyMe = new List<MonoBehaviour>()
      {
          LogManager.instance, DownloadManager.instance
      };

      IAPHelper.ResetInstance();

      UltraLoadManager.instance.DestroyLoaderWidget();

      MonoBehaviourSingletons.DestroyAllInstances(true, dontDestroyMe );

      // Clears registered platform callbacks so that none of them point at objects destroyed by
      // the reset.
      PlatformBindings.callbacks.Clear();

      sessionRestart = true;

      SceneManager.LoadScene( 0 );
    }
    
    public void UpdateUserInfo() {

      // Cleared first, so a failed check below does not make Update retry every frame.
      m_shouldUpdateUserInfo = false;

      UserManager manager = UserManager.instance;
      if (manager != null && manager.currentUser != null && ParseUser.CurrentUser != null) {
        // Keeps the existing username when the Parse user has no "networkUsername".
        manager.currentUser.username = ParseUser.CurrentUser.ContainsKey( "networkUsername" ) ? ParseUser.CurrentUser.Get<string>( "networkUsername" ) : manager.currentUser.username;
        if( HUDManager.instance )
        {
          HUDManager.instance.SetUsername( manager.currentUser.username );
        }
      }
    }

    public void SessionStart() {
      // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on for the whole session.
      Screen.sleepTimeout = -1;

      InitializeTransactionManager();

      // The transaction manager is initialized on every call, but everything inside this block
      // runs only on the first call.
      if (m_sessionStartScene < 0) {
        m_sessionStartScene = SceneManager.GetActiveScene ().buildIndex;

        int swrveAppID = 0;
        string apiDomain = (string) ConfigManager.GetInstance()["kongregate"]["apiDomain"];
        string type = (string) ConfigManager.GetInstance()["Type"];
        m_isProductionClient = type.Equals("Kongregate");
        string swrveApiKey = string.Empty;
        long gameID = Convert.ToInt64((string) ConfigManager.GetInstance()["kongregate"]["gameID"]);
        string adjustToken = string.Empty;
        string adjustEventToken = string.Empty;
        string adjustSaleToken = string.Empty;
        string adjustSessionToken = string.Empty;
        // Per-platform Swrve and Adjust keys exist only for iOS and Android; other platforms keep
        // 0 and empty strings.
        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
          swrveAppID = Convert.ToInt32((string) ConfigManager.GetInstance()["kongregate"][Application.platform.ToString()]["swrveAppID"]);
          swrveApiKey = (string) ConfigManager.GetInstance()["kongregate"][Application.platform.ToString()]["swrveApiKey"];
          adjustToken = (string) ConfigManager.GetInstance()["kongregate"][Application.platform.ToString()]["adjustToken"];
          adjustEventToken = (string) ConfigManager.GetInstance()["kongregate"][Application.platform.ToString()]["adjustEventToken"];
          adjustSaleToken = (string) ConfigManager.GetInstance()["kongregate"][Application.platform.ToString()]["adjustSaleToken"];
          adjustSessionToken = (string) ConfigManager.GetInstance()["kongregate"][Application.platform.ToString()]["adjustSessionToken"];
        }

        KongregateAPI.Settings.WebEnabled = false;
        KongregateAPI.Settings.AdjustAppToken = adjustToken;
        KongregateAPI.Settings.AdjustEnvironment = (string) ConfigManager.GetInstance()["kongregate"]["adjustEnvironment"];
        KongregateAPI.Settings.AdjustEventTokenMap = new Dictionary<string, object>()
        {
            {"install", adjustEventToken},
            {"sale", adjustSaleToken},
            {"session", adjustSessionToken}
        };
        KongregateAPI.Settings.Debug = false;
        KongregateAPI.Settings.SwrveAppId = swrveAppID;
        KongregateAPI.Settings.SwrveApiKey = swrveApiKey;
        KongregateAPI.Settings.ApiDomain = apiDomain;
        KongregateAPI.Settings.SwrveConfig = new Dictionary<string, object>()
        {
            {"swrve.pushEnabled", true},
            {"swrve.senderId", "YOUR_FIREBASE_SENDER_ID"}
        };

        string apiKey = (string) ConfigManager.GetInstance()["kongregate"]["apiKey"];
        KongregateAPI.Settings.PanelOrientationOverride = "portraitSensor";
        KongregateAPI.Initialize( gameID, apiKey );
        KongregateAPI kongregate = KongregateAPI.GetAPI();
        kongregate.Analytics.SetCommonPropsCallback( CommonPropertiesHelper.Aggregate );
        // Registers HandleKongregateEvent as the event receiver; because of the queueing in that
        // method, the order against user initialization does not matter.
        kongregate.SetEventBundleListener( SessionManager.instance.gameObject, HandleKongregateEvent );
        // The listener is given by object name and method name, so renaming HandleSwrveAction or
        // this GameObject breaks the callback.
        kongregate.Analytics.SetSwrveButtonListener( SessionManager.instance.name, "HandleSwrveAction" );

        PlatformBindings.AutoAuthenticateGameCenter();

        //NOTE: setting properties for analytics
        AnalyticsHelper.SetUserProp("local_notifs_enabled", NotificationManager.instance.AreLocalNotificationsEnabled() );

        m_sessionStarted = true;

        //TAG: Ads Init
        AdManager.instance.Initialize();

        AnalyticsHelper.TrackAppOpened();
      }
    }

    public void PlayStarts() {

        // A fresh id per play lets PlayEnds report the matching end event.
        m_currentPlayID = GameHelper.GenerateUID();
        AnalyticsHelper.TrackPlayStartEvent(m_currentPlayID);
    }

    public void DisableAppBlockMessaging()
    {
      m_blockAppDownMessaging = true;
    }

    public void EnableAppBlockMessaging()
    {
      m_blockAppDownMessaging = false;
    }

    public void PlayEnds(string type) {

        if(ParseUser.CurrentUser != null)
        {
          AnalyticsHelper.TrackPlayEndEvent(m_currentPlayID, type);
          // Cleared so that a later end without a new PlayStarts reports a null id.
          m_currentPlayID = null;
        }
    }

    /// <summary>
    /// Runs from Update when flagged. The save is skipped for scene 0, before transactions are
    /// ready, or for guests; because the flag is already cleared, a skipped request is dropped.
    /// </summary>
    private void SaveNetworkUserInfo() {
      m_shouldSaveNetworkUser = false;

      KongregateAPI kongregate = KongregateAPI.GetAPI();

      Scene scene = SceneManager.GetActiveScene();
      if (scene.buildIndex > 0 && TransactionManager.instance.initialized && !kongregate.Services.IsGuest()) {
        long userId = kongregate.Services.GetUserId();
        var id = userId.ToString();
        var token = kongregate.Services.GetGameAuthToken();

        Dictionary<string, object> data = new Dictionary<string, object> () {
          { "kid", id },
          { "kToken", token }
        };
        TransactionManager.instance.AddTransaction (new Transaction ("SaveNetworkUser", data, null));
      }
	}

    void InitializeTransactionManager() {
      GameObject loom = GameObject.Find("Loom");
      if (loom == null) {
        // The Loom component is created through Loom.Current only when no "Loom" object exists,
        // and is kept across scene loads.
        DontDestroyOnLoad( Loom.Current.GetComponent<Loom>() );
      }
      TransactionManager.instance.Initialize ();
    }

    void HandleKongregateEvent(string eventName, string eventJson = null) {

      Debug.Log( "HandleKongregateEvent " + eventName );

      // Before the user is initialized, every event is deferred; Update replays them in arrival
      // order.
      if (!m_userInitialized) {
          m_eventQueue.Enqueue (eventName);
          m_eventJsonQueue.Enqueue (eventJson);
          return;
      }

      switch (eventName) {
        case "KONG_API_EVENT_READY":
          PlatformBindings.RegisterForPushNotifications();
        break;
        case "KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED":
          CheckForNetworkVsAnonUser ();
        break;
        case "KONG_API_EVENT_SWRVE_RESOURCES_UPDATED":
        break;
        case "KONG_API_EVENT_CLOSED_KONGREGATE":
          if( OnKongregratePanelClosed != null ) {
            OnKongregratePanelClosed();
          }
        break;
        case "KONG_API_EVENT_OPENING_KONGREGATE":
          if( OnKongregratePanelOpening != null ) {
            OnKongregratePanelOpening();
          }
        break;
        // A promo award without a payload is ignored.
        case "KONG_API_EVENT_PROMO_AWARD":
          if( !string.IsNullOrEmpty( eventJson ) )
          {
            AdHelper.instance.ProcessXPromoReward( eventJson );
          }
          break;
      }
    }

    public void OnKongregateAPILoaded( string action ) {
      Debug.Log( "OnKredPurchaseResult: " + action );
    }

    /// <summary>
    /// Input that does not parse as a JSON object is swallowed and leaves actionInfo null, so
    /// nothing happens; unknown action values are ignored as well.
    /// </summary>
    void HandleSwrveAction( string action ) {
      Debug.Log( "swrve action: " + action );

      Dictionary<string,object> actionInfo = null;
      try {
        actionInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>( action );
      } catch { }

      if( actionInfo != null && actionInfo.ContainsKey( "action" ) ) {
        string swrveAction = actionInfo["action"] as string;
        switch( swrveAction ) {
          case "allowNotifs":
            StartCoroutine( NotificationManager.instance.RegisterForLocalNotifications() );
            break;
        }
      }
    }

    /// <summary>
    /// Decides whether the signed-in platform account matches the Parse user. If not, it switches
    /// the Parse user to that account, or resets the name to "Anonymous" after logout. Follow-up
    /// work goes through flags that Update reads.
    /// </summary>
    private void CheckForNetworkVsAnonUser() {

        KongregateAPI kongregate = KongregateAPI.GetAPI ();
        bool isGuest = kongregate.Services.IsGuest();

        // don't (re)check network vs anon if check already in progress
        if (m_updateInProgress || m_restartSession || !m_userInitialized)
        {
            return;
        }
        m_updateInProgress = true;

        long userId = kongregate.Services.GetUserId();
        string id = userId.ToString();
        string token = kongregate.Services.GetGameAuthToken ();
        string kUsername = kongregate.Services.GetUsername();

        string cacheKID = ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey( "kid" ) ? ParseUser.CurrentUser.Get<string>("kid") : null;
        string networkUsername = ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey( "networkUsername" ) ? ParseUser.CurrentUser.Get<string>("networkUsername") : null;

        if (!isGuest) {
            // A switch is needed when no "kid" is cached, the cached kid differs from the account
            // id, or the username differs; it also requires a game auth token.
            if ((cacheKID == null || !cacheKID.Equals(id) || !kUsername.Equals( networkUsername )) && token != null) {
                // Captured before the switch so the callback can tell whether a different Parse
                // user came back.
                string cacheCurrentUserID = ParseUser.CurrentUser != null ? ParseUser.CurrentUser.ObjectId : string.Empty;
                PlatformBindings.BecomeKongregateUser((user) => {
                  // A failed switch only releases the in-progress guard; the next token change can
                  // try again.
                  if (user == null) {
                    m_updateInProgress = false;
                    return;
                  }
                  // after user changes to the kid, must RefresState and RefreshContext
                  RefreshStateAndContext();
                  m_updateInProgress = false;
                  m_shouldSaveNetworkUser = true;
                  // if user changed to a different ParseUser, restart game
                  if (!cacheCurrentUserID.Equals(user.ObjectId)) {
                    m_restartSession = true;
                  }
                  else {
                    // otherwise, update profile info to the kid
                    m_shouldUpdateUserInfo = true;
                  }

                  UpdateNetworkUsername( kUsername, networkUsername );
                });
            }
            else {
              m_updateInProgress = false;
              // update network username - used to set network username when existing user links Kongregate Account
              UpdateNetworkUsername( kUsername, networkUsername );
            }
        } else if (cacheKID != null && isGuest) {
            // reset network username to guest when user logged out
            ParseUser user = ParseUser.CurrentUser;
            user["networkUsername"] = "Anonymous";
            user.SaveAsync().ContinueWith (task => {
            // after user changes to the kid, must RefresState and RefreshContext
            RefreshStateAndContext();
            m_updateInProgress = false;
            m_shouldUpdateUserInfo = true;
            });
        } else {
            m_updateInProgress = false;
        }
    }

    /// <summary>
    /// Only overwrites a stored "Anonymous" with a real name. For example, "Anonymous" with account
    /// name "Player1" becomes "Player1", while an existing non-anonymous name or an empty account
    /// name leaves the record unchanged.
    /// </summary>
    private void UpdateNetworkUsername( string kUsername, string networkUsername ) {
      // ** NOTE: this code is a necessary fix for existing users who log into Kongregate
      if(!string.IsNullOrEmpty( kUsername ) && !string.IsNullOrEmpty( networkUsername ) && networkUsername.Equals( "Anonymous" ) && !kUsername.Equals( "Anonymous" ) && ParseUser.CurrentUser != null)
      {
        ParseUser.CurrentUser["networkUsername"] = kUsername;
        ParseUser.CurrentUser.SaveAsync();
      }
    }
  }
}
