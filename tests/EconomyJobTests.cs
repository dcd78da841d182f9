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

// The economy's jobs (issue 11), each reached in the city of a returning user (tutorial done) through the entry the
// player's tap or the game's host takes.
public class EconomyJobTests : IDisposable
{
    static BaseDialog Current => DialogManager.instance.currentDialog;
    static T Find<T>(string name = null) where T : Component
        => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => name == null || c.name == name);
    static int CallsOf(string function) => ParseServer.Calls.Count(c => c.Name == function);
    static int Amount(string resource) => ResourceHelper.instance.GetAmount(resource);

    static void RunUntil(Func<bool> done, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
        Assert.True(done());
    }

    // The user's city with the attack dialog that greets the player closed; `edit` changes the user's metadata first.
    static void City(Action<Dictionary<string, object>> edit = null)
    {
        ParseServer.Reset();
        GameFunctions.Register();
        var metadata = GameFunctions.MetadataOf(AndroidActivity.DeviceUser().ObjectId);
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        edit?.Invoke(metadata);
        Messenger.Cleanup();
        PlatformBindings.callbacks.Clear();
        Host.Boot();
        Engine.Log = s => System.IO.File.AppendAllText("/tmp/econ.log", s + "\n"); // DEBUG
        ConfigManager.GetInstance().UpdateConfig();
        Assert.True(Host.RunUntilArrived(3000));
        RunUntil(() => Current is AttackDialog);
        Engine.Do(() => Current.OnCloseButtonClick());
    }

    static void Tap(Component c) => Engine.Do(() => c.GetComponent<Button>().onClick.Invoke());

    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void TheShopSellsAHeroPackForPremiumAndRevealsItsHeroes()
    {
        City(m => ((Dictionary<string, object>)m["resources"])["Premium"] = 100L);
        Engine.Do(() => HUDManager.instance.OnShopButtonClick());
        Tap(Find<GenericListItem>("HeroesButton"));
        RunUntil(() => Find<ShopGridItem>("ShopGridItem_pack_heroes") != null);
        Engine.Do(() => Find<ShopGridItem>("ShopGridItem_pack_heroes").OnButtonClick());
        var confirm = Assert.IsType<ShopPurchaseConfirmDialog>(Current);
        Assert.Equal("40", confirm.purchaseCostLabel.text);
        Engine.Do(() => confirm.OnBuyClick());
        Assert.Equal(60, Amount("Premium"));
        var reveal = Assert.IsType<RevealFlowStartDialog>(Current);
        RunUntil(() => reveal.lootRevealGrid.transform.childCount == 2);
        RunUntil(() => reveal.newItemContainer.gameObject.activeSelf);
        Assert.Equal(("Archer", "Rare!"), (reveal.newItemContainer.nameText.text, reveal.newItemContainer.rarityText.text));
        Assert.Equal(1, CallsOf("PurchaseItemPack"));
        Assert.Contains(UserManager.instance.items, i => i.name == "Order_Archer");
        Assert.Equal(2, UserManager.instance.items.Count(i => i.name == "Order_Knight"));
    }
}
