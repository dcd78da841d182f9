using static Frames;
using System;
using System.Linq;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Utils;
using Parse;
using Parse.StandIn;
using StartGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The start: the game booted as the example boots it (StartGame.Host), through the game's own chain to its
// two ends, and the server's answers that stop it on the way.
public class StartTests : IDisposable
{
    // A fresh server with the game's functions (the tests' own answers dropped).
    static void FreshServer()
    {
        ParseServer.Reset();
        GameFunctions.Register();
    }

    // As a new process would: no listeners or pending logins left from an earlier boot, and the game's config read
    // from the game's Resources (a test elsewhere may have first read it from its own folder).
    static void Boot()
    {
        Frames.BootGame();
    }

    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static int CallsOf(string function) => ParseServer.Calls.Count(c => c.Name == function);

    // Nothing of these boots is left to other tests: the server's own answers, and no listeners of this game's objects.
    public void Dispose()
    {
        FreshServer();
        Messenger.Cleanup();
    }

    [Fact]
    public void NewUserStartsTheTutorialBattleAndAReturningUserEntersTheCity()
    {
        // A new user: the device's user signs up, GetUserData answers a new user's state and the first tutorial
        // battle is built by the client (no server call) and loaded.
        FreshServer();
        Boot();
        Assert.True(Host.RunUntilArrived(20000));
        Assert.Equal("assault", Host.ActiveScene);
        var manifest = UserManager.instance.battleManifest;
        Assert.Same(manifest, BattleManager.instance.CurrentManifest);
        Assert.True(manifest.isCampaignBattle && manifest.IsFTUECampaign());
        Assert.Equal(("ftue", 1), (manifest.campaignName, manifest.campaignLevel));
        Assert.Contains(manifest.defenderItems.ToList(), i => i.name == "keep_lv1");
        Assert.Equal("Order_Knight", SquadManager.instance.GetSquadUnitModels()[0].name);
        Assert.Equal(0, CallsOf("StartCampaignLevel"));
        var user = ParseServer.Users[SystemInfo.deviceUniqueIdentifier];
        Assert.Equal(UserManager.instance.currentUser.username, user.Fields["networkUsername"]);
        foreach (var f in new[] { "GetUserData", "GetCampaignData", "GetQuestData", "GetAchievementData", "GetGachaBoxData",
                                  "GetGuildData", "GetActivityFeedItems" })
            Assert.Equal(1, CallsOf(f));
        // The tutorial's cutscene waits for the player's tap; then the battle's controller makes the scene ready.
        Engine.Do(() => Find<SceneLoaderWidget>().OnTapToExit());
        RunUntil(() => UltraLoadManager.instance.ApplicationLoadComplete, 100);

        // A returning user whose tutorial is done (and who had today's login bonus): the city, its HUD, and, once the
        // player has closed the attack dialog that greets them, the user's buildings placed on the grid.
        FreshServer();
        var returning = AndroidActivity.DeviceUser();
        returning.Fields["networkUsername"] = "Sir Test";
        var metadata = GameFunctions.MetadataOf(returning.ObjectId);
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        Boot();
        Assert.True(Host.RunUntilArrived(20000));
        Assert.Equal("user_city", Host.ActiveScene);
        var hud = HUDManager.instance;
        Assert.Equal("Sir Test", hud.usernameLabel.text);
        Assert.Equal((500f, 1000f), (hud.goldResourceMeter.currentValue, hud.goldResourceMeter.maxValue));
        Assert.Equal(400f, hud.woodResourceMeter.currentValue);
        Assert.Equal(50f, hud.premiumResourceMeter.currentValue);

        RunUntil(() => DialogManager.instance.currentDialog is AttackDialog);
        Engine.Do(() => DialogManager.instance.currentDialog.OnCloseButtonClick());
        var city = Find<UserCitySceneController>();
        RunUntil(() => city.cityLoaded);
        var placed = GridSystemManager.instance.addedGameObjects
            .ToDictionary(go => go.name, go => ((GridItemModel)ItemUtil.GetItemModel(go)).coords);
        Assert.Equal(new GridCoordinates(14, 14), placed["keep_lv1"]);
        Assert.Equal(new GridCoordinates(10, 9), placed["gold_mine_lv1"]);
    }

    [Fact]
    public void AppDownBlocksTheStartWithTheAppDownMessage()
    {
        FreshServer();
        ParseServer.Config["AppDown"] = true;
        Boot();
        Assert.False(Host.RunUntilArrived(600));
        var loader = Find<SceneLoaderWidget>();
        Assert.True(loader.blockMessagePanel.activeInHierarchy);
        Assert.Equal("The game is down for maintenance. Please try again later.", loader.blockMessageText.text);
        Assert.Equal("start_game", Host.ActiveScene);
        Assert.Equal(0, CallsOf("GetUserData"));
    }

    [Fact]
    public void AFailingTransactionIsRetriedThenShowsTheErrorDialog()
    {
        FreshServer();
        Boot();
        ParseServer.On("GetUserData", p => throw new ParseException(ParseException.ErrorCode.TimeoutError, "The request timed out."));
        RunUntil(() => Find<ErrorPanel>() != null, 600);
        Assert.Equal(4, CallsOf("GetUserData"));   // the call and the client's three retries (MAX_RETRY_ATTEMPTS)
        var error = Find<ErrorPanel>().errorDialog;
        Assert.Equal("The server could not be reached. Please try again later.", error.messageText.text);
        Engine.Run(100);
        Assert.Equal(4, CallsOf("GetUserData"));
        Assert.False(Host.Arrived);
    }
}
