// The arena lobby, the fight, buying attack turns and other players' info, against the server stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using GameServer;

/// <summary>
/// Each test edits the shared Server.State under its lock before the game starts, then drives the
/// client through scenes that the SceneBuilders delegates below build on demand.
/// </summary>
public class ArenaTests : GameTest
{
    /// <summary>
    /// Set by SignIn; tests read the server-side values through these fields, always under the
    /// Server.State lock.
    /// </summary>
    AccountRecord account;
    CharacterRecord me;
    /// <summary>
    /// Root of the built Engagement scene, assigned by BuildEngagement and cleared by OpenLobby, so
    /// a stale scene never satisfies the wait for a new one.
    /// </summary>
    GameObject lobby;

    /// <summary>A child object with components (by class name); under an inactive root or a prefab it gets no messages yet.</summary>
    static GameObject Child(Transform parent, string name, params string[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        // Components are added by class name in the order given, so a component can find the ones
        // listed before it when it is set up.
        foreach (string c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>
    /// Object names double as lookup paths: Lobby, Info and FindOpponentRow find these labels by
    /// the names given here.
    /// </summary>
    static UILabel Label(Transform parent, string name) { return Child(parent, name, "UILabel").GetComponent<UILabel>(); }

    /// <summary>An object of the Engagement scene by its path under the scene root.</summary>
    GameObject Lobby(string path) { return lobby.transform.FindChild(path).gameObject; }

    /// <summary>
    /// The path is relative to the PlayerCheckInfoRoot singleton, so callers first wait for
    /// PlayerCheckInfoRoot.isInstanced, as the info test does before calling it.
    /// </summary>
    static T Info<T>(string path) where T : Component { return PlayerCheckInfoRoot.Instance.transform.FindChild(path).GetComponent<T>(); }

    /// <summary>Signs in with a warrior of this EXP (level 5 from 1000) and these arena turns, after the setup changed the server.</summary>
    void SignIn(int exp, int turns = 5, Action setup = null)
    {
        lock (Server.State)
        {
            // Eight hex characters of a fresh GUID make each test's email unique, so every test
            // gets a new account and character.
            account = Server.State.NewAccount("arena" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            me = Server.State.NewCharacter(account, "Hero", "warrior");
            me.Exp = exp;
            me.RankGameAvailable = turns;
            account.Rated = true;
            // Setup runs after the character exists and still inside the lock, so it can read and
            // reorder ranks with me already in the ranking.
            if (setup != null) setup();
        }
        // The new account's email and token go into the client's prefs before StartGame is called.
        PlayerPrefsX.SetString("email", account.Email);
        PlayerPrefsX.SetString("token", account.Token);
        StartGame();
    }

    /// <summary>Loads the Map (its MapScene and arena button) and taps the arena button once the map's data is in.</summary>
    void TapArena()
    {
        // Captured by the builder delegate and still null until the Map scene is built, which the
        // wait below relies on.
        MapTopBtn arena = null;
        SceneBuilders["Map"] = delegate() {
            GameObject map = SceneObjects.Object("MapScene", null, typeof(MapScene));
            arena = Child(map.transform, "arena", "MapTopBtn").GetComponent<MapTopBtn>();
            arena.m_btnName = "arena";
            map.SetActive(true);
        };
        Application.LoadLevel("Map");
        // The button's existence alone is not enough: the tap waits until ServerHelper has no
        // request in flight, so the map's data has arrived.
        Assert.True(Run(delegate() { return arena != null && !MonoSingleton<ServerHelper>.Instance.m_IsRequesting; }));
        arena.SendMessage("OnSelect");
    }

    /// <summary>
    /// C# locks are re-entrant for the same thread, so Bot can be called from a SignIn setup that
    /// already holds Server.State.
    /// </summary>
    static CharacterRecord Bot(string name) { lock (Server.State) return Server.State.ArenaRanking().Find(e => e.Key.Name == name).Key; }

    /// <summary>A finished game where the bot attacked the player and won, so the player may take revenge.</summary>
    CharacterRecord BotBeatMe(string name = "Bot 1")
    {
        lock (Server.State)
        {
            CharacterRecord bot = Bot(name);
            // The result "win" is from the attacker's side; the lobby shows the same game to the
            // player as "Defend Lose". Ranks are copied as they are at this moment.
            Server.State.ArenaGames.Add(new ArenaGame { Id = Server.State.NewId("arena"), Attacker = bot, Defender = me, Result = "win",
                CanRevenge = true, AttackerRank = bot.Rank, DefenderRank = me.Rank });
            return bot;
        }
    }

    /// <summary>Opens the Engagement scene (from the map's arena button, unless it is loading already) and waits for AllArenaInfo.</summary>
    void OpenLobby(bool tap = true)
    {
        // Cleared first so the wait below ends only once BuildEngagement has run again for this
        // visit.
        lobby = null;
        SceneBuilders["Engagement"] = BuildEngagement;
        // Pass tap = false when the Engagement scene is already loading, as after the reward
        // screen's map button.
        if (tap) TapArena();
        // Besides the scene, the loading screen must be gone. Any alert text goes into the failure
        // message to show why the lobby did not open.
        Assert.True(Run(delegate() { return lobby != null && Global.DestroyLoadingImmediate && !LoadingScene.isInstanced; }), "lobby: " + AlertText);
    }

    /// <summary>The Engagement scene: labels, leaderboard and report tables with their row prefabs, reward labels, fight
    /// button and opponent frame (4 rows and a close button, hidden until a search shows it), buy-turn button.</summary>
    void BuildEngagement()
    {
        // Assigning lobby here is what lets OpenLobby's wait finish.
        GameObject root = lobby = SceneObjects.Object("Engagement", null, typeof(EngagementScene), typeof(EngagementReward));
        Transform t = root.transform;
        EngagementScene s = root.GetComponent<EngagementScene>();
        s.m_CharacterRank = Label(t, "CharacterRank");
        s.m_CharacterGamePlayed = Label(t, "GamePlayed");
        s.m_leaderboardItemParent = Child(t, "board", "UITable");
        s.m_arenaReportItemParent = Child(t, "reports", "UITable");
        // Row prefabs get children named as the tests look them up (lb-rank, btn-check-info,
        // lb-btn-revenge and so on).
        s.m_leaderboardItemPrefab = Host.MakePrefab(new GameObject("BoardRow"));
        s.m_leaderboardItemPrefab.AddComponent<EngagementLeaderBroadItem>();
        foreach (string n in new[] { "lb-rank", "lb-level", "lb-name" }) Label(s.m_leaderboardItemPrefab.transform, n);
        Child(s.m_leaderboardItemPrefab.transform, "icon-class", "UISprite");
        Child(s.m_leaderboardItemPrefab.transform, "btn-check-info", "EngagementCheckInfoButton");
        s.m_arenaReportItemPrefab = Host.MakePrefab(new GameObject("ReportRow"));
        s.m_arenaReportItemPrefab.AddComponent<EngagementArenaReportItem>();
        Label(s.m_arenaReportItemPrefab.transform, "lb");
        // The revenge button starts hidden. The lobby test expects it to be shown for a report the
        // player can avenge.
        Child(s.m_arenaReportItemPrefab.transform, "lb-btn-revenge", "EngagementRevengeBtn").SetActive(false);
        EngagementReward reward = root.GetComponent<EngagementReward>();
        // Every public UILabel field of EngagementReward gets a label named after the field, which
        // is why the tests find reward labels by field names such as m_lb1st and
        // m_lbTimeCountDown.
        foreach (System.Reflection.FieldInfo f in typeof(EngagementReward).GetFields()) if (f.FieldType == typeof(UILabel)) f.SetValue(reward, Label(t, f.Name));
        GameObject frame = Child(t, "FindOpponent", "EngagementFindOpponentFrame");
        EngagementFindOpponentFrame rows = frame.GetComponent<EngagementFindOpponentFrame>();
        rows.m_OpponentRows = new List<GameObject>();
        // Four opponent rows. FindOpponentRow scans these, skipping inactive ones and the close
        // button, which has no lb-Name.
        for (int i = 0; i < 4; i++)
        {
            GameObject row = Child(frame.transform, "row" + i);
            foreach (string n in new[] { "lb-level", "lb-Name", "lb-rank", "lb-class" }) Label(row.transform, n);
            Child(row.transform, "btn-select", "EngagementSelectOpponentBtn");
            rows.m_OpponentRows.Add(row);
        }
        Child(frame.transform, "btn-close", "EngagementCloseBtn");
        frame.SetActive(false);
        // The fight button needs the frame reference to show the search results in it.
        Child(t, "btn-fight", "EngagementFightBtn").GetComponent<EngagementFightBtn>().m_FindOpponentFrame = frame;
        Child(t, "btn-buy-turn", "EngagementBuyAttackTurnBtn");
        // Activated last, after every reference is set, because children under an inactive root
        // receive no messages until then.
        root.SetActive(true);
    }

    /// <summary>The RootInfoView prefab (model loader, stat panel, name and level labels, gear slots) and the class models.</summary>
    static void RegisterInfoView()
    {
        GameObject model = Host.MakePrefab(new GameObject("Model"));
        model.AddComponent<SkinnedMeshRenderer>();
        model.AddComponent<PlayerAvatarLoader>();
        // One model prefab is registered under every class name, so the info view can load a model
        // whatever the shown player's class.
        foreach (string c in Enum.GetNames(typeof(CharacterClassType))) Host.RegisterPrefab("Prefabs/CharacterPersonal/" + c, model);
        GameObject root = Host.MakePrefab(new GameObject("RootInfoView"));
        PlayerCheckInfoRoot info = root.AddComponent<PlayerCheckInfoRoot>();
        info.m_Model = Child(root.transform, "ModelCamera", "Camera", "PlayerModelLoader").GetComponent<PlayerModelLoader>();
        info.m_Model.isCheckInfo = true;
        info.m_Model.m_AnchorCamera = Child(root.transform, "UICamera", "Camera").GetComponent<Camera>();
        info.m_Model.m_PlayerAnchor = Child(root.transform, "anchor").transform;
        Child(root.transform, "info-stats", "UILabel", "PlayerInfoPanel");
        // The name and level labels use the same component; m_levelName selects which value each
        // one shows.
        foreach (string n in new[] { "Name", "Level" }) Child(root.transform, "info-" + n, "UILabel", "PlayerLevelLabel").GetComponent<PlayerLevelLabel>().m_levelName = n;
        foreach (string n in new[] { "weapon", "armor", "amulet", "helmet", "shoes", "avatar" })
        {
            // One slot per gear type, each with a bg sprite child. The info test checks that the
            // weapon slot shows an "Equip/weapon/" sprite.
            GameObject slot = Child(root.transform, "slot-" + n, "UISprite", "UIToggle", "PlayerInfoItemSlot");
            slot.GetComponent<PlayerInfoItemSlot>().m_SlotType = n;
            Child(slot.transform, "bg", "UISprite");
        }
        Host.RegisterPrefab("Prefabs/UI/RootInfoView", root);
    }

    [Fact]
    public void TheLobbyShowsLeaderboardReportsAndRewardsAndTheSeasonEndPaysTheRewards()
    {
        CharacterRecord bot = null;
        int count = 0;
        SignIn(1000, 5, delegate() {
            bot = BotBeatMe();
            // Swaps ranks with the current leader so the player is rank 1 and the leader takes the
            // player's old rank.
            CharacterRecord top = Server.State.ArenaRanking()[0].Key;
            top.Rank = me.Rank;
            me.Rank = 1;
            // The board shows at most 20 rows, so the expected row count is capped there.
            count = Math.Min(20, Server.State.ArenaRanking().Count);
        });
        // The season ends 3 seconds after setup, so the payout happens while the lobby is open.
        lock (Server.State) Server.State.ArenaSeasonEnd = DateTime.UtcNow.AddSeconds(3);
        OpenLobby();
        Assert.Equal("Your rank: 1", Lobby("CharacterRank").GetComponent<UILabel>().text);
        // Reads as games played out of turns available: none played of the 5 given.
        Assert.Equal("0/5", Lobby("GamePlayed").GetComponent<UILabel>().text);
        Transform board = Lobby("board").transform;
        Assert.Equal(count, board.childCount);
        // As rank 1, the player's own row heads the board.
        Assert.Equal(me.Id, board.GetChild(0).FindChild("btn-check-info").GetComponent<EngagementCheckInfoButton>().m_ID);
        Transform report = Lobby("reports").transform.GetChild(0);
        Assert.Equal("Defend Lose", report.FindChild("lb").GetComponent<UILabel>().text);
        Assert.Equal(bot.Id, report.FindChild("lb-btn-revenge").GetComponent<EngagementRevengeBtn>().OpponentID);
        Assert.True(report.FindChild("lb-btn-revenge").gameObject.activeSelf);
        Assert.Equal("x100", Lobby("m_lb1st").GetComponent<UILabel>().text);
        Assert.Equal("x2", Lobby("m_lb151To200").GetComponent<UILabel>().text);
        // Rank 1 pays the x100 reward shown above, so the gems go from 50 to 150.
        Assert.True(Run(delegate() { lock (Server.State) return account.Gem == 50 + 100; }));
        // After the payout the countdown shows the next season's time, starting just under 168
        // hours.
        Assert.True(Run(delegate() { return Lobby("m_lbTimeCountDown").GetComponent<UILabel>().text.StartsWith("Reward: 167:59:"); }));
    }

    [Fact]
    public void TheArenaIsLockedBelowLevel5()
    {
        // 999 EXP is one short of the 1000 that level 5 needs.
        SignIn(999);
        TapArena();
        Assert.Equal("Arena Lock", AlertText);
        RunFrames(10);
        // The arena stays locked: no loading scene appears in the frames after the alert.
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
        // The alert is dismissed before the revenge tap so the second alert can be read.
        PressAlert("OK");
        Lobby("reports").transform.GetChild(0).FindChild("lb-btn-revenge").gameObject.SendMessage("OnClick");
        Assert.Equal("Out of game", AlertText);
        RunFrames(10);
        // Neither refusal created a game with the player as attacker.
        lock (Server.State) Assert.DoesNotContain(Server.State.ArenaGames, g => g.Attacker == me);
    }

    [Fact]
    public void BuyingAnAttackTurnSpendsTwoGems_AndIsRefusedWithoutThem()
    {
        SignIn(1000);
        OpenLobby();
        Lobby("btn-buy-turn").SendMessage("OnClick");
        Assert.Equal("Engagement Buy Attack Turn", AlertText);
        PressAlert("Yes");
        // One bought turn raises the 5 available turns to 6, and the 50 gems drop by 2 to 48, on
        // both client and server.
        Assert.True(Run(delegate() { return Account.Instance.CurrentCharacter.ArenaGameAvailable == 6; }));
        Assert.Equal("0/6", Lobby("GamePlayed").GetComponent<UILabel>().text);
        Assert.Equal(48, Account.Instance.Gem);
        lock (Server.State)
        {
            Assert.Equal(6, me.RankGameAvailable);
            Assert.Equal(48, account.Gem);
            // One gem is below the price of 2, so the next purchase must be refused.
            account.Gem = 1;
        }
        Lobby("btn-buy-turn").SendMessage("OnClick");
        PressAlert("Yes");
        Assert.True(Run(delegate() { return AlertText == "Not enough gem"; }));
        // The refused purchase leaves the turns at 6.
        lock (Server.State) Assert.Equal(6, me.RankGameAvailable);
    }

    [Fact]
    public void ALeaderboardRowOrAReportShowsThatPlayersInfo()
    {
        SignIn(1000);
        // The revenge game is added after sign-in. The lobby fetches its data only when it opens,
        // so the report still appears.
        CharacterRecord bot = BotBeatMe(), top;
        lock (Server.State) top = Server.State.ArenaRanking()[0].Key;
        // The info view's prefabs must be registered before any check-info tap instantiates them.
        RegisterInfoView();
        OpenLobby();
        Lobby("board").transform.GetChild(0).FindChild("btn-check-info").SendMessage("OnClick");
        Assert.True(Run(delegate() { return PlayerCheckInfoRoot.isInstanced && Info<UILabel>("info-Name").text == top.Name; }));
        // The expected level is computed from the same EXP with the client's own formula.
        Assert.Equal("Lv" + ModelCharacter.CalculateLevelFromEXP(top.Exp), Info<UILabel>("info-Level").text);
        Assert.StartsWith("Equip/weapon/", Info<UISprite>("slot-weapon").spriteName);
        // The server's class key, upper-cased, matches the CharacterClassType name the client
        // parsed.
        Assert.Equal(top.ClassKey.ToUpper(), ModelOpponent.Instance.Opponent.ClassType.ToString());
        // Tapping the report row itself, not its revenge button, opens the attacker's info.
        Lobby("reports").transform.GetChild(0).SendMessage("OnClick");
        Assert.True(Run(delegate() { return Info<UILabel>("info-Name").text == bot.Name; }));
        // The second tap reuses the single info root rather than creating another.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PlayerCheckInfoRoot>());
    }
    /// <summary>The classes' hero prefabs, the "<CLASS>_Opp" opponent prefabs (Opponent, OpponentWitch or OpponentTaoist with
    /// AIController and AIChaos), the opponent's health bar prefab and the Game-Arena scene: arena walls, the battle scene in
    /// Arena mode and the ArenaManager with its timer label.</summary>
    void RegisterArena()
    {
        foreach (CharacterClassType cls in new[] { CharacterClassType.WARRIOR, CharacterClassType.WITCH, CharacterClassType.TAOIST })
        {
            Battle.RegisterPlayer(cls);
            // Opponent prefabs are registered under CHARACTER_PREFAS plus "<CLASS>_Opp" for each
            // of the three classes.
            GameObject g = Host.MakePrefab(new GameObject(cls + "_Opp"));
            g.tag = "Enemy";
            foreach (Type c in new[] { typeof(Rigidbody), typeof(CapsuleCollider), typeof(Animation), typeof(AudioSource), typeof(MovementMotor),
                typeof(EnemyTrigger), typeof(AIController), typeof(AIChaos), typeof(PlayerSound) }) g.AddComponent(c.Name);
            Opponent o = (Opponent)g.AddComponent(cls == CharacterClassType.WITCH ? "OpponentWitch" : cls == CharacterClassType.TAOIST ? "OpponentTaoist" : "Opponent");
            // AIChaos acts on the opponent component added just above.
            g.GetComponent<AIChaos>().m_AI = o;
            o.CharClass = cls;
            o.Sound = g.GetComponent<PlayerSound>();
            Transform t = g.transform;
            o.m_Shadow = Child(t, "Shadow").transform;
            o.m_BodyPos = Child(t, "Body").transform;
            o.m_HeadPos = Child(t, "Head").transform;
            o.WeaponParent = Child(t, "WeaponParent").transform;
            Func<string, ParticleSystem> particles = delegate(string n) { return Child(t, n, "ParticleSystem").GetComponent<ParticleSystem>(); };
            o.Chaos = particles("Chaos");
            o.Slide = particles("Slide");
            o.Heal = particles("Heal");
            o.m_WalkingEffect = particles("Walking");
            o.m_AniSlash = particles("Slash");
            o.WeaponEffects = new[] { particles("Effect1"), particles("Effect2"), particles("Effect3") };
            o.m_GOAudioFootsteps = Child(t, "Footsteps", "AudioSource").GetComponent<AudioSource>();
            o.Circle = Child(t, "Circle", "Renderer", "AnimationPlane").GetComponent<AnimationPlane>();
            // The selection circle gets one frame, loaded from Resources.
            o.Circle.frames = new[] { (Texture)Resources.Load("Effects/circle", typeof(Texture)) };
            o.m_Skin = Child(t, "Skin", "SkinnedMeshRenderer", "PlayerAvatarLoader").GetComponent<SkinnedMeshRenderer>();
            if (o is OpponentWitch)
            {
                // The witch and taoist subclasses each get their class controller, which points
                // back at the opponent as its player.
                WitchController w = ((OpponentWitch)o).m_Witch = g.AddComponent<WitchController>();
                w.m_Player = o;
                w.m_HandLeft = Child(t, "HandLeft", "AudioSource").transform;
                w.m_HandRight = Child(t, "HandRight").transform;
            }
            if (o is OpponentTaoist) (((OpponentTaoist)o).m_Taoist = g.AddComponent<TaoistController>()).m_Player = o;
            Host.RegisterPrefab(Constants.CHARACTER_PREFAS + cls + "_Opp", g);
        }
        GameObject bar = Host.MakePrefab(new GameObject("OpponentAvatar"));
        bar.AddComponent<UISprite>();
        OpponentHpBar hp = bar.AddComponent<OpponentHpBar>();
        hp.Foreground = Child(bar.transform, "Foreground", "UISprite");
        hp.m_NameLb = Label(bar.transform, "lb-name");
        Host.RegisterPrefab("Prefabs/UI/OpponentAvatar", bar);
        SceneBuilders["Game-Arena"] = delegate() {
            GameObject walls = SceneObjects.Object("Walls", null);
            // Four walls tagged ArenaWall, 20 units out on each side, enclose the field. The
            // time-limit test puts the hero at z = -25, beyond the south wall.
            foreach (Vector3 at in new[] { new Vector3(0, 0, 20), new Vector3(0, 0, -20), new Vector3(20, 0, 0), new Vector3(-20, 0, 0) })
            {
                GameObject w = Child(walls.transform, "Wall", "BoxCollider");
                w.tag = "ArenaWall";
                w.transform.localPosition = at;
            }
            walls.SetActive(true);
            // The shared battle scene is built in Arena mode before the ArenaManager that runs the
            // timer.
            Battle.BuildGame(GameMode.Arena);
            GameObject manager = SceneObjects.Object("ArenaManager", null, typeof(ArenaManager));
            manager.GetComponent<ArenaManager>().TimerLabel = Label(manager.transform, "lb-timer");
            // The timer label starts hidden. The time-limit test reads "00:00" from it at the end.
            manager.GetComponent<ArenaManager>().TimerLabel.gameObject.SetActive(false);
            manager.SetActive(true);
        };
    }

    /// <summary>Signs in with this EXP, ranked right below the bot (so the bot is among the opponents found), and opens the lobby.</summary>
    CharacterRecord SignInBelow(string name, int exp)
    {
        CharacterRecord bot = null;
        SignIn(exp, 5, delegate() {
            bot = Bot(name);
            // Everyone ranked below the bot moves down one to free the slot right under it.
            // Example: with the bot at 4, ranks 5 and 6 become 6 and 7, and the player takes 5.
            foreach (KeyValuePair<CharacterRecord, AccountRecord> e in Server.State.ArenaRanking()) if (e.Key.Rank > bot.Rank) e.Key.Rank++;
            me.Rank = bot.Rank + 1;
        });
        RegisterArena();
        OpenLobby();
        return bot;
    }

    /// <summary>Fight, then the found opponent's row with this name: its rank label and select button.</summary>
    Transform FindOpponentRow(string name)
    {
        Lobby("btn-fight").SendMessage("OnClick");
        // A non-empty name in the first row marks that the search results have arrived.
        Assert.True(Run(delegate() { return Lobby("FindOpponent/row0/lb-Name").GetComponent<UILabel>().text != ""; }));
        foreach (Transform r in Lobby("FindOpponent").transform)
            if (r.gameObject.activeSelf && r.FindChild("lb-Name") != null && r.FindChild("lb-Name").GetComponent<UILabel>().text == name) return r;
        return null;
    }

    /// <summary>Runs until the arena battle is running against the opponent.</summary>
    static Opponent ArenaStarted()
    {
        Assert.True(Run(delegate() { return MonoSingleton<GameScene>.isInstanced && GameScene.Instance.State == GameState.Running; }), "no fight: " + AlertText);
        // The first listed enemy is the arena opponent.
        return (Opponent)Global.m_Enemies[0];
    }

    [Fact]
    public void AFoundOpponentIsFoughtAndItsDeathIsAWinThatSwapsTheRanks()
    {
        CharacterRecord bot = SignInBelow("Bot 4", 21000);
        // Ranks are copied before the fight so the swap can be checked afterwards.
        int botRank = bot.Rank, myRank = me.Rank;
        Transform row = FindOpponentRow(bot.Name);
        Assert.Equal(botRank.ToString(), row.FindChild("lb-rank").GetComponent<UILabel>().text);
        row.FindChild("btn-select").SendMessage("OnClick");
        Opponent foe = ArenaStarted();
        Assert.Equal(bot.Name, ModelOpponent.Instance.Opponent.Name);
        Assert.NotNull(foe.GetComponent<AIController>().m_Target);
        Player hero = GameScene.Instance.getPlayer;
        Assert.True(Battle.Fight(delegate() { return Battle.Reported("victory"); }), "state " + GameScene.Instance.State);
        Assert.Equal(CharState.Dead, foe.CState);
        // The hero lost HP, so the opponent fought back before dying.
        Assert.True(hero.CurrentHP < hero.MaxHP);
        // After the win the player takes the bot's old rank, and the bot takes the player's.
        Assert.Equal(botRank, Account.Instance.CurrentCharacter.Rank);
        Assert.Contains(": " + botRank, MonoSingleton<RewardSystem>.Instance.m_SubLb.text);
        lock (Server.State)
        {
            Assert.Equal(botRank, me.Rank);
            Assert.Equal(myRank, bot.Rank);
            // The fight used one of the 5 turns.
            Assert.Equal(4, me.RankGameAvailable);
            // A win adds 200 gold to the account's 1000; the lose test expects 50 instead.
            Assert.Equal(1000 + 200, account.Gold);
            Assert.Equal(10, account.Honor);
            Assert.True(bot.ArenaNotification);
            // The win raises the gems from 50 to 51.
            Assert.Equal(51, account.Gem);
        }
        // The reward screen's map button leads back into the lobby, so OpenLobby below only waits
        // and does not tap.
        UnityEngine.Object.FindObjectOfType<RewardButton>().transform.parent.FindChild("btn-map").SendMessage("OnSelect");
        OpenLobby(false);
        Assert.Equal("Attack Win", Lobby("reports").transform.GetChild(0).FindChild("lb").GetComponent<UILabel>().text);
    }

    [Fact]
    public void ALostRevengeFightIsReportedAsALoss()
    {
        CharacterRecord bot = null;
        SignIn(1000, 5, delegate() { bot = BotBeatMe(); });
        int botRank = bot.Rank, myRank = me.Rank;
        RegisterArena();
        OpenLobby();
        // The revenge button starts a fight against the bot from the report, with no search.
        Lobby("reports").transform.GetChild(0).FindChild("lb-btn-revenge").SendMessage("OnClick");
        Opponent foe = ArenaStarted();
        Player hero = GameScene.Instance.getPlayer;
        // The hero stands still; the running opponent is carried up to it, as physics would move it.
        Assert.True(Run(delegate() {
            // Worked example: hero at the origin and foe at (0, 0, 10) puts the foe at (0, 0,
            // 2.5).
            if (foe.CState == CharState.Run) foe.CurrentPosition = hero.CurrentPosition + (foe.CurrentPosition - hero.CurrentPosition).normalized * 2.5f;
            return Battle.Reported("lose");
        }, 60f));
        Assert.Equal(CharState.Dead, hero.CState);
        lock (Server.State)
        {
            // A loss leaves both ranks as they were.
            Assert.Equal(botRank, bot.Rank);
            Assert.Equal(myRank, me.Rank);
            // A loss still pays 50 gold.
            Assert.Equal(1000 + 50, account.Gold);
            ArenaGame g = Server.State.ArenaGames.FindLast(x => x.Attacker == me);
            Assert.Equal("lose", g.Result);
            // Revenge is used up: the original game can no longer be avenged.
            Assert.False(Server.State.ArenaGames.Find(x => x.Defender == me).CanRevenge);
        }
    }

    [Fact]
    public void AtTheTimeLimitTheFightIsLost_WithSuppliesDroppedEvery19Seconds()
    {
        SignInBelow("Bot 2", 1000);
        FindOpponentRow("Bot 2").FindChild("btn-select").SendMessage("OnClick");
        ArenaStarted();
        Player hero = GameScene.Instance.getPlayer;
        // The hero keeps away, outside the walls where supplies fall; the opponent stays where it is put (no physics).
        hero.CurrentPosition = new Vector3(0, 0, -25);
        // Runs in 0.1-second steps for up to 60 seconds until a loss is reported.
        Assert.True(Host.RunUntil(delegate() { return Battle.Reported("lose"); }, 60f, 0.1f));
        Assert.Equal("00:00", UnityEngine.Object.FindObjectOfType<ArenaManager>().TimerLabel.text);
        // The hero took no damage while kept away, so the loss comes from the timer.
        Assert.Equal(hero.MaxHP, hero.CurrentHP);
        // Four supplies had dropped by the time the timer ran out.
        Assert.Equal(4, MonoSingleton<ItemManager>.Instance.itemsList.Count);
        lock (Server.State) Assert.Equal("lose", Server.State.ArenaGames.FindLast(x => x.Attacker == me).Result);
    }
}
