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

// The campaign jobs: each booted as the start boots a returning user into the city, reached through the
// handler its button calls, and checked in the user's model, on the screen and at the server stand-in.
public class CampaignJobTests : IDisposable
{
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static List<Parse.StandIn.ParseServer.Call> Calls(string name) => ParseServer.Calls.Where(c => c.Name == name).ToList();
    static T Dialog<T>() where T : BaseDialog => DialogManager.instance.currentDialog as T;

    // A returning user (tutorial done) whose server state `setUp` adjusts, booted into the city; the attack dialog
    // that greets them is open.
    static void EnterCity(Action<Dictionary<string, object>> setUp = null)
    {
        ParseServer.Reset();
        GameFunctions.Register();
        var state = GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId);
        var metadata = (Dictionary<string, object>)state["metadata"];
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        setUp?.Invoke(state);
        LocalStorage.Set(LocalStorageConstants.AUTO_MODE_PREFERRED_SPEED, -1, true);   // the device's auto mode: never chosen
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        RunUntil(() => Dialog<AttackDialog>() != null);
    }

    static Dictionary<string, object> Wallet(Dictionary<string, object> state)
        => (Dictionary<string, object>)((Dictionary<string, object>)state["metadata"])["resources"];

    // The campaign map from the attack dialog's campaign button.
    internal static CampaignDialog OpenMap()
    {
        RunUntil(() => Find<CampaignProgressPanel>() != null);
        Engine.Do(() => Find<CampaignProgressPanel>().OnClick());
        RunUntil(() => Dialog<CampaignDialog>() != null);
        Engine.Run(5);
        return Dialog<CampaignDialog>();
    }

    // From the open map: a level's node opens the battle select dialog (for its next difficulty).
    internal static BattleSelectDialog SelectLevel(CampaignDialog map, int level = 1)
    {
        var node = map.mapPanel.transform.Find("campaign_default_1(Clone)/CampaignLevel" + level);
        RunUntil(() => node.GetComponentInChildren<Button>() != null);
        Engine.Do(() => node.GetComponentInChildren<Button>().onClick.Invoke());
        RunUntil(() => Dialog<BattleSelectDialog>() != null);
        return Dialog<BattleSelectDialog>();
    }

    // The dialog's accept, and the battle's scene made ready.
    static BattleManifest StartBattle(BattleSelectDialog select)
    {
        Engine.Do(() => select.OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance.isBattleReady, 3000);
        return BattleManager.instance.CurrentManifest;
    }

    // Energy left, at the server's time (none recharged since).
    static Action<Dictionary<string, object>> Energy(long amount, long premium = 50) => s =>
    {
        Wallet(s)["PVEEnergy"] = amount;
        Wallet(s)["Premium"] = premium;
        ((Dictionary<string, object>)s["metadata"])["resourceTimers"] = new Dictionary<string, object> { ["PVEEnergy"] = ParseServer.ServerTime };
    };

    static Action<Dictionary<string, object>> Progress(params long[] stars) => s => s["campaigns"] = new List<object> {
        new Dictionary<string, object> { ["objectId"] = "c1", ["name"] = "campaign_default", ["progress"] = stars.Cast<object>().ToList(), ["ascension"] = 0L } };

    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void TheMapShowsTheUsersCampaignProgress()
    {
        EnterCity(Progress(3, 1));
        var map = OpenMap();
        var nodes = Enumerable.Range(1, 3).Select(i => map.mapPanel.transform.Find("campaign_default_1(Clone)/CampaignLevel" + i)
            .GetComponent<CampaignNodeCreator>()).ToList();
        // Level 3 needs user level 2 (the config's requiredUserLevels); the user is level 1.
        Assert.Equal(new[] { CampaignNodeCreator.CampaignNodeState.Completed, CampaignNodeCreator.CampaignNodeState.Completed,
                             CampaignNodeCreator.CampaignNodeState.Locked }, nodes.Select(n => n.state));
        Assert.Equal(new[] { 3, 1, 0 }, nodes.Select(n => n.starCount));
        Assert.Equal("4 / 6", map.starCountText.text);   // earned of the unlocked levels' stars
        Assert.Single(Calls("GetCampaignData"));
    }

    [Fact]
    public void ALevelChosenOnTheMapCostsEnergyAndWinningItEarnsItsStars()
    {
        EnterCity(Energy(10));
        var select = SelectLevel(OpenMap());
        // The dialog shows the level's boss, its keep's first defender, then its barracks' defender.
        RunUntil(() => select.defenderGrid.GetComponentInChildren<ExperientialItemGridItem>() != null);
        Assert.Equal("Knight", select.bossNameText.text);
        Assert.Equal(new[] { "Order_Knight", "Order_Archer" }, select.defenderGrid.GetComponentsInChildren<ExperientialItemGridItem>().Select(i => i.model.name));
        var manifest = StartBattle(select);
        Assert.Null(Find<GuildBoss>());   // only the guild boss battle's layout holds it (elsewhere its Start logs an error)
        Assert.Equal(9, EnergyHelper.instance.GetAmount("PVEEnergy"));
        var start = Calls("StartCampaignLevel").Single().Parameters;
        Assert.Equal(("campaign_default", 1L, 1L), (start["campaign"], start["level"], start["stars"]));
        Assert.Equal(("campaign_default", 1, 1), (manifest.campaignName, manifest.campaignLevel, manifest.campaignStars));

        // The level's enemy (its barracks' defender) attacks the hero, who fells it: its share of the level's gold is collected.
        var hero = SwapHero.instance.currentHero;
        var enemy = GridSystemManager.instance.items.First(go => go.name == "barracks_lv1").GetComponent<DefenderBuildingBehaviour>().spawnPoints[0].spawnedUnit;
        bool heroHit = false;
        enemy.GetComponentInChildren<Weapon>().HitCallback += (w, r) => heroHit |= r.defender == hero && r.isDamaged;
        FellByTheHero(enemy.GetComponent<DestroyableObject>());
        Assert.True(heroHit);
        FellByTheHero(GameObject.FindWithTag("Boss").GetComponent<DestroyableObject>());   // the boss, before the keep
        WinByTheHero();   // the keep, the level's win objective, falls
        RunUntil(() => Calls("OnCampaignLevelVictory").Any(), 200);
        Assert.Equal(manifest.battleId, Calls("OnCampaignLevelVictory")[0].Parameters["objectId"]);
        // The won level pays the gold collected: the boss's share (50 %) and the defenders' (45 %) of the 100 its manifest
        // offers (the minions' 5 %: the level has none).
        Assert.Equal(100, manifest.availableResources["Gold"]);
        Assert.Equal("{\"Gold\":95}", Calls("OnCampaignLevelVictory")[0].Parameters["collectedResources"]);
        Assert.Equal(500 + 95, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Equal(1, CampaignHelper.instance.GetStarsEarnedOnLevel("campaign_default", 1));
        Engine.Do(() => Find<BattleResultsStampWidget>().OnClick());
        RunUntil(() => Dialog<MissionCompleteDialog>() != null);
        Assert.True(manifest.isVictory);
        Assert.Equal(new List<object> { 1L }, ((Dictionary<string, object>)((List<object>)GameFunctions.StateOf(
            AndroidActivity.DeviceUser().ObjectId)["campaigns"]).Single())["progress"]);
    }

    [Fact]
    public void SurrenderingFromThePauseDialogLosesTheBattle()
    {
        EnterCity(Energy(10));
        var manifest = StartBattle(SelectLevel(OpenMap()));
        Engine.Pause(true);   // the device sends the battle to the background and back: it comes back paused
        Engine.Run(3);
        Engine.Pause(false);
        Engine.Step();
        Engine.Do(() => Dialog<PauseDialog>().surrenderButton.onClick.Invoke());
        Engine.Do(() => Dialog<ConfirmDialog>().OnAcceptButtonClick());
        RunUntil(() => Calls("OnCampaignLevelDefeat").Any(), 300);
        Assert.True(manifest.isSurrender && !manifest.isVictory);
        Assert.Empty(Calls("OnCampaignLevelVictory"));
        Assert.Equal(0, CampaignHelper.instance.GetStarsEarnedOnLevel("campaign_default", 1));
        Engine.Do(() => Find<BattleResultsStampWidget>().OnClick());
        RunUntil(() => Host.ActiveScene == "user_city");
    }

    [Fact]
    public void WithoutEnergyARefillIsBoughtWithPremiumAndTheLevelStarts()
    {
        EnterCity(Energy(0));
        Engine.Do(() => SelectLevel(OpenMap()).OnAcceptButtonClick());
        Engine.Do(() => Dialog<PurchaseEnergyDialog>().OnAcceptButtonClick());
        RunUntil(() => Calls("StartCampaignLevel").Any());
        Assert.Equal("PVEEnergy", Calls("PurchaseEnergyRefill").Single().Parameters["energyType"]);
        Assert.Equal((9, 40), (EnergyHelper.instance.GetAmount("PVEEnergy"), ResourceHelper.instance.GetAmount("Premium")));
    }

    [Fact]
    public void NoLevelStartsWithoutTheEnergyItCostsOrThePremiumToRefillIt()
    {
        EnterCity(Energy(0, premium: 5));
        Engine.Do(() => SelectLevel(OpenMap()).OnAcceptButtonClick());
        Engine.Do(() => Dialog<PurchaseEnergyDialog>().OnAcceptButtonClick());
        Engine.Run(30);
        Assert.NotNull(Dialog<AsyncConfirmDialog>());   // the offer to buy premium
        Assert.Empty(Calls("PurchaseEnergyRefill"));
        Assert.Empty(Calls("StartCampaignLevel"));
        Assert.Equal((0, 5), (EnergyHelper.instance.GetAmount("PVEEnergy"), ResourceHelper.instance.GetAmount("Premium")));
        Assert.NotEqual("assault", Host.ActiveScene);
    }

    [Fact]
    public void RaidingAClearedLevelSpendsTicketsAndEnergyForItsRewards()
    {
        EnterCity(s => { Energy(10)(s); Progress(3)(s); Wallet(s)["RaidTickets"] = 2L; });
        var select = SelectLevel(OpenMap());
        Engine.Do(() => select.OnRaidButtonClick());
        var dialog = Dialog<RaidDialog>();
        string Rows() => string.Join(" ", new[] { dialog.rewardLayout, dialog.costLayout }.Select(l => string.Join(",", l.GetComponentsInChildren<IconAndLabelBehaviour>().Select(i => i.labelText))));
        Assert.Equal("300 2,2", Rows());   // as many raids as the tickets allow: twice the Gold, two tickets, two energy
        Engine.Do(() => dialog.OnSubtractButtonClick());
        Engine.Run(1);   // the rows it replaced go at the frame's end
        Assert.Equal("150 1,1", Rows());
        Engine.Do(() => dialog.OnAddButtonClick());
        Engine.Run(1);
        Assert.Equal("300 2,2", Rows());
        Engine.Do(() => dialog.OnAcceptButtonClick());
        RunUntil(() => Calls("RaidCampaignLevel").Any());
        var raid = Calls("RaidCampaignLevel").Single().Parameters;
        Assert.Equal(("campaign_default", 1L, 3L, 2L), (raid["campaign"], raid["level"], raid["stars"], raid["count"]));
        Assert.Equal((0, 8), (ResourceHelper.instance.GetAmount("RaidTickets"), EnergyHelper.instance.GetAmount("PVEEnergy")));
        Assert.Equal(500 + 2 * 150, ResourceHelper.instance.GetAmount("Gold"));   // twice the 3-star replay reward
        RunUntil(() => Dialog<MissionCompleteDialog>() != null);
    }

    [Fact]
    public void AFinishedCampaignAscends()
    {
        EnterCity(Progress(3, 3, 3));
        var map = OpenMap();
        Assert.True(map.ascensionButton.gameObject.activeSelf);
        Engine.Do(() => map.OnAscensionButtonClick());
        var ascension = Dialog<CampaignAscensionDialog>();
        Assert.Equal("50", Assert.Single(ascension.rewardsGrid.GetComponentsInChildren<IconAndLabelBehaviour>()).labelText);   // the first tier's rewards
        int premium = ResourceHelper.instance.GetAmount("Premium");
        Engine.Do(() => ascension.OnAcceptButtonClick());
        Engine.Do(() => Dialog<ConfirmDialog>().OnAcceptButtonClick());
        RunUntil(() => CampaignHelper.instance.GetAscension("campaign_default") == 1);
        Assert.Equal("campaign_default", Calls("AscendCampaign").Single().Parameters["campaign"]);
        Assert.Equal("1", ascension.currentAscensionText.text);
        Assert.Equal((premium + 50, premium + 50L), (ResourceHelper.instance.GetAmount("Premium"),   // the tier's reward paid
            Wallet(GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId))["Premium"]));
    }

    [Fact]
    public void AnAllyIsHiredFromTheServersMercenaries()
    {
        EnterCity();
        AllyItem[] hired = null;
        Engine.Do(() => DialogManager.instance.StackDialog<AllySelectDialog>().Populate(null, (items, cost) => hired = items));
        RunUntil(() => Find<AllyGridItem>() != null);
        Assert.Single(Calls("GetBattleAllies"));
        var stats = Find<AllyGridItem>().GetComponentsInChildren<ItemStatsPanel>(true).Single();
        RunUntil(() => stats.gameObject.activeSelf);   // the row's stats shown
        Assert.All(new[] { stats.attackDamageText, stats.armorText, stats.hitPointsText }, t => Assert.True(int.TryParse(t.text, out _)));
        Engine.Do(() => Find<AllyGridItem>().GridItemSelected());
        RunUntil(() => hired != null);
        Assert.Equal(("Order_Knight", 5), (hired[0].resource, hired[0].level));
        Assert.Equal(400, ResourceHelper.instance.GetAmount("Gold"));
    }

    // The player's joystick (a finger held and dragged toward the target on screen) walks the hero there, and its taps swing the
    // hero's attack until the target falls to the weapon's hits (or the taps run out).
    internal static void FellByTheHero(DestroyableObject target, float reach = 2.5f, int taps = 60)
    {
        RunUntil(() => BattleManager.instance.isBattleReady && !SwapHero.instance.currentHero.GetComponent<DestroyableObject>().isInvulnerable, 3000);
        var hero = SwapHero.instance.currentHero;
        Engine.Do(() => EasyTouch.Press(new Vector2(100, 100)));
        for (int i = 0; i < 1000 && Vector3.Distance(hero.transform.position, target.transform.position) > reach; i++)
        {
            Vector3 to = Camera.main.WorldToScreenPoint(target.transform.position) - Camera.main.WorldToScreenPoint(hero.transform.position);
            Engine.Do(() => EasyTouch.Drag(new Vector2(100 + to.normalized.x * 100, 100 + to.normalized.y * 100)));
            Engine.Run(5);
        }
        Engine.Do(() => EasyTouch.Release());
        Engine.Run(2);
        for (int i = 0; i < taps && !target.destroyed; i++)
        {
            Engine.Do(() => EasyTouch.Tap(new Vector2(300, 300)));
            Assert.True(hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Attack"));   // its swing
            Engine.Run(20);
        }
    }

    // The keep, the level's win objective, felled by the hero: the scene's result FSM reports the victory.
    static void WinByTheHero(float reach = 2.5f)
    {
        var keep = Find<KilledGameObjectWinObjective>().GetComponent<DestroyableObject>();
        FellByTheHero(keep, reach);
        Assert.True(keep.destroyed);
    }

    // The results' stamp, then the player's tap (a mouse release) on the mission's summary.
    static void TapPastTheResults()
    {
        Engine.Do(() => Find<BattleResultsStampWidget>().OnClick());
        RunUntil(() => Dialog<MissionCompleteDialog>() != null);
        Engine.Run(5);
        Input.ReleaseMouseButton(0);
    }

    [Fact]
    public void TheTutorialsTwoBattlesLeadToTheCity()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        Engine.Do(() => Find<SceneLoaderWidget>().OnTapToExit());   // past the tutorial's cutscene
        var guardian = Find<LootDropper>().GetComponent<UnitStats>();   // the barracks' guardian, holding the battle's prize
        FellByTheHero(guardian.GetComponent<DestroyableObject>());
        var knight = SwapHero.instance.currentHero.GetComponent<UnitStats>();
        Assert.True(knight.HitPoints < knight.MaxHitPoints && guardian.HitPoints <= 0);   // the guardian shot at the hero before it fell
        RunUntil(() => Find<Doober>() != null, 200);
        Assert.Equal(Doober.DooberType.Chest, Find<Doober>().type);   // its prize drops as a chest
        WinByTheHero();
        RunUntil(() => Calls("UpdateMetadataFlag").Any(c => (string)c.Parameters["flagName"] == "FTUELevel1Done"), 200);
        Assert.True(FTUEManager.instance.IsFTUEDone("FTUELevel1Done") && !FTUEManager.instance.IsFTUECampaignDone());
        Assert.Empty(Calls("OnCampaignLevelVictory"));   // the tutorial's battles are the client's own
        var first = BattleManager.instance;
        Assert.Equal("Order_ArcaneArcher", ((Jallatro.Data.Models.ItemLootModel)UserManager.instance.battleManifest.collectedLoots.Single()).item.name);
        TapPastTheResults();
        RunUntil(() => Find<LootRevealGridItem>() != null, 300);   // the guardian's prize revealed, then the player's taps
        for (int i = 0; i < 100 && Dialog<RevealFlowStartDialog>() != null; i++) { Engine.Run(10); Input.ReleaseMouseButton(0); }

        // The second battle, level 2: the knight and the archer (the first one's prize).
        RunUntil(() => BattleManager.instance != first && BattleManager.instance != null, 3000);
        Assert.Equal(("ftue", 2), (UserManager.instance.battleManifest.campaignName, UserManager.instance.battleManifest.campaignLevel));
        Assert.Equal(new[] { "Order_Knight", "Order_ArcaneArcher", null, null }, SquadManager.instance.GetSquadUnitModels().Select(u => u?.name));
        RunUntil(() => BattleManager.instance.isBattleReady && SwapHero.instance.heroes.Count == 2, 3000);
        var archerButton = UnityEngine.Object.FindObjectsOfType<HeroSwapButtonBehaviour>().Single(b => b.hero != null && b.hero.name.StartsWith("Order_ArcaneArcher"));
        Engine.Do(() => archerButton.ClickHeroButton());   // the player swaps to the archer by its HUD button
        bool felledByArrow = false;
        archerButton.hero.GetComponentInChildren<Weapon>().HitCallback += (w, r) => felledByArrow |= r.isKilled;
        WinByTheHero(5f);   // shooting from afar
        Assert.True(felledByArrow && SwapHero.instance.currentHero == archerButton.hero);   // the archer's arrows felled the keep
        RunUntil(() => FTUEManager.instance.IsFTUECampaignDone(), 200);
        TapPastTheResults();
        RunUntil(() => Host.ActiveScene == "user_city", 3000);
        Assert.All(new[] { "Order_ArcaneArcher", "NobleIronBroadsword" }, n => Assert.Single(Jallatro.Utils.ItemUtil.FilterItemsByName(UserManager.instance.items, n)));

        // The city's first FTUE runs from its template (the battles' own ended): its steps and done flag reach the server.
        RunUntil(() => Calls("UpdateMetadataFlag").Any(c => (string)c.Parameters["flagName"] == "FTUERubiesDone"), 500);
        Assert.Equal(new object[] { 1L, 2L, 3L }, Calls("UpdateMetadataCounter").Select(c => c.Parameters["counterValue"]));
        Assert.False(FTUEManager.instance.IsAnyFTUEActive());
    }

    [Fact]
    public void AttackingTheOwnCityFromTheKeepStartsAPracticeBattle()
    {
        EnterCity();
        Engine.Do(() => DialogManager.instance.currentDialog.OnCloseButtonClick());
        RunUntil(() => Find<UserCitySceneController>().cityLoaded);
        var keep = GridSystemManager.instance.items.First(go => go.name == "keep_lv1");
        Engine.Do(() => keep.GetComponent<SelectableObjectBehaviour>().OnSimpleTap());
        Engine.Step();
        Engine.Do(() => HUDManager.instance.contextMenu.buttonGrid.GetComponentsInChildren<HUDContextMenuButton>().First(b => b.name == "InspectButton").OnClick());
        Engine.Do(() => Dialog<ConfirmDialog>().OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance.isBattleReady, 3000);
        var manifest = BattleManager.instance.CurrentManifest;
        Assert.False(manifest.isCampaignBattle || manifest.isPVPBattle);
        Assert.Contains(manifest.defenderItems.ToList(), i => i.name == "gold_mine_lv1");   // the user's own city
        Assert.Empty(Calls("StartCampaignLevel"));
    }

    [Fact]
    public void InBattleTheHeroIsSwappedAndAutoModeAloneWinsTheLevelAtItsSpeed()
    {
        EnterCity(s => { Energy(10)(s); ((List<object>)s["items"]).Add(new Dictionary<string, object> { ["objectId"] = "unit-knight-2",
            ["name"] = "Order_Knight", ["level"] = 2L, ["rank"] = 1L, ["isInSquad"] = true, ["squadPosition"] = 1L }); });
        StartBattle(SelectLevel(OpenMap()));
        Assert.Equal(2, SwapHero.instance.heroes.Count);
        var other = UnityEngine.Object.FindObjectsOfType<HeroSwapButtonBehaviour>().Single(b => b.hero != SwapHero.instance.currentHero);
        Engine.Do(() => other.ClickHeroButton());
        Assert.Same(other.hero, SwapHero.instance.currentHero);

        var bar = HUDManager.instance.topBattleBar;
        Engine.Do(() => bar.OnAutoPilotButtonClick());   // auto mode on, at the first speed
        Engine.Do(() => bar.OnAutoPilotButtonClick());   // the next speed
        Assert.True(SwapHero.instance.isAutoPilotEnabled);
        Assert.Equal(2, SwapHero.instance.autoPilotSpeed);
        Assert.True(TimeScaleManager.instance.HasGameTimeScale(Jallatro.Constants.TimeScaleID.AUTO_PILOT));

        var follower = SwapHero.instance.heroes.Single(h => h != SwapHero.instance.currentHero);
        var from = follower.transform.position;
        RunUntil(() => Calls("OnCampaignLevelVictory").Any(), 5000);   // no input: the hero seeks the keep and fells it
        Assert.True(Vector3.Distance(follower.transform.position, from) > 10);   // its follower kept up with it
    }

    // The player's finger in battle: a slow joystick walk walks the hero without rolling it, a quick swipe rolls it, and two
    // fingers pinching in zoom the battle camera out.
    [Fact]
    public void AQuickSwipeRollsTheHeroAndAPinchZoomsTheCamera()
    {
        EnterCity(Energy(10));
        StartBattle(SelectLevel(OpenMap()));
        RunUntil(() => !SwapHero.instance.currentHero.GetComponent<DestroyableObject>().isInvulnerable, 3000);
        var hero = SwapHero.instance.currentHero;
        var from = hero.transform.position;
        Engine.Do(() => EasyTouch.Press(new Vector2(100, 100)));
        Engine.Run(5);
        Engine.Do(() => EasyTouch.Drag(new Vector2(200, 100)));
        Engine.Run(20);
        Engine.Do(() => EasyTouch.Release());
        Engine.Run(2);
        Assert.True(Vector3.Distance(hero.transform.position, from) > 1);
        Assert.False(hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Rolling"));

        Engine.Do(() => EasyTouch.Press(new Vector2(100, 100)));
        Engine.Step();
        Engine.Do(() => EasyTouch.Drag(new Vector2(250, 100)));
        Engine.Do(() => EasyTouch.Release());
        Assert.True(hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Rolling"));
        RunUntil(() => hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Locomotion"), 200);   // the roll ends

        var camera = Camera.main.transform;
        float distance = Vector3.Distance(camera.position, hero.transform.position);
        Engine.Do(() => EasyTouch.Press(new Vector2(400, 300), new Vector2(800, 300)));
        for (int i = 1; i <= 5; i++) { Engine.Do(() => EasyTouch.Drag(new Vector2(400 + 20 * i, 300), new Vector2(800 - 20 * i, 300))); Engine.Step(); }
        Engine.Do(() => EasyTouch.Release());
        Engine.Run(30);
        Assert.True(Vector3.Distance(camera.position, hero.transform.position) > distance + 1);
    }

    [Fact]
    public void TheBattleClockRunningOutLosesTheBattle()
    {
        EnterCity(Energy(10));
        var manifest = StartBattle(SelectLevel(OpenMap()));
        RunUntil(() => Calls("OnCampaignLevelDefeat").Any(), 20000);   // the config's 180 s of battle
        Assert.True(manifest.isBattleTimeUp && !manifest.isVictory && !manifest.isSurrender);
        Assert.Equal(manifest.battleId, Calls("OnCampaignLevelDefeat")[0].Parameters["objectId"]);
    }

    [Fact]
    public void NoRaidWithoutRaidTickets()
    {
        EnterCity(s => { Energy(10)(s); Progress(3)(s); });
        Engine.Do(() => SelectLevel(OpenMap()).OnRaidButtonClick());
        Assert.IsType<AlertDialog>(DialogManager.instance.currentDialog);   // how raids work
        Engine.Run(10);
        Assert.Empty(Calls("RaidCampaignLevel"));
        Assert.Equal(10, EnergyHelper.instance.GetAmount("PVEEnergy"));
    }

    [Fact]
    public void TheHerosAbilityButtonStartsItsAbilityUntilItsTrackerTimesOut()
    {
        EnterCity(Energy(10));
        StartBattle(SelectLevel(OpenMap()));
        var hero = SwapHero.instance.currentHero;
        var button = UnityEngine.Object.FindObjectsOfType<HeroSwapButtonBehaviour>().Single(b => b.hero == hero);
        Engine.Run(2);
        Assert.True(button.heroButton.interactable && button.abilityButtonContainer.activeSelf);   // alive, the ability affordable
        Engine.Do(() => button.ClickAbilityButton());
        var stats = hero.GetComponent<UnitStats>();
        Assert.True(hero.GetComponent<ActiveAbilityTracker>().isTracking && stats.isExecutingActiveAbility);
        Assert.NotNull(hero.GetComponent<Invulnerable>());
        Assert.False(button.abilityButtonContainer.activeSelf);
        RunUntil(() => !stats.isExecutingActiveAbility, 200);   // no ability FSM stops it: the tracker's 2 s run out
        Assert.Null(hero.GetComponent<Invulnerable>());
    }

}
