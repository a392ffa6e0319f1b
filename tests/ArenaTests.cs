// J31–J34: the arena lobby, the fight, buying attack turns and other players' info, against the server stand-in.
using System;
using UnityEngine;
using Xunit;
using GameServer;

public class ArenaTests : GameTest
{
    AccountRecord account;
    CharacterRecord me;
    GameObject lobby;

    /// <summary>A child object with components (by class name); under an inactive root or a prefab it gets no messages yet.</summary>
    static GameObject Child(Transform parent, string name, params string[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        foreach (string c in components) go.AddComponent(c);
        return go;
    }

    static UILabel Label(Transform parent, string name) { return Child(parent, name, "UILabel").GetComponent<UILabel>(); }

    /// <summary>An object of the Engagement scene by its path under the scene root.</summary>
    GameObject Lobby(string path) { return lobby.transform.FindChild(path).gameObject; }

    static T Info<T>(string path) where T : Component { return PlayerCheckInfoRoot.Instance.transform.FindChild(path).GetComponent<T>(); }

    /// <summary>Signs in with a warrior of this EXP (level 5 from 1000) and these arena turns, after the setup changed the server.</summary>
    void SignIn(int exp, int turns = 5, Action setup = null)
    {
        lock (Server.State)
        {
            account = Server.State.NewAccount("arena" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            me = Server.State.NewCharacter(account, "Hero", "warrior");
            me.Exp = exp;
            me.RankGameAvailable = turns;
            if (setup != null) setup();
        }
        PlayerPrefsX.SetString("email", account.Email);
        PlayerPrefsX.SetString("token", account.Token);
        StartGame();
    }

    /// <summary>Taps the map's arena button.</summary>
    static void TapArena()
    {
        GameObject go = new GameObject("arena");
        go.AddComponent<MapTopBtn>().m_btnName = "arena";
        go.SendMessage("OnSelect");
    }

    /// <summary>A finished game where the bot attacked the player and won, so the player may take revenge.</summary>
    CharacterRecord BotBeatMe()
    {
        lock (Server.State)
        {
            CharacterRecord bot = Server.State.ArenaRanking().Find(e => e.Key.Name == "Bot 2").Key;
            Server.State.ArenaGames.Add(new ArenaGame { Id = Server.State.NewId("arena"), Attacker = bot, Defender = me, Result = "win",
                CanRevenge = true, AttackerRank = bot.Rank, DefenderRank = me.Rank });
            return bot;
        }
    }

    /// <summary>Opens the Engagement scene from the map's arena button and waits for AllArenaInfo.</summary>
    void OpenLobby()
    {
        SceneBuilders["Engagement"] = BuildEngagement;
        TapArena();
        Assert.True(Run(delegate() { return LoadedScenes.Contains("Engagement") && Global.DestroyLoadingImmediate; }), "lobby: " + AlertText);
    }

    /// <summary>The Engagement scene: labels, leaderboard and report tables with their row prefabs, reward labels, fight
    /// button and opponent frame (4 rows and a close button), buy-turn button.</summary>
    void BuildEngagement()
    {
        GameObject root = lobby = SceneObjects.Object("Engagement", null, typeof(EngagementScene), typeof(EngagementReward));
        Transform t = root.transform;
        EngagementScene s = root.GetComponent<EngagementScene>();
        s.m_CharacterRank = Label(t, "CharacterRank");
        s.m_CharacterGamePlayed = Label(t, "GamePlayed");
        s.m_leaderboardItemParent = Child(t, "board", "UITable");
        s.m_arenaReportItemParent = Child(t, "reports", "UITable");
        s.m_leaderboardItemPrefab = Host.MakePrefab(new GameObject("BoardRow"));
        s.m_leaderboardItemPrefab.AddComponent<EngagementLeaderBroadItem>();
        foreach (string n in new[] { "lb-rank", "lb-level", "lb-name" }) Label(s.m_leaderboardItemPrefab.transform, n);
        Child(s.m_leaderboardItemPrefab.transform, "icon-class", "UISprite");
        Child(s.m_leaderboardItemPrefab.transform, "btn-check-info", "EngagementCheckInfoButton");
        s.m_arenaReportItemPrefab = Host.MakePrefab(new GameObject("ReportRow"));
        s.m_arenaReportItemPrefab.AddComponent<EngagementArenaReportItem>();
        Label(s.m_arenaReportItemPrefab.transform, "lb");
        Child(s.m_arenaReportItemPrefab.transform, "lb-btn-revenge", "EngagementRevengeBtn").SetActive(false);
        EngagementReward reward = root.GetComponent<EngagementReward>();
        foreach (System.Reflection.FieldInfo f in typeof(EngagementReward).GetFields()) if (f.FieldType == typeof(UILabel)) f.SetValue(reward, Label(t, f.Name));
        GameObject frame = Child(t, "FindOpponent", "EngagementFindOpponentFrame");
        EngagementFindOpponentFrame rows = frame.GetComponent<EngagementFindOpponentFrame>();
        rows.m_OpponentRows = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            GameObject row = Child(frame.transform, "row" + i);
            foreach (string n in new[] { "lb-level", "lb-Name", "lb-rank", "lb-class" }) Label(row.transform, n);
            Child(row.transform, "btn-select", "EngagementSelectOpponentBtn");
            rows.m_OpponentRows.Add(row);
        }
        Child(frame.transform, "btn-close", "EngagementCloseBtn");
        Child(t, "btn-fight", "EngagementFightBtn").GetComponent<EngagementFightBtn>().m_FindOpponentFrame = frame;
        Child(t, "btn-buy-turn", "EngagementBuyAttackTurnBtn");
        root.SetActive(true);
    }

    /// <summary>The RootInfoView prefab (model loader, stat panel, name and level labels, gear slots) and the class models.</summary>
    static void RegisterInfoView()
    {
        GameObject model = Host.MakePrefab(new GameObject("Model"));
        model.AddComponent<SkinnedMeshRenderer>();
        model.AddComponent<PlayerAvatarLoader>();
        foreach (string c in Enum.GetNames(typeof(CharacterClassType))) Host.RegisterPrefab("Prefabs/CharacterPersonal/" + c, model);
        GameObject root = Host.MakePrefab(new GameObject("RootInfoView"));
        PlayerCheckInfoRoot info = root.AddComponent<PlayerCheckInfoRoot>();
        info.m_Model = Child(root.transform, "ModelCamera", "Camera", "PlayerModelLoader").GetComponent<PlayerModelLoader>();
        info.m_Model.isCheckInfo = true;
        info.m_Model.m_AnchorCamera = Child(root.transform, "UICamera", "Camera").GetComponent<Camera>();
        info.m_Model.m_PlayerAnchor = Child(root.transform, "anchor").transform;
        Child(root.transform, "info-stats", "UILabel", "PlayerInfoPanel");
        foreach (string n in new[] { "Name", "Level" }) Child(root.transform, "info-" + n, "UILabel", "PlayerLevelLabel").GetComponent<PlayerLevelLabel>().m_levelName = n;
        foreach (string n in new[] { "weapon", "armor", "amulet", "helmet", "shoes", "avatar" })
        {
            GameObject slot = Child(root.transform, "slot-" + n, "UISprite", "UIToggle", "PlayerInfoItemSlot");
            slot.GetComponent<PlayerInfoItemSlot>().m_SlotType = n;
            Child(slot.transform, "bg", "UISprite");
        }
        Host.RegisterPrefab("Prefabs/UI/RootInfoView", root);
    }

    [Fact]
    public void J31_TheLobbyShowsLeaderboardReportsAndRewardsAndTheSeasonEndPaysTheRewards()
    {
        CharacterRecord bot = null;
        int count = 0;
        SignIn(1000, 5, delegate() {
            bot = BotBeatMe();
            CharacterRecord top = Server.State.ArenaRanking()[0].Key;
            top.Rank = me.Rank;
            me.Rank = 1;
            count = Math.Min(20, Server.State.ArenaRanking().Count);
        });
        lock (Server.State) Server.State.ArenaSeasonEnd = DateTime.UtcNow.AddSeconds(3);
        OpenLobby();
        Assert.Equal("Your rank: 1", Lobby("CharacterRank").GetComponent<UILabel>().text);
        Assert.Equal("0/5", Lobby("GamePlayed").GetComponent<UILabel>().text);
        Transform board = Lobby("board").transform;
        Assert.Equal(count, board.childCount);
        Assert.Equal(me.Id, board.GetChild(0).FindChild("btn-check-info").GetComponent<EngagementCheckInfoButton>().m_ID);
        Transform report = Lobby("reports").transform.GetChild(0);
        Assert.Equal("Defend Lose", report.FindChild("lb").GetComponent<UILabel>().text);
        Assert.Equal(bot.Id, report.FindChild("lb-btn-revenge").GetComponent<EngagementRevengeBtn>().OpponentID);
        Assert.True(report.FindChild("lb-btn-revenge").gameObject.activeSelf);
        Assert.Equal("x100", Lobby("m_lb1st").GetComponent<UILabel>().text);
        Assert.Equal("x2", Lobby("m_lb151To200").GetComponent<UILabel>().text);
        Assert.True(Run(delegate() { lock (Server.State) return account.Gem == 50 + 100; }));
        Assert.True(Run(delegate() { return Lobby("m_lbTimeCountDown").GetComponent<UILabel>().text.StartsWith("Reward: 167:59:"); }));
    }

    [Fact]
    public void TheArenaIsLockedBelowLevel5()
    {
        SignIn(999);
        TapArena();
        Assert.Equal("Arena Lock", AlertText);
        RunFrames(10);
        Assert.DoesNotContain("Loading", LoadedScenes);
    }

    [Fact]
    public void WithNoGamesLeftFightAndRevengeSayOutOfGame()
    {
        SignIn(1000, 0);
        BotBeatMe();
        OpenLobby();
        Lobby("btn-fight").SendMessage("OnClick");
        Assert.Equal("Out of game", AlertText);
        PressAlert("OK");
        Lobby("reports").transform.GetChild(0).FindChild("lb-btn-revenge").gameObject.SendMessage("OnClick");
        Assert.Equal("Out of game", AlertText);
        RunFrames(10);
        lock (Server.State) Assert.DoesNotContain(Server.State.ArenaGames, g => g.Attacker == me);
    }

    [Fact]
    public void J33_BuyingAnAttackTurnSpendsTwoGems_AndIsRefusedWithoutThem()
    {
        SignIn(1000);
        OpenLobby();
        Lobby("btn-buy-turn").SendMessage("OnClick");
        Assert.Equal("Engagement Buy Attack Turn", AlertText);
        PressAlert("Yes");
        Assert.True(Run(delegate() { return Account.Instance.CurrentCharacter.ArenaGameAvailable == 6; }));
        Assert.Equal("0/6", Lobby("GamePlayed").GetComponent<UILabel>().text);
        Assert.Equal(48, Account.Instance.Gem);
        lock (Server.State)
        {
            Assert.Equal(6, me.RankGameAvailable);
            Assert.Equal(48, account.Gem);
            account.Gem = 1;
        }
        Lobby("btn-buy-turn").SendMessage("OnClick");
        PressAlert("Yes");
        Assert.True(Run(delegate() { return AlertText == "Not enough gem"; }));
        lock (Server.State) Assert.Equal(6, me.RankGameAvailable);
    }

    [Fact]
    public void J34_ALeaderboardRowOrAReportShowsThatPlayersInfo()
    {
        SignIn(1000);
        CharacterRecord bot = BotBeatMe(), top;
        lock (Server.State) top = Server.State.ArenaRanking()[0].Key;
        RegisterInfoView();
        OpenLobby();
        Lobby("board").transform.GetChild(0).FindChild("btn-check-info").SendMessage("OnClick");
        Assert.True(Run(delegate() { return PlayerCheckInfoRoot.isInstanced && Info<UILabel>("info-Name").text == top.Name; }));
        Assert.Equal("Lv" + ModelCharacter.CalculateLevelFromEXP(top.Exp), Info<UILabel>("info-Level").text);
        Assert.StartsWith("Equip/weapon/", Info<UISprite>("slot-weapon").spriteName);
        Assert.Equal(top.ClassKey.ToUpper(), ModelOpponent.Instance.Opponent.ClassType.ToString());
        Lobby("reports").transform.GetChild(0).SendMessage("OnClick");
        Assert.True(Run(delegate() { return Info<UILabel>("info-Name").text == bot.Name; }));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PlayerCheckInfoRoot>());
    }
}
