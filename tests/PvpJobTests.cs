using static Frames;
using System;
using System.Collections.Generic;
using System.Linq;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using Parse.StandIn;
using StartGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The PVP jobs: a returning user of PVP level, booted to the city as the start boots, attacks, searches,
// fights the arena, picks an army-versus-army opponent and reads the activity feed; the opponent is another user of the
// server stand-in.
public class PvpJobTests : IDisposable
{
    static int CallsOf(string function) => ParseServer.Calls.Count(c => c.Name == function);
    static IDictionary<string, object> LastCall(string function) => ParseServer.Calls.Last(c => c.Name == function).Parameters;
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    // A user of level 5 (PVP opens at 5) whose tutorial is done, a rival the server holds, and the boot to the city
    // with the attack dialog that greets the user; with `tournament`, a user tournament runs (its welcome closed).
    static ParseServer.User BootToCity(bool keepServer = false, bool tournament = false)
    {
        if (!keepServer) ParseServer.Reset();
        var rival = ParseServer.AddUser("rival", "pw", new Dictionary<string, object> { ["networkUsername"] = "Lord Rival" });
        var rivalMetadata = GameFunctions.MetadataOf(rival.ObjectId);
        (rivalMetadata["level"], rivalMetadata["tier"], rivalMetadata["medals"]) = (7L, 2L, 25L);
        var me = AndroidActivity.DeviceUser();
        me.Fields["networkUsername"] = "Sir Test";
        var metadata = GameFunctions.MetadataOf(me.ObjectId);
        metadata["level"] = 5L;
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        if (tournament) GameFunctions.StateOf(me.ObjectId)["userTournament"] = new Dictionary<string, object> { ["timestamp"] = 1L, ["points"] = 40, ["expires"] = ParseServer.ServerTime + 3600 };
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        if (tournament)
        {
            RunUntil(() => DialogManager.instance.currentDialog is GenericWelcomeDialog);
            Engine.Do(() => DialogManager.instance.currentDialog.OnCloseButtonClick());
            Assert.True(LocalStorage.Get("tourney_1", false));
        }
        // The PVP tiers' welcome, once on this device, comes before the attack dialog.
        RunUntil(() => DialogManager.instance.currentDialog is GenericWelcomeDialog);
        Engine.Do(() => DialogManager.instance.currentDialog.OnAcceptButtonClick());
        Assert.True(LocalStorage.Get("PVPTiersV2", false));
        RunUntil(() => DialogManager.instance.currentDialog is AttackDialog);
        return rival;
    }

    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void AttackingAPlayerTakesTheResourcesCollectedInTheBattle()
    {
        var rival = BootToCity(tournament: true);
        var attack = (AttackDialog)DialogManager.instance.currentDialog;
        RunUntil(() => attack.GetComponentInChildren<PVPPanel>() != null);
        Engine.Do(() => attack.GetComponentInChildren<PVPPanel>().OnClick());
        RunUntil(() => DialogManager.instance.currentDialog is BattleSelectDialog select && select.GetOpponentName() != null);
        var dialog = (BattleSelectDialog)DialogManager.instance.currentDialog;
        Assert.Equal("Lord Rival", dialog.nameText.text);
        // The rival's keep has no defender: the PVP config's default boss stands in.
        RunUntil(() => dialog.defenderGrid.GetComponentInChildren<ExperientialItemGridItem>() != null);
        Assert.Equal("Order_Knight", dialog.defenderGrid.GetComponentInChildren<ExperientialItemGridItem>().model.name);
        // The rival's tier and its rewards from the PVP config (last, the tournament points a win earns); the tiers' rewards dialog.
        Assert.Equal("Tier 2", dialog.tierText.text);
        var rewards = dialog.rewardLayout.GetComponentsInChildren<IconAndLabelBehaviour>().Select(i => i.labelText);
        Assert.Equal(new[] { "200", "150" }, rewards.Take(2));
        Assert.Equal("10", rewards.Last());
        Engine.Do(() => dialog.OnTierRewardsButtonClick());
        RunUntil(() => DialogManager.instance.currentDialog is PVPTierRewardsDialog);
        Engine.Run(2);
        var tiers = ((PVPTierRewardsDialog)DialogManager.instance.currentDialog).gridLayout.GetComponentsInChildren<PVPTierRewardsGridItem>();
        Assert.Equal(new[] { "1", "2", "3" }, tiers.Select(t => t.tierText.text));
        Assert.Equal(new[] { "400 300", "200 150", "100 80" }, tiers.Select(t => string.Join(" ", t.rewardLayout.GetComponentsInChildren<IconAndLabelBehaviour>().Select(i => i.labelText))));
        Engine.Do(() => DialogManager.instance.currentDialog.OnBackButtonClick());
        RunUntil(() => DialogManager.instance.currentDialog == dialog);
        Engine.Do(() => dialog.OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && Find<SwapHero>()?.heroes != null, 2000);
        var manifest = BattleManager.instance.CurrentManifest;
        Assert.True(manifest.isPVPBattle);
        Assert.Equal(rival.ObjectId, LastCall("StartBattle")["defenderId"]);
        manifest.collectedResources["Gold"] = 120;
        RunUntil(() => BattleManager.instance.isBattleReady, 2000);   // the rival's keep falls: the scene's result FSM reports the victory
        var keep = Find<KilledGameObjectWinObjective>().GetComponent<DestroyableObject>();
        Engine.Do(() => keep.Attacked(new DamageInfo(SwapHero.instance.heroes[0], keep.MaxHealth)));
        RunUntil(() => CallsOf("OnBattleComplete") == 1);
        Engine.Run(20);
        Assert.Equal(620, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Equal(620L, GameFunctions.MetadataOf(AndroidActivity.DeviceUser().ObjectId)["resources"] is Dictionary<string, object> r ? r["Gold"] : null);
        // The rival's activity feed holds the raid, lost by the defence.
        var raid = (Dictionary<string, object>)((Dictionary<string, object>)((List<object>)GameFunctions.StateOf(rival.ObjectId)["activityFeedItems"]).Single())["props"];
        Assert.Equal(("Sir Test", false), ((string)raid["attackerName"], (bool)raid["victory"]));
        // The stamp shows the user's PVP bar at its tier; tapping it opens the mission's result, the won tournament points last.
        var stamp = Find<BattleResultsStampWidget>();
        Assert.Equal("3", stamp.pvpBar.tierText.text);
        Engine.Do(() => stamp.OnClick());
        RunUntil(() => DialogManager.instance.currentDialog is MissionCompleteDialog);
        Assert.Equal(10, manifest.userTournamentPointsDelta);
        RunUntil(() => ((MissionCompleteDialog)DialogManager.instance.currentDialog).resourceGrid.GetComponentsInChildren<ResourceSummaryGridItem>().LastOrDefault()?.labelText == "10");
        // The tournament's total moves by the win's 10 points: on the HUD's tournament button and at the server (which its leaderboard reads).
        var tournament = (Dictionary<string, object>)GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId)["userTournament"];
        Engine.Run(5);
        Input.ReleaseMouseButton(0);
        RunUntil(() => Host.ActiveScene == "user_city" && DialogManager.instance.currentDialog is BattleSelectDialog select && select.GetOpponentName() != null, 3000);
        Assert.Equal(("50", 50L), (HUDManager.instance.featureButtonsPanel.userTournamentPanel.userPointsText.text, tournament["points"]));
        // The next raid, lost (surrendered), takes the loss's 10 points off.
        Engine.Do(() => DialogManager.instance.currentDialog.OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance?.isBattleReady == true, 2000);
        Engine.Pause(true);   // sent to the background and back, the battle comes back paused
        Engine.Run(3);
        Engine.Pause(false);
        Engine.Step();
        Engine.Do(() => ((PauseDialog)DialogManager.instance.currentDialog).surrenderButton.onClick.Invoke());
        Engine.Do(() => DialogManager.instance.currentDialog.OnAcceptButtonClick());
        RunUntil(() => CallsOf("OnBattleComplete") == 2);
        Engine.Run(20);
        Assert.Equal((-10, 40, 40L), (BattleManager.instance.CurrentManifest.userTournamentPointsDelta, UserTournamentHelper.instance.GetCurrentUserTournamentPoints(), tournament["points"]));
    }

