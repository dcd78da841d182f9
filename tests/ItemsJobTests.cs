/*
 * Boots the game against an in-process Parse server and drives the unit and equipment screens
 * through the same handlers their buttons call. BootToCity resets the server, seeds one user's
 * state, lets an optional edit change it, then boots and clears the opening dialogs, so it must
 * run before any other helper. Helpers then advance frames, read whatever dialog is current, and
 * check three places: the client's item models and resources, the calls the server recorded, and
 * the state the server stored. Dispose resets the server again after each test.
 */
using static Frames;
using System;
using System.Collections.Generic;
using System.Linq;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Parse.StandIn;
using StartGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Units and items: each job reached from the city that the game boots into (as the start boots it), through
// the handler its button calls, with the result in the user's items, on the dialog and in what reached the server.
public class ItemsJobTests : IDisposable
{
    // A returning user of level 12 (tutorial done, today's login bonus had): the start's knight in the squad, two
    // paladins of level 10, a legendary sword and a rare ring, 5000 Gold and 40 rare ice dust; `edit` changes that state.
    static void BootToCity(Action edit = null, long gold = 5000)
    {
        // Clearing the server and registering its functions again gives each boot a fresh user, so
        // State below reads only this test's seeded data.
        ParseServer.Reset();
        GameFunctions.Register();
        // The metadata is edited in place on the server's state before the game boots, so the
        // client loads these values as if they came from a real login.
        var metadata = (Dictionary<string, object>)State["metadata"];
        metadata["level"] = 12L;
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }
            .ToDictionary(f => f, f => (object)true);
        // Using the server's clock marks today's login bonus as already taken.
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        metadata["resources"] = new Dictionary<string, object> { ["Gold"] = gold, ["Premium"] = 50L, ["DustRareIce"] = 40L };
        var items = (List<object>)State["items"];
        // These ids are the handles that Model, Stored and Pick look items up by. The starting
        // knight is not added here and is known by the id unit-knight.
        items.Add(Item("paladin-1", "Order_Paladin", 10));
        items.Add(Item("paladin-2", "Order_Paladin", 10));
        items.Add(Item("sword", "LegendarySword", 1, 2));
        items.Add(Item("ring", "SilverRing"));
        // The edit runs after the default items are added, so it can change them through Stored.
        // It runs before BootGame, so the client loads the edited state.
        edit?.Invoke();
        Frames.BootGame();
        // The boot must arrive within the bound of 20000, or the test fails here instead of on a
        // later, less clear assert.
        Assert.True(Host.RunUntilArrived(20000));
        RunUntil(() => Dialog is GenericWelcomeDialog);   // the PVP tiers' welcome, then the attack dialog
        // Both startup dialogs are dismissed so every test begins on the bare city with no dialog
        // on top.
        Engine.Do(() => Dialog.OnAcceptButtonClick());
        RunUntil(() => Dialog is AttackDialog);
        Engine.Do(() => Dialog.OnCloseButtonClick());
    }

    /// <summary>
    /// Level and rank default to 1. The record carries no squad or equipment keys until a test or a
    /// server call adds them.
    /// </summary>
    static Dictionary<string, object> Item(string id, string name, long level = 1, long rank = 1)
        => new Dictionary<string, object> { ["objectId"] = id, ["name"] = name, ["level"] = level, ["rank"] = rank };

    /// <summary>
    /// This is read fresh on every use, so it always gives the dialog on top at that moment.
    /// </summary>
    static BaseDialog Dialog => DialogManager.instance.currentDialog;
    static T Model<T>(string objectId) where T : ItemModel => UserManager.instance.items.FindItemByObjectId<T>(objectId);
    /// <summary>
    /// Recorded calls are filtered in the order they arrived. Single() on the result also checks
    /// that a job reached the server exactly once.
    /// </summary>
    static ParseServer.Call[] CallsOf(string function) => ParseServer.Calls.Where(c => c.Name == function).ToArray();
    // The device user's state on the server, and one of the items kept there.
    static Dictionary<string, object> State => GameFunctions.StateOf(AndroidActivity.DeviceUser().ObjectId);
    /// <summary>
    /// Returns null when no stored item has the id, which is how the fusion tests check that the
    /// consumed unit was deleted on the server.
    /// </summary>
    static Dictionary<string, object> Stored(string objectId) =>
        ((List<object>)State["items"]).Cast<Dictionary<string, object>>().FirstOrDefault(i => (string)i["objectId"] == objectId);

    // A button's handler, then frames for what it starts (coroutines, the server's answer).
    static void Click(Action handler, int frames = 30)
    {
        Engine.Do(handler);
        // Thirty frames is the default time allowed for the handler's coroutines and the server's
        // answer. A longer job needs the count raised, or the asserts will see stale state.
        Engine.Run(frames);
    }

    static T Open<T>(Action handler) where T : BaseDialog
    {
        Click(handler);
        // Assert.IsType needs the exact type, so a dialog of a derived type fails here.
        return Assert.IsType<T>(Dialog);
    }

    /// <summary>
    /// Inactive children are included. The parent itself is excluded, which matters when the parent
    /// carries the same component type.
    /// </summary>
    static List<T> Items<T>(Component parent) where T : Component =>
        parent.GetComponentsInChildren<T>(true).Where(c => c.gameObject != parent.gameObject).ToList();

    // The paladin's info dialog, opened as the HUD's units list opens it (browse units, then the unit's grid item).
    static UnitItemInfoDialog OpenPaladin()
    {
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var select = Open<ExperientialItemSelectDialog>(() => ListItem("UnitItemView"));
        // The unit list has to be open before the select dialog can show its grid items.
        var info = Open<UnitItemInfoDialog>(() => Pick(select, "paladin-1").OnClick());
        // The info dialog loads its 3D preview over later frames, so the test waits for it before
        // any check that reads previewObject.
        RunUntil(() => info.previewPanel.previewObject != null);
        return info;
    }

    /// <summary>
    /// This reads the client's copy of the resource, not the server's stored amount.
    /// </summary>
    static int Gold => ResourceHelper.instance.GetAmount("Gold");

    [Fact]
    public void AUnitsAbilityLevelsUpFromItsInfoDialog()
    {
        BootToCity();
        var info = OpenPaladin();
        Assert.Equal("Order_Paladin", info.previewPanel.previewObject.name);
        var abilities = Items<UnitInfoAbilityGridItem>(info);
        // The first ability is open and the second is locked, as expected for a unit of rank 1.
        Assert.Equal((false, true), (abilities[0].lockedIcon.activeSelf, abilities[1].lockedIcon.activeSelf));   // rank 1
        var dialog = Open<UnitAbilityInfoDialog>(() => abilities[0].OnClick());
        Click(() => dialog.OnAcceptButtonClick());
        // Clicking the first grid item raises abilityLevels[1] and sends abilityNumber 1, so
        // ability numbers start at 1. The cost traced here is 5000 − 4900 = 100 Gold.
        Assert.Equal(2, Model<UnitItemModel>("paladin-1").abilityLevels[1]);
        Assert.Equal(4900, Gold);
        var call = CallsOf("LevelUpAbility").Single();
        Assert.Equal(("paladin-1", 1L), (call.Parameters["objectId"], call.Parameters["abilityNumber"]));
    }

    [Fact]
    public void AUnitEquipsAndUnequipsAWeapon()
    {
        BootToCity();
        var info = OpenPaladin();
        var change = Open<EquipmentChangeDialog>(() => info.OnWeaponButtonClick(null));
        var available = Items<ExperientialItemGridItem>(change.availableItemsGrid);
        // The unit's default weapon is listed first, and picking it unequips the current weapon,
        // as the second half of this test shows.
        Assert.Equal(new[] { "DefaultMeleeWeapon", "LegendarySword", "NobleIronBroadsword" }, available.Select(g => g.model.name));
        Click(() => available[1].OnClick());
        Click(() => change.OnAcceptButtonClick());
        var paladin = Model<UnitItemModel>("paladin-1");
        Assert.Equal("sword", paladin.equipmentObjectIds[EquipmentSlot.Weapon]);
        Assert.Equal("paladin-1", Model<EquipmentItemModel>("sword").unitObjectId);
        var equip = CallsOf("EquipItem").Single().Parameters;
        Assert.Equal(("paladin-1", "sword", "Weapon"), (equip["unitObjectId"], equip["equipmentObjectId"], equip["equipmentSlot"]));
        // The same link is written on the server's stored record, not only on the client model.
        Assert.Equal("paladin-1", Stored("sword")["unitObjectId"]);

        Click(() => available[0].OnClick());
        Click(() => change.OnAcceptButtonClick());
        Assert.Null(Model<EquipmentItemModel>("sword").unitObjectId);
        Assert.Equal("sword", CallsOf("UnequipItem").Single().Parameters["equipmentObjectId"]);
        // Unequipping removes the key from the stored record instead of setting it to null.
        Assert.False(Stored("sword").ContainsKey("unitObjectId"));
    }

    [Fact]
    public void LevelFusionFusesAUnitIntoAnotherForGold()
    {
        BootToCity();
        var fusion = Open<ItemFusionLevelDialog>(() => OpenPaladin().OnLevelUpButtonClick());
        var fodder = Items<ExperientialItemGridItem>(fusion.availableItemsGrid).Single(g => g.model.name == "Order_Paladin");   // the knight is in the squad
        Click(() => fodder.OnClick());
        Click(() => fusion.OnAcceptButtonClick());
        // Half the 4500 XP of a level 10 unit and the rare base 200: 2450 XP, a Gold each.
        var paladin = Model<UnitItemModel>("paladin-1");
        // 2450 XP takes a level 10 unit up to level 12 with 350 XP left over.
        Assert.Equal((12, 350), (paladin.level, paladin.xp));
        // 5000 − 2450 = 2550, one Gold for each XP gained.
        Assert.Equal(2550, Gold);
        Assert.Null(Model<UnitItemModel>("paladin-2"));
        Assert.Equal(new object[] { "paladin-2" }, (List<object>)CallsOf("LevelUpItem").Single().Parameters["objectIds"]);
        Assert.Null(Stored("paladin-2"));
    }

    [Fact]
    public void LevelFusionWithoutTheGoldItNeedsFusesNothing()
    {
        // 1000 Gold is below the 2450 the fusion costs, so accepting must do nothing, either on
        // the client or on the server.
        BootToCity(gold: 1000);
        var fusion = Open<ItemFusionLevelDialog>(() => OpenPaladin().OnLevelUpButtonClick());
        Click(() => Items<ExperientialItemGridItem>(fusion.availableItemsGrid).Single(g => g.model.name == "Order_Paladin").OnClick());
        Click(() => fusion.OnAcceptButtonClick());
        Assert.Empty(CallsOf("LevelUpItem"));
        // Level and Gold are both unchanged.
        Assert.Equal((10, 1000), (Model<UnitItemModel>("paladin-1").level, Gold));
        Assert.NotNull(Model<UnitItemModel>("paladin-2"));
    }

    [Fact]
    public void RankFusionFusesTheSameUnitIntoTheNextRank()
    {
        BootToCity();
        var fusion = Open<ItemFusionRankDialog>(() => OpenPaladin().OnRankUpButtonClick());
        var twin = Items<ExperientialItemGridItem>(fusion.availableItemsGrid).Single(g => g.model.objectId == "paladin-2");
        // A twin of the same unit at the same rank can be picked.
        Assert.True(twin.interactable);
        Click(() => twin.OnClick());
        Click(() => fusion.OnAcceptButtonClick());
        var paladin = Model<UnitItemModel>("paladin-1");
        Assert.Equal((2, 12), (paladin.rank, paladin.level));   // both units' XP, capped at the user's level
        // 5000 − 4000 means a rank fusion costs 1000 Gold here.
        Assert.Equal(4000, Gold);
        Assert.Null(Model<UnitItemModel>("paladin-2"));
        Assert.Equal("paladin-2", CallsOf("RankUpItem").Single().Parameters["objectId2"]);
        Assert.Null(Stored("paladin-2"));
        Assert.False(fusion.acceptButton.interactable);   // nothing selected: no second charge
    }

    [Fact]
    public void AnItemIsPromotedWithDustOfItsSchool()
    {
        BootToCity();
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var materials = Open<MaterialsDialog>(() => ListItem("Materials"));
        var dust = Items<MaterialGridItem>(materials).Single();
        // The label shows the 40 dust seeded at boot, and the icon is chosen by the dust's name.
        Assert.Equal(("LargeDustRareIceIcon", "40"), (dust.iconSprite.name, dust.labelText));
        var select = Open<ExperientialItemSelectDialog>(() => HUDManager.instance.OpenEquipmentInfoDialog());
        var info = Open<EquipmentItemInfoDialog>(() => Pick(select, "ring").OnClick());
        var promotion = Open<ItemPromotionDialog>(() => info.OnItemPromotionButtonClick());
        Assert.True(promotion.promoteButton.interactable);
        Click(() => promotion.OnPromoteItemClick());
        Assert.Equal(1, Model<EquipmentItemModel>("ring").promotion);
        // Promotion takes 10 dust (40 → 30) and 200 Gold (5000 → 4800).
        Assert.Equal((30, 4800), (ResourceHelper.instance.GetAmount("DustRareIce"), Gold));
        Assert.Equal("ring", CallsOf("PromoteItem").Single().Parameters["objectId"]);
    }

    [Fact]
    public void AnItemIsNotPromotedWithoutTheGoldItCosts()
    {
        BootToCity(gold: 100);
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var select = Open<ExperientialItemSelectDialog>(() => HUDManager.instance.OpenEquipmentInfoDialog());
        var info = Open<EquipmentItemInfoDialog>(() => Pick(select, "ring").OnClick());
        var promotion = Open<ItemPromotionDialog>(() => info.OnItemPromotionButtonClick());
        Assert.False(promotion.promoteButton.interactable);   // the dust is there, the 200 Gold is not
    }

    [Fact]
    public void TheFilterListNarrowsTheUnitListToASchool()
    {
        BootToCity();
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var select = Open<ExperientialItemSelectDialog>(() => ListItem("UnitItemView"));
        // Before filtering, the list has four grid items.
        Assert.Equal(4, Items<ExperientialItemGridItem>(select).Count);
        var filters = Open<FilterListDialog>(() => select.filterPanel.OnFilterPanelClick());
        // The toggle is set directly inside an engine step. The filter is applied when the back
        // button closes the list.
        Engine.Do(() => GameObject.Find("FilterOptionSchoolLight").GetComponent<UnityEngine.UI.Toggle>().isOn = true);
        Click(() => filters.OnBackButtonClick());
        Assert.Same(select, Dialog);
        // Only the two paladins match the Light school. Sorting the ids keeps the check
        // independent of grid order.
        Assert.Equal(new[] { "paladin-1", "paladin-2" }, Items<ExperientialItemGridItem>(select).Select(g => g.model.objectId).OrderBy(i => i));
    }

    [Fact]
    public void TheItemPreviewShowsTheUnitAtEachRank()
    {
        BootToCity();
        var preview = Open<ItemPreviewDialog>(() => OpenPaladin().OnInfoButtonClick());
        Assert.Equal("Order_Paladin", preview.unitPreviewPanel.previewObject.name);
        // At rank 1 the preview lists a single ability. Ranking up in the preview adds the second.
        Assert.Single(Items<ItemPreviewAbilityGridItem>(preview));
        Click(() => preview.OnRankUp());
        var abilities = Items<ItemPreviewAbilityGridItem>(preview);
        Assert.Equal(2, abilities.Count);
        var ability = Open<UnitAbilityPreviewDialog>(() => abilities[1].OnClick());
        Assert.Equal("Battle Hardened", ability.abilityName.text);

        // The developers' preview scene: the named unit wearing its class's default weapon, and the named weapon.
        Click(() => UnityEngine.SceneManagement.SceneManager.LoadScene("preview_panel"), 5);
        var scene = UnityEngine.Object.FindObjectOfType<PreviewPanelSceneController>();
        Click(() => scene.OnPreviewButtonClick());
        var unit = scene.unitPreviewPanel.previewObject;
        Assert.Equal("Order_Paladin", unit.name);
        // The unit wears the default weapon of its class, even though a legendary sword is in the
        // user's items.
        Assert.Equal("DefaultMeleeWeapon", unit.GetComponent<AttachedEquipment>().GetAttachedItem(EquipmentSlot.Weapon).name);
        Assert.Equal("LegendarySword", scene.weaponPreviewPanel.previewObject.name);
    }

    /// <summary>
    /// The search includes inactive buttons and needs exactly one match. onClick.Invoke calls the
    /// listeners whether or not the button is interactable.
    /// </summary>
    static void ListItem(string name) =>
        Dialog.GetComponentsInChildren<UnityEngine.UI.Button>(true).Single(b => b.name == name).onClick.Invoke();

    // The select dialog's grid item of the user's item.
    static ExperientialItemGridItem Pick(ExperientialItemSelectDialog select, string objectId) =>
        Items<ExperientialItemGridItem>(select).Single(g => g.model?.objectId == objectId);

    /// <summary>
    /// xUnit calls this after each test, so server state seeded or changed by one test is cleared
    /// before the next test boots.
    /// </summary>
    public void Dispose()
    {
        ParseServer.Reset();
        GameFunctions.Register();
        Messenger.Cleanup();
    }

    [Fact]
    public void TheSquadTakesAUnitFromTheSelectDialogAndSwapsIt()
    {
        BootToCity();
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var squad = Open<SquadDialog>(() => ListItem("UnitItemEditSquad"));
        // The slot at index 1 matches squad position 1, as the asserts below show.
        var slot = Items<SquadUnitGridItem>(squad)[1];
        Assert.Null(slot.model);
        var select = Open<ExperientialItemSelectDialog>(() => slot.OnAddButtonClick());
        Engine.Do(() => { Pick(select, "paladin-1").OnClick(); });
        Engine.Run(30);
        // Picking a unit closes the select dialog and returns to the squad dialog.
        Assert.Same(squad, Dialog);
        Assert.Equal((true, 1), (Model<UnitItemModel>("paladin-1").isInSquad, Model<UnitItemModel>("paladin-1").squadPosition));
        Assert.Equal("paladin-1", CallsOf("AddUnitToSquad").Single().Parameters["objectId"]);
        // The server stores the position as a long, so the expected value is 1L.
        Assert.Equal(1L, Stored("paladin-1")["squadPosition"]);

        select = Open<ExperientialItemSelectDialog>(() => slot.OnSwapButtonClick());
        Click(() => Pick(select, "paladin-2").OnClick());
        // The slot now holds the same model instance found in the user's items, not a copy.
        Assert.Same(Model<UnitItemModel>("paladin-2"), slot.model);
        Assert.False(Model<UnitItemModel>("paladin-1").isInSquad);
        Assert.Equal("paladin-2", CallsOf("ReplaceUnitInSquad").Single().Parameters["objectId2"]);
        // The replacement takes over position 1 on the server as well.
        Assert.Equal((true, 1L), ((bool)Stored("paladin-2")["isInSquad"], Stored("paladin-2")["squadPosition"]));
    }

    [Fact]
    public void TheSquadIsRepairedAtStartAndKeepsLockedSlotsAndSquadUnitsOut()
    {
        // A squad unit without a position is taken out of the squad when the user's data arrives.
        BootToCity(() => Stored("paladin-2")["isInSquad"] = true);
        // The repair happens during boot, with no click, and is also sent to the server.
        Assert.False(Model<UnitItemModel>("paladin-2").isInSquad);
        Assert.Equal("paladin-2", CallsOf("RemoveUnitFromSquad").Single().Parameters["objectId"]);
        Assert.False((bool)Stored("paladin-2")["isInSquad"]);

        // The fourth slot opens at user level 15; the unit already in the squad cannot be picked again.
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var squad = Open<SquadDialog>(() => ListItem("UnitItemEditSquad"));
        var slots = Items<SquadUnitGridItem>(squad);
        // At user level 12 the fourth slot shows its lock instead of its add button.
        Assert.Equal((false, true), (slots[3].addButton.gameObject.activeSelf, slots[3].lockIcon.gameObject.activeSelf));
        var select = Open<ExperientialItemSelectDialog>(() => slots[1].OnAddButtonClick());
        // The starting knight is already in the squad, so it is listed but cannot be picked.
        Assert.False(Pick(select, "unit-knight").interactable);
        Assert.True(Pick(select, "paladin-1").interactable);
    }

    [Fact]
    public void RankFusionTakesOnlyTheSameRankAndAUnitAtItsRanksLevel()
    {
        // A twin of a higher rank is offered but cannot be picked.
        BootToCity(() => Stored("paladin-2")["rank"] = 2L);
        var info = OpenPaladin();
        var fusion = Open<ItemFusionRankDialog>(() => info.OnRankUpButtonClick());
        // The only candidate offered is the rank 2 twin, and it cannot be picked.
        Assert.False(Items<ExperientialItemGridItem>(fusion.availableItemsGrid).Single().interactable);

        // A unit below level 10 (rank 1 times 10) gets no rank fusion.
        Engine.Do(() => fusion.OnBackButtonClick());
        // Only the client model is lowered here. The rank check is therefore made on the client,
        // and the server never sees a call.
        Model<UnitItemModel>("paladin-1").level = 9;
        Click(() => info.OnRankUpButtonClick());
        // The required level is rank 1 × 10 = 10, and the alert shows both that level and the
        // current one.
        Assert.Equal("Reach level 10 to rank up. Current level: 9.", ((AlertDialog)Dialog).uppercaseMessageText.text);
        Assert.Empty(CallsOf("RankUpItem"));
    }

    // The HUD's Equipment button opens the items list while the units list is shown.
    [Fact]
    public void TheEquipmentButtonOpensTheItemsListOverTheUnitsList()
    {
        BootToCity();
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        Click(() => HUDManager.instance.OnEquipmentButtonClick());
        // Finding the EquipmentItemBuy button on the current dialog shows that the items list
        // replaced the units list on top.
        Assert.Contains(Dialog.GetComponentsInChildren<UnityEngine.UI.Button>(true), b => b.name == "EquipmentItemBuy");
    }

    // A squad slot's select dialog, filtered by the user, still keeps the squad's units out.
    [Fact]
    public void TheSquadsSelectDialogKeepsSquadUnitsOutWhenFiltered()
    {
        // paladin-1 is seeded into the squad at position 1, so the slot at index 2 is still free
        // for adding.
        BootToCity(() => { Stored("paladin-1")["isInSquad"] = true; Stored("paladin-1")["squadPosition"] = 1L; });
        Click(() => HUDManager.instance.OnUnitsButtonClick());
        var squad = Open<SquadDialog>(() => ListItem("UnitItemEditSquad"));
        var select = Open<ExperientialItemSelectDialog>(() => Items<SquadUnitGridItem>(squad)[2].OnAddButtonClick());
        var filters = Open<FilterListDialog>(() => select.filterPanel.OnFilterPanelClick());
        Engine.Do(() => GameObject.Find("FilterOptionSchoolLight").GetComponent<UnityEngine.UI.Toggle>().isOn = true);
        Click(() => filters.OnBackButtonClick());
        Assert.Same(select, Dialog);
        // The Light filter keeps both paladins listed, but paladin-1 stays unpickable because it
        // is already in the squad.
        Assert.Equal((false, true), (Pick(select, "paladin-1").interactable, Pick(select, "paladin-2").interactable));
    }
}
