using static Frames;
using System;
using System.Collections.Generic;
using System.Linq;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Helpers;
using Parse;
using Parse.StandIn;
using StartGame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The guild's jobs, each reached as the player reaches it in the booted city: the guild hall's context
// button, the guild menu's rows and the dialogs they open. Guilds are rows of the server stand-in (GuildFunctions).
public class GuildJobTests
{
    const string Hall = "{'objectId': 'hall', 'name': 'guild_hall_lv1', 'isInWorld': true, 'coords': {'x': 20, 'z': 10}}";
    string m_me;

    // A returning user whose tutorial is done, with a guild hall, booted into the city; in the guild "Lions" (its other
    // member "Bob") with this role, or in none.
    void BootCity(string role, Action<Dictionary<string, object>> change = null)
    {
        ParseServer.Reset();
        var user = AndroidActivity.DeviceUser();
        user.Fields["networkUsername"] = "Sir Test";
        m_me = user.ObjectId;
        var state = GameFunctions.StateOf(m_me);
        var metadata = (Dictionary<string, object>)state["metadata"];
        metadata["flags"] = new[] { "FTUELevel1Done", "FTUELevel2Done", "FTUERaid1Done", "FTUERubiesDone", "FTUECityDone" }.ToDictionary(f => f, f => (object)true);
        metadata["lastLoginBonusAt"] = ParseServer.ServerTime;
        ((List<object>)state["items"]).Add(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Hall));
        var members = new List<object> { Member("bob", "Bob", "Member") };
        ParseServer.Objects["guild-1"] = new Dictionary<string, object>
        {
            ["name"] = "Lions", ["message"] = "Roar", ["inviteOnly"] = false, ["requiredUserLevel"] = 1L,
            ["members"] = members, ["chats"] = new List<object>(), ["chestRewards"] = new List<object>(),
        };
        if (role != null)
        {
            members.Add(Member(m_me, "Sir Test", role));
            metadata["guild"] = new ParseObject("Guild") { ObjectId = "guild-1", ["name"] = "Lions", ["memberCount"] = 2L };
            metadata["guildRole"] = role;
        }
        change?.Invoke(state);
        Frames.BootGame();
        Assert.True(Host.RunUntilArrived(20000));
        for (int frame = 0; frame < 300; frame++)   // closing the attack dialog that greets the player
        {
            if (DialogManager.instance.currentDialog is AttackDialog attack) Engine.Do(() => attack.OnCloseButtonClick());
            Engine.Step();
        }
    }

    static Dictionary<string, object> Member(string id, string name, string role)
        => new Dictionary<string, object> { ["objectId"] = id, ["username"] = name, ["level"] = 1L, ["guildRole"] = role };

    static Dictionary<string, object> Guild(string id) => ParseServer.Objects[id];

    static List<Dictionary<string, object>> Members(string guild) => ((List<object>)Guild(guild)["members"]).Cast<Dictionary<string, object>>().ToList();

    static T Current<T>() where T : BaseDialog => Assert.IsType<T>(DialogManager.instance.currentDialog);

    // The guild hall's context button: the guild menu.
    static GuildMenuDialog OpenMenu()
    {
        Assert.True(UnityEngine.Object.FindObjectOfType<UserCitySceneController>().cityLoaded);
        var hall = GridSystemManager.instance.items.First(go => go.name == "guild_hall_lv1");
        Engine.Do(() => hall.GetComponent<SelectableObjectBehaviour>().OnSimpleTap());
        Engine.Step();
        var button = HUDManager.instance.contextMenu.buttonGrid.GetComponentsInChildren<HUDContextMenuButton>().Single(b => b.name == "GuildButton");
        Engine.Do(() => button.OnClick());
        Engine.Run(5);
        return Current<GuildMenuDialog>();
    }

    // Clicks the (guild or other) menu's row of this name.
    static void Row(string name)
    {
        var row = Assert.IsAssignableFrom<GenericListDialog>(DialogManager.instance.currentDialog).GetComponentsInChildren<GenericListItem>().Single(i => i.name == name);
        Engine.Do(() => row.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
        Engine.Run(5);
    }

    [Fact]
    public void TheGuildHallOpensTheMenuOfTheUsersGuild()
    {
        BootCity("Owner");
        Assert.Equal(new[] { "Bob", "Sir Test" }, GuildManager.instance.guild.guildMembers.Select(m => m.username).OrderBy(n => n));
        var menu = OpenMenu();
        var rows = menu.GetComponentsInChildren<GenericListItem>().Select(i => i.name).ToList();
        Assert.Contains("GuildsItemViewGuild", rows);
        Assert.Contains("GuildsItemInviteUser", rows);
        Assert.DoesNotContain("GuildsItemCreateGuild", rows);

        Engine.Do(() => DialogManager.instance.CloseCurrentDialog());   // the hall's info, from its menu
        var hall = GridSystemManager.instance.items.First(go => go.name == "guild_hall_lv1");
        Engine.Do(() => hall.GetComponent<SelectableObjectBehaviour>().OnSimpleTap());
        Engine.Step();
        Engine.Do(() => HUDManager.instance.contextMenu.buttonGrid.GetComponentsInChildren<HUDContextMenuButton>().Single(b => b.name == "InfoButton").OnClick());
        Engine.Run(5);
        Assert.Equal("Guild Hall - Level 1", Current<BuildingInfoDialog>().itemName.text);
    }

    [Fact]
    public void FindAGuildByNameAndJoinIt()
    {
        BootCity(null);
        OpenMenu();
        Row("GuildsItemFindGuild");
        var search = Current<GuildSearchDialog>();
        RunUntil(() => search.gridLayout.GetComponentsInChildren<GuildGridItem>().Length == 1);   // the recommended guilds
        Engine.Do(() => search.OnSearchTabClick());
        Engine.Do(() => { search.nameInputField.text = "lio"; search.OnNameInputFieldValueChange(); search.OnAcceptButtonClick(); });
        Engine.Run(10);
        Assert.Equal("lio", Assert.Single(ParseServer.Calls, c => c.Name == "SearchGuildsByName").Parameters["name"]);
        Engine.Do(() => search.gridLayout.GetComponentsInChildren<GuildGridItem>().Single().OnClick());
        Engine.Run(10);
        var info = Current<GuildInfoDialog>();
        Assert.Equal("Lions", info.nameText.text);
        Assert.True(info.joinButton.gameObject.activeSelf);
        Engine.Do(() => info.OnJoinButtonClick());
        Engine.Run(10);

        Assert.Equal(("Lions", GuildMemberRole.Member), (GuildHelper.instance.GetGuild().name, GuildHelper.instance.GetGuildRole()));
        Assert.Equal(2, GuildHelper.instance.GetGuild().guildMembers.Count);
        Assert.Contains(Members("guild-1"), m => (string)m["objectId"] == m_me);
        Assert.False(info.joinButton.gameObject.activeSelf);
    }

    // A name shorter than the config's minimum (3) keeps the create button off; a longer one creates the guild for
    // its cost, and its owner edits its message and destroys it.
    [Fact]
    public void CreateAGuildThenEditAndDestroyIt()
    {
        BootCity(null);
        OpenMenu();
        Row("GuildsItemCreateGuild");
        var settings = Current<GuildSettingsDialog>();
        Engine.Do(() => { settings.nameInputField.text = "Wo"; settings.OnNameInputFieldValueChange(); });
        Assert.False(settings.createButton.interactable);
        Engine.Do(() => { settings.nameInputField.text = "Wolves"; settings.OnNameInputFieldValueChange(); });
        Assert.True(settings.createButton.interactable);
        Engine.Do(() => settings.OnAcceptButtonClick());
        Engine.Run(10);
        Assert.Equal(400, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Equal(("Wolves", GuildMemberRole.Owner), (GuildHelper.instance.GetGuild().name, GuildHelper.instance.GetGuildRole()));
        Assert.Equal("Owner", Members("guild-2").Single()["guildRole"]);

        Engine.Do(() => { settings.messageInputField.text = "Howl"; settings.OnAcceptButtonClick(); });   // now in edit mode
        Engine.Run(10);
        Assert.Equal("Howl", Guild("guild-2")["message"]);

        Row("GuildsItemViewGuild");
        var info = Current<GuildInfoDialog>();
        Engine.Do(() => info.OnDestroyButtonClick());
        Engine.Do(() => Current<ConfirmDialog>().OnAcceptButtonClick());
        Engine.Run(10);
        Assert.False(GuildHelper.instance.IsGuildMember());
        Assert.False(ParseServer.Objects.ContainsKey("guild-2"));
    }

    // The owner's members: the list refreshed with all data, Bob promoted, demoted and kicked from the guild's info.
    [Fact]
    public void TheOwnerListsPromotesDemotesAndKicksAMember()
    {
        BootCity("Owner");
        OpenMenu();
        Row("GuildsItemGuildMembers");
        var members = Current<GuildMembersDialog>();
        Engine.Do(() => members.OnRefreshButtonClick());
        Engine.Run(10);
        Assert.Single(ParseServer.Calls, c => c.Name == "GetGuildMembersWithAllData" && (string)c.Parameters["objectId"] == "guild-1");
        var items = members.memberGrid.GetComponentsInChildren<GuildMembersGridItem>();
        Assert.Equal(new[] { "Sir Test", "Bob" }, items.Select(i => i.nameText.text));   // the owner first
        Engine.Do(() => members.OnBackButtonClick());
        Engine.Run(5);

        Row("GuildsItemViewGuild");
        var info = Current<GuildInfoDialog>();
        GuildInfoGridItem Bob() => info.memberGrid.GetComponentsInChildren<GuildInfoGridItem>().Single(i => i.guildMember.username == "Bob");
        Engine.Do(() => Bob().OnPromoteButtonClick());
        Engine.Run(10);
        Assert.Equal(("Officer", GuildMemberRole.Officer), (Members("guild-1").Single(m => (string)m["objectId"] == "bob")["guildRole"], Bob().guildMember.guildRole));
        Engine.Do(() => Bob().OnDemoteButtonClick());
        Engine.Run(10);
        Assert.Equal("Member", Members("guild-1").Single(m => (string)m["objectId"] == "bob")["guildRole"]);
        Engine.Do(() => Bob().OnKickButtonClick());
        Engine.Do(() => Current<ConfirmDialog>().OnAcceptButtonClick());
        Engine.Run(10);
        Assert.DoesNotContain(Members("guild-1"), m => (string)m["objectId"] == "bob");
        Assert.Single(GuildHelper.instance.GetGuild().guildMembers);
    }

    // A member's practice battle against another member's city (the members list's test-defenses button).
    [Fact]
    public void APracticeBattleAgainstAMembersCity()
    {
        BootCity("Member");
        OpenMenu();
        Row("GuildsItemGuildMembers");
        var bob = Current<GuildMembersDialog>().memberGrid.GetComponentsInChildren<GuildMembersGridItem>().Single(i => i.guildMember.username == "Bob");
        Engine.Do(() => bob.OnTestDefensesButtonClick());
        Engine.Do(() => Current<ConfirmDialog>().OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance?.CurrentManifest != null, 3000);
        Assert.Equal("bob", Assert.Single(ParseServer.Calls, c => c.Name == "StartMockBattle").Parameters["defenderId"]);
        Assert.Contains(BattleManager.instance.CurrentManifest.defenderItems.ToList(), i => i.name == "keep_lv1");
    }

    // The guild menu's user search: Carol's profile.
    static UserInfoDialog Carol()
    {
        OpenMenu();
        Row("GuildsItemInviteUser");
        var search = Current<UserSearchDialog>();
        Engine.Do(() => { search.nameInputField.text = "car"; search.OnNameInputFieldValueChange(); search.OnAcceptButtonClick(); });
        Engine.Run(10);
        Engine.Do(() => search.gridLayout.GetComponentsInChildren<UserInfoGridItem>().Single().OnClick());
        Engine.Run(5);
        return Current<UserInfoDialog>();
    }

    // The owner finds a user by name and invites them: the invite waits in that user's state.
    [Fact]
    public void TheOwnerInvitesAUserFoundByName()
    {
        BootCity("Owner");
        var carol = ParseServer.AddUser("carol", "pw", new Dictionary<string, object> { ["networkUsername"] = "Carol" });
        var info = Carol();
        Assert.Equal("Carol", info.nameText.text);
        Engine.Do(() => info.OnInviteButtonClick());
        Engine.Run(10);
        var invite = (Dictionary<string, object>)Assert.Single((List<object>)GameFunctions.StateOf(carol.ObjectId)["guildInvites"]);
        Assert.Equal("Lions", ((Dictionary<string, object>)invite["guild"])["name"]);
    }

    // An officer finds a member by name: their profile offers a kick (no invite), whose confirm takes them out of the
    // guild on the server and goes back to the search.
    [Fact]
    public void AnOfficerKicksAMemberFromTheirProfile()
    {
        string carol = null;
        BootCity("Officer", state =>
        {
            carol = ParseServer.AddUser("carol", "pw", new Dictionary<string, object> { ["networkUsername"] = "Carol" }).ObjectId;
            ((List<object>)Guild("guild-1")["members"]).Add(Member(carol, "Carol", "Member"));
            (GameFunctions.MetadataOf(carol)["guild"], GameFunctions.MetadataOf(carol)["guildRole"]) = (new ParseObject("Guild") { ObjectId = "guild-1", ["name"] = "Lions" }, "Member");
        });
        var info = Carol();
        Assert.Equal((false, true), (info.inviteButton.gameObject.activeSelf, info.kickButton.gameObject.activeSelf));
        Engine.Do(() => info.OnKickButtonClick());
        Engine.Do(() => Current<ConfirmDialog>().OnAcceptButtonClick());
        Engine.Run(10);
        Assert.DoesNotContain(Members("guild-1"), m => (string)m["objectId"] == carol);
        Assert.Equal("None", GameFunctions.MetadataOf(carol)["guildRole"]);
        Current<UserSearchDialog>();
    }

    // A user with two invites declines one and accepts the other, then leaves that guild.
    [Fact]
    public void DeclineAnInviteAcceptAnotherThenLeave()
    {
        BootCity(null, state =>
        {
            ParseServer.Objects["guild-9"] = new Dictionary<string, object> { ["name"] = "Bears", ["members"] = new List<object>(), ["chats"] = new List<object>(), ["chestRewards"] = new List<object>() };
            foreach (var (id, guild, name) in new[] { ("i1", "guild-9", "Bears"), ("i2", "guild-1", "Lions") })
                ((List<object>)state["guildInvites"]).Add(new Dictionary<string, object>
                {
                    ["objectId"] = id, ["timestamp"] = 1L, ["guild"] = new Dictionary<string, object> { ["objectId"] = guild, ["name"] = name },
                    ["sender"] = new Dictionary<string, object> { ["objectId"] = "bob", ["networkUsername"] = "Bob" },
                });
        });
        OpenMenu();
        Row("GuildsItemViewInvitations");
        var invites = Current<GuildInvitesDialog>();
        GuildInviteGridItem Invite(string guild) => invites.itemsGrid.GetComponentsInChildren<GuildInviteGridItem>().Single(i => i.guildInviteModel.guildName == guild);
        Engine.Do(() => Invite("Bears").OnDeclineButtonClick());
        Engine.Run(10);
        Engine.Do(() => Invite("Lions").OnAcceptButtonClick());
        Engine.Run(10);
        Assert.Equal(("Lions", GuildMemberRole.Member), (GuildHelper.instance.GetGuild().name, GuildHelper.instance.GetGuildRole()));
        Assert.Empty((List<object>)GameFunctions.StateOf(m_me)["guildInvites"]);
        Assert.Contains(Members("guild-1"), m => (string)m["objectId"] == m_me);

        Engine.Do(() => invites.OnBackButtonClick());
        Engine.Run(5);
        Row("GuildsItemViewGuild");
        Engine.Do(() => Current<GuildInfoDialog>().OnLeaveButtonClick());
        Engine.Do(() => Current<ConfirmDialog>().OnAcceptButtonClick());
        Engine.Run(10);
        Assert.False(GuildHelper.instance.IsGuildMember());
        Assert.DoesNotContain(Members("guild-1"), m => (string)m["objectId"] == m_me);
    }

    static Dictionary<string, object> Chat(string id, string message, long timestamp) => new Dictionary<string, object>
    {
        ["objectId"] = id, ["timestamp"] = timestamp, ["message"] = message, ["type"] = "None",
        ["sender"] = new Dictionary<string, object> { ["objectId"] = "bob", ["networkUsername"] = "Bob" },
    };

    // The chat shows the guild's chats, sends the user's message, and the dialog's polling brings a newer one.
    [Fact]
    public void ChatWithTheGuild()
    {
        BootCity("Member", state => ((List<object>)Guild("guild-1")["chats"]).Add(Chat("c1", "Hello", ParseServer.ServerTime - 60)));
        OpenMenu();
        Row("GuildsItemGuildChat");
        var chat = Current<GuildChatDialog>();
        string[] Shown() => chat.chatMessageLayout.GetComponentsInChildren<GuildChatGridItem>().Select(i => i.messageText.text).ToArray();
        Assert.Equal(new[] { "Hello" }, Shown());
        Engine.Do(() => { chat.chatInputField.text = "Hi Bob"; chat.OnChatInputFieldValueChange(); chat.OnAcceptButtonClick(); });
        Engine.Run(10);
        var sent = Assert.Single(ParseServer.Calls, c => c.Name == "SendGuildChat").Parameters;
        Assert.Equal(("None", "Hi Bob"), (sent["chatType"], sent["message"]));
        Assert.False(chat.chatMessageLayout.GetComponentsInChildren<GuildChatGridItem>().Last().pending);

        ((List<object>)Guild("guild-1")["chats"]).Add(Chat("c3", "Welcome", ParseServer.ServerTime + 1));
        RunUntil(() => Shown().Contains("Welcome"), 2000);
        Assert.Equal(new[] { "Hello", "Hi Bob", "Welcome" }, Shown());
    }

    // The chat's chest panel: the guild's chest is locked, so the user's tap unlocks it for the guild (the guilds config's
    // unlock rewards) and the user's share is that unlock; a day later, the chest having locked and Bob having unlocked it
    // again, the panel claims the looted chest (the config's looted rewards), once in that round. The guild manager polls the chest rewards.
    [Fact]
    public void UnlockAndClaimTheGuildChestFromTheChat()
    {
        BootCity("Member");
        OpenMenu();
        Row("GuildsItemGuildChat");
        var panel = Current<GuildChatDialog>().chestRewardPanel;
        Assert.True(panel.claimButton.interactable);   // the chest is locked and the user has never unlocked it
        Engine.Do(() => panel.OnClaimButtonClick());
        Engine.Run(10);
        Assert.Equal(510, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Equal((m_me, true), (GuildManager.instance.lastGuildChestRewardUnlock.userObjectId, GuildManager.instance.lastGuildChestRewardUnlock.unlock));
        Assert.True((bool)((Dictionary<string, object>)((List<object>)Guild("guild-1")["chestRewards"]).Single())["unlock"]);
        Assert.False(GuildHelper.instance.IsChestLocked() || panel.claimButton.interactable);
        Engine.Do(() => Current<RewardDialog>().OnAcceptButtonClick());

        ParseServer.Now = ParseServer.Now.AddDays(1);
        ((List<object>)Guild("guild-1")["chestRewards"]).Add(new Dictionary<string, object>
            { ["objectId"] = "chest-bob", ["user"] = new Dictionary<string, object> { ["objectId"] = "bob" }, ["timestamp"] = ParseServer.ServerTime, ["unlock"] = true });
        RunUntil(() => panel.claimButton.interactable, 6000);   // the guild manager's poll
        Engine.Do(() => panel.OnClaimButtonClick());
        Engine.Run(10);
        Assert.Equal((530, 530L), (ResourceHelper.instance.GetAmount("Gold"), ((Dictionary<string, object>)GameFunctions.MetadataOf(m_me)["resources"])["Gold"]));
        Assert.Equal("20", Current<RewardDialog>().rewardsGrid.GetComponentsInChildren<IconAndLabelBehaviour>()[0].labelText);
        Assert.False(GuildManager.instance.lastUserChestRewardClaim.unlock);
        Assert.False(panel.claimButton.interactable);
        Engine.Do(() => Current<RewardDialog>().OnAcceptButtonClick());
        Engine.Do(() => panel.OnClaimButtonClick());   // a second tap in the round: the server refuses it
        Engine.Run(10);
        Assert.Equal((3, 530L, 3), (ParseServer.Calls.Count(c => c.Name == "ClaimGuildChestReward"),
            ((Dictionary<string, object>)GameFunctions.MetadataOf(m_me)["resources"])["Gold"], ((List<object>)Guild("guild-1")["chestRewards"]).Count));
    }

    // A member invests gold in the guild's XP research.
    [Fact]
    public void InvestInGuildResearch()
    {
        BootCity("Member");
        OpenMenu();
        Row("GuildsItemGuildResearch");
        var item = Current<GuildResearchMenuDialog>().itemLayout.GetComponentsInChildren<GuildResearchMenuItem>().Single();
        Engine.Do(() => item.OnClick());
        Engine.Run(5);
        var info = Current<GuildResearchInfoDialog>();
        var buttons = info.investButtonLayout.GetComponentsInChildren<SingleResourceButton>();
        Assert.Equal(new[] { 10, 50 }, buttons.Select(b => b.resourceAmount));
        Engine.Do(() => buttons[0].OnClick());
        Engine.Run(10);

        var sent = Assert.Single(ParseServer.Calls, c => c.Name == "InvestGuildResearch").Parameters;
        Assert.Equal(("UserXP", 10L, 0L), (sent["bonusType"], sent["amount"], sent["level"]));
        Assert.Equal(490, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Equal(10, GuildHelper.instance.GetGuild().researchUserXPInvestment);
        Assert.Equal(10L, Guild("guild-1")["researchUserXPInvestment"]);
    }

    // The tournament menu's guild leaderboard (the guilds by their points, the user's guild marked) and guild rewards.
    [Fact]
    public void TheGuildTournamentLeaderboardAndRewards()
    {
        long start = ParseServer.ServerTime;
        BootCity("Member", state =>
        {
            ((Dictionary<string, object>)state["metadata"])["level"] = 5;   // tournaments open at level 5
            state["userTournament"] = new Dictionary<string, object> { ["timestamp"] = start, ["points"] = 40, ["expires"] = start + 3600 };
            Guild("guild-1")["tournamentPoints"] = 70L;
            ParseServer.Objects["guild-2"] = new Dictionary<string, object> { ["name"] = "Bears", ["members"] = new List<object>(), ["tournamentPoints"] = 90L };
        });
        RunUntil(() => DialogManager.instance.currentDialog is GenericWelcomeDialog);
        Engine.Do(() => DialogManager.instance.currentDialog.OnAcceptButtonClick());
        RunUntil(() => DialogManager.instance.currentDialog is UserTournamentMenuDialog menu && menu.listLayout.transform.childCount > 0);
        Row("UserTournamentMenuItemGuildLeaderboard");
        var board = Current<GuildTournamentLeaderboardDialog>();
        RunUntil(() => board.itemLayout.transform.childCount > 0);
        Assert.Equal(start, Assert.Single(ParseServer.Calls, c => c.Name == "GetGuildTournamentLeaderboard").Parameters["timestamp"]);
        Assert.Equal(new[] { ("1", "Bears", "90"), ("2", "Lions", "70") }, board.itemLayout.GetComponentsInChildren<LeaderboardGridItem>()
            .Select(r => (r.rankText.text, r.nameText.text, r.pointsText.text)));
        Assert.Equal(2, UserTournamentManager.instance.guildRank);

        // The guild rewards: the guild tournament's tiers, rank 2 in the silver one.
        Engine.Do(() => board.OnBackButtonClick());
        Engine.Run(5);
        Row("UserTournamentMenuItemGuildRewards");
        var rewards = Current<GuildTournamentRewardsDialog>();
        RunUntil(() => rewards.rewardsLayout.transform.childCount > 0);
        var tiers = rewards.rewardsLayout.GetComponentsInChildren<UserTournamentRewardsGridItem>();
        Assert.Equal(new[] { ("gold", false), ("silver", true) }, tiers.Select(t => (t.tierConfig.name, t.isCurrentTier)));
    }

    // An officer kicks off the guild's boss level from the boss menu, then fights it: the battle starts in the assault
    // scene; the hero's hits cost the boss hit points; a surrender records that progress and sends the battle's end, which
    // the server keeps; the complete dialog shows the member's damage, and the next battle's boss starts with the hit points left.
    [Fact]
    public void KickOffAndFightTheGuildBoss()
    {
        var select = OpenTheBossLevel();
        Assert.Equal("100", Assert.Single(select.bossRewards.rewardsLayout.GetComponentsInChildren<IconAndLabelBehaviour>()).labelText);   // the level's first rewards: 100 Gold
        Engine.Do(() => select.OnAcceptButtonClick());
        Engine.Run(10);
        var level = GuildBossHelper.instance.GetLevelEntry("boss_tr1_lv1");
        Assert.Equal(("battle-1", GuildBossLevelState.Active), (level.battleId, level.GetState()));
        Assert.Single(ParseServer.Calls, c => c.Name == "KickoffGuildBossBattle");
        Assert.Equal("Order_Knight", Assert.Single(select.bossSquad.squadLayout.GetComponentsInChildren<ExperientialItemGridItem>()).model.name);   // the user's squad, to fight with

        Engine.Do(() => select.OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance?.CurrentManifest?.isGuildBossBattle == true, 3000);
        Assert.Single(ParseServer.Calls, c => c.Name == "StartGuildBossBattle");
        RunUntil(() => BattleManager.instance.guildBoss?.leader != null);   // the boss stands at the keep's boss position
        var boss = BattleManager.instance.guildBoss.leader.GetComponent<UnitStats>();
        CampaignJobTests.FellByTheHero(boss.GetComponent<DestroyableObject>(), taps: 2);
        Assert.True(boss.HitPoints < boss.MaxHitPoints);
        SurrenderTheBossBattle();
        Assert.True(GuildBossHelper.instance.levelInProgress.progressToAdd > 0);   // the progress the call carries (encrypted)
        Engine.Run(10);
        Engine.Do(() => UnityEngine.Object.FindObjectOfType<BattleResultsStampWidget>().OnClick());
        RunUntil(() => DialogManager.instance.currentDialog is GuildBossCompleteDialog complete && complete.buttonPanel.activeSelf && !complete.statusPanel.activeSelf);
        var complete = Current<GuildBossCompleteDialog>();
        Assert.True(complete.fightAgainButton.interactable);
        Assert.Equal("Order_Knight", Assert.Single(complete.squadLayout.squadLayout.GetComponentsInChildren<ExperientialItemGridItem>()).model.name);
        // The server keeps the progress that the client sent (encrypted): the boss's, the member's and its battle.
        double sent = Convert.ToDouble(ParseServer.Calls.Single(c => c.Name == "OnGuildBossBattleComplete").Parameters["progressToAdd"]);
        var battle = (Dictionary<string, object>)((List<object>)Guild("guild-1")["bossBattles"]).Single();
        Assert.Equal(sent, Convert.ToDouble(battle["progress"]));
        Assert.Equal(new object[] { m_me, sent }, (List<object>)((List<object>)battle["memberProgress"]).Single());
        Assert.Equal(m_me, ((List<object>)((List<object>)battle["memberBattles"]).Single())[0]);
        var damage = Assert.Single(complete.damageGrid.GetComponentsInChildren<GuildBossProgressGridItem>());
        Assert.Equal(("Sir Test", (sent / 100).ToString("0.##%", System.Globalization.CultureInfo.InvariantCulture) + " in 1 battle"),
            (damage.usernameText.text, damage.progressBar.label.text));

        // The next battle's boss starts with the hit points left.
        Engine.Do(() => complete.OnFightAgainClick());
        RunUntil(() => BattleManager.instance?.guildBoss?.leader != null && BattleManager.instance.guildBoss.leader != boss.gameObject, 3000);
        Assert.Equal(2, ParseServer.Calls.Count(c => c.Name == "StartGuildBossBattle"));
        Assert.Equal(1 - sent / 100, BattleManager.instance.guildBoss.leader.GetComponent<UnitStats>().StartingHitPointsPercent, 4);
    }

    // An officer of a guild with the boss level boss_tr1_lv1 opens that level from the boss menu.
    GuildBossBattleSelectDialog OpenTheBossLevel()
    {
        BootCity("Officer", state => Guild("guild-1")["bossBattles"] = new List<object> { new Dictionary<string, object> { ["objectId"] = "battle-1", ["name"] = "boss_tr1_lv1" } });
        OpenMenu();
        Row("GuildsItemGuildBoss");
        var menu = Current<GuildBossMenuDialog>();
        RunUntil(() => menu.itemLayout.GetComponentsInChildren<GuildBossMenuItem>().Length == 1);
        Engine.Do(() => menu.itemLayout.GetComponentsInChildren<GuildBossMenuItem>().Single().OnClick());
        Engine.Run(5);
        return Current<GuildBossBattleSelectDialog>();
    }

    // The boss battle is surrendered from the pause dialog, and its end goes out.
    static void SurrenderTheBossBattle()
    {
        Engine.Do(() => BattleManager.instance.PauseBattle());
        Engine.Step();
        Engine.Do(() => Current<PauseDialog>().surrenderButton.onClick.Invoke());
        Engine.Do(() => Current<ConfirmDialog>().OnAcceptButtonClick());
        RunUntil(() => ParseServer.Calls.Any(c => c.Name == "OnGuildBossBattleComplete"), 600);
    }

    // The boss battle's complete dialog: its back-to-city button tapped twice brings the player back to the city.
    [Fact]
    public void BackToCityTappedTwiceAfterABossBattleLoadsTheCity()
    {
        var select = OpenTheBossLevel();
        Engine.Do(() => select.OnAcceptButtonClick());
        Engine.Run(10);
        Engine.Do(() => select.OnAcceptButtonClick());
        RunUntil(() => Host.ActiveScene == "assault" && BattleManager.instance?.isBattleReady == true, 3000);
        SurrenderTheBossBattle();
        Engine.Run(10);
        Engine.Do(() => UnityEngine.Object.FindObjectOfType<BattleResultsStampWidget>().OnClick());
        RunUntil(() => DialogManager.instance.currentDialog is GuildBossCompleteDialog complete && complete.buttonPanel.activeSelf);
        var complete = Current<GuildBossCompleteDialog>();
        Engine.Do(() => complete.OnBackToCityClick());
        Engine.Step();
        Engine.Do(() => complete.OnBackToCityClick());
        RunUntil(() => Host.ActiveScene == "user_city" && !UltraLoadManager.instance.sceneLoader.activeSelf, 3000);
    }

    // A member sees a won boss level's progress by member and claims its loot (the boss menu's loot button): the level's
    // first rewards.
    [Fact]
    public void AWonBossLevelsProgressAndItsLootClaimed()
    {
        BootCity("Member", state => Guild("guild-1")["bossBattles"] = new List<object> { new Dictionary<string, object>
        {
            ["objectId"] = "battle-0", ["name"] = "boss_tr1_lv1", ["kickoff"] = ParseServer.Now.AddHours(-2), ["completed"] = ParseServer.Now.AddHours(-1),
            ["victory"] = true, ["progress"] = 100.0, ["memberProgress"] = new List<object> { new List<object> { m_me, 40.0 } }, ["memberClaims"] = new List<object>(),
        } });
        OpenMenu();
        Row("GuildsItemGuildBoss");
        var menu = Current<GuildBossMenuDialog>();
        RunUntil(() => menu.lootButton.interactable);
        Engine.Do(() => menu.itemLayout.GetComponentsInChildren<GuildBossMenuItem>().Single().OnClick());   // the level's progress by member
        Engine.Do(() => Current<GuildBossBattleSelectDialog>().OnProgressInfoButtonClick());
        Engine.Run(5);
        var progress = Current<GuildBossProgressDialog>();
        Assert.Equal("Sir Test", progress.itemLayout.GetComponentsInChildren<GuildBossProgressGridItem>().Single().usernameText.text);
        Engine.Do(() => progress.OnBackButtonClick());
        Engine.Do(() => Current<GuildBossBattleSelectDialog>().OnBackButtonClick());
        Engine.Run(5);
        Engine.Do(() => menu.OnLootButtonClick());
        Engine.Run(5);
        var loot = Current<GuildBossLootDialog>();
        Assert.Equal("100", Assert.Single(loot.itemLayout.GetComponentInChildren<GuildBossLootItem>().rewards.rewardsLayout.GetComponentsInChildren<IconAndLabelBehaviour>()).labelText);
        Engine.Do(() => loot.itemLayout.GetComponentsInChildren<GuildBossLootItem>().Single().OnClick());
        Engine.Run(10);
        Assert.Equal("battle-0", Assert.Single(ParseServer.Calls, c => c.Name == "ClaimGuildBossLoot").Parameters["battleId"]);
        Assert.Equal(600, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Contains("boss_tr1_lv1", UserHelper.instance.GetMetadata().claimedGuildBossLevels);
        Assert.False(GuildBossHelper.instance.HasUnclaimedLoot());
    }

    // A guild member's purchase gift in the user's activity feed: its HUD button opens the gift dialog, whose accept gives
    // the gift's rewards and claims it (PvpFunctions marks it claimed).
    [Fact]
    public void ClaimAGuildPurchaseGift()
    {
        var feedItem = new Dictionary<string, object> { ["objectId"] = "feed-1", ["type"] = "Gift", ["timestamp"] = ParseServer.ServerTime - 60,
            ["props"] = new Dictionary<string, object> { ["giftType"] = "GuildPurchase", ["sender"] = "Bob" } };
        BootCity("Member", state => ((List<object>)state["activityFeedItems"]).Add(feedItem));
        var button = HUDManager.instance.featureButtonsPanel.leftGrid.GetComponentsInChildren<GiftButton>().Single();
        Engine.Do(() => button.OnClick());
        Engine.Run(5);
        Engine.Do(() => Current<GuildPurchaseGiftDialog>().OnAcceptButtonClick());
        Engine.Run(10);
        Assert.Equal(525, ResourceHelper.instance.GetAmount("Gold"));
        Assert.Equal("feed-1", Assert.Single(ParseServer.Calls, c => c.Name == "ClaimActivityFeedGift").Parameters["feedItemId"]);
        Assert.Equal(true, ((Dictionary<string, object>)feedItem["props"])["claimed"]);
    }

    // A guild at the config's member limit (20) offers no join to a user outside it.
    [Fact]
    public void AFullGuildOffersNoJoin()
    {
        BootCity(null, state => ((List<object>)Guild("guild-1")["members"]).AddRange(Enumerable.Range(2, 19).Select(i => (object)Member("m" + i, "M" + i, "Member"))));
        OpenMenu();
        Row("GuildsItemFindGuild");
        var search = Current<GuildSearchDialog>();
        RunUntil(() => search.gridLayout.GetComponentsInChildren<GuildGridItem>().Length == 1);
        Engine.Do(() => search.gridLayout.GetComponentsInChildren<GuildGridItem>().Single().OnClick());
        Engine.Run(10);
        Assert.False(Current<GuildInfoDialog>().joinButton.gameObject.activeSelf);
    }
}