    [Fact]
    public void SearchingAPlayerByNameOpensTheirProfile()
    {
        BootToCity();
        var search = DialogManager.instance.StackDialog<UserSearchDialog>();
        Engine.Run(2);
        // A name of blanks is no name: the search stays shut.
        search.nameInputField.text = "   ";
        search.OnNameInputFieldValueChange();
        Assert.False(search.acceptButton.interactable);
        search.nameInputField.text = "rival ";
        search.OnNameInputFieldValueChange();
        Assert.True(search.acceptButton.interactable);
        Engine.Do(() => search.OnAcceptButtonClick());
        RunUntil(() => search.gridLayout.GetComponentInChildren<UserInfoGridItem>() != null);
        Assert.Equal("rival", LastCall("SearchByUsername")["username"]);
        var found = search.gridLayout.GetComponentsInChildren<UserInfoGridItem>();
        Assert.Equal(new[] { "Lord Rival" }, found.Select(f => f.nameText.text));
        Engine.Do(() => found[0].OnClick());
        RunUntil(() => DialogManager.instance.currentDialog is UserInfoDialog);
        var profile = (UserInfoDialog)DialogManager.instance.currentDialog;
        Assert.Equal(("Lord Rival", "7"), (profile.nameText.text, profile.levelText.text));
    }

