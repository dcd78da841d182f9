using static Frames;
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

// Progression: quests, achievements, calls to action, the user's metadata, the tutorial's steps in the city
// and the idle-action queue, each reached from the city of a user that the start boots.
public class ProgressionJobTests : IDisposable
{
    /// <summary>
    /// Boot turns each flag into flags[name] = true. One test leaves out FTUECityDone, so the city
    /// tutorial still has to run.
    /// </summary>
    static readonly string[] TutorialDone = { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" };

    // Boots a returning user (the given tutorial flags, today's login bonus had unless `setup` changes it) into the city.
    static void Boot(string[] flags, Action<Dictionary<string, object>> setup = null)
    {
        // The server is reset and its functions registered again, so calls and state from an
        // earlier boot don't show up in Calls or in the seeded user.
        ParseServer.Reset();
        GameFunctions.Register();
        var user = AndroidActivity.DeviceUser();
        var metadata = GameFunctions.MetadataOf(user.ObjectId);
        metadata["flags"] = flags.ToDictionary(f => f, f => (object)true);
        // A login bonus stamped now is not due, so no bonus dialog appears. Tests that want the
        // bonus remove this key in setup.
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        // setup runs after the defaults above and before the boot, so it can override them and the
        // boot still sees its changes.
        setup?.Invoke(GameFunctions.StateOf(user.ObjectId));
        Frames.BootGame();
        // RunUntilArrived reports whether the user reached the city within its limit, and the test
        // fails if not.
        Assert.True(Host.RunUntilArrived(20000));
    }

    // A returning user whose tutorial is done, in the city with the greeting attack dialog closed.
    static void BootCity(Action<Dictionary<string, object>> setup = null)
    {
        Boot(TutorialDone, setup);
        // The greeting attack dialog is closed first. The wait then lasts until both managers have
        // loaded and no dialog is open, so each test starts from an idle city.
        RunUntil(() => Dialog is AttackDialog);
        Engine.Do(() => Dialog.OnCloseButtonClick());
        RunUntil(() => QuestManager.instance.initialized && AchievementManager.instance.initialized && Dialog == null);
    }

    static BaseDialog Dialog => DialogManager.instance.currentDialog;

    /// <summary>
    /// This keeps the calls in the order they were made, so Last() is the most recent call.
    /// </summary>
    static List<ParseServer.Call> Calls(string function) => ParseServer.Calls.Where(c => c.Name == function).ToList();

    /// <summary>
    /// The path walks nested parameter dictionaries. For example, ("ClaimUserQuest",
    /// "questUpdates", "daily_login", "progress") reads
    /// Parameters["questUpdates"]["daily_login"]["progress"]. It throws if there was no such call
    /// or a key is missing.
    /// </summary>
    static object Sent(string function, params string[] path) =>
        path.Aggregate((object)Calls(function).Last().Parameters, (o, key) => ((IDictionary<string, object>)o)[key]);

    static Dictionary<string, object> Metadata(string group) =>
        (Dictionary<string, object>)GameFunctions.MetadataOf(AndroidActivity.DeviceUser().ObjectId)[group];

    /// <summary>
    /// This returns null when the grid has no child for the quest, which is how tests check that a
    /// claimed quest has left the list. The cast requires a QuestDialog to be on top.
    /// </summary>
    static QuestGridItem GridItem(string quest) =>
        ((QuestDialog)Dialog).itemsGrid.transform.Find("QuestGridItem_" + quest)?.GetComponent<QuestGridItem>();

    /// <summary>
    /// Reset and Register run again here, so a failing test can't leave server state for the next
    /// one.
    /// </summary>
    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void AQuestDoneAtLoginIsClaimedFromTheQuestMenu()
    {
        BootCity();
        Engine.Do(() => HUDManager.instance.OnQuestButtonClick());
        var menu = Assert.IsType<GenericListDialog>(Dialog);
        Engine.Do(() => menu.listLayout.transform.Find("QuestsItemDailies").GetComponent<Button>().onClick.Invoke());
        Assert.IsType<QuestDialog>(Dialog);
        var item = GridItem("daily_login");
        Assert.Equal("Log in today", item.title.text);
        Engine.Do(() => item.OnClick());
        var reward = Assert.IsType<QuestRewardDialog>(Dialog);
        Assert.Equal("100", reward.rewardsGrid.GetComponentsInChildren<IconAndLabelBehaviour>()[0].labelText);
        int gold = ResourceHelper.instance.GetAmount("Gold");
        Engine.Do(() => reward.OnAcceptButtonClick());
        // The claim is asynchronous. Run(5) lets its answer apply before the gold and the grid are
        // checked.
        RunUntil(() => Calls("ClaimUserQuest").Count == 1, 50);
        Engine.Run(5);
        // The login objective counted at boot rides along with the claim.
        Assert.Equal("daily_login", Sent("ClaimUserQuest", "questName"));
        Assert.Equal(1L, Sent("ClaimUserQuest", "questUpdates", "daily_login", "progress"));
        Assert.Equal(gold + 100, ResourceHelper.instance.GetAmount("Gold"));
        Assert.True(QuestManager.instance.IsQuestClaimed("daily_login"));
        Assert.IsType<QuestDialog>(Dialog);
        // Only the claimed quest leaves the grid, and daily_harvest stays listed.
        Assert.Null(GridItem("daily_login"));
        Assert.NotNull(GridItem("daily_harvest"));
    }

    [Fact]
    public void ASessionAddsToTheServersAchievementCountAndItsLifetimeQuestIsClaimable()
    {
        // The server holds 2 sessions. After this boot the client counts 3, which is the stored 2
        // plus this session.
        BootCity(s => s["userAchievements"] = new List<object> { new Dictionary<string, object> { ["name"] = "SessionsPlayed", ["count"] = 2L } });
        Assert.Equal(3, AchievementManager.instance.GetAchievementCountByName("SessionsPlayed"));
        RunUntil(() => QuestManager.instance.GetActiveQuestByName("mission_sessions")?.IsClaimable() == true, 50);
        Engine.Do(() => QuestManager.instance.ClaimQuest("mission_sessions"));
        RunUntil(() => Calls("ClaimUserQuest").Count == 1, 50);
        // The claim carries the new count, and the server keeps one entry updated to 3 rather than
        // adding a second one.
        Assert.Equal(3L, Sent("ClaimUserQuest", "achievementUpdates", "SessionsPlayed", "count"));
        var kept = (List<object>)GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId)["userAchievements"];
        Assert.Equal(3L, ((Dictionary<string, object>)kept.Single())["count"]);
    }

