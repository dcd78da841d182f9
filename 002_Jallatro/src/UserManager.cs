/*
 * Loads the player's account, metadata and items, then starts the rest of the game's managers.
 * Initialize resets state and takes one of two paths. On the remote path it resolves the current
 * Parse user, gives it a default network username if needed, and sends a GetUserData transaction
 * whose result is processed in a coroutine. On the offline path, metadata and items come from
 * OfflineHelper once early asset initialization finishes. Both paths end in PostGetUserData, which
 * checks the login bonus, refreshes resource caps, starts dependent managers and updates the HUD
 * once it exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Newtonsoft.Json;

using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Data.Entry;
using Jallatro.Data.Config;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Utils;
using Jallatro.Data.Idle;

public class UserManager : MonoBehaviourSingleton<UserManager> {
	public const string GET_USER_DATA_TRANSACTION_NAME = "GetUserData";

	//================================================================================
	// Properties
	//================================================================================
	public bool initialized { get; private set; }

	/// <summary>
	/// Records which path Initialize took; PostGetUserData reads it to choose which managers to
	/// start and how.
	/// </summary>
	public bool userRemoteData { get; private set; }

	public UserModel currentUser { get; private set; }
	public UserMetadataModel metadata { get; private set; }
	public ItemModelList items { get; private set; }

	/// <summary>
	/// Public field with no reader shown; ResetUser sets it back to null.
	/// </summary>
	public BattleManifest battleManifest = null;

	//================================================================================
	// Initialization
	//================================================================================
	void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public void Initialize(bool useRemoteData = false) {
        userRemoteData = useRemoteData;

        // Runs after the flag is stored; it also clears initialized and swaps every model for an
        // empty one.
        ResetUser();

        if(useRemoteData) {
            // The callback's user argument is ignored, because OnBecomeParseUser reads
            // ParseUser.CurrentUser. The work goes through Loom.QueueOnMainThread instead of
            // running inside the Parse callback.
            PlatformBindings.BecomeCurrentUser((ParseUser user) => {
                Loom.QueueOnMainThread(() => {
                    OnBecomeParseUser(user);
                });
            });
        } else {
            // Offline mode is marked initialized at once, before the EarlyInit callback fills in
            // the user data.
            initialized = true;

            // Simulate sequence of events in offline mode
            MonoBehaviourSingleton<UltraAssetManager>.instance.EarlyInit( () => {
                currentUser.username = GameUtil.GetDefaultUsername();
                metadata = OfflineHelper.instance.config.metadata;

                items.AddItems(OfflineHelper.instance.GetAttackerItems());

                PostGetUserData();
			});
        }
	}

	public void ResetUser() {
		initialized = false;

		currentUser = new UserModel();
		metadata = new UserMetadataModel();
		// Every path that calls AddItems afterwards starts from this empty list.
		items = new ItemModelList();

		battleManifest = null;
	}

	//================================================================================
	// Remote (Become Parse User)
	//================================================================================
    private void OnBecomeParseUser (ParseUser unusedUserArg) {
		ParseUser user = ParseUser.CurrentUser;
		if(user != null) {
			currentUser.objectId = user.ObjectId;

			// A missing or empty networkUsername gets a default that is written back to the Parse
			// user. SaveAsync is not awaited, so GetUserData goes ahead immediately.
			string username = user.ContainsKey("networkUsername") ? user.Get<string>("networkUsername") : null;
			if(string.IsNullOrEmpty(username)) {
				username = GameUtil.GetDefaultUsername();
				user["networkUsername"] = username;
				user.SaveAsync();
			}

			currentUser.username = username;

			// Sent only when a current user exists; otherwise initialization stops and initialized
			// stays false.
			GetUserData();
		} else {
			Debug.LogError("ParseUser.CurrentUser is not set.  Check that the Bundle Identifier and environment player settings are configured correctly.");
		}
	}

	//================================================================================
	// Remote (Initialization)
	//================================================================================
	private void GetUserData() {
		Transaction transaction = new Transaction(GET_USER_DATA_TRANSACTION_NAME, OnGetUserData);
		transaction.SetParameter("systemInfo", SystemInfoHelper.instance.systemInfo);
		MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
	}

	private void OnGetUserData(TransactionResult result) {
		// KongPlayFlow: 6. Game Loads until after the 'User Server Response' is received. This represents the endpoint to get our main data on the server. 
		// Note: Tracking how long it takes to get user data. 
        int load_time_ms = System.Convert.ToInt32(TimeHelper.instance.GetTimeSinceSessionStart());
        AnalyticsHelper.TrackPublisherEvent(
            "loading_ends",
            new Dictionary<string, object>
            {
                { "load_time_ms", load_time_ms },
                { "loading_type", "user_data_received" }
            }
        );
        // Processing moves into a coroutine because it has to wait for asset loading.
        StartCoroutine(ProcessUserData(result));
    }

    private IEnumerator ProcessUserData(TransactionResult result)
    {
        Debug.Log("Process user data");
        Dictionary<string, object> resultData = result.data as Dictionary<string, object>;
        UserMetadataModel metadataModel = null;

        // Waits one frame at a time until the asset manager exists and reports its game data
        // initialized.
        while (UltraAssetManager.instance == null || !UltraAssetManager.instance.GameDataInitialized)
        {
            yield return new WaitForEndOfFrame();
        }

        if (resultData != null && resultData.ContainsKey("metadata"))
        {
            ParseObject metadataParseObject = resultData["metadata"] as ParseObject;
            if (metadataParseObject != null)
            {
                metadataModel = new UserMetadataModel(metadataParseObject);
            }
            // metadataModel can still be null here, when the metadata entry is not a ParseObject.
            if (PVPHelper.instance.IsPVPUnlocked(metadataModel))
            {
                // For PVP-unlocked players this blocks until the background download finishes,
                // showing the progress bar once per second, and then queues the welcome dialog.
                while (!UltraAssetManager.instance.BackgroundDLCComplete)
                {
                    UltraLoadManager.instance.ShowDownloadProgressBar();
                    yield return new WaitForSeconds(1f);
                }
                PVPHelper.instance.QueueTiersV2DisplayWelcomeDialogIdleAction();
            }
        }

        // Set before the ban check, so it becomes true even for banned users or a result with no
        // data.
        initialized = true;
        if (resultData != null)
        {
            if (resultData.ContainsKey("ban"))
            {
                // A ban shows the dialog, disables the loader widget and skips all remaining
                // setup, including PostGetUserData and the listeners.
                BanDialog dialog = DialogManager.instance.DisplayDialog<BanDialog>();

                dialog.Populate(resultData["ban"] as ParseObject);
                UltraLoadManager.instance.DisableLoaderWidget();
            }
            else
            {
                if (resultData.ContainsKey("configOverrides"))
                {
                    Dictionary<string, object> configOverrides = resultData["configOverrides"] as Dictionary<string, object>;
                    if (configOverrides != null)
                    {
                        // Only entries whose value is a dictionary are passed on; for example,
                        // {config: {...}, bad: 5} passes on only config.
                        Dictionary<string, Dictionary<string, object>> overrides = new Dictionary<string, Dictionary<string, object>>();
                        foreach (string directory in configOverrides.Keys)
                        {
                            Dictionary<string, object> directoryOverrides = configOverrides[directory] as Dictionary<string, object>;
                            if (directoryOverrides != null)
                            {
                                overrides[directory] = directoryOverrides;
                            }
                        }
                        GameConfigManager.instance.SetOverrides(overrides);
                    }
                    else
                    {
                        Debug.LogWarning("configOverrides was set, but could not be cast to the correct type.");
                    }
                }

                // Without server metadata, the empty model from ResetUser stays in place.
                if (metadataModel != null)
                {
                    metadata = metadataModel;
                }
                else
                {
                    Debug.LogError("No metadata found for this user.");
                }

                if (resultData.ContainsKey("items"))
                {
                    items.AddItems(ParseUtil.GetItemModels(resultData["items"] as List<object>));
                }

                // Initialize UserEvent manager
                UserEventManager.instance.Initialize(result); // Initialize UserEvent manager

                // Tell economy tracking that a new user has been initialized on the server for the first time.
                if (!UserHelper.instance.GetMetadataFlag("NewUserEconomyTracked"))
                {
                    // If the user hasn't gone through FTUELevel1 (where we normally track new user data via the progression tracker) then track new user data here
                    if (!FTUEManager.instance.IsFTUEDone("FTUELevel1Done"))
                    {
                        AnalyticsHelper.TrackEconomyEvent(
                            "New User",
                            "Game Load",
                            string.Empty,
                            metadata.resources,
                            false,
                            string.Empty
                        );
                    }
                    // Set whether or not the event was tracked, so the check passes once per user.
                    UserHelper.instance.SetMetadataFlag("NewUserEconomyTracked", true, true);
                }

                PostGetUserData();

                // Raised only on the remote, non-ban path after PostGetUserData; offline
                // initialization never raises it.
                if (OnInitializedListeners != null)
                {
                    OnInitializedListeners();
                }
            }
        }
    }

    private void PostGetUserData()
    {
        // Check for login bonus
        if (FTUEManager.instance.AreAllBasicFTUEsDone())
        {
            // The login bonus is checked only once all basic FTUEs are done.
            CheckForLoginBonus();
        }

        // Other stuff
        SquadManager.instance.RepairInvalidSquadMembers();
        ResourceHelper.instance.RefreshMaxAmounts();
        EnergyHelper.instance.RefreshMaxAmounts();

        AnalyticsHelper.SetUserProp("player_level", UserHelper.instance.GetLevel()); // Set the user's player level for future analytics segmentation

        // Campaign and activity feed start in both modes and receive the flag; the block below
        // runs only for remote data.
        CampaignManager.instance.Initialize(userRemoteData);

        if (userRemoteData)
        {
            UserTournamentManager.instance.Initialize(true);

            GuildManager.instance.Initialize();
            QuestManager.instance.Initialize();
            AchievementManager.instance.Initialize();
            GachaBoxManager.instance.Initialize();
            IAPManager.instance.Initialize();
            FTUEManager.instance.Initialize();
            RatingsManager.instance.Initialize();
        }

        ActivityFeedManager.instance.Init(userRemoteData);

        ObjectiveHelper.instance.IncrementTriggerObjectives("Login", 1);
        AchievementManager.instance.IncrementUserAchievement("SessionsPlayed", 1);

        // Register for notifications 
        int on_start = KongregateAPI.GetAPI().Analytics.GetResourceAsInt("request_local_notifs_on_start", "on_start", 1);
        // Registers for local notifications only when this analytics setting reads 1.
        if (on_start == 1)
        {
            StartCoroutine(NotificationManager.instance.RegisterForLocalNotifications());
        }

        int appInstallTimestamp = UserHelper.instance.GetMetadataTimer("ApplicationInstall");
        // Zero means no install time was recorded, so the first successful load stamps it with the
        // current server time and later loads keep that value.
        if (appInstallTimestamp == 0)
        {
            UserHelper.instance.SetMetadataTimer("ApplicationInstall", TimeHelper.instance.serverTime, true);
        }

        StartCoroutine(OnHUDManagerReady());
    }

    public void CheckForKongregateQuest()
    {
        // Credits the connect objective only when the current Parse user has a non-empty kid
        // field.
        if(isKongregateUser)
        {
            ObjectiveHelper.instance.IncrementTriggerObjectives("KongregateConnect", 1);
        }

    }

    private void CheckForLoginBonus()
    {
        LoginBonusConfig config = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<LoginBonusConfig>("config", "login_bonus");

        // Elapsed time since the last login bonus, divided by 60 using integer division; for
        // example, 7199 gives 119. The bonus is queued once this reaches the configured minimum,
        // and the value travels on the action.
        int minutes = TimeHelper.instance.GetTimeElapsedSinceEvent(metadata.lastLoginBonusAt) / 60;
        if(minutes >= config.minutesBeforeLoginBonusActivates) {
            IdleAction ev = new DisplayLoginBonusIdleAction {
                priority = MonoBehaviourSingleton<IdleActionManager>.instance.GetActionPriority<DisplayLoginBonusIdleAction>(),

                minutes = minutes
            };

            MonoBehaviourSingleton<IdleActionManager>.instance.QueueAction(ev, false);
        }
    }

    public delegate void OnInitializedDelegate();
    public event OnInitializedDelegate OnInitializedListeners;

    private IEnumerator OnHUDManagerReady() 
    {
        // Polls every 0.1 seconds until the HUD exists, since the user load can finish before the
        // HUD scene is up.
        while(HUDManager.instance == null) {
            yield return new WaitForSeconds(0.1f);
        }

        HUDManager.instance.SetUsername(currentUser.username);

        // Unity's bool conversion skips the XP bar when it is missing or destroyed.
        if(HUDManager.instance.xpBar) {
            HUDManager.instance.xpBar.Initialize(metadata);
        }

        HUDManager.instance.RefreshResources(false);
    }

    public void StartInitializeManagersOnLevelUpCoroutine(int previousLevel, int newLevel) {
        StartCoroutine(InitializeManagersOnLevelUpCoroutine(previousLevel, newLevel));
    }

    private IEnumerator InitializeManagersOnLevelUpCoroutine(int previousLevel, int newLevel) {
        // After a short delay, the event and tournament managers are started again only when this
        // level-up crosses the PVP minimum. For example, with a minimum of 10, 9 to 10 or 8 to 12
        // triggers it, but 10 to 11 does not.
        yield return new WaitForSeconds(0.1f);

        int requiredLevel = PVPHelper.instance.GetMinimumLevelRequiredForPVP();
        if(previousLevel < requiredLevel && newLevel >= requiredLevel) {
            UserEventManager.instance.Initialize();
            UserTournamentManager.instance.Initialize();
        }
    }

    //================================================================================
    // Search By Username
    //================================================================================
    public void SearchByUsername(string username, Transaction.TransactionResultDelegate callback = null) {
        // Wraps the caller's callback so the result is converted into models before the caller
        // reads it.
        Transaction.TransactionResultDelegate delegatedCallback = (TransactionResult result) => {
            OnSearchByUsernameTransactionResult(result);
            if(callback != null) {
                callback(result);
            }
        };

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("username", username);
        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Transaction("SearchByUsername", parameters, delegatedCallback));
    }

    private void OnSearchByUsernameTransactionResult(TransactionResult result) {
        Dictionary<string, object> parameters = result.data as Dictionary<string, object>;
        if(parameters != null && parameters.ContainsKey("users")) {
            List<UserInfoModel> users = new List<UserInfoModel>();
            List<object> rawUsers = parameters["users"] as List<object>;
            if(rawUsers != null) {
                // Each entry must be a dictionary, or the foreach cast throws; a JSON round trip
                // maps it onto UserInfoModel.
                foreach(Dictionary<string, object> rawUser in rawUsers) {
                    UserInfoModel user = (UserInfoModel)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(rawUser), typeof(UserInfoModel));
                    users.Add(user);
                }
            }

            // Overwrites the users entry in the shared result data, so the callback receives a
            // List of UserInfoModel.
            parameters["users"] = users;
        }
    }

    public string kongregateId { get {
        // Requires a current Parse user; returns null when the kid field is absent.
        string kid = ParseUser.CurrentUser.ContainsKey("kid") ? ParseUser.CurrentUser.Get<string>("kid") : null;
        return kid;
    } }

    public bool isKongregateUser { get {
        return !string.IsNullOrEmpty(kongregateId);
    } }
}
