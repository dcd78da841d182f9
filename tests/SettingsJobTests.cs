/*
 * Boots the game against a reset server and device, then drives settings dialogs, developer scenes
 * and host callbacks through the same handlers the UI's buttons call. Each test checks the results
 * in local storage, recorded server calls, scheduled notifications and logs. NewServer must run
 * before Boot or Open so that the device user and its metadata exist before the start reads them.
 * Boot then waits for arrival and closes the attack dialog through RunUntilCity. Dispose resets
 * the shared static state afterwards so that one test's language, server or config does not reach
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jallatro;
using Jallatro.Helpers;
using Parse.StandIn;
using StartGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// Settings and tool jobs: each booted as the start boots a returning user into the city, then reached
// through the handler a button calls or the call the host makes.
public class SettingsJobTests : IDisposable
{
    /// <summary>
    /// Returns an object of type T or null. Used where the object is not the current dialog, such
    /// as the ban dialog, the error panel or a scene controller.
    /// </summary>
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    /// <summary>
    /// Counts over every call recorded since the last reset, so the calls made during boot are
    /// included: one GetUserData after Boot, two after a restart.
    /// </summary>
    static int CallsOf(string function) => ParseServer.Calls.Count(c => c.Name == function);
    /// <summary>
    /// Null when no dialog is shown, which several tests assert after a dialog closes.
    /// </summary>
    static BaseDialog Current => DialogManager.instance.currentDialog;

    /// <summary>
    /// The frame cap defaults to 600; tests pass a tight cap such as 10 where a step must happen
    /// quickly, like reaching start_game.
    /// </summary>
    static void RunUntil(Func<bool> done, int maxFrames = 600) => Frames.RunUntil(done, maxFrames);

    // A fresh server and device; the device's user is a returning user (tutorial done, today's login bonus had).
    static ParseServer.User NewServer()
    {
        ParseServer.Reset();
        // Registers the game's server functions on the fresh server; GetUserData and the other
        // counted calls go through them.
        GameFunctions.Register();
        AndroidActivity.ResetDevice();
        KongregateAPI.ResetPlayer();
        // The returned user's ObjectId keys the metadata and state tables below, and tests later
        // check its fields, session token and password.
        var user = AndroidActivity.DeviceUser();
        user.Fields["networkUsername"] = "Sir Test";
        var metadata = GameFunctions.MetadataOf(user.ObjectId);
        // With all five tutorial flags set, the start does not enter a tutorial step and goes on
        // to the city.
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        return user;
    }

    // Boots as the start does, into the city, past the attack dialog that greets the user.
    static void Boot()
    {
        // Assert.True makes a failed arrival within 20000 frames fail the test here rather than at
        // a later cast.
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        RunUntilCity();
    }

    static void RunUntilCity()
    {
        // Both conditions are needed, because the scene switches before the greeting dialog shows.
        // Restarts also call this, so every return to the city expects the attack dialog again.
        RunUntil(() => Host.ActiveScene == "user_city" && Current is AttackDialog, 3000);
        // Closed through the dialog's own handler, so anything that handler does on close also
        // happens.
        Engine.Do(() => Current.OnCloseButtonClick());
        Engine.Run(5);
    }

    // Taps the entry of the HUD's "More" list (HUD.OnSettingsButtonClick) with that name.
    static void More(string entry)
    {
        // Opens the More list as a GenericListDialog, which Tap then casts to.
        Engine.Do(() => HUDManager.instance.OnSettingsButtonClick());
        Tap(entry);
    }

    static void Tap(string entry)
    {
        // The cast throws if the current dialog is not a list, which fails the test at the tap.
        var list = (GenericListDialog)Current;
        // Entries are found by child object name rather than shown text. That lets the language
        // test tap "Languages" after its title has turned French.
        Engine.Do(() => list.listLayout.transform.Find(entry).GetComponent<Button>().onClick.Invoke());
        Engine.Run(3);
    }

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it after that test, so this reset runs
    /// after every test.
    /// </summary>
    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        AndroidActivity.ResetDevice();
        KongregateAPI.ResetPlayer();
        Messenger.Cleanup();
        // Restores English because the language test switches the game to French and stores it.
        Localization.language = "English";
        ConfigManager.GetInstance().UpdateConfig();   // without a server's overrides (DevelopmentMode)
    }

    [Fact]
    public void SettingsDialogMutesTheSoundAndTurnsAutoModeOff()
    {
        NewServer();
        Boot();
        More("Settings");
        var settings = (SettingsDialog)Current;
        // Both handlers run in one engine call, so the asserts below see the state after both
        // clicks.
        Engine.Do(() => { settings.OnMuteButtonClick(); settings.OnAutoModeButtonClick(); });
        Assert.True(UltraSoundManager.instance.isMuted);
        // The default is false, so reading true proves the mute was stored.
        Assert.True(LocalStorage.Get(LocalStorageConstants.MUTED, false));
        // Once muted, the mute button hides and the unmute button shows.
        Assert.Equal((false, true), (settings.muteButton.gameObject.activeSelf, settings.unmuteButton.gameObject.activeSelf));
        // The default is true, so reading false proves the auto mode off was stored.
        Assert.False(LocalStorage.Get(LocalStorageConstants.AUTO_MODE_ON, true));
        // The default is 0, so reading 1 shows the handler also stored a preferred speed.
        Assert.Equal(1, LocalStorage.Get(LocalStorageConstants.AUTO_MODE_PREFERRED_SPEED, 0));
        Assert.Equal((false, true), (settings.rememberAutoOnButton.gameObject.activeSelf, settings.rememberAutoOffButton.gameObject.activeSelf));
    }

    [Fact]
    public void ALanguageSwitchRestartsTheGameInTheNewLanguage()
    {
        NewServer();
        Boot();
        More("Languages");
        var dialog = (LanguageSelectDialog)Current;
        Assert.Equal("Choose your language", dialog.transform.Find("Hint").GetComponent<Text>().text);
        var items = dialog.itemsLayout.GetComponentsInChildren<LanguageGridItem>();
        // The grid lists the languages in this order, which makes items[1] French.
        Assert.Equal(new[] { "English", "French" }, items.Select(i => i.language));
        // Saving does not switch the language at once; it shows a confirm that names both
        // languages.
        Engine.Do(() => { items[1].OnLanguageSelect(); dialog.OnSaveButtonClick(); });
        var confirm = (ConfirmDialog)Current;
        Assert.Equal("Switch from English to French? The game will restart.", confirm.confirmMessage);
        Engine.Do(() => confirm.OnAcceptButtonClick());
        // The choice is stored before the restart, so the restarted start loads French.
        Assert.Equal("French", PlayerPrefs.GetString("Language"));

        RunUntil(() => Host.ActiveScene == "start_game", 10);
        RunUntilCity();
        // Two GetUserData calls, one from the first boot and one from the restart, show a full
        // reload and not just a redraw.
        Assert.Equal(2, CallsOf("GetUserData"));
        Assert.Equal("Annuler", LocalizationHelper.Instance.GetText("Cancel"));
        Assert.Equal("Épée simple", LocalizationHelper.Instance.GetItemName("DefaultMeleeWeapon"));
        Engine.Do(() => HUDManager.instance.OnSettingsButtonClick());
        // The entry keeps its English object name while its title and description are now French.
        var entry = ((GenericListDialog)Current).listLayout.transform.Find("Languages").GetComponent<GenericListItem>();
        Assert.Equal(("Langue", "Choisissez la langue du jeu."), (entry.titleText.text, entry.descriptionText.text));
        Tap("Languages");
        Assert.Equal("Choisissez votre langue", Current.transform.Find("Hint").GetComponent<Text>().text);
    }

    [Fact]
    public void TurningRemindersOffLeavesThemOutOfTheScheduledNotifications()
    {
        NewServer();
        Boot();
        string[] reminders = { "Your troops are ready for battle!", "Your city needs you!" };
        // The wait must exceed 86400 seconds, so a reminder is due more than a day out before the
        // toggle.
        Assert.Contains(AndroidActivity.Notifications, n => reminders.Contains(n.message) && n.seconds > 86400);   // scheduled after each call
        More("Notifications");
        var dialog = (NotifPermissionDialog)Current;
        // Single throws unless exactly one row is labelled Reminders.
        var row = dialog.itemsLayout.GetComponentsInChildren<NotifPermissionGridItem>().Single(i => i.notifNameTextField.text == "Reminders");
        Assert.Equal("\u2713", row.notifEnabledTextField.text);
        // Clicking the row itself toggles its type off.
        Engine.Do(() => row.GetComponent<Button>().onClick.Invoke());
        Assert.False(NotificationManager.instance.IsLocalNotificationTypeEnabled(LocalNotifType.Retention));
        // No row may show the FTUE type's raw label key.
        Assert.DoesNotContain(dialog.itemsLayout.GetComponentsInChildren<NotifPermissionGridItem>(), i => i.notifNameTextField.text == "<LocalNotif_PermissionLabel_FTUE>");

        // Runs the flush and schedule on the notification manager. The asserts check that the old
        // set was cleared and the new set lacks the reminders.
        Engine.Do(() => NotificationManager.instance.StartCoroutine(NotificationManager.instance.FlushAndScheduleNotifications()));
        Engine.Run(10);
        Assert.Contains("ClearAllLocalNotifications", AndroidActivity.Calls);
        Assert.DoesNotContain(AndroidActivity.Notifications, n => reminders.Contains(n.message));
    }

    [Fact]
    public void NotificationsRescheduledWhileSchedulingAreEachScheduledOnce()
    {
        NewServer();
        Boot();
        // Starts the flush on the transaction manager's coroutine runner, so it is not tied to the
        // notification manager's own coroutines.
        void Flush() => Engine.Do(() => TransactionManager.instance.StartCoroutine(NotificationManager.instance.FlushAndScheduleNotifications()));
        Flush();
        Engine.Run(60);
        // The count after one complete run is the baseline. More than two notifications are needed
        // so that duplicates would change it.
        int once = AndroidActivity.Notifications.Count;
        Assert.True(once > 2);
        // The second run is only three frames old when the third starts, so the two runs overlap.
        Flush();
        Engine.Run(3);   // another transaction ends while the first run still schedules
        Flush();
        Engine.Run(60);
        // Overlapping runs still leave the baseline count, so no notification is scheduled twice.
        Assert.Equal(once, AndroidActivity.Notifications.Count);
    }

    [Fact]
    public void APositiveRatingSendsThePlayerToTheStoreOnceAndNotAgain()
    {
        NewServer();
        Boot();
        // Asks for the flow with the RevealFlowStartDialog trigger, and the suggest dialog follows
        // within the wait.
        Engine.Do(() => RatingsManager.instance.RequestRatingFlow("RevealFlowStartDialog"));
        RunUntil(() => Current is RatingsSuggestDialog);
        var suggest = (RatingsSuggestDialog)Current;
        Assert.Equal("Enjoying the game?", suggest.messageText.text);
        // Showing the suggest dialog raised the stored impression count from 0 to 1.
        Assert.Equal(1, LocalStorage.Get(LocalStorageConstants.RATINGS_IMPRESSION_COUNT, 0));
        // A rating of 5 takes the positive path to the store prompt.
        Engine.Do(() => suggest.OnPositiveFeedbackClick(5));
        var positive = (RatingsPositiveFeedbackDialog)Current;
        Assert.Equal("Please rate us in the store!", positive.messageText.text);
        var logs = new List<string>();
        // Collects log messages, where the store link being opened shows up.
        Application.logMessageReceived += (m, s, t) => logs.Add(m);
        Engine.Do(() => positive.OnAcceptButtonClick());
        // The store link is the market scheme followed by the app's bundle identifier.
        Assert.Contains("Application.OpenURL: market://details?id=" + Application.bundleIdentifier, logs);   // the Android store
        Assert.Null(Current);
        Assert.True(LocalStorage.Get(LocalStorageConstants.RATINGS_HAS_RATED_POSITIVE, false));
        // Once a positive rating is stored, the same trigger can no longer start the flow.
        Assert.False(RatingsManager.instance.CanTriggerRatingsFlow("RevealFlowStartDialog"));
    }

    [Fact]
    public void ABannedUserSeesTheBanAndTheStartGoesNoFurther()
    {
        var user = NewServer();
        // The ban's end time is 7200 seconds after the server's current time, which is two hours
        // of ban left.
        GameFunctions.StateOf(user.ObjectId)["ban"] = new Dictionary<string, object> { ["endTime"] = ParseServer.ServerTime + 7200 };
        // Boots without Boot(), which asserts arrival, a point a banned start never reaches.
        Frames.BootGame();
        RunUntil(() => Find<BanDialog>() != null, 3000);
        // Two hundred more frames show the start stays put after the dialog.
        Engine.Run(200);
        // The pattern needs a duration ending in a period, with no '<' or '{' left over from an
        // unfilled placeholder.
        Assert.Matches("^Your account is banned for [^<{]+\\.$", Find<BanDialog>().messageText.text);
        Assert.False(Host.Arrived);
        // The campaign data is never requested, so the start stopped before loading the game.
        Assert.Equal(0, CallsOf("GetCampaignData"));
    }

    [Fact]
    public void AnUpdateAnswerShowsTheUpdateDialogAndStopsAllLaterCalls()
    {
        NewServer();
        Boot();
        // Sets the Android client version to 99.0 after boot, so the check comes with the answer
        // to the next call.
        ParseServer.Config["ClientVersion"] = new Dictionary<string, object>
        {
            ["Android"] = new Dictionary<string, object> { ["version"] = "99.0", ["updateURL"] = "https://example.com/update" },
        };
        // Baseline count of calls, so the later check counts only calls made after it.
        int calls = ParseServer.Calls.Count;
        // Setting a metadata flag sends a server call, and its answer brings the update dialog.
        Engine.Do(() => UserHelper.instance.SetMetadataFlag("SettingsSeen", true));
        RunUntil(() => Current is UpdateDialog, 30);
        Engine.Step();
        Assert.Equal("A new version of the game is available. Please update to continue.", ((UpdateDialog)Current).messageText.text);
        // A second flag set while the update dialog is up would send another call if calls were
        // still allowed.
        Engine.Do(() => UserHelper.instance.SetMetadataFlag("SettingsSeen2", true));
        Engine.Run(30);
        // Only the first flag's call was recorded, so the second was never sent.
        Assert.Equal(calls + 1, ParseServer.Calls.Count);
        var logs = new List<string>();
        Application.logMessageReceived += (m, s, t) => logs.Add(m);
        // The update button opens the configured update link, seen in the log.
        Engine.Do(() => ((UpdateDialog)Current).OnUpdateButtonClick());
        Assert.Contains("Application.OpenURL: https://example.com/update", logs);
    }

    [Fact]
    public void AfterALongPauseTheSessionRestartsAndThePlayersPropertiesAreKept()
    {
        NewServer();
        Boot();
        var session = SessionManager.instance;
        // Moves the stored background timestamp back by the given seconds. If it held T, it
        // becomes T - 110, so on resume the app sees about 110 seconds away.
        void Pause(int seconds)   // the device sends the app to the background for that long (by the device's clock)
        {
            Engine.Pause(true);
            // Three paused frames let the app store its background timestamp before it is read.
            Engine.Run(3);
            int left = LocalStorage.Get(LocalStorageConstants.BACKGROUND_TIMESTAMP, 0);
            LocalStorage.Set(LocalStorageConstants.BACKGROUND_TIMESTAMP, left - seconds, true);
            Engine.Pause(false);
        }
        Pause(110);   // well under the limit: the device clock may tick a second while the app is paused
        Engine.Run(10);
        // After 110 seconds the scene and the single GetUserData call are unchanged, so no restart
        // happened.
        Assert.Equal(("user_city", 1), (Host.ActiveScene, CallsOf("GetUserData")));
        // The stored common properties hold the soft currency balance of 500.
        Assert.Contains("\"soft_currency_balance\":500", PlayerPrefs.GetString("commonProps"));
        // A pause of 120 seconds crosses the limit that 110 stays under, so the session restarts
        // through start_game.
        Pause(120);
        RunUntil(() => Host.ActiveScene == "start_game", 10);
        RunUntilCity();
        Assert.Equal(2, CallsOf("GetUserData"));
        // The restart made a new session manager.
        Assert.NotSame(session, SessionManager.instance);
    }

    [Fact]
    public void SigningInToKongregateLinksTheAccountAndSavesTheNetworkUser()
    {
        var user = NewServer();
        Boot();
        // Logs in with Kongregate id 4242, which no server user holds yet, so the current account
        // is linked.
        Engine.Do(() => KongregateAPI.GetAPI().LogIn(4242, "KongHero"));
        RunUntil(() => CallsOf("SaveNetworkUser") == 1, 100);
        var saved = ParseServer.Calls.Single(c => c.Name == "SaveNetworkUser").Parameters;
        // The id is sent as a string, along with the token Kongregate gave for that id.
        Assert.Equal(("4242", "kong-token-4242"), (saved["kid"], saved["kToken"]));
        // The server user's kid and network username now come from the Kongregate account.
        Assert.Equal(("4242", "KongHero"), (user.Fields["kid"], user.Fields["networkUsername"]));
        Engine.Run(3);
        Assert.Equal("KongHero", UserManager.instance.currentUser.username);
        Assert.Equal("KongHero", HUDManager.instance.usernameLabel.text);
        // Linking leaves GetUserData at one call, so it does not restart the game.
        Assert.Equal(1, CallsOf("GetUserData"));
    }

    [Fact]
    public void TheMoreAndSocialListsShowTheAccountAndSignInToGameCenter()
    {
        var user = NewServer();
        Boot();
        More("AccountInfo");
        // The message lists the user's id and name, each line ending in a newline.
        Assert.Equal("User ID: " + user.ObjectId + "\nUser Name: Sir Test\n", ((AlertDialog)Current).multicaseMessageText.text);
        Engine.Do(() => HUDManager.instance.OnSocialButtonClick());
        // The achievements entry is missing before Game Center sign-in.
        Assert.Null(((GenericListDialog)Current).listLayout.transform.Find("GC_Achievements"));
        Engine.Do(() => HUDManager.instance.OnGameCenterButtonClick());
        Assert.True(AndroidActivity.GameCenterSignedIn);
        // Signing in closes the social list.
        Assert.Null(Current);
        Engine.Do(() => HUDManager.instance.OnSocialButtonClick());
        // After sign-in the list has the achievements entry, and tapping it calls the device.
        Tap("GC_Achievements");
        Assert.Contains("ShowAchievements", AndroidActivity.Calls);
    }

    [Fact]
    public void ConfirmsCallBackAndTheErrorPanelsRefreshRestartsTheSession()
    {
        NewServer();
        Boot();
        bool accepted = false;
        AsyncConfirmDialog waiting = null;
        // The dialog shows one step later, hence the Step before reading Current.
        Engine.Do(() => DialogHelper.DisplayConfirm("Title", "Sure?", () => accepted = true));
        Engine.Step();
        var confirm = (ConfirmDialog)Current;
        // The buttons carry the default Accept and Cancel labels.
        Assert.Equal(("Sure?", "Accept", "Cancel"), (confirm.confirmText.text, confirm.acceptButton.GetComponentInChildren<Text>().text,
            confirm.closeButton.GetComponentInChildren<Text>().text));
        Engine.Do(() => confirm.OnAcceptButtonClick());
        Assert.True(accepted);
        // The async confirm gives its dialog to the callback when accepted, so the caller can
        // finish it later.
        Engine.Do(() => DialogHelper.DisplayAsyncConfirm("Title", "Wait?", d => waiting = d));
        Engine.Step();
        var async = (AsyncConfirmDialog)Current;
        Engine.Do(() => async.OnAcceptButtonClick());
        Assert.Same(async, waiting);
        // While the caller works, the dialog shows its spinner and blocks a second accept.
        Assert.Equal((true, false), (async.Spinner.activeSelf, async.acceptButton.interactable));

        Engine.Do(() => DialogHelper.DisplayErrorDialog("Boom"));
        Engine.Step();
        // The error dialog sits inside an ErrorPanel and is found by type, not through Current.
        var error = Find<ErrorPanel>().errorDialog;
        Assert.Equal("Boom", error.messageText.text);
        Assert.False(error.consoleButton.gameObject.activeSelf);   // not a development build
        // Refresh restarts the session, which the second GetUserData call below confirms.
        Engine.Do(() => error.OnRefreshButtonClick());
        RunUntil(() => Host.ActiveScene == "start_game", 10);
        RunUntilCity();
        Assert.Equal(2, CallsOf("GetUserData"));
    }

    // An error is reported to analytics and posted to the logging service (which this machine cannot reach: the
    // post is logged with its form).
    [Fact]
    public void AnErrorInTheLogIsReportedToAnalytics()
    {
        NewServer();
        Boot();
        KongregateAPI.AnalyticsEvents.Clear();
        // Keeps the engine's current log sink so the wrapper can forward to it and be undone.
        var (seen, log) = (new List<string>(), Engine.Log);
        Engine.Log = m => { seen.Add(m); log(m); };
        Engine.Do(() => Debug.LogError("Boom"));
        // Restores the sink, so later logs are no longer collected.
        Engine.Log = log;
        // The post goes to an http address, and its form carries the type and message lines.
        Assert.Contains(seen, m => m.StartsWith("[Log] WWW not sent: http") && m.Contains("\nType=Error\nMessage=Boom\n"));
        // Single: the error produced exactly one analytics event.
        var (table, fields) = KongregateAPI.AnalyticsEvents.Single();
        Assert.Equal("error", table);
        Assert.Equal(new Dictionary<string, object> { ["code"] = "ClientError", ["message"] = "Boom", ["category"] = "transaction" }, fields);
        Engine.Do(() => Debug.Log("Hello"));   // plain logs only with the debug log on
        // With the debug log off, the plain log added no event.
        Assert.Single(KongregateAPI.AnalyticsEvents);
        DebugUtil.SetDebugLogValue(true);
        // With the debug log on, a plain log is reported under the ClientLog code.
        Engine.Do(() => Debug.Log("Hello"));
        Assert.Equal("ClientLog", ((Dictionary<string, object>)KongregateAPI.AnalyticsEvents.Last().Value)["code"]);
    }

    [Fact]
    public void SigningInToAnotherUsersKongregateAccountRestartsIntoThatUsersGame()
    {
        NewServer();
        // A second user already holds Kongregate id 777, so logging in with it finds that user
        // instead of linking.
        var veteran = ParseServer.AddUser("veteran", "secret", new Dictionary<string, object> { ["kid"] = "777", ["networkUsername"] = "Veteran" });
        var metadata = GameFunctions.MetadataOf(veteran.ObjectId);
        // That user also has the tutorial flags, so the restart lands in its city.
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        Boot();
        Engine.Do(() => KongregateAPI.GetAPI().LogIn(777, "Veteran"));
        RunUntil(() => Current is AlertDialog, 30);
        var alert = (AlertDialog)Current;
        // The alert names the user whose game will load.
        Assert.Equal("Loading the game of Veteran.", alert.uppercaseMessageText.text);
        Engine.Do(() => alert.OnCloseButtonClick());
        RunUntil(() => Host.ActiveScene == "start_game", 10);
        RunUntilCity();
        // After the restart the server's current user is the other user, not the device user.
        Assert.Equal(veteran.ObjectId, ParseServer.CurrentUser.ObjectId);
        Assert.Equal("Veteran", HUDManager.instance.usernameLabel.text);
    }

    // The admin dialog's log out ends the user's session and the device's: the restart signs a new user in.
    [Fact]
    public void LoggingOutRestartsWithAFreshSignIn()
    {
        var user = NewServer();
        // Set before Boot, so the config loaded at start has development mode on.
        ParseServer.Config["config_DevelopmentMode"] = true;
        Boot();
        More("AccountAdmin");
        // Logout asks for a confirm first, which the next line accepts.
        Engine.Do(() => ((ParseAdminDialog)Current).OnLogoutButtonClick());
        Engine.Do(() => Current.OnAcceptButtonClick());
        // A second GetUserData call means the restarted start has signed in and loaded.
        RunUntil(() => CallsOf("GetUserData") == 2, 3000);
        // The old user's session token was cleared, and a new authenticated user took its place.
        Assert.Null(user.SessionToken);
        Assert.NotEqual(user.ObjectId, ParseServer.CurrentUser.ObjectId);
        Assert.True(ParseServer.CurrentUser.IsAuthenticated);
    }

    [Fact]
    public void TheRatingsPromptAfterABattleWaitsForAWinningStreakAndStopsAtItsCap()
    {
        NewServer();
        Boot();
        var ratings = RatingsManager.instance;
        Assert.False(ratings.CanTriggerRatingsFlow("BattleComplete"));   // no streak yet (ratings: 3 wins)
        // A streak of 3 PvE wins meets the battle trigger's requirement.
        UserManager.instance.metadata.pveConsecutiveWins = 3;
        Assert.True(ratings.CanTriggerRatingsFlow("BattleComplete"));
        LocalStorage.Set(LocalStorageConstants.RATINGS_IMPRESSION_COUNT, 3, true);   // shown as often as the cap allows
        // At the cap of 3 impressions the trigger is refused even with the streak.
        Assert.False(ratings.CanTriggerRatingsFlow("BattleComplete"));
    }

    [Fact]
    public void InADevelopmentBuildTheConsoleShowsTheCallsAndGodModeRestarts()
    {
        var user = NewServer();
        ParseServer.Config["config_DevelopmentMode"] = true;
        Boot();
        More("NetworkDebug");
        // One step lets the console fill its text.
        Engine.Step();
        // The console lists the GetCampaignData transaction completed during boot.
        Assert.Contains("OnTransactionComplete: GetCampaignData", ((ConsoleDialog)Current).consoleText.text);
        More("AccountAdmin");
        var admin = (ParseAdminDialog)Current;
        Engine.Step();
        // The environment reads "local", and the username shown is the device user's.
        Assert.Equal(("local", user.Username), (admin.environmentText.text, admin.currentUsernameText.text));
        Engine.Do(() => admin.OnDebugLogButtonClick());
        // The toggle shows "x" once the debug log is on, matching the stored value.
        Assert.Equal("x", admin.debugLogEnabledToggle.text);
        Assert.True(DebugUtil.GetDebugLogValue());
        // God mode sends EnableGodMode and then restarts the game through start_game.
        Engine.Do(() => admin.OnGodModeButtonClick());
        RunUntil(() => Host.ActiveScene == "start_game", 10);
        Assert.Equal(1, CallsOf("EnableGodMode"));
        RunUntilCity();
        Assert.Equal(2, CallsOf("GetUserData"));
    }

    [Fact]
    public void KeyboardShortcutsMuteAndShowTheFrameCounter()
    {
        NewServer();
        Boot();
        // Releasing M mutes the game; the step lets the key handler run.
        Input.ReleaseKey(KeyCode.M);
        Engine.Step();
        Assert.True(UltraSoundManager.instance.isMuted);
        Input.ReleaseKey(KeyCode.F);
        Engine.Step();
        // F adds an FPSCounter to the game manager's object and stores that it is on.
        Assert.NotNull(GameHelper.GetGameManager().GetComponent<graphics.FPSCounter>());
        Assert.True(LocalStorage.Get(LocalStorageConstants.FPS_COUNTER, false));
        // Escape asks for a quit confirm, and accepting it requests the engine to quit.
        Input.ReleaseKey(KeyCode.Escape);
        Engine.Step();
        Assert.IsType<ConfirmDialog>(Current);
        Engine.Do(() => Current.OnAcceptButtonClick());
        Assert.True(Engine.QuitRequested);
    }

    // A developers' scene opened by name, as the start opens it (Host.Boot with the scene's name), until it is ready.
    static void Open(string scene)
    {
        // Cleared before booting the scene, so listeners left from an earlier boot receive
        // nothing.
        Messenger.Cleanup();
        Host.Boot(scene);
        // Loads the config with no server overrides once the scene is booted.
        ConfigManager.GetInstance().UpdateConfig();
        Assert.True(Host.RunUntilArrived(3000));
    }

    [Fact]
    public void TheAdminSceneHostsTheAdminDialogThatLogsAUserInAndOut()
    {
        var device = NewServer();
        // An extra server user with a known password, used to log in through the dialog.
        var admin = ParseServer.AddUser("admin", "secret", new Dictionary<string, object>());
        Open("parse_admin");
        var dialog = Find<ParseAdminSceneController>().adminDialog;
        // Inside the scene the dialog has no close button.
        Assert.False(dialog.closeButton.gameObject.activeSelf);
        Assert.Equal(device.Password, dialog.passwordInputField.text);   // the device's id
        (dialog.usernameInputField.text, dialog.passwordInputField.text) = ("admin", "secret");
        Engine.Do(() => dialog.OnLoginButtonClick());
        Engine.Run(3);
        // The login replaced the device user with the admin user.
        Assert.Equal(admin.ObjectId, Parse.ParseUser.CurrentUser.ObjectId);
        Engine.Do(() => dialog.OnLogoutButtonClick());
        var confirm = Assert.IsType<ConfirmDialog>(Current);   // it asks first
        Engine.Do(() => confirm.OnAcceptButtonClick());
        Engine.Run(3);
        // After the confirmed logout no user is signed in, and the admin's session token is
        // cleared.
        Assert.Null(Parse.ParseUser.CurrentUser);
        Assert.Null(admin.SessionToken);
    }

    [Fact]
    public void TheSerializerSceneWritesTheBehavioursToTheLog()
    {
        // Needs no server user: the export only writes the behaviours out.
        Open("serializer");
        var logs = new List<string>();
        Application.logMessageReceived += (m, st, t) => logs.Add(m);
        Engine.Do(() => Find<SerializerSceneController>().OnExportButtonClick());
        // The export logs a JSON object that contains a FixedLevel key.
        Assert.Contains(logs, l => l.StartsWith("{") && l.Contains("\"FixedLevel\":"));
    }

    [Fact]
    public void TheLevelEditorOpensTheOfflineCityAndPlacesAnItem()
    {
        NewServer();
        Open("level_editor");
        var editor = Find<EditLevelSceneController>();
        // The offline city loads with a level-1 keep already on the grid.
        Assert.Contains(GridSystemManager.instance.addedGameObjects, g => g.name == "keep_lv1");
        Engine.Do(() => editor.PlaceNewItem("lumber_mill_lv1"));
        var placed = ConstructableObjectBehaviour.CurrentPreviewObject;
        // The placed item is the current preview object, not yet built.
        Assert.Equal(("lumber_mill_lv1", true), (placed.name, placed.IsPreview));
        // The preview's spot leaves the grid valid, and the editor stays in design mode.
        Assert.True(GridSystemManager.instance.IsGridValid());
        Assert.True(editor.isDesignMode);
        Engine.Do(() => HUDManager.instance.ShowLevelEditorMessage("Saved"));
        // The editor message appears in the HUD's level editor status label.
        Assert.Equal("Saved", HUDManager.instance.levelEditorMenu.statusMsgLabel.text);
    }

    [Fact]
    public void TheArenaSandboxSendsItsWaveAtTheOfflineUsersHero()
    {
        NewServer();
        Open("arena");
        Assert.Equal("Order_Knight", SwapHero.instance.currentHero.name);   // the arena config's squad unit
        // The wave's units are the unit stats on the spawner's game layer.
        var wave = UnityEngine.Object.FindObjectsOfType<UnitStats>().Where(u => u.gameObject.layer == Find<ArenaSceneController>().spawner.gameLayer);
        // Names are sorted before comparing, so the order units spawn in does not matter.
        Assert.Equal(new[] { "Order_Arcana", "Order_Crossbowminion", "Order_Crossbowminion", "Risen_Skeleton", "Risen_Skeleton" },
            wave.Select(u => u.name).OrderBy(n => n));
        // The sandbox's battle made ready, the hero walks to a skeleton of the wave and fells it with its swings.
        CampaignJobTests.FellByTheHero(wave.First(u => u.name == "Risen_Skeleton").GetComponent<DestroyableObject>());
        // The wave fights back: the hero walks up to its Arcana, and the wave hits it.
        var hero = SwapHero.instance.currentHero.GetComponent<UnitStats>();
        CampaignJobTests.FellByTheHero(wave.First(u => u.name == "Order_Arcana").GetComponent<DestroyableObject>(), taps: 0);
        // Waits up to 3000 frames for the hero to lose hit points, showing the wave strikes back.
        RunUntil(() => hero.HitPoints < hero.MaxHitPoints, 3000);
    }
}
