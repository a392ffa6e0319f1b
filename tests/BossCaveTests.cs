// J35–J40: the boss cave lobby, boosts, turns, boss point exchange, the party and the co-op boss stage.
using System;
using GameServer;
using UnityEngine;
using Xunit;

public class BossCaveTests : GameTest
{
    BossCaveScene cave;
    BossCaveBoost boost;
    BossCaveWorld world;
    BossCaveFriend friends;
    BossCaveInvite invite;
    GameObject friendBtn, worldBtn, buyTurn;
    BossCaveExchange exchange;
    AccountRecord account;
    CharacterRecord hero;

    public BossCaveTests()
    {
        // A test that ended during a load leaves the loading screen's one-at-a-time flag set (the host resets no game statics).
        typeof(LoadingScene).GetField("oneTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        SceneBuilders["BossCave"] = BuildBossCave;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    /// <summary>An ally row (BossCaveWorldCharacter) on go: name, class, level and party labels and the select button.</summary>
    static BossCaveWorldCharacter AllyRow(GameObject go)
    {
        BossCaveWorldCharacter row = go.AddComponent<BossCaveWorldCharacter>();
        row.m_CharName = Child<UILabel>(go, "name");
        row.m_Class = Child<UILabel>(go, "class");
        row.m_Level = Child<UILabel>(go, "level");
        row.m_Party = Child<UILabel>(go, "party");
        row.m_Btn = Child<UIButton>(go, "select");
        row.m_Btn.gameObject.AddComponent<BoxCollider>();
        return row;
    }

    /// <summary>The BossCave scene: the lobby labels and leaderboard, boosts, turn and exchange buttons, the party
    /// icons with the invite menu, and the world and friend ally frames.</summary>
    void BuildBossCave()
    {
        GameObject root = SceneObjects.Object("BossCave", null, typeof(BossCaveScene), typeof(BossCaveBoost), typeof(BossCaveExchange));
        cave = root.GetComponent<BossCaveScene>();
        cave.m_CharacterRank = Child<UILabel>(root, "rank");
        cave.m_CharacterGamePlayed = Child<UILabel>(root, "played");
        cave.m_CharacterBP = Child<UILabel>(root, "bp");
        cave.m_leaderboardItemParent = Child<UITable>(root, "leaderboard").gameObject;
        GameObject item = cave.m_leaderboardItemPrefab = Host.MakePrefab(new GameObject("LeaderboardItem"));
        item.AddComponent<EngagementLeaderBroadItem>();
        foreach (string label in new[] { "lb-rank", "lb-level", "lb-name" }) Child<UILabel>(item, label);
        Child<UISprite>(item, "icon-class");
        Child<EngagementCheckInfoButton>(item, "btn-check-info");
        boost = root.GetComponent<BossCaveBoost>();
        boost.m_HealthCount = Child<UILabel>(root, "boost-hp");
        boost.m_AttackCount = Child<UILabel>(root, "boost-atk");
        exchange = root.GetComponent<BossCaveExchange>();
        exchange.amount = 10;
        buyTurn = SceneObjects.Object("BuyTurn", root.transform);
        buyTurn.AddComponent("BossCaveBuyAttackTurnBtn");

        GameObject party = SceneObjects.Object("Party", root.transform, typeof(BossCaveInvite));
        invite = party.GetComponent<BossCaveInvite>();
        invite.m_Icon1 = Child<UISprite>(party, "icon1");
        invite.m_Icon2 = Child<UISprite>(party, "icon2");
        invite.m_Icon3 = Child<UISprite>(party, "icon3");
        invite.m_InviteFrame = SceneObjects.Object("InviteMenu", root.transform);
        friendBtn = SceneObjects.Object("friend", invite.m_InviteFrame.transform, typeof(BossCaveInvitePlayerBtn));
        friendBtn.GetComponent<BossCaveInvitePlayerBtn>().m_btnName = "friend";
        worldBtn = SceneObjects.Object("world", invite.m_InviteFrame.transform, typeof(BossCaveInvitePlayerBtn));
        worldBtn.GetComponent<BossCaveInvitePlayerBtn>().m_btnName = "world";

        GameObject worldObj = SceneObjects.Object("World", root.transform, typeof(BossCaveWorld));
        world = worldObj.GetComponent<BossCaveWorld>();
        world.m_Child = SceneObjects.Object("WorldFrame", worldObj.transform);
        world.m_Price = Child<UILabel>(world.m_Child, "price");
        world.m_GemIcon = Child<UISprite>(world.m_Child, "gem").gameObject;
        world.m_Characters = new BossCaveWorldCharacter[3];
        for (int i = 0; i < 3; i++)
        {
            world.m_Characters[i] = AllyRow(SceneObjects.Object("ally" + i, world.m_Child.transform));
            world.m_Characters[i].m_Parent = world.m_Child;
        }

        GameObject friendObj = SceneObjects.Object("Friends", root.transform, typeof(BossCaveFriend));
        friends = friendObj.GetComponent<BossCaveFriend>();
        friends.m_Child = SceneObjects.Object("FriendFrame", friendObj.transform);
        friends.m_Parent = Child<UITable>(friends.m_Child, "list").gameObject;
        friends.m_Prefab = Host.MakePrefab(new GameObject("FriendRow"));
        AllyRow(friends.m_Prefab);

        foreach (GameObject go in new[] { root, buyTurn, party, friendBtn, worldBtn, worldObj, friendObj }) go.SetActive(true);
    }

    /// <summary>Another player: an account with one character of the class.</summary>
    static CharacterRecord Other(string name, string classKey = "witch")
    {
        lock (Server.State)
        {
            AccountRecord a = Server.State.NewAccount(name.ToLower() + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            return Server.State.BossToday(Server.State.NewCharacter(a, name, classKey));
        }
    }

    /// <summary>Signs in with a character of this EXP (2100: level 7), its boss cave records set by setup.</summary>
    void SignIn(int exp = 2100, Action<CharacterRecord> setup = null)
    {
        lock (Server.State)
        {
            account = Server.State.NewAccount("hero" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            hero = Server.State.BossToday(Server.State.NewCharacter(account, "Hero", "warrior"));
            hero.Exp = exp;
            if (setup != null) setup(hero);
        }
        PlayerPrefsX.SetString("email", account.Email);
        PlayerPrefsX.SetString("token", account.Token);
        StartGame();
    }

    /// <summary>Taps the map's boss button (MapTopBtn "boss").</summary>
    static void TapBossButton()
    {
        GameObject go = SceneObjects.Object("boss", null, typeof(MapTopBtn));
        go.GetComponent<MapTopBtn>().m_btnName = "boss";
        go.SetActive(true);
        go.SendMessage("OnSelect");
    }

    /// <summary>Signs in, then enters the lobby from the map and waits until AllBossCaveInfo has filled it.</summary>
    void EnterCave(Action<CharacterRecord> setup = null)
    {
        SignIn(2100, setup);
        TapBossButton();
        Assert.True(Run(() => cave && !string.IsNullOrEmpty(cave.m_CharacterRank.text) && !LoadingScene.isInstanced), "lobby did not load: " + AlertText);
    }

    static void Yes(Action action)
    {
        action();
        Assert.True(Run(() => AlertText != null));
        PressAlert("Yes");
    }

    [Fact]
    public void J35_TheLobbyShowsTheLeaderboardRankBossPointsGamesAndBoosts()
    {
        CharacterRecord rival = Other("Rival");
        lock (Server.State) { rival.MaxBossStageId = "bs-2"; rival.BossPoint = 600000; }
        EnterCave(c => { c.MaxBossStageId = "bs-2"; c.BossPoint = 500000; c.BoostAttack = 2; c.BoostHealth = 1; });
        Transform first = cave.m_leaderboardItemParent.transform.GetChild(0);
        Assert.Equal("Rival", first.FindChild("lb-name").GetComponent<UILabel>().text);
        Assert.Equal("2", first.FindChild("lb-level").GetComponent<UILabel>().text);
        Assert.Equal(rival.Id, first.FindChild("btn-check-info").GetComponent<EngagementCheckInfoButton>().m_ID);
        Assert.Equal("Your rank: 2", cave.m_CharacterRank.text);
        Assert.Equal("BP: 500000", cave.m_CharacterBP.text);
        Assert.Equal("0/3", cave.m_CharacterGamePlayed.text);
        Assert.Equal("2/5", boost.m_AttackCount.text);
        Assert.Equal("1/5", boost.m_HealthCount.text);
        Assert.Equal(2, ModelBossStage.GetMaxStageOrder());
    }

    [Fact]
    public void TheBossCaveIsLockedBelowLevel7()
    {
        SignIn(2099);
        TapBossButton();
        Assert.Equal("Boss Area Lock", AlertText);
        RunFrames(5);
        Assert.DoesNotContain("Loading", LoadedScenes);
    }

    [Fact]
    public void J36_BoostsAreBoughtForGemsUpToTheCap()
    {
        EnterCave(c => c.BoostAttack = 5);
        Yes(boost.BuyHealthBoost);
        Assert.True(Run(() => boost.m_HealthCount.text == "1/5"));
        Assert.Equal(40, Account.Instance.Gem);
        Assert.Equal(1, ModelAlly.Instance.BoostHealth);
        lock (Server.State) Assert.Equal(1, hero.BoostHealth);

        Yes(boost.BuyAttackBoost);
        Assert.True(Run(() => AlertText == "Boost is full"));
        lock (Server.State) Assert.Equal(40, account.Gem);
    }

    [Fact]
    public void J37_WithNoGamesLeftTheFightIsRefusedUntilATurnIsBought()
    {
        EnterCave(c => c.BossGameAvailable = 0);
        cave.OnFightBtnClicked();
        Assert.Equal("Out of game", AlertText);
        PressAlert("OK");

        Yes(() => buyTurn.SendMessage("OnClick"));
        Assert.True(Run(() => cave.m_CharacterGamePlayed.text == "0/1"));
        Assert.Equal(48, Account.Instance.Gem);
        lock (Server.State) { Assert.Equal(1, hero.BossGameAvailable); Assert.Equal(48, account.Gem); }
    }

    [Fact]
    public void J38_BossPointsAreExchangedForHonor()
    {
        EnterCave(c => c.BossPoint = 15);
        exchange.Exchange();
        Assert.True(Run(() => cave.m_CharacterBP.text == "BP: 5"));
        Assert.Equal(10, Account.Instance.Honor);
        exchange.Exchange();
        Assert.True(Run(() => AlertText == "Not enough boss points"));
        lock (Server.State) { Assert.Equal(5, hero.BossPoint); Assert.Equal(10, account.Honor); }
    }

    [Fact]
    public void J39_FriendsAndWorldAlliesFillTheParty_AFullPartyTakesNoMore()
    {
        CharacterRecord friend = Other("Friend", "taoist");
        for (int i = 0; i < 3; i++) Other("Stranger" + i);
        EnterCave(c => c.FriendRequests.Add(friend.Id));

        invite.SendMessage("OnClick");
        Assert.True(invite.m_InviteFrame.activeSelf);
        friendBtn.SendMessage("OnClick");
        Assert.True(Run(() => friends.m_Parent.transform.childCount == 1));
        BossCaveWorldCharacter row = friends.m_Parent.transform.GetChild(0).GetComponent<BossCaveWorldCharacter>();
        Assert.Equal("Friend", row.m_CharName.text);
        Assert.Equal("Party 0/3", row.m_Party.text);
        row.OnSelectBtnClicked();
        Assert.Equal(friend.Id, ModelAlly.Instance.Allies[0].CharacterID);
        Assert.Equal("icon-taoist", invite.m_Icon2.spriteName);

        invite.SendMessage("OnClick");
        worldBtn.SendMessage("OnClick");
        Assert.True(world.m_Child.activeSelf);
        Assert.Equal("FREE", world.m_Price.text);
        world.RefreshAllies();
        Assert.True(Run(() => world.m_Price.text == "2"));
        Assert.True(world.m_GemIcon.activeSelf);
        world.RefreshAllies();
        Assert.True(Run(() => Account.Instance.Gem == 48));
        BossCaveWorldCharacter pick = Array.Find(world.m_Characters, r => r.gameObject.activeSelf && r.m_Btn.isEnabled);
        pick.OnSelectBtnClicked();
        Assert.Equal(2, ModelAlly.Instance.Allies.Count);
        Assert.True(invite.m_Icon3.gameObject.activeSelf);

        invite.m_InviteFrame.SetActive(false);
        invite.SendMessage("OnClick");
        Assert.False(invite.m_InviteFrame.activeSelf);
        pick.OnSelectBtnClicked();
        Assert.Equal("Bosscave full party", AlertText);
        Assert.Equal(2, ModelAlly.Instance.Allies.Count);
    }
}
