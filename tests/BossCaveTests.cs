// The boss cave lobby, boosts, turns, boss point exchange, the party and the co-op boss stage.
using System;
using GameServer;
using UnityEngine;
using Xunit;

public class BossCaveTests : GameTest
{
    /// <summary>
    /// Each scene field is filled by its builder when that scene loads, so it stays null until
    /// then; FightStage waits on chooser being non-null for this reason.
    /// </summary>
    BossCaveScene cave;
    BossCaveBoost boost;
    BossCaveWorld world;
    BossCaveFriend friends;
    BossCaveInvite invite;
    GameObject friendBtn, worldBtn, buyTurn;
    BossCaveExchange exchange;
    BossStageChooser chooser;
    /// <summary>
    /// The server-side records of the signed-in player, set by SignIn; they are shared with the
    /// running server, so tests read them only inside lock (Server.State).
    /// </summary>
    AccountRecord account;
    CharacterRecord hero;

    public BossCaveTests()
    {
        // The scene builders are keyed by scene name and run from the base class's scene-load
        // hook, after the alert popup is added, whenever that scene loads.
        SceneBuilders["BossCave"] = BuildBossCave;
        SceneBuilders["BossStage"] = BuildBossStage;
        SceneBuilders["Game-Coop"] = BuildCoop;
    }

    /// <summary>An ally row (BossCaveWorldCharacter) on go: name, class, level and party labels and the select button.</summary>
    static BossCaveWorldCharacter AllyRow(GameObject go)
    {
        BossCaveWorldCharacter row = go.AddComponent<BossCaveWorldCharacter>();
        row.m_CharName = Battle.Add<UILabel>(go.transform, "name");
        row.m_Class = Battle.Add<UILabel>(go.transform, "class");
        row.m_Level = Battle.Add<UILabel>(go.transform, "level");
        row.m_Party = Battle.Add<UILabel>(go.transform, "party");
        row.m_Btn = Battle.Add<UIButton>(go.transform, "select");
        row.m_Btn.gameObject.AddComponent<BoxCollider>();
        return row;
    }

