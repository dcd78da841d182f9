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

// Events: user events with their campaign levels and leaderboard, user tournaments with their leaderboard
// and end-of-tournament rewards, and the lifetime leaderboard, each reached from the city as a returning user.
public class EventsJobTests : IDisposable
{
    // A returning user ("Sir Test", tutorial done, today's login bonus had) and a rival on the same server; `setup`
    // fills their states (GameFunctions.StateOf) before the game boots to the city.
    static void BootCity(Action<Dictionary<string, object>, Dictionary<string, object>> setup)
    {
        ParseServer.Reset();
        GameFunctions.Register();
        var user = AndroidActivity.DeviceUser();
        user.Fields["networkUsername"] = "Sir Test";
        var rival = ParseServer.AddUser("rival", "secret", new Dictionary<string, object> { ["networkUsername"] = "Rival" });
        var metadata = GameFunctions.MetadataOf(user.ObjectId);
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        setup(GameFunctions.StateOf(user.ObjectId), GameFunctions.StateOf(rival.ObjectId));
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        Assert.Equal("user_city", Host.ActiveScene);
    }

    static BaseDialog Current => DialogManager.instance.currentDialog;

    // Steps until the open dialog is a T, closing the attack dialog that greets a returning user on the way.
    static T Await<T>() where T : BaseDialog
    {
        for (int i = 0; i < 600 && !(Current is T); i++)
        {
            if (Current is AttackDialog attack) Engine.Do(() => attack.OnCloseButtonClick());
            Engine.Step();
        }
        return Assert.IsType<T>(Current);
    }

    static void Tap(GenericListDialog menu, string item)
        => Engine.Do(() => menu.listLayout.transform.Find(item).GetComponent<Button>().onClick.Invoke());

    static List<(string, string, string)> Rows(Component layout) => layout.GetComponentsInChildren<LeaderboardGridItem>()
        .Select(r => (r.rankText.text, r.nameText.text, r.pointsText.text)).ToList();

    static Dictionary<string, object> Row(string name, int points, int progress = 0)
        => new Dictionary<string, object> { ["name"] = name, ["points"] = points, ["progress"] = progress };

    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void AUserEventOpensItsInfoThenItsMenuLevelsAndLeaderboard()
    {
        BootCity((user, rival) =>
        {
            user["userEvents"] = new List<object> { Row("event_campaign_1", 7, progress: 4) };
            rival["userEvents"] = new List<object> { Row("event_campaign_1", 12) };
        });
        // The event's HUD button, and on first sight its info dialog (queued by the user's data at start-up).
        Assert.Single(HUDManager.instance.featureButtonsPanel.rightGrid.GetComponentsInChildren<UserEventPanel>(true));
        var info = Await<UserEventInfoDialog>();
        Engine.Do(() => info.OnCloseButtonClick());
        var menu = Await<UserEventMenuDialog>();
        // The event type's panel (user_event.panels) shows the stars earned in the event's campaign: 4 of 3 x 3.
        var panel = Assert.IsType<CampaignUserEventPanel>(menu.userEventPanel);
        Assert.Equal((4f, 9f), (panel.progressBar.currentValue, panel.progressBar.maxValue));

        // Campaign levels: 3 levels x 3 stars; with progress 4 the first five are open.
        Tap(menu, "UserEventMenuItemCampaignLevelSelect");
        var levels = Await<CampaignUserEventLevelSelectDialog>();
        var buttons = levels.itemLayout.GetComponentsInChildren<NumberButtonGridItem>();
        Assert.Equal(new[] { true, true, true, true, true, false, false, false, false }, buttons.Select(b => b.interactable));
        Engine.Do(() => levels.OnBackButtonClick());

        Tap(Await<UserEventMenuDialog>(), "UserEventMenuItemLeaderboard");
        var board = Await<UserEventLeaderboardDialog>();
        for (int i = 0; i < 100 && board.itemLayout.transform.childCount == 0; i++) Engine.Step();
        Assert.Equal(new[] { ("1", "Rival", "12"), ("2", "Sir Test", "7") }, Rows(board.itemLayout));
        var call = ParseServer.Calls.Last(c => c.Name == "GetUserEventLeaderboard");
        Assert.Equal(("event_campaign_1", 0L), ((string)call.Parameters["name"], Convert.ToInt64(call.Parameters["page"])));

        // Reaching the PVP level reloads the events from the server (GetUserEventData).
        Engine.Do(() => UserManager.instance.StartInitializeManagersOnLevelUpCoroutine(4, 5));
        for (int i = 0; i < 100 && !ParseServer.Calls.Any(c => c.Name == "GetUserEventData"); i++) Engine.Step();
        Engine.Run(5);
        Assert.Equal(4, Assert.Single(UserEventManager.instance.events).progress);
    }