    // On Android the first session unlocks the platform's achievement; a quest's progress rides along with the next call
    // and the server keeps it into the next session.
    [Fact]
    public void TheFirstSessionsAchievementIsUnlockedAndQuestProgressIsKept()
    {
        // The device is reset so that this boot is its first session, which unlocks the platform
        // achievement.
        AndroidActivity.ResetDevice();
        BootCity();
        Assert.Contains("ach_first_session", AndroidActivity.Achievements);
        // The harvest progress has no call of its own. Setting the flag makes a call that carries
        // the progress along with it.
        Engine.Do(() => { ObjectiveHelper.instance.IncrementTriggerObjectives("HarvestAll"); UserHelper.instance.SetMetadataFlag("SettingsSeen", true); });
        Engine.Run(5);
        // Host.Boot does not reset the server, so the second session reads back the progress saved
        // by the first.
        Host.Boot();
        Assert.True(Host.RunUntilArrived(20000));
        RunUntil(() => QuestManager.instance.initialized);
        Assert.Equal(1, QuestManager.instance.GetActiveQuestByName("daily_harvest").progress);
    }

    // A keep at level 2 opens building research: its tutorial's idle action reports back, so the queue goes on to the
    // level-up dialog.
    [Fact]
    public void TheLevelUpDialogShowsAfterTheResearchTutorialsIdleAction()
    {
        // The keep_lv1 item is renamed to keep_lv2 in the seeded items. First throws if the user
        // has no keep_lv1.
        Boot(TutorialDone, s => ((List<object>)s["items"]).Cast<Dictionary<string, object>>().First(i => (string)i["name"] == "keep_lv1")["name"] = "keep_lv2");
        // The level-up dialog can only appear once the research tutorial's idle action has left
        // the queue.
        RunUntil(() => !IdleActionManager.instance.HasQueuedActionsByType<Jallatro.Data.Idle.StartContextualFTUEBuildingResearchIdleAction>());
        Engine.Do(() => UserHelper.instance.GrantXP(1000));
        RunUntil(() => Dialog is UserLevelUpDialog);
    }

    [Fact]
    public void AnUnfinishedQuestsCallToActionOpensItsScreen()
    {
        BootCity();
        Engine.Do(() => QuestManager.instance.DisplayQuestDialog("Dailies"));
        // daily_harvest is not done, so the click shows its call to action instead of claiming,
        // and no claim call is made.
        Engine.Do(() => GridItem("daily_harvest").OnClick());
        var alert = Assert.IsType<AlertDialog>(Dialog);
        Assert.Equal("Tap a full mine to harvest it.", alert.uppercaseMessageText.text);
        Assert.Empty(Calls("ClaimUserQuest"));
    }

    // The XP alert of the HUD's name and XP widget reads in English with the player's level and XP filled in.
    [Fact]
    public void TheXPWidgetShowsTheLevelAndTheXPToTheNextLevel()
    {
        BootCity();
        Engine.Do(() => HUDManager.instance.OnUsernameAndXPWidgetClick());
        var alert = Assert.IsType<AlertDialog>(Dialog);
        // A new user is at level 1 with 0 of the 100 XP needed for level 2.
        Assert.Equal("You are level 1.\nXP to next level: 0/100\n\nTip: upgrading buildings earns XP.", alert.uppercaseMessageText.text);
    }