    /// <summary>The BossCave scene: the lobby labels and leaderboard, boosts, turn and exchange buttons, the party
    /// icons with the invite menu, and the world and friend ally frames.</summary>
    void BuildBossCave()
    {
        GameObject root = SceneObjects.Object("BossCave", null, typeof(BossCaveScene), typeof(BossCaveBoost), typeof(BossCaveExchange));
        cave = root.GetComponent<BossCaveScene>();
        cave.m_CharacterRank = Battle.Add<UILabel>(root.transform, "rank");
        cave.m_CharacterGamePlayed = Battle.Add<UILabel>(root.transform, "played");
        cave.m_CharacterBP = Battle.Add<UILabel>(root.transform, "bp");
        cave.m_leaderboardItemParent = Battle.Add<UITable>(root.transform, "leaderboard").gameObject;
        // The leaderboard item's child names (lb-rank, lb-level, lb-name, icon-class,
        // btn-check-info) are the paths the lobby test looks up with FindChild on each spawned
        // row.
        GameObject item = cave.m_leaderboardItemPrefab = Host.MakePrefab(new GameObject("LeaderboardItem"));
        item.AddComponent<EngagementLeaderBroadItem>();
        foreach (string label in new[] { "lb-rank", "lb-level", "lb-name" }) Battle.Add<UILabel>(item.transform, label);
        Battle.Add<UISprite>(item.transform, "icon-class");
        Battle.Add<EngagementCheckInfoButton>(item.transform, "btn-check-info");
        boost = root.GetComponent<BossCaveBoost>();
        boost.m_HealthCount = Battle.Add<UILabel>(root.transform, "boost-hp");
        boost.m_AttackCount = Battle.Add<UILabel>(root.transform, "boost-atk");
        exchange = root.GetComponent<BossCaveExchange>();
        // With 10 per exchange, BossPointsAreExchangedForHonor starts at 15 BP: the first exchange
        // leaves 5 BP and 10 honor, and the second is refused because 5 is below 10.
        exchange.amount = 10;
        buyTurn = SceneObjects.Object("BuyTurn", root.transform);
        // The buy-turn behaviour is added by its type name, and WithNoGamesLeft drives it with
        // SendMessage("OnClick") rather than through a typed reference.
        buyTurn.AddComponent("BossCaveBuyAttackTurnBtn");

        GameObject party = SceneObjects.Object("Party", root.transform, typeof(BossCaveInvite));
        invite = party.GetComponent<BossCaveInvite>();
        invite.m_Icon1 = Battle.Add<UISprite>(party.transform, "icon1");
        invite.m_Icon2 = Battle.Add<UISprite>(party.transform, "icon2");
        invite.m_Icon3 = Battle.Add<UISprite>(party.transform, "icon3");
        invite.m_InviteFrame = SceneObjects.Object("InviteMenu", root.transform);
        friendBtn = SceneObjects.Object("friend", invite.m_InviteFrame.transform, typeof(BossCaveInvitePlayerBtn));
        friendBtn.GetComponent<BossCaveInvitePlayerBtn>().m_btnName = "friend";
        worldBtn = SceneObjects.Object("world", invite.m_InviteFrame.transform, typeof(BossCaveInvitePlayerBtn));
        worldBtn.GetComponent<BossCaveInvitePlayerBtn>().m_btnName = "world";

        GameObject worldObj = SceneObjects.Object("World", root.transform, typeof(BossCaveWorld));
        world = worldObj.GetComponent<BossCaveWorld>();
        world.m_Child = SceneObjects.Object("WorldFrame", worldObj.transform);
        world.m_Price = Battle.Add<UILabel>(world.m_Child.transform, "price");
        world.m_GemIcon = Battle.Add<UISprite>(world.m_Child.transform, "gem").gameObject;
        // There are three world ally rows; the party test picks any of them that is active and has
        // its select button enabled.
        world.m_Characters = new BossCaveWorldCharacter[3];
        for (int i = 0; i < 3; i++)
        {
            world.m_Characters[i] = AllyRow(SceneObjects.Object("ally" + i, world.m_Child.transform));
            // Each world row's m_Parent is the world frame itself, while the friend rows below are
            // cloned from a prefab under the friend list table.
            world.m_Characters[i].m_Parent = world.m_Child;
        }

        GameObject friendObj = SceneObjects.Object("Friends", root.transform, typeof(BossCaveFriend));
        friends = friendObj.GetComponent<BossCaveFriend>();
        friends.m_Child = SceneObjects.Object("FriendFrame", friendObj.transform);
        friends.m_Parent = Battle.Add<UITable>(friends.m_Child.transform, "list").gameObject;
        friends.m_Prefab = Host.MakePrefab(new GameObject("FriendRow"));
        // Setting up the prefab once is enough, because each friend row cloned from it carries the
        // labels and the select button with its collider.
        AllyRow(friends.m_Prefab);

        // The objects are activated last, once every field above has been assigned.
        foreach (GameObject go in new[] { root, buyTurn, party, friendBtn, worldBtn, worldObj, friendObj }) go.SetActive(true);
    }

    /// <summary>The BossStage scene: the chooser's stage buttons "1" and "2" and the stage frame with its labels.</summary>
    void BuildBossStage()
    {
        GameObject root = SceneObjects.Object("Stages", null, typeof(BossStageChooser));
        chooser = root.GetComponent<BossStageChooser>();
        // The stage buttons are named "1" and "2" because FightStage finds button "2" by that name
        // and passes the same string to StageClicked.
        for (int i = 1; i <= 2; i++) Battle.Node(root.transform, i.ToString(), typeof(BoxCollider), typeof(UIButton));
        GameObject frame = SceneObjects.Object("StageFrame", null, typeof(BossStageFrame));
        BossStageFrame f = chooser.m_Frame = frame.GetComponent<BossStageFrame>();
        f.m_lbTitle = Battle.Add<UILabel>(frame.transform, "lb-title");
        f.m_lbBP = Battle.Add<UILabel>(frame.transform, "lb-bp");
        f.m_lbGold = Battle.Add<UILabel>(frame.transform, "lb-gold");
        root.SetActive(true);
    }