    // The arena's event: its info at login leads to its menu (the defence item); the HUD's attack dialog lists the event,
    // whose menu's find-opponent item finds the rival.
    [Fact]
    public void TheArenaIsReachedFromItsEvent()
    {
        BootCity((user, rival) => user["userEvents"] = new List<object> { Row("event_arena_1", 0) });
        Engine.Do(() => Await<UserEventInfoDialog>().OnCloseButtonClick());
        var menu = Await<UserEventMenuDialog>();
        Assert.NotNull(menu.listLayout.transform.Find("UserEventMenuItemAssignArenaDefenders"));
        Engine.Do(() => menu.OnCloseButtonClick());
        Engine.Do(() => HUDManager.instance.OnAttackButtonClick());
        var attack = Assert.IsType<AttackDialog>(Current);
        for (int i = 0; i < 100 && attack.GetComponentInChildren<UserEventPanel>() == null; i++) Engine.Step();
        Engine.Do(() => attack.GetComponentInChildren<UserEventPanel>().OnClick());
        Tap(Assert.IsType<UserEventMenuDialog>(Current), "UserEventMenuItemFindOpponent");
        var arena = Await<ArenaBattleSelectDialog>();
        for (int i = 0; i < 300 && arena.currentOpponent == null; i++) Engine.Step();
        Assert.Equal("Rival", arena.nameText.text);
    }

    [Fact]
    public void ASchoolEventShowsItsBonusesAndTheNextSchoolsThenCloses()
    {
        BootCity((user, rival) => user["userEvents"] = new List<object> { Row("event_school_fire_1", 0) });
        var info = Await<SchoolUserEventInfoDialog>();
        Assert.Equal("Attack: <color='#00FF00'>10%</color>", info.currentSchoolBonusesText.text);
        Assert.True(info.nextSchoolPanel.gameObject.activeSelf);
        Assert.Equal("Health: <color='#00FF00'>25%</color>", info.nextSchoolBonusesText.text);
        Engine.Do(() => info.OnAcceptButtonClick());
        Engine.Step();
        Assert.Null(Current);
        Assert.True(LocalStorage.Get(LocalStorage.GetHasSeenKey("event_school_fire_1"), false));
        // The HUD's quest menu lists the running event by its text.
        Engine.Do(() => HUDManager.instance.OnQuestButtonClick());
        var row = Assert.IsType<GenericListDialog>(Current).listLayout.transform.Find("event_school_fire").GetComponent<GenericListItem>();
        Assert.Equal(("Fire School Week", "Fire heroes hit harder."), (row.titleText.text, row.descriptionText.text));
    }