    [Fact]
    public void TheActivityFeedShowsTheDefencesAndCollectsTheirRewardsAndGifts()
    {
        ParseServer.Reset();
        var me = AndroidActivity.DeviceUser();
        var feed = (List<object>)GameFunctions.StateOf(me.ObjectId)["activityFeedItems"];
        Dictionary<string, object> Entry(string id, string type, long age, Dictionary<string, object> props)
            => new Dictionary<string, object> { ["objectId"] = id, ["type"] = type, ["timestamp"] = ParseServer.ServerTime - age, ["props"] = props };
        feed.Add(Entry("won", "Battle", 60, new Dictionary<string, object> { ["attackerName"] = "Lord Rival", ["victory"] = true, ["rewardCollected"] = false }));
        feed.Add(Entry("lost", "Battle", 120, new Dictionary<string, object> { ["attackerName"] = "Lady Doom", ["victory"] = false, ["defenderTier"] = 3 }));
        feed.Add(Entry("gift", "Gift", 30, new Dictionary<string, object>()));
        BootToCity(keepServer: true);
        Engine.Do(() => DialogManager.instance.StackDialog<ActivityFeedDialog>());
        RunUntil(() => DialogManager.instance.currentDialog is ActivityFeedDialog d && d.itemsLayout.GetComponentsInChildren<ActivityFeedGridItem>().Length == 2);
        var dialog = (ActivityFeedDialog)DialogManager.instance.currentDialog;
        var items = dialog.itemsLayout.GetComponentsInChildren<ActivityFeedGridItem>();
        Assert.Equal(new[] { "You defended your city against Lord Rival!", "Lady Doom raided your city." }, items.Select(i => i.descriptionText.text));
        Assert.Equal("+0", items[1].medalChangeTextfield.text);   // tier 3 is above the unprotected tier 2: no medal lost
        Assert.Equal("Collect 1 rewards", dialog.collectRewardsContainer.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Engine.Do(() => dialog.OnCollectRewardsClick());
        RunUntil(() => CallsOf("ClaimActivityFeedRewards") == 1);
        Assert.False(ActivityFeedManager.instance.DesiresRedDot());
        Assert.Equal(true, ((Dictionary<string, object>)((Dictionary<string, object>)feed[0])["props"])["rewardCollected"]);
        var gift = ActivityFeedManager.instance.items.Single(i => i.Type == ActivityFeedItemType.Gift);
        Engine.Do(() => ActivityFeedManager.instance.ClaimActivityFeedGiftItem(gift));
        RunUntil(() => CallsOf("ClaimActivityFeedGift") == 1);
        Assert.Equal("gift", LastCall("ClaimActivityFeedGift")["feedItemId"]);
        Assert.Equal(true, ((Dictionary<string, object>)((Dictionary<string, object>)feed[2])["props"])["claimed"]);
    }

    [Fact]
    public void TheArenaSavesTheWavesAndStartsTheBattleAgainstTheRivalsDefence()
    {
        ParseServer.Reset();
        var me = AndroidActivity.DeviceUser();
        var items = (List<object>)GameFunctions.StateOf(me.ObjectId)["items"];
        foreach (string id in new[] { "unit-2", "unit-3" })
            items.Add(new Dictionary<string, object> { ["objectId"] = id, ["name"] = "Order_Knight", ["level"] = 1L, ["rank"] = 1L });
        // The third attacking wave is empty.
        GameFunctions.MetadataOf(me.ObjectId)["arenaAttackers"] = new List<object> { new List<object> { "unit-knight" }, new List<object> { "unit-2" }, new List<object>() };
        var rival = BootToCity(keepServer: true);
        // The rival defends with its paladin, then an empty wave (the city's guard stands in), then its knight.
        ((List<object>)GameFunctions.StateOf(rival.ObjectId)["items"]).Add(new Dictionary<string, object> { ["objectId"] = "unit-paladin", ["name"] = "Order_Paladin", ["level"] = 1L, ["rank"] = 1L });
        GameFunctions.MetadataOf(rival.ObjectId)["arenaDefenders"] = new List<object> { new List<object> { "unit-paladin" }, new List<object>(), new List<object> { "unit-knight" } };
        ArenaBattleSelectDialog dialog = null;
        Engine.Do(() => (dialog = DialogManager.instance.StackDialog<ArenaBattleSelectDialog>()).PopulatePVP());
        RunUntil(() => dialog.currentOpponent != null);
        Assert.Equal("Lord Rival", dialog.nameText.text);
        Assert.Equal(new[] { "unit-paladin" }, dialog.defenderWaves[0].Select(u => u.objectId));
        Assert.Equal("CityGuard", dialog.defenderWaves[1].Single().name);
        RunUntil(() => dialog.defenderHitPoints.text == "400");   // the paladin's hit points

        // An empty wave: the attack is refused with an alert and nothing reaches the server.
        Engine.Do(() => dialog.OnAttackClick());
        RunUntil(() => DialogManager.instance.currentDialog is AlertDialog);
        Engine.Do(() => DialogManager.instance.currentDialog.OnCloseButtonClick());
        RunUntil(() => DialogManager.instance.currentDialog == dialog);
        Assert.Equal((2, 0), (dialog.currentWaveIndex, CallsOf("StartArenaBattle")));   // closing the alert shows the empty wave

        // The third wave edited: the idle unit joins it and the waves are saved.
        Engine.Do(() => dialog.OnEditWaveClick());
        RunUntil(() => DialogManager.instance.currentDialog is ArenaTeamSelectDialog t && t.itemsLayoutGroup.GetComponentsInChildren<ExperientialItemGridItem>().Length == 4);
        var team = (ArenaTeamSelectDialog)DialogManager.instance.currentDialog;
        Engine.Do(() => team.itemsLayoutGroup.GetComponentsInChildren<ExperientialItemGridItem>().Single(i => i.model.objectId == "unit-3").OnClick());
        Engine.Do(() => team.OnBackButtonClick());
        RunUntil(() => CallsOf("SaveArenaWaves") == 1);
        Assert.Equal("Attacker", LastCall("SaveArenaWaves")["context"]);
        Assert.Equal(new[] { "unit-3" }, ((List<object>)((List<object>)LastCall("SaveArenaWaves")["waves"])[2]).Cast<string>());

        Engine.Do(() => dialog.OnAttackClick());
        RunUntil(() => Host.ActiveScene == "assault" && Find<SwapHero>() != null, 2000);
        Assert.Equal(rival.ObjectId, LastCall("StartArenaBattle")["defenderId"]);
        var manifest = UserManager.instance.battleManifest;
        Assert.True(manifest.isArenaBattle);
        Assert.Equal(new[] { "unit-paladin" }, manifest.defenderWaves[0].Select(u => u.objectId));
        // The arena's first wave: the user's first attacking wave against the rival's first defence.
        RunUntil(() => Find<SwapHero>().heroes != null, 2000);
        Assert.Equal(new[] { "unit-knight" }, Find<SwapHero>().heroes.Select(h => ItemUtil.GetItemModel(h, false).objectId));
        // The rival's paladin, then the city's guard of its empty wave, stand alive in the first two waves.
        foreach (string defender in new[] { "Order_Paladin", "CityGuard" })
            RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnitStats>().Any(u => u.gameObject.layer == Layers.GUARDIANS && u.name == defender && u.HitPoints > 0), 3000);
        // Under the arena's auto pilot the units fight the waves alone until a side has won two: the fight ends the battle.
        RunUntil(() => CallsOf("OnBattleComplete") == 1, 6000);
        Assert.False(manifest.isBattleTimeUp);
        Assert.Equal(Find<Arena>().attackerWins == 2, LastCall("OnBattleComplete")["victory"]);
        // The results show a row for each of the user's waves, its unit in it.
        Engine.Do(() => Find<BattleResultsStampWidget>().OnClick());
        RunUntil(() => DialogManager.instance.currentDialog is MissionCompleteDialog);
        var results = (MissionCompleteDialog)DialogManager.instance.currentDialog;
        Engine.Run(2);
        Assert.Equal(new[] { "Wave 1", "Wave 2", "Wave 3" }, results.teamHeaderTexts.Select(t => t.text));
        Assert.Equal(new[] { 1, 1, 1 }, results.teamGridLayouts.Select(g => g.transform.childCount));
    }