    /// <summary>The Game-Coop scene: the battle (co-op mode) whose reward panel has the "next" button in the revive slot and
    /// the rows player-1..3 with their labels and add-friend buttons; CoopManager, with the allies' bar anchor, is the one
    /// GameScene.Awake makes, after the hero, whose Start must come first.</summary>
    static void BuildCoop()
    {
        Battle.BuildGame(GameMode.Coop);
        // The ally bar anchor can only be set after BuildGame, since the CoopManager instance
        // exists only once the game scene has been built.
        CoopManager.Instance.m_CharAnchor = Battle.Node(null, "AllyBars");
        Transform panel = UnityEngine.Object.FindObjectOfType<RewardSystem>().transform;
        // The revive slot is reused as the "next" button, so pressing m_ReviveBtn after a win
        // loads the following stage rather than reviving.
        panel.FindChild("btn-revive").GetComponent<RewardButton>().m_Function = "next";
        for (int i = 1; i <= 3; i++)
        {
            Transform row = Battle.Node(panel, "player-" + i).transform;
            foreach (string label in new[] { "lb-name", "lb-damage", "lb-bp", "lb-gold" }) Battle.Add<UILabel>(row, label);
            Battle.Node(row, "lb-add_friend", typeof(BoxCollider), typeof(RewardButton)).GetComponent<RewardButton>().m_Function = "addfriend";
            // The result rows start inactive; after a loss the test checks that player-2 is still
            // hidden.
            row.gameObject.SetActive(false);
        }
    }

    /// <summary>The fight's prefabs: the hero, the allies, the bosses and minions of both boss stages, the ally bar and name tag.</summary>
    static void RegisterFighters()
    {
        Battle.RegisterPlayer(CharacterClassType.WARRIOR);
        Battle.RegisterPlayer(CharacterClassType.WITCH, "_Ally");
        Battle.RegisterPlayer(CharacterClassType.TAOIST, "_Ally");
        Battle.RegisterEnemy("Dote", typeof(BossDote));
        // Manu is cast back so its two hand nodes can be attached, and the energy ball prefab is
        // registered under the effect prefab folder.
        BossManu manu = (BossManu)Battle.RegisterEnemy("Manu", typeof(BossManu));
        manu.m_HandLeft = Battle.Node(manu.transform, "HandLeft").transform;
        manu.m_HandRight = Battle.Node(manu.transform, "HandRight").transform;
        GameObject ball = Host.MakePrefab(new GameObject("EnergyBall"));
        ball.AddComponent<BoxCollider>();
        ball.AddComponent<WeaponProjectile>();
        Host.RegisterPrefab(Constants.EFFECT_PREFABS + "EnergyBall", ball);
        Battle.RegisterEnemy("Imp", typeof(EnemyImp));
        GameObject shot = Host.MakePrefab(new GameObject("BatShot"));
        shot.AddComponent<BoxCollider>();
        shot.AddComponent<EwpProjectile>();
        ((EnemyRange)Battle.RegisterEnemy("BatDemon", typeof(EnemyBat))).ProjectilePrefab = shot.transform;
        Battle.RegisterEnemy("DemonBoar", typeof(EnemyBoar));
        Battle.RegisterEnemy("Lizard", typeof(EnemyLizard));
        GameObject bar = Host.MakePrefab(new GameObject("AllyAvatar"));
        bar.AddComponent<UISprite>();
        bar.AddComponent<TweenPosition>();
        // The ally bar's Foreground sprite is its own child node, and the bar and name tag are
        // registered under the UI prefab paths.
        bar.AddComponent<AllyHpBar>().Foreground = Battle.Node(bar.transform, "Foreground", typeof(UISprite));
        Host.RegisterPrefab("Prefabs/UI/AllyAvatar", bar);
        GameObject tag = Host.MakePrefab(new GameObject("AllyNameTag"));
        tag.AddComponent<UILabel>();
        tag.AddComponent<AllyNameTag>();
        Host.RegisterPrefab("Prefabs/UI/AllyNameTag", tag);
    }