    [Fact]
    public void ATournamentShowsItsLeaderboardAndItsRewardsAreClaimedWhenItEnds()
    {
        long start = ParseServer.ServerTime, end = start + 3600;
        BootCity((user, rival) =>
        {
            ((Dictionary<string, object>)user["metadata"])["level"] = 5;   // PVP (and tournaments) open at level 5
            user["userTournament"] = new Dictionary<string, object> { ["timestamp"] = start, ["points"] = 40, ["expires"] = end };
            rival["userTournament"] = new Dictionary<string, object> { ["timestamp"] = start, ["points"] = 90, ["expires"] = end };
        });
        // The tournament's welcome (once per tournament) leads to its menu, which fetches the user's rank.
        Engine.Do(() => Await<GenericWelcomeDialog>().OnAcceptButtonClick());
        var menu = Await<UserTournamentMenuDialog>();
        for (int i = 0; i < 100 && menu.listLayout.transform.childCount == 0; i++) Engine.Step();
        Assert.Equal(2, UserTournamentManager.instance.userRank);
        Assert.Equal("40", menu.userTournamentPanel.userPointsText.text);
        Tap(menu, "UserTournamentMenuItemUserRewards");
        var rewards = Await<UserTournamentRewardsDialog>();
        for (int i = 0; i < 100 && rewards.rewardsLayout.transform.childCount == 0; i++) Engine.Step();
        var tiers = rewards.rewardsLayout.GetComponentsInChildren<UserTournamentRewardsGridItem>();
        Assert.Equal(new[] { "gold", "silver" }, tiers.Select(t => t.tierConfig.name));
        Assert.Equal(new[] { false, true }, tiers.Select(t => t.isCurrentTier));   // rank 2 is in the silver tier
        Assert.Equal(new[] { "100", "50" }, tiers.Select(t => t.rewardLayout.GetComponentInChildren<IconAndLabelBehaviour>().labelText));   // each tier's Premium
        Engine.Do(() => Current.OnBackButtonClick());
        Await<UserTournamentMenuDialog>();

        // The HUD's attack dialog shows the tournament's button beside the PVP panel; the button opens the menu again.
        Engine.Do(() => Current.OnCloseButtonClick());
        Engine.Do(() => HUDManager.instance.OnAttackButtonClick());
        var attack = Assert.IsType<AttackDialog>(Current);
        for (int i = 0; i < 300 && attack.GetComponentInChildren<PVPPanel>() == null; i++) Engine.Step();
        Assert.NotNull(attack.GetComponentInChildren<PVPPanel>());
        Engine.Do(() => attack.GetComponentInChildren<UserTournamentPanel>().OnClick());
        menu = Await<UserTournamentMenuDialog>();
        for (int i = 0; i < 100 && menu.listLayout.transform.childCount == 0; i++) Engine.Step();

        // The server's clock passes the tournament's end while its leaderboard loads.
        ParseServer.Now = DateTimeOffset.FromUnixTimeSeconds(end + 1).UtcDateTime;
        GameFunctions.StateOf(ParseServer.CurrentUser.ObjectId)["expiredTournament"] =
            new Dictionary<string, object> { ["timestamp"] = start, ["points"] = 40, ["rewards"] = new Dictionary<string, object>
            {
                ["resources"] = new Dictionary<string, object> { ["Premium"] = 50 },
            } };
        Tap(menu, "UserTournamentMenuItemUserLeaderboard");
        var board = Await<UserTournamentLeaderboardDialog>();
        for (int i = 0; i < 100 && board.itemLayout.transform.childCount == 0; i++) Engine.Step();
        Assert.Equal(new[] { ("1", "Rival", "90"), ("2", "Sir Test", "40") }, Rows(board.itemLayout));   // each row once

        // Once the player closes the tournament's dialogs, its end brings the reward dialog; accepting it claims the
        // rewards, which reach the user's resources.
        while (Current != null) Engine.Do(() => Current.OnCloseButtonClick());
        var reward = Await<UserTournamentRewardDialog>();
        Engine.Do(() => reward.OnAcceptButtonClick());
        for (int i = 0; i < 100 && UserTournamentManager.instance.currentTournament != null; i++) Engine.Step();
        Assert.Null(UserTournamentManager.instance.currentTournament);
        Assert.Equal(40, UserTournamentManager.instance.expiredTournament.points);
        Assert.Equal(100, ResourceHelper.instance.GetAmount("Premium"));
        Assert.Equal(100L, Convert.ToInt64(((Dictionary<string, object>)GameFunctions.MetadataOf(ParseServer.CurrentUser.ObjectId)["resources"])["Premium"]));
    }

    [Fact]
    public void TheSocialMenuOpensTheLifetimeLeaderboard()
    {
        BootCity((user, rival) =>
        {
            ((Dictionary<string, object>)user["metadata"])["medals"] = 30;
            ((Dictionary<string, object>)rival["metadata"])["medals"] = 55;
        });
        Engine.Run(100);
        Engine.Do(() => HUDManager.instance.OpenSocialDialog());
        Tap(Await<GenericListDialog>(), "Leaderboards");
        var board = Await<LeaderboardDialog>();
        for (int i = 0; i < 100 && board.itemsLayout.transform.childCount == 0; i++) Engine.Step();
        Assert.Equal(new[] { ("1", "Rival", "55"), ("2", "Sir Test", "30") }, Rows(board.itemsLayout));
    }

    [Fact]
    public void AnEventWhoseScheduleHasEndedShowsNothing()
    {
        BootCity((user, rival) => user["userEvents"] = new List<object> { Row("event_campaign_old", 3) });
        Engine.Do(() => Await<AttackDialog>().OnCloseButtonClick());
        Engine.Run(100);
        Assert.Null(Current);   // no event dialog follows the attack dialog
        Assert.Single(UserEventManager.instance.events);
        Assert.Empty(UserEventHelper.instance.GetActiveScheduleConfigs());
        Assert.Empty(HUDManager.instance.featureButtonsPanel.rightGrid.GetComponentsInChildren<UserEventPanel>(true));
    }
}