    [Fact]
    public void ArmyVersusArmyOffersTheRivalAndANewOpponentCostsTheTiersGold()
    {
        ParseServer.Reset();
        var other = ParseServer.AddUser("other", "pw", new Dictionary<string, object> { ["networkUsername"] = "Dame Other" });
        GameFunctions.MetadataOf(other.ObjectId)["tier"] = 1L;
        BootToCity(keepServer: true);
        ArmyVersusArmyBattleSelectDialog dialog = null;
        Engine.Do(() => (dialog = DialogManager.instance.StackDialog<ArmyVersusArmyBattleSelectDialog>()).PopulatePVP());
        RunUntil(() => dialog.GetOpponentName() == "Dame Other");
        Assert.Equal("Tier 1", dialog.tierText.text);
        Assert.Equal("10", dialog.nextCostLabel.text);   // the user's tier (3) sets the price of a new opponent
        Engine.Do(() => dialog.OnNewOpponentButtonClick());
        RunUntil(() => dialog.GetOpponentName() == "Lord Rival");
        Assert.Equal(true, LastCall("GetOpponent")["refresh"]);
        Assert.Equal(490, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Equal(new[] { "200", "150" }, dialog.rewardLayout.GetComponentsInChildren<IconAndLabelBehaviour>().Select(i => i.labelText).Take(2));
    }

    [Fact]
    public void ArmyAgainstArmyFightsTheBrawlToItsEndAndSendsTheResult()
    {
        ParseServer.Reset();
        ((List<object>)GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId)["items"]).Add(new Dictionary<string, object> { ["objectId"] = "unit-paladin", ["name"] = "Order_Paladin", ["level"] = 1L, ["rank"] = 1L });
        BootToCity(keepServer: true);
        // The brawl event's first level, from the event's level list, accepted on its select.
        void OpenTheBrawl()
        {
            Engine.Do(() => DialogManager.instance.StackDialog<CampaignUserEventLevelSelectDialog>().Populate(UserEventHelper.instance.GetScheduleConfig("event_brawl_1")));
            Engine.Run(5);
            Engine.Do(() => ((CampaignUserEventLevelSelectDialog)DialogManager.instance.currentDialog).OnCampaignLevelButtonClick(1));
            Engine.Run(5);
            Engine.Do(() => ((ArmyVersusArmyBattleSelectDialog)DialogManager.instance.currentDialog).OnAcceptButtonClick());
        }
        OpenTheBrawl();
        RunUntil(() => DialogManager.instance.currentDialog is ArmyVersusArmyDialog && CallsOf("StartCampaignLevel") == 1);
        var fight = (ArmyVersusArmyDialog)DialogManager.instance.currentDialog;
        // Both armies drawn to their hands, autopilot: the armies deploy and fight on their own.
        RunUntil(() => fight.playerHandLayout.GetComponentInChildren<ArmyHeroItem>() != null && fight.enemyHandLayout.GetComponentInChildren<ArmyHeroItem>() != null);
        Engine.Do(() => fight.OnSpeedUpClick());
        // The user's paladin deploys alive beside its other heroes.
        RunUntil(() => fight.playerDeployedHeroesLayout.GetComponentsInChildren<ArmyHeroItem>().Any(h => h.experientialGridItemInstance.model.name == "Order_Paladin" && h.hitpointsTextfield.text != "0"), 5000);
        // The deploy slots and summon delays are random: either side may win, or all heroes fall (a draw, lost). An attacker
        // bumps toward its foe and back: between its moves no deployed hero rests off its slots' row.
        bool OffTheRow(GameObject layout) => layout.GetComponentsInChildren<ArmyHeroItem>().Any(h => !LeanTween.isTweening(h.gameObject)
            && h.transform.localPosition.y != layout.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y);
        bool strayed = false;
        RunUntil(() => (strayed |= OffTheRow(fight.playerDeployedHeroesLayout) || OffTheRow(fight.enemyDeployedHeroesLayout)) || CallsOf("OnCampaignLevelVictory") + CallsOf("OnCampaignLevelDefeat") == 1, 20000);
        Assert.False(strayed);
        bool won = CallsOf("OnCampaignLevelVictory") == 1;
        Assert.Equal("brawl", LastCall("StartCampaignLevel")["campaign"]);
        Assert.Equal(UserManager.instance.battleManifest.battleId, LastCall(won ? "OnCampaignLevelVictory" : "OnCampaignLevelDefeat")["objectId"]);
        Assert.Equal((won, !won), (fight.victoryContainer.activeSelf, fight.defeatContainer.activeSelf));
        Assert.Equal(won, UserManager.instance.battleManifest.isVictory);
        // The end badge's results show the brawl's army without a throw; the player's tap returns to the brawl's select.
        void ResultsReturnToTheSelect(ArmyVersusArmyDialog end, int heroes)
        {
            var thrown = new List<string>();
            Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception) thrown.Add(m); };
            Engine.Do(() => end.OnVictoryBadgeClick());
            Engine.Run(2);
            Assert.Empty(thrown);
            Assert.Equal(heroes, ((MissionCompleteDialog)DialogManager.instance.currentDialog).brawlTeamGrid.transform.childCount);
            Input.ReleaseMouseButton(0);
            RunUntil(() => DialogManager.instance.currentDialog is ArmyVersusArmyBattleSelectDialog);
        }
        ResultsReturnToTheSelect(fight, 3);
        // The next brawl from the select, the autopilot kept from the last one: it fights to its end on its own.
        Engine.Run(30);
        Engine.Do(() => DialogManager.instance.currentDialog.OnAcceptButtonClick());
        RunUntil(() => CallsOf("OnCampaignLevelVictory") + CallsOf("OnCampaignLevelDefeat") == 2, 20000);
        // A lost brawl: a user with no heroes falls to the level's knight at its first round.
        ParseServer.Reset();
        ((List<object>)GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId)["items"]).RemoveAll(i => ((string)((Dictionary<string, object>)i)["objectId"]).StartsWith("unit-"));
        BootToCity(keepServer: true);
        OpenTheBrawl();
        RunUntil(() => (fight = DialogManager.instance.currentDialog as ArmyVersusArmyDialog)?.enemyHandLayout.GetComponentInChildren<ArmyHeroItem>() != null);
        Engine.Do(() => fight.OnSpeedUpClick());
        RunUntil(() => CallsOf("OnCampaignLevelDefeat") == 1, 20000);
        ResultsReturnToTheSelect(fight, 0);
    }
}