    [Fact]
    public void TheFirstSessionStampsTheInstallTimeOnce()
    {
        BootCity();
        var stamp = Assert.Single(Calls("UpdateMetadataTimer"));
        Assert.Equal("ApplicationInstall", stamp.Parameters["timerName"]);
        // The stamp must be within 5 of the client's server time.
        Assert.Equal((long)TimeHelper.instance.serverTime, (long)stamp.Parameters["timerValue"], 5L);
        Assert.Equal(stamp.Parameters["timerValue"], Metadata("timers")["ApplicationInstall"]);

        // The next session reads the stamp back and sends none.
        long installed = (long)stamp.Parameters["timerValue"];
        // Boot resets the server, so the stamp from the first session is seeded back into the
        // timers by hand. The client must read it and send no new stamp.
        Boot(TutorialDone, s => ((Dictionary<string, object>)s["metadata"])["timers"] = new Dictionary<string, object> { ["ApplicationInstall"] = installed });
        Assert.Equal(installed, UserHelper.instance.GetMetadataTimer("ApplicationInstall"));
        Assert.Empty(Calls("UpdateMetadataTimer"));
    }

    [Fact]
    public void TheCityTutorialRunsFromItsTemplateAndTheNextSessionShowsTheIdlePopups()
    {
        // The raid won: the city starts its last FTUE from the start scene's template; no idle popup while it runs.
        Boot(TutorialDone.Where(f => f != "FTUECityDone").ToArray(), s => ((Dictionary<string, object>)s["metadata"]).Remove("lastLoginBonusAt"));
        RunUntil(() => FTUEManager.instance.IsFTUEDone("FTUECityDone"), 200);
        Engine.Run(20);
        // The FTUECity counter is sent once per step, as 1 and then 2.
        Assert.Equal(new object[] { 1L, 2L }, Calls("UpdateMetadataCounter").Where(c => (string)c.Parameters["counterName"] == "FTUECity").Select(c => c.Parameters["counterValue"]));
        Assert.Equal(true, Metadata("flags")["FTUECityDone"]);
        Assert.False(FTUEManager.instance.IsAnyFTUEActive());
        Assert.Equal(FTUEName.Invalid, FTUEManager.instance.activeFTUE);
        // After the tutorial, no click-focus overlay may be left under the UI root.
        Assert.Null(UIManager.instance.rootTransform.Find("FTUEClickFocus"));
        Assert.Null(Dialog);

        // The next session greets the user as a returning one: the due login bonus, then the attack dialog.
        Host.Boot();
        Assert.True(Host.RunUntilArrived(20000));
        RunUntil(() => Dialog is LoginBonusDialog);
        Engine.Do(() => Dialog.OnAcceptButtonClick());
        RunUntil(() => Dialog is AttackDialog, 100);
    }

    [Fact]
    public void ADueLoginBonusIsShownBeforeTheGreetingAttackDialog()
    {
        Boot(TutorialDone, s => ((Dictionary<string, object>)s["metadata"]).Remove("lastLoginBonusAt"));
        RunUntil(() => Dialog is LoginBonusDialog);
        // Thirty more frames show that the bonus dialog stays open and is not replaced by the
        // attack dialog until it is accepted.
        Engine.Run(30);
        Assert.IsType<LoginBonusDialog>(Dialog);
        Engine.Do(() => Dialog.OnAcceptButtonClick());
        RunUntil(() => Dialog is AttackDialog, 100);
        // Accepting the bonus makes exactly one claim call.
        Assert.Single(Calls("ClaimLoginBonus"));
    }

    [Fact]
    public void AQuestIsClaimedOnlyWhenDoneAndADailyReturnsAfterTheDailyReset()
    {
        BootCity();
        Engine.Do(() => QuestManager.instance.ClaimQuest("daily_harvest"));   // 0 of 3 harvests
        Engine.Run(5);
        Assert.Empty(Calls("ClaimUserQuest"));
        Assert.NotNull(QuestManager.instance.GetActiveQuestByName("daily_harvest"));

        ParseServer.Now = DateTime.UtcNow.AddDays(1);   // the claim's answer brings tomorrow's server time
        Engine.Do(() => QuestManager.instance.ClaimQuest("daily_login"));
        // After the daily reset, daily_login comes back as a fresh quest that is neither claimed
        // nor claimable yet.
        RunUntil(() => QuestManager.instance.GetActiveQuestByName("daily_login") != null, 100);
        Assert.False(QuestManager.instance.IsQuestClaimed("daily_login"));
        Assert.False(QuestManager.instance.GetActiveQuestByName("daily_login").IsClaimable());
        // mission_sessions is not a daily, so it stays active across the reset.
        Assert.NotNull(QuestManager.instance.GetActiveQuestByName("mission_sessions"));
    }

    [Fact]
    public void ADisabledQuestCategoryListsNoQuests()
    {
        // The server lists Dailies as disabled, so that category reports nothing to claim.
        BootCity(s => s["disabledQuestCategories"] = new List<object> { "Dailies" });
        Assert.False(QuestManager.instance.HasClaimableQuestInCategory("Dailies"));
        Engine.Do(() => QuestManager.instance.DisplayQuestDialog("Dailies"));
        var dialog = Assert.IsType<QuestDialog>(Dialog);
        Assert.Equal(0, dialog.itemsGrid.transform.childCount);
        // The empty grid is paired with the status panel, which is shown instead of quest items.
        Assert.True(dialog.statusPanel.activeSelf);
    }
}