    static RewardSystem Panel { get { return MonoSingleton<RewardSystem>.Instance; } }

    /// <summary>Fight: CreateParty, the stage chosen on BossStage, its fight pressed; runs until the co-op battle runs.</summary>
    void FightStage(string stage)
    {
        // FightStage needs a hero who has not cleared stage 1, because button "2" must still be
        // disabled when the chooser appears.
        cave.OnFightBtnClicked();
        Assert.True(Run(() => chooser != null && Application.loadedLevelName == "BossStage"), "no BossStage: " + AlertText);
        // Running one frame lets the chooser set up its buttons before the test reads their
        // enabled state.
        RunFrames(1);
        Assert.False(chooser.transform.FindChild("2").GetComponent<UIButton>().isEnabled);
        chooser.StageClicked(stage);
        chooser.m_Frame.OnFightBtnClick();
        // The stage counts as started only when the GameScene exists, its state is Running and the
        // co-op manager has started.
        Assert.True(Run(() => MonoSingleton<GameScene>.isInstanced && GameScene.Instance.State == GameState.Running && CoopManager.Instance.isStart), "no battle: " + AlertText);
    }

    /// <summary>Plays the co-op fight until done() holds: the hero as Battle.Fight plays it; the host carries each ally
    /// running at its target into reach and reports a flying witch orb's touch of a foe, as physics would.</summary>
    static bool CoopFight(Func<bool> done)
    {
        return Battle.Fight(delegate() {
            // Index 0 is the hero, which Battle.Fight already plays, so the loop covers only the
            // allies at indices 1 and up.
            for (int i = 1; i < Global.m_Players.Count; i++)
            {
                Player ally = Global.m_Players[i];
                Character foe = ally.GetComponent<AIController>().m_Target;
                // An ally is moved only while it is running toward a target; one that is
                // attacking, idle or without a target is left where it is.
                if (foe == null || ally.CState != CharState.Run) continue;
                Vector3 away = ally.CurrentPosition - foe.CurrentPosition;
                away.y = 0;
                // The ally is placed 2.5 units from its foe along the flat line it came from. When
                // the two positions coincide the offset is zero and would not normalize, so
                // Vector3.back is used instead.
                ally.CurrentPosition = foe.CurrentPosition + (away == Vector3.zero ? Vector3.back : away.normalized) * 2.5f;
            }
            foreach (PwpProjectile orb in UnityEngine.Object.FindObjectsOfType<PwpProjectile>())
            {
                // Orbs that are triggers are skipped. Any other orb hits its nearest foe once
                // within about 1.41 units (squared distance below 2), and the hit is reported as a
                // collider touch.
                Character foe = orb.isTrigger ? null : Battle.NearestFoe(orb.transform.localPosition);
                if (foe != null && (foe.CurrentPosition - orb.transform.localPosition).sqrMagnitude < 2f) Battle.Touch(foe.collider, orb);
            }
            return done();
        }, 120f);
    }

