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

// The economy's jobs, each reached in the city of a returning user (tutorial done) through the entry the
// player's tap or the game's host takes.
public class EconomyJobTests : IDisposable
{
    static BaseDialog Current => DialogManager.instance.currentDialog;
    static T Find<T>(string name = null) where T : Component
        => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => name == null || c.name == name);
    static int CallsOf(string function) => ParseServer.Calls.Count(c => c.Name == function);
    static int Amount(string resource) => ResourceHelper.instance.GetAmount(resource);

    static void RunUntil(Func<bool> done, int maxFrames = 600) => Frames.RunUntil(done, maxFrames);

    // The user's city (`edit` changes the user's metadata first), by default with the attack dialog that greets the
    // player closed.
    static void City(Action<Dictionary<string, object>> edit = null, bool closeGreeting = true)
    {
        ParseServer.Reset();
        GameFunctions.Register();
        var metadata = GameFunctions.MetadataOf(AndroidActivity.DeviceUser().ObjectId);
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        metadata["counters"] = new Dictionary<string, object> { ["InventoryLevelUnits"] = 1L };   // room for new heroes
        edit?.Invoke(metadata);
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        if (closeGreeting) Engine.Do(() => Await<AttackDialog>().OnCloseButtonClick());
    }

    // The dialog that the game shows next, the greeting attack dialog closed on the way.
    static T Await<T>() where T : BaseDialog
    {
        RunUntil(() =>
        {
            if (Current is AttackDialog && typeof(T) != typeof(AttackDialog)) Engine.Do(() => Current.OnCloseButtonClick());
            return Current is T;
        });
        return (T)Current;
    }

    static void Tap(Component c) => Engine.Do(() => c.GetComponent<Button>().onClick.Invoke());

    static Dictionary<string, object> Resources(Dictionary<string, object> m) => (Dictionary<string, object>)m["resources"];
    static Dictionary<string, object> ServerMetadata => GameFunctions.MetadataOf(AndroidActivity.DeviceUser().ObjectId);

    static void OpenShop(string tab)
    {
        Engine.Do(() => HUDManager.instance.OnShopButtonClick());
        Tap(Find<GenericListItem>(tab));
    }

    // Nothing is left to other tests: no purchase the store still holds, the server's own answers.
    public void Dispose()
    {
        foreach (var product in GoogleIAB.products) Engine.Do(() => GoogleIAB.consumeProduct(product.productId));
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void TheShopSellsAHeroPackForPremiumAndRevealsItsHeroes()
    {
        City(m => Resources(m)["Premium"] = 100L);
        OpenShop("HeroesButton");
        RunUntil(() => Find<ShopGridItem>("ShopGridItem_pack_heroes") != null);
        Engine.Do(() => Find<ShopGridItem>("ShopGridItem_pack_heroes").OnButtonClick());
        var confirm = Assert.IsType<ShopPurchaseConfirmDialog>(Current);
        Assert.Equal("40", confirm.purchaseCostLabel.text);
        Engine.Do(() => confirm.OnBuyClick());
        Assert.Equal(60, Amount("Premium"));
        var reveal = Assert.IsType<RevealFlowStartDialog>(Current);
        RunUntil(() => reveal.lootRevealGrid.transform.childCount == 2);
        RunUntil(() => reveal.newItemContainer.gameObject.activeSelf && reveal.newItemContainer.nameText.text == "Archer");
        Assert.Equal("Rare!", reveal.newItemContainer.rarityText.text);
        Assert.Equal(1, CallsOf("PurchaseItemPack"));
        Assert.Contains(UserManager.instance.items, i => i.name == "Order_Archer");
        Assert.Equal(2, UserManager.instance.items.Count(i => i.name == "Order_Knight"));
    }

    [Fact]
    public void TheFreePackIsClaimedOnceUntilItsTimerRunsOut()
    {
        City();
        OpenShop("HeroesButton");
        RunUntil(() => Find<ShopGridItem>("ShopGridItem_pack_daily_free") != null);
        Engine.Do(() => Find<ShopGridItem>("ShopGridItem_pack_daily_free").OnButtonClick());
        RunUntil(() => UserManager.instance.items.Any(i => i.name == "Order_Archer"));
        Assert.Equal(1, CallsOf("ClaimItemPack"));
        Assert.True(UserHelper.instance.GetMetadataTimer("DailyFreePack") > 0);
        Assert.True(((Dictionary<string, object>)ServerMetadata["timers"]).ContainsKey("DailyFreePack"));
        Assert.DoesNotContain(ShopHelper.instance.GetShopItemConfigsByCategory("Units"), c => c.name == "pack_daily_free");
    }

    // A purchase the player can't afford in premium sends nothing and offers the premium shop instead.
    [Fact]
    public void ABuyWithoutEnoughPremiumSendsNothingAndOffersRubies()
    {
        City(m => Resources(m)["Premium"] = 10L);
        Engine.Do(() => HUDManager.instance.OnAddPremiumResourceButtonClick());
        RunUntil(() => Find<ShopGridItem>("ShopGridItem_gold_small") != null);
        Engine.Do(() => Find<ShopGridItem>("ShopGridItem_gold_small").OnButtonClick());
        var offer = Assert.IsType<AsyncConfirmDialog>(Current);
        Engine.Run(30);
        Assert.Equal(0, CallsOf("PurchaseResources"));
        Assert.Equal((500, 10), (Amount("Gold"), Amount("Premium")));
        Engine.Do(() => offer.OnAcceptButtonClick());
        Assert.IsType<ShopDialog>(Current);
    }

    [Fact]
    public void AGoldShortfallIsToppedUpWithPremium()
    {
        City();
        OpenShop("HeroesButton");
        RunUntil(() => Find<ShopGridItem>("ShopGridItem_pack_heroes_gold") != null);
        Engine.Do(() => Find<ShopGridItem>("ShopGridItem_pack_heroes_gold").OnButtonClick());
        Engine.Do(() => ((ShopPurchaseConfirmDialog)Current).OnBuyClick());
        var topUp = Assert.IsType<PurchaseConfirmDialog>(Current);
        int premium = topUp.purchaseCost;
        Assert.Equal(7, premium);   // 300 on the Gold curve between 10 (1 gem) and 1000 (20 gems)
        Engine.Do(() => topUp.OnAcceptButtonClick());
        RunUntil(() => CallsOf("PurchaseItemPack") == 1);
        var sent = (Dictionary<string, object>)ParseServer.Calls.Single(c => c.Name == "PurchaseRemaining").Parameters["resources"];
        Assert.Equal((premium, -300L), (Convert.ToInt32(sent["Premium"]), sent["Gold"]));
        Assert.Equal((0, 50 - premium), (Amount("Gold"), Amount("Premium")));
    }

    // VIP is active only until its expiry, and only a paid purchase renews it.
    [Fact]
    public void AnExpiredVIPStaysInactiveWhenItsPurchaseIsNotPaid()
    {
        City(m => { m["vipTimestamp"] = ParseServer.ServerTime - 60; m["vipPoints"] = 150L; });
        RunUntil(() => Find<VIPPanel>() != null && IAPManager.instance.initialized);
        Engine.Do(() => Find<VIPPanel>().OnClick());
        var vip = Assert.IsType<VIPDialog>(Current);
        Assert.Equal("2", vip.currentTierNumberText.text);
        Assert.True(vip.activateButton.gameObject.activeSelf);
        Assert.Null(VIPHelper.instance.GetActiveBonuses());
        Engine.Do(() => vip.OnActivateButtonClick());
        RunUntil(() => !IAPManager.instance.HasPendingPurchase());
        Engine.Run(5);
        Assert.Equal(0, CallsOf("ProvisionRewards"));
        Assert.False(VIPHelper.instance.IsActive());
        Assert.True(vip.activateButton.gameObject.activeSelf);
    }

    // The store's sale, paid (the test pays the store): the server provisions the bundle's rewards, and its XP levels
    // the player up.
    [Fact]
    public void APaidSaleIsProvisionedAndItsXPLevelsThePlayerUp()
    {
        City(m => ((Dictionary<string, object>)m["flags"])["StarterSaleOffered"] = true, false);
        var sale = Await<InterstitialSaleDialog>();
        Assert.Equal("$1.99", sale.itemPrice.text);
        Engine.Do(() =>
        {
            sale.OnPurchaseButtonClick();
            var entry = IAPManager.instance.GetIAPEntryByName("sale_starter");
            GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase { productId = entry.productId, originalJson = "{\"orderId\":\"1\"}", signature = "signed" });
        });
        Assert.Equal("You reached level 2!", Await<UserLevelUpDialog>().messageText.text);
        Assert.Equal(1, CallsOf("ProvisionRewards"));
        Assert.Equal((2500, 350), (Amount("Gold"), Amount("Premium")));
        Assert.Equal(2, UserHelper.instance.GetLevel());
        Assert.True(UserHelper.instance.GetMetadataFlag("isPayer"));
    }

    // The box's pulls, until the last one empties it: its box reward (a rank 2 archer) is revealed and the box is full again.
    [Fact]
    public void AGachaPullAddsTheNextBoxItemAndRevealsIt()
    {
        City(m => { ((Dictionary<string, object>)m["flags"])["GachaHeroesOffered"] = true; Resources(m)["Premium"] = 140L; }, false);
        Engine.Do(() => Await<GachaBoxWelcomeDialog>().OnAcceptButtonClick());
        var box = Assert.IsType<GachaBoxDialog>(Current);
        var entry = GachaBoxManager.instance.GetGachaBoxEntryByName("gacha_heroes");
        Assert.Equal("30", box.singlePurchasePrice.text);
        RevealFlowStartDialog Pull(Action purchase)
        {
            for (int i = 0; i < 100 && !(Current is GachaBoxDialog); i++) { Engine.Run(10); Input.ReleaseMouseButton(0); }   // the last reveal tapped through
            Engine.Do(purchase);
            return Await<RevealFlowStartDialog>();
        }
        var reveal = Pull(box.OnSinglePurchaseButtonClick);
        RunUntil(() => reveal.newItemContainer.gameObject.activeSelf && reveal.newItemContainer.nameText.text == "Archer");
        Assert.Equal(110, Amount("Premium"));
        Assert.Contains(UserManager.instance.items, i => i.name == "Order_Archer");
        Assert.Equal(3, entry.GetPullsLeft());
        reveal = Pull(box.OnMultiPurchaseButtonClick);
        RunUntil(() => reveal.lootRevealGrid.transform.childCount == 4);
        Assert.Contains(UserManager.instance.items, i => i is Jallatro.Data.Models.ExperientialItemModel { name: "Order_Archer", rank: 2 });
        Assert.Equal((1, 4), (entry.completeCount, entry.GetPullsLeft()));
        Pull(box.OnSinglePurchaseButtonClick);
        RunUntil(() => UserManager.instance.items.Count(i => i.name == "Order_Archer") == 3);
        Assert.Equal((0, 3), (Amount("Premium"), entry.GetPullsLeft()));
    }

    // A trial's button shows only while the trial's prerequisites hold.
    [Fact]
    public void OnlyActiveTrialsGetAButton()
    {
        City();
        RunUntil(() => QuestManager.instance.initialized);
        Engine.Run(10);
        Assert.Null(Find<TrialPanel>());
        City(m => m["level"] = 2L);
        RunUntil(() => Find<TrialPanel>() != null);
        Assert.Equal(new[] { "trial_knights" }, TrialHelper.instance.GetActiveTrials().Select(t => t.name));
        Assert.Equal("0/1", Find<TrialPanel>().progressText.text);   // its last quest (for finishing the trial) not counted
        Engine.Do(() => Find<TrialPanel>().OnClick());
        var quests = Assert.IsType<QuestDialog>(Current);
        Assert.Equal(new[] { "QuestGridItem_trial_knights_battles" }, quests.itemsGrid.GetComponentsInChildren<QuestGridItem>().Select(q => q.name));
        // The HUD's quest menu lists the trial by its text.
        Engine.Do(() => HUDManager.instance.OnQuestButtonClick());
        var row = Assert.IsType<GenericListDialog>(Current).listLayout.transform.Find("trial_knights").GetComponent<GenericListItem>();
        Assert.Equal(("Trial of the Knights", "Prove yourself to the knights."), (row.titleText.text, row.descriptionText.text));
    }

    // The ad network has a rewarded video (the host makes one available): campaign level 1's battle dialog's reward-video
    // button plays it, the ad bonus starts (the time it was viewed kept on the server), its text flies up over the battle
    // rewards, whose gold doubles, and the battle offers the doubled gold.
    [Fact]
    public void AWatchedAdsBonusFliesUpOverTheBattleRewards()
    {
        City(closeGreeting: false);
        Supersonic.Agent.MakeRewardedVideoAvailable();
        Await<AttackDialog>();
        var battle = CampaignJobTests.SelectLevel(CampaignJobTests.OpenMap());
        string[] Rewards() => battle.rewardLayout.GetComponentsInChildren<IconAndLabelBehaviour>().Select(i => i.label.text).ToArray();
        Assert.Equal(new[] { "1", "100" }, Rewards());   // its loot and its gold
        Assert.True(battle.rewardVideoButton.gameObject.activeSelf);
        Engine.Do(() => battle.OnRewardVideoButtonClick());
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.text == "+Bonus Activated!"));
        Assert.Equal(UserHelper.instance.GetMetadataTimer("LastViewedRewardAd"), Convert.ToInt32(((Dictionary<string, object>)ServerMetadata["timers"])["LastViewedRewardAd"]));
        Assert.False(battle.rewardVideoButton.gameObject.activeSelf);
        RunUntil(() => Rewards().SequenceEqual(new[] { "2", "200" }));
        Engine.Do(() => battle.OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance.isBattleReady, 3000);
        Assert.Equal(200, BattleManager.instance.CurrentManifest.availableResources["Gold"]);
    }

    [Fact]
    public void TheLoginBonusPaysTheHoursAwayUpToItsCap()
    {
        City(m => m["lastLoginBonusAt"] = ParseServer.ServerTime - 25 * 3600, false);
        Engine.Do(() => Await<LoginBonusDialog>().OnAcceptButtonClick());
        Assert.Equal((700, 500), (Amount("Gold"), Amount("Wood")));
        RunUntil(() => CallsOf("ClaimLoginBonus") == 1);
        Assert.Equal(1500L, ParseServer.Calls.Single(c => c.Name == "ClaimLoginBonus").Parameters["minutes"]);
        Assert.True((long)ServerMetadata["lastLoginBonusAt"] >= ParseServer.ServerTime - 5);
    }

    // A new user's login bonus counts from its creation: none in the tutorial it starts with, and the first one, after
    // the tutorial and a day and an hour away, pays those hours.
    [Fact]
    public void ANewUsersFirstLoginBonusCountsFromItsCreation()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        DateTime created = ParseServer.Now = DateTime.UtcNow.AddHours(-25);
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        Assert.Equal("assault", Host.ActiveScene);
        ParseServer.Now = created.AddHours(25);
        ServerMetadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        Messenger.Cleanup();
        PlatformBindings.callbacks.Clear();
        Host.Boot();
        Assert.True(Host.RunUntilArrived(20000));
        var dialog = Await<LoginBonusDialog>();
        Assert.Equal("Welcome back! You were away for 1d 1h. Here is what your city made:", dialog.subtitleTextfield.text);
        Engine.Do(() => dialog.OnAcceptButtonClick());
        RunUntil(() => CallsOf("ClaimLoginBonus") == 1);
        Assert.Equal(1500L, ParseServer.Calls.Single(c => c.Name == "ClaimLoginBonus").Parameters["minutes"]);
    }

    // The ad network has no video: the reward-video button stays hidden and a tap grants no ad bonus.
    [Fact]
    public void WithNoAdToShowTheRewardVideoGrantsNothing()
    {
        City();
        BattleSelectDialog battle = null;
        Engine.Do(() => battle = DialogManager.instance.StackDialog<BattleSelectDialog>());
        Assert.False(battle.rewardVideoButton.gameObject.activeSelf);
        Engine.Do(() => battle.OnRewardVideoButtonClick());
        Engine.Run(30);
        Assert.Equal(0, UserHelper.instance.GetMetadataTimer("LastViewedRewardAd"));
        Assert.Null(AdHelper.instance.GetActiveBonuses());
    }

    // A purchase the store holds that the server never provisioned (the game stopped before) is provisioned at the
    // next start, once.
    [Fact]
    public void AnUnprovisionedStorePurchaseIsProvisionedAtTheNextStart()
    {
        GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase { productId = "com.jallatro.standin.premium_499", originalJson = "{\"orderId\":\"2\"}", signature = "signed" });
        City(null, false);
        RunUntil(() => Amount("Premium") == 550 && IAPManager.instance.initialized && !IAPManager.instance.HasPendingPurchase());
        Engine.Run(30);
        Assert.Equal(1, CallsOf("ProvisionRewards"));
        City(null, false);
        Engine.Run(60);
        Assert.Equal(0, CallsOf("ProvisionRewards"));
    }

    // Rewards come only from the server, which provisions what the store holds for that product: a receipt for
    // another product credits nothing, stays unconsumed, and the player is asked to restart.
    [Fact]
    public void AReceiptTheServerCannotVerifyCreditsNothing()
    {
        City();
        RunUntil(() => IAPManager.instance.activeBundles.Count > 0);
        Engine.Do(() => HUDManager.instance.OnAddPremiumResourceButtonClick());
        RunUntil(() => Find<ShopGridItem>("ShopGridItem_iap_premium_499") != null);
        var item = Find<ShopGridItem>("ShopGridItem_iap_premium_499");
        Assert.Equal("$4.99", item.timeLeftText.text);
        const string other = "com.jallatro.standin.sale_starter";
        Engine.Do(() =>
        {
            item.OnButtonClick();
            GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase { productId = other, originalJson = "{\"orderId\":\"3\"}", signature = "signed" });
        });
        Await<ConfirmDialog>();
        Assert.Equal(1, CallsOf("ProvisionRewards"));
        Assert.Equal(50, Amount("Premium"));
        Assert.False(IAPManager.instance.HasPendingPurchase());
    }

    // A battle pickup: campaign level 2's barracks spawns its guardian (the unit's config ships the DestroyableObject
    // and LootDropper that a defender carries); the guardian falls to the hero and drops the health potion the level's
    // chance grants, which flies to the hero, who collects it and heals by half its health.
    [Fact]
    public void APotionDroppedByAFallenGuardianHealsTheHeroWhoCollectsIt()
    {
        City(m =>
        {
            Resources(m)["PVEEnergy"] = 10L;
            m["resourceTimers"] = new Dictionary<string, object> { ["PVEEnergy"] = ParseServer.ServerTime };
            GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId)["campaigns"] = new List<object> { new Dictionary<string, object> {
                ["objectId"] = "c1", ["name"] = "campaign_default", ["progress"] = new List<object> { 3L }, ["ascension"] = 0L } };
        }, false);
        Await<AttackDialog>();
        var battle = CampaignJobTests.SelectLevel(CampaignJobTests.OpenMap(), 2);
        Engine.Do(() => battle.OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance.isBattleReady && Find<LootDropper>() != null, 3000);
        var hero = SwapHero.instance.currentHero.GetComponent<DestroyableObject>();
        var guardian = Find<LootDropper>().GetComponent<DestroyableObject>();
        RunUntil(() => !hero.isInvulnerable);   // the battle's starting invulnerability
        Engine.Do(() => hero.Attacked(new DamageInfo(guardian.gameObject, 300)));
        Engine.Do(() => guardian.Attacked(new DamageInfo(hero.gameObject, guardian.MaxHealth)));
        Assert.Equal((100, true), (hero.CurrentHealth, guardian.destroyed));
        RunUntil(() => Find<Doober>() != null, 200);
        Assert.Equal(Doober.DooberType.Health, Find<Doober>().type);
        RunUntil(() => hero.CurrentHealth > 100);
        Assert.Equal(300, hero.CurrentHealth);
    }

    // Kongregate awards a cross-promotion: the game claims its reward from the server and tells the SDK it is done.
    [Fact]
    public void ACrossPromotionsAwardIsClaimed()
    {
        City();
        Engine.Do(() => KongregateAPI.GetAPI().AwardPromo("{\"promoId\": \"promo-7\"}"));
        RunUntil(() => KongregateAPI.FinishedPromos.Contains("promo-7"), 100);
        Assert.Equal(1, CallsOf("ClaimXPromoReward"));
    }
}