    /// <summary>Another player: an account with one character of the class.</summary>
    static CharacterRecord Other(string name, string classKey = "witch")
    {
        lock (Server.State)
        {
            // Eight hex digits of a fresh GUID keep each email unique on the server, which is
            // shared by every test.
            AccountRecord a = Server.State.NewAccount(name.ToLower() + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            return Server.State.BossToday(Server.State.NewCharacter(a, name, classKey));
        }
    }

    /// <summary>Signs in with a character of this EXP (2100: level 7), its boss cave records set by setup.</summary>
    void SignIn(int exp = 2100, Action<CharacterRecord> setup = null)
    {
        lock (Server.State)
        {
            // The account and character are created under the lock, and the setup callback runs
            // inside it as well, so the server sees the finished records before the login reads
            // them.
            account = Server.State.NewAccount("hero" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            hero = Server.State.BossToday(Server.State.NewCharacter(account, "Hero", "warrior"));
            hero.Exp = exp;
            if (setup != null) setup(hero);
        }
        // The stored email and token are what the login started by StartGame signs in with.
        PlayerPrefsX.SetString("email", account.Email);
        PlayerPrefsX.SetString("token", account.Token);
        StartGame();
    }

    /// <summary>Taps the map's boss button (MapTopBtn "boss").</summary>
    static void TapBossButton()
    {
        // The map's boss button is made on the spot and selected with OnSelect, the message that
        // MapTopBtn reacts to.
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
        // The lobby counts as loaded only once the rank label has text from the server and the
        // loading screen is gone.
        Assert.True(Run(() => cave && !string.IsNullOrEmpty(cave.m_CharacterRank.text) && !LoadingScene.isInstanced), "lobby did not load: " + AlertText);
    }

    static void Yes(Action action)
    {
        action();
        // Yes waits for the confirmation alert that the action raises, then answers it with "Yes".
        Assert.True(Run(() => AlertText != null));
        PressAlert("Yes");
    }

    [Fact]
    public void TheLobbyShowsTheLeaderboardRankBossPointsGamesAndBoosts()
    {
        CharacterRecord rival = Other("Rival");
        // Rival has 600000 BP against the hero's 500000, so Rival heads the leaderboard and the
        // hero's rank reads 2. Rival's level column shows "2", matching its bs-2 stage.
        lock (Server.State) { rival.MaxBossStageId = "bs-2"; rival.BossPoint = 600000; }
        EnterCave(c => { c.MaxBossStageId = "bs-2"; c.BossPoint = 500000; c.BoostAttack = 2; c.BoostHealth = 1; });
        Transform first = cave.m_leaderboardItemParent.transform.GetChild(0);
        Assert.Equal("Rival", first.FindChild("lb-name").GetComponent<UILabel>().text);
        Assert.Equal("2", first.FindChild("lb-level").GetComponent<UILabel>().text);
        Assert.Equal(rival.Id, first.FindChild("btn-check-info").GetComponent<EngagementCheckInfoButton>().m_ID);
        Assert.Equal("Your rank: 2", cave.m_CharacterRank.text);
        Assert.Equal("BP: 500000", cave.m_CharacterBP.text);
        // "0/3" is games played over games available; buying a turn later in WithNoGamesLeft shows
        // "0/1".
        Assert.Equal("0/3", cave.m_CharacterGamePlayed.text);
        Assert.Equal("2/5", boost.m_AttackCount.text);
        Assert.Equal("1/5", boost.m_HealthCount.text);
        Assert.Equal(2, ModelBossStage.GetMaxStageOrder());
    }

    [Fact]
    public void TheBossCaveIsLockedBelowLevel7()
    {
        // An EXP of 2099 is one below the 2100 that SignIn uses by default, so the boss button
        // raises the lock alert and no Loading scene is loaded.
        SignIn(2099);
        TapBossButton();
        Assert.Equal("Boss Area Lock", AlertText);
        RunFrames(5);
        Assert.DoesNotContain("Loading", LoadedScenes);
    }

    [Fact]
    public void BoostsAreBoughtForGemsUpToTheCap()
    {
        // BoostAttack already equals the cap of 5, so only the health boost can be bought here;
        // the second purchase is refused with the gem count left at 40.
        EnterCave(c => c.BoostAttack = 5);
        Yes(boost.BuyHealthBoost);
        Assert.True(Run(() => boost.m_HealthCount.text == "1/5"));
        Assert.Equal(40, Account.Instance.Gem);
        Assert.Equal(1, ModelAlly.Instance.BoostHealth);
        // The purchase must show in the client label, in ModelAlly and in the server record all at
        // once.
        lock (Server.State) Assert.Equal(1, hero.BoostHealth);

        Yes(boost.BuyAttackBoost);
        Assert.True(Run(() => AlertText == "Boost is full"));
        lock (Server.State) Assert.Equal(40, account.Gem);
    }

    [Fact]
    public void WithNoGamesLeftTheFightIsRefusedUntilATurnIsBought()
    {
        // With no games left, the fight button shows "Out of game" and loads nothing; after one
        // turn is bought the label reads "0/1".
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
    public void BossPointsAreExchangedForHonor()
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
    public void FriendsAndWorldAlliesFillTheParty_AFullPartyTakesNoMore()
    {
        CharacterRecord friend = Other("Friend", "taoist");
        // The three strangers give the world list characters to offer besides the friend.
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
        // The friend's class icon goes to the second slot, m_Icon2.
        Assert.Equal("icon-taoist", invite.m_Icon2.spriteName);

        invite.SendMessage("OnClick");
        worldBtn.SendMessage("OnClick");
        Assert.True(world.m_Child.activeSelf);
        // The first world list costs nothing. A refresh puts the price at 2 with the gem icon
        // shown, and the next refresh is paid, which the test expects to leave 48 gems.
        Assert.Equal("FREE", world.m_Price.text);
        world.RefreshAllies();
        Assert.True(Run(() => world.m_Price.text == "2"));
        Assert.True(world.m_GemIcon.activeSelf);
        world.RefreshAllies();
        Assert.True(Run(() => Account.Instance.Gem == 48));
        // Any row that is active and selectable will do, so the test does not depend on the order
        // of the world list.
        BossCaveWorldCharacter pick = Array.Find(world.m_Characters, r => r.gameObject.activeSelf && r.m_Btn.isEnabled);
        pick.OnSelectBtnClicked();
        Assert.Equal(2, ModelAlly.Instance.Allies.Count);
        Assert.True(invite.m_Icon3.gameObject.activeSelf);

        // The hero plus two allies fill the party, so clicking invite no longer opens the menu,
        // and selecting again raises the full-party alert with the ally count staying at 2.
        invite.m_InviteFrame.SetActive(false);
        invite.SendMessage("OnClick");
        Assert.False(invite.m_InviteFrame.activeSelf);
        pick.OnSelectBtnClicked();
        Assert.Equal("Bosscave full party", AlertText);
        Assert.Equal(2, ModelAlly.Instance.Allies.Count);
    }

    [Fact]
    public void APartyFightsTheBossStage_IsRewarded_AddsAFriendAndGoesOn()
    {
        CharacterRecord witch = Other("Wanda"), taoist = Other("Tao", "taoist");
        EnterCave(c => { c.FriendRequests.Add(witch.Id); c.SearchedAllies.Add(taoist.Id); c.BoostAttack = 2; });
        RegisterFighters();
        invite.SendMessage("OnClick");
        friendBtn.SendMessage("OnClick");
        Assert.True(Run(() => friends.m_Parent.transform.childCount == 1));
        friends.m_Parent.transform.GetChild(0).GetComponent<BossCaveWorldCharacter>().OnSelectBtnClicked();
        invite.SendMessage("OnClick");
        worldBtn.SendMessage("OnClick");
        // The taoist is the hero's searched ally, so world row 0 is expected to be Tao; the ally
        // order then becomes Wanda, Tao.
        world.m_Characters[0].OnSelectBtnClicked();

        FightStage("1");
        Assert.Equal("Stage 1", chooser.m_Frame.m_lbTitle.text);
        Assert.Equal("Bonus Gold: [ffc600]500[-]", chooser.m_Frame.m_lbGold.text);
        Assert.Equal(new[] { "Wanda", "Tao" }, ModelAlly.Instance.Allies.ConvertAll(a => a.Name).ToArray());
        // One fight takes a game from 3 to 2, counts one played, leaves the witch 2 party days,
        // and uses up both attack boosts (2 to 0).
        lock (Server.State) Assert.Equal(new object[] { 2, 1, 2, 0 }, new object[] { hero.BossGameAvailable, hero.BossGamePlayed, witch.PartyPerDayAvailable, hero.BoostAttack });
        Assert.Equal(3, Global.m_Players.Count);
        Assert.IsType<AllyWitch>(Global.m_Players[1]);
        Assert.Equal(1.2f, Global.m_Players[2].m_AtkFactor, 3);
        Assert.NotNull(Global.m_Players[2].GetComponent<AIController>().m_Target);

        int most = 0;
        // most records the highest number of enemies seen at once, which shows that the minions
        // spawned next to the boss (at least 6).
        Assert.True(CoopFight(() => { most = Math.Max(most, Global.m_Enemies.Count); return Battle.Reported("victory"); }), "state " + GameScene.Instance.State);
        Assert.True(most >= 6, "enemies " + most);
        int[] dealt = CoopManager.Instance.m_DamageDealt;
        Assert.True(dealt[0] > 0 && dealt[1] > 0 && dealt[2] > 0, string.Join(",", dealt));
        Transform rows = Panel.transform;
        Assert.Equal("Tao", rows.FindChild("player-3/lb-name").GetComponent<UILabel>().text);
        Assert.True(Run(() => rows.FindChild("player-1/lb-gold").GetComponent<UILabel>().text == "500"));
        // The hero already has Wanda in its friend requests, so her row hides add-friend, while
        // Tao's row still offers it.
        Assert.False(rows.FindChild("player-2/lb-add_friend").gameObject.activeSelf);
        lock (Server.State)
        {
            Assert.Equal("bs-1", hero.MaxBossStageId);
            // The gold asserted here is the 1000 that the lost fight leaves unchanged, plus the
            // stage's 500 bonus.
            Assert.Equal(1500, account.Gold);
            Assert.Equal(1500, Account.Instance.Gold);
            CharacterRecord[] party = { hero, witch, taoist };
            // Boss points are one tenth of a point per 12 damage, rounded; for example, 2400
            // damage dealt gives round(10 × 2400 / 1200) = 20.
            for (int i = 0; i < 3; i++) Assert.Equal((int)Math.Round(10.0 * dealt[i] / 1200), party[i].BossPoint);
        }

        rows.FindChild("player-3/lb-add_friend").SendMessage("OnSelect");
        Assert.True(Run(() => AlertText == "Friend Request Sent"));
        lock (Server.State) Assert.Contains(taoist.Id, hero.FriendRequests);
        PressAlert("OK");

        // The "next" button reloads Game-Coop for stage bs-2 with the same three players, so the
        // scene appears twice in LoadedScenes.
        Panel.m_ReviveBtn.SendMessage("OnSelect");
        Assert.True(Run(() => LoadedScenes.FindAll(n => n == "Game-Coop").Count == 2 && GameScene.Instance.State == GameState.Running));
        Assert.Equal("bs-2", ModelBossStage.BossStage.ID);
        Assert.Equal(3, Global.m_Players.Count);
    }

    [Fact]
    public void ALostBossStageGivesNothingAndEndsTheParty()
    {
        EnterCave();
        RegisterFighters();
        FightStage("1");
        Player p = GameScene.Instance.getPlayer;
        Character boss = Global.m_Enemies[0];
        Assert.True(Run(delegate() {
            // The hero is kept 2 units in front of the boss until it dies, so the boss kills it
            // and the battle reports "lose".
            if (p.CState != CharState.Dead) p.CurrentPosition = boss.CurrentPosition + boss.m_Transform.forward * 2f;
            return Battle.Reported("lose");
        }, 120f), "state " + GameScene.Instance.State + " hp " + p.CurrentHP);
        // A loss hides the next button and the ally rows. Nothing reaches the server: no stage is
        // cleared, the party is ended, boss points stay at 0 and gold stays at 1000.
        Assert.False(Panel.m_ReviveBtn.activeSelf);
        Assert.False(Panel.transform.FindChild("player-2").gameObject.activeSelf);
        lock (Server.State)
        {
            Assert.Null(hero.MaxBossStageId);
            Assert.Null(hero.Party);
            Assert.Equal(0, hero.BossPoint);
            Assert.Equal(1000, account.Gold);
        }
        // The map button of the reward panel leads back to the BossCave lobby.
        Panel.transform.FindChild("btn-map").SendMessage("OnSelect");
        Assert.True(Run(() => Application.loadedLevelName == "BossCave" && !LoadingScene.isInstanced));
    }
}
