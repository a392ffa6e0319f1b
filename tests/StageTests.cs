// The map, a story stage played from GameScene.Awake to its reported result, revive and the rate
// reward; Battle builds the battle's engine assets and stage scenes for every battle test.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>The battle as the project's prefabs and scene files hold it (player, enemy and boss prefabs, the
/// environment and Game-* scenes), and the host's part in it: touches, trigger contacts, and placing bodies, as
/// physics is not simulated (bodies stay where they are put).</summary>
public static class Battle
{
    /// <summary>
    /// Components are added by type name. A node is parented only when parent is given, so the
    /// Enemies root made with null stays at the top.
    /// </summary>
    public static GameObject Node(Transform parent, string name, params Type[] types)
    {
        GameObject g = new GameObject(name);
        if (parent != null) g.transform.parent = parent;
        foreach (Type t in types) g.AddComponent(t.Name);
        return g;
    }

    public static T Add<T>(Transform parent, string name) where T : Component { return Node(parent, name, typeof(T)).GetComponent<T>(); }

    /// <summary>The reward panel shows that result art and the result's report has been answered.</summary>
    public static bool Reported(string art)
    {
        RewardSystem panel = MonoSingleton<RewardSystem>.Instance;
        // Besides the result art, no request may be in flight. A wait on this therefore also waits
        // for the server's answer to the report.
        return panel.m_MainLb.gameObject.activeSelf && panel.m_MainLb.spriteName == art && !MonoSingleton<ServerHelper>.Instance.m_IsRequesting;
    }

    static GameObject Prefab(string path, params Type[] types)
    {
        // The object is named after the last path segment and registered under the full path.
        GameObject g = Host.MakePrefab(new GameObject(path.Substring(path.LastIndexOf('/') + 1)));
        foreach (Type t in types) g.AddComponent(t.Name);
        Host.RegisterPrefab(path, g);
        return g;
    }

    /// <summary>A character's body (rigidbody, capsule, animation, audio, motor, the components in front of the
    /// character's own), with its shadow, body and head points.</summary>
    static Character Body(string path, string tag, Type type, params Type[] before)
    {
        // Physics, animation, audio and motor come first, then the before types, then the
        // character type itself.
        GameObject g = Prefab(path, typeof(Rigidbody), typeof(CapsuleCollider), typeof(Animation), typeof(AudioSource), typeof(MovementMotor));
        g.tag = tag;
        foreach (Type t in before) g.AddComponent(t.Name);
        Character c = (Character)g.AddComponent(type.Name);
        // Shadow, body and head are empty child points that the character holds references to.
        c.m_Shadow = Node(g.transform, "Shadow").transform;
        c.m_BodyPos = Node(g.transform, "Body").transform;
        c.m_HeadPos = Node(g.transform, "Head").transform;
        return c;
    }

    /// <summary>The hero prefab of a class (Player, PlayerWitch or PlayerTaoist with its controller), or with suffix "_Ally"
    /// a co-op ally's (AllyPlayer, AllyWitch or AllyTaoist driven by AIController and AIChaos), with the class's
    /// weapon models and its skills (SC* component and effect collider) registered.</summary>
    public static Player RegisterPlayer(CharacterClassType cls, string suffix = "")
    {
        bool ally = suffix == "_Ally";
        // Witch and taoist each have a player and an ally type. Every other class uses Player or
        // AllyPlayer.
        Type type = cls == CharacterClassType.WITCH ? (ally ? typeof(AllyWitch) : typeof(PlayerWitch))
            : cls == CharacterClassType.TAOIST ? (ally ? typeof(AllyTaoist) : typeof(PlayerTaoist)) : ally ? typeof(AllyPlayer) : typeof(Player);
        // The path is the character prefab folder plus the class name plus the suffix; a warrior
        // ally, for example, registers under the folder plus "WARRIOR_Ally".
        Player p = (Player)Body(Constants.CHARACTER_PREFAS + cls + suffix, "Player", type);
        Transform t = p.transform;
        p.CharClass = cls;
        p.WeaponParent = Node(t, "WeaponParent").transform;
        p.Chaos = Add<ParticleSystem>(t, "Chaos");
        p.Slide = Add<ParticleSystem>(t, "Slide");
        p.Heal = Add<ParticleSystem>(t, "Heal");
        p.m_WalkingEffect = Add<ParticleSystem>(t, "Walking");
        p.WeaponEffects = new[] { Add<ParticleSystem>(t, "Effect1"), Add<ParticleSystem>(t, "Effect2"), Add<ParticleSystem>(t, "Effect3") };
        p.m_GOAudioFootsteps = Add<AudioSource>(t, "Footsteps");
        p.Sound = p.gameObject.AddComponent<PlayerSound>();
        p.Circle = Add<AnimationPlane>(t, "Circle");
        // The circle's renderer gets a white material colour, and its one frame is the circle
        // texture from Resources.
        p.Circle.gameObject.AddComponent<Renderer>().material.color = Color.white;
        p.Circle.frames = new[] { (Texture)Resources.Load("Effects/circle", typeof(Texture)) };
        p.m_Skin = Add<SkinnedMeshRenderer>(t, "Skin");
        p.m_Skin.gameObject.AddComponent<PlayerAvatarLoader>();
        PlayerSkillSystem skills = p.gameObject.AddComponent<PlayerSkillSystem>();
        skills.m_TerminalPoint = Node(t, "Terminal").transform;
        // The skill terminal point sits 5 units ahead of the body on local z.
        skills.m_TerminalPoint.localPosition = new Vector3(0, 0, 5);
        // Allies get AIController plus AIChaos, which points back at this player; players get
        // PlayerController instead.
        if (ally)
        {
            p.gameObject.AddComponent<AIController>();
            p.gameObject.AddComponent<AIChaos>().m_AI = p;
        }
        else p.gameObject.AddComponent<PlayerController>();
        if (cls == CharacterClassType.WITCH)
        {
            WitchController w = p.gameObject.AddComponent<WitchController>();
            w.m_Player = p;
            w.m_HandLeft = Add<AudioSource>(t, "HandLeft").transform;
            w.m_HandRight = Node(t, "HandRight").transform;
            // The controller is stored on whichever witch type was made above, so the cast matches
            // the type chosen there.
            if (ally) ((AllyWitch)p).m_Witch = w; else ((PlayerWitch)p).m_Witch = w;
            // The witch's energy ball and explosion are registered as well, with the ball tagged
            // PlayerWeapon.
            Prefab("Prefabs/Weapons/Witch/Projectiles/EnergyBall", typeof(BoxCollider), typeof(PwpProjectile)).tag = "PlayerWeapon";
            Prefab("Prefabs/Effects/Explosion", typeof(ParticleSystem));
        }
        if (cls == CharacterClassType.TAOIST)
        {
            TaoistController tc = p.gameObject.AddComponent<TaoistController>();
            tc.m_Player = p;
            if (ally) ((AllyTaoist)p).m_Taoist = tc; else ((PlayerTaoist)p).m_Taoist = tc;
        }
        // Each item_type entry whose character_class matches the lower-case class name and whose
        // item_type is weapon gets a prefab under Prefabs/Weapons/<class>/, named by ConvertName.
        string key = cls.ToString().ToLower();
        foreach (JsonObject item in GameServer.GameData.Entries(GameTest.Server.Data.Json["item_type"]))
            if ((string)item["character_class"] == key && (string)item["item_type"] == "weapon")
                Prefab("Prefabs/Weapons/" + cls + "/" + ((string)item["name"]).ConvertName(), typeof(AudioSource));
        foreach (JsonObject skill in GameServer.GameData.Entries(GameTest.Server.Data.Json["skills_info"]["active_skills"]))
            if ((string)skill["character_class"] == key)
            {
                // The English skill name without spaces names both the skill prefab and its
                // effect; "Fast Sword", for example, gives FastSword and the component SCFastSword
                // if the game has that type, else PlayerSkillComponent. The effect's collider is a
                // trigger.
                string name = ((string)skill["name"]["en"]).Replace(" ", string.Empty);
                Prefab(Constants.SKILL_PREFABS + "Player/" + name, typeof(Player).Assembly.GetType("SC" + name) ?? typeof(PlayerSkillComponent));
                Prefab(Constants.EFFECT_PREFABS + "Skills/" + name, typeof(BoxCollider), typeof(ParticleSystem)).GetComponent<Collider>().isTrigger = true;
            }
        return p;
    }

    /// <summary>An enemy or boss prefab under Prefabs/Enemies/ (a boss also gets its skill system).</summary>
    public static Enemy RegisterEnemy(string name, Type type)
    {
        // Types deriving from Boss also get BossSkillSystem ahead of the enemy component. Other
        // enemies get nothing extra.
        Enemy e = (Enemy)Body(Constants.ENEMY_PREFABS + name, "Enemy", type, typeof(Boss).IsAssignableFrom(type) ? new[] { typeof(BossSkillSystem) } : new Type[0]);
        e.m_Slash = Add<ParticleSystem>(e.transform, "Slash");
        e.m_Blood = Add<ParticleSystem>(e.transform, "Blood");
        // Enemies get an empty weapon-effect array.
        e.m_WeaponEffect = new ParticleSystem[0];
        e.gameObject.AddComponent<EnemyTrigger>();
        // Each navigator targets its own enemy.
        e.gameObject.AddComponent<EnemyNavigator>().Target = e;
        return e;
    }

    /// <summary>The environment scene: four walls on the axes (at ±x, ±z) and the ground.</summary>
    public static void BuildEnvironment(float x = 30, float z = 30)
    {
        // With the defaults, the walls stand at z = 30, z = -30, x = 30 and x = -30, with the
        // ground at the origin.
        Vector3[] walls = { new Vector3(0, 0, z), new Vector3(0, 0, -z), new Vector3(x, 0, 0), new Vector3(-x, 0, 0) };
        foreach (Vector3 at in walls)
        {
            GameObject w = SceneObjects.Object("Wall", null, typeof(BoxCollider));
            w.tag = "Wall";
            w.transform.localPosition = at;
            w.SetActive(true);
        }
        GameObject ground = SceneObjects.Object("Ground", null, typeof(BoxCollider));
        ground.tag = "Ground";
        ground.SetActive(true);
    }

    /// <summary>
    /// With tween set, the label also gets a TweenPosition.
    /// </summary>
    static UILabel Label(Transform parent, string name, bool tween = false)
    {
        GameObject g = Node(parent, name, typeof(UILabel));
        if (tween) g.AddComponent<TweenPosition>();
        return g.GetComponent<UILabel>();
    }

    /// <summary>A Game-* scene: camera, touch input, HUD, the battle systems, the reward and pause panels and, last,
    /// GameScene as the scene sets it (mode, what enemies target); its UI prefabs are registered.</summary>
    public static GameScene BuildGame(GameMode mode = GameMode.Normal, EnemyTarget target = EnemyTarget.Player)
    {
        List<GameObject> roots = new List<GameObject>();
        // Every root is collected so that all of them are activated together at the end, once each
        // component's fields have been set.
        Func<string, Type[], GameObject> root = delegate(string n, Type[] ts) { GameObject g = SceneObjects.Object(n, null, ts); roots.Add(g); return g; };
        root("Main Camera", new[] { typeof(Camera), typeof(TweenRotation), typeof(Cam), typeof(CamShake) }).tag = "MainCamera";
        root("Touch", new[] { typeof(TouchScript.TouchManager), typeof(InputManager) });
        root("Items", new[] { typeof(ItemManager) });
        GameObject audio = root("Audio", new[] { typeof(AudioSource), typeof(SceneAudio) });
        // The scene audio plays through the AudioSource on its own object.
        audio.GetComponent<SceneAudio>().Source = audio.GetComponent<AudioSource>();
        Transform ui = root("UI Root", new Type[0]).transform;

        DamageLabelSystem labels = Node(ui, "Labels", typeof(DamageLabelSystem)).GetComponent<DamageLabelSystem>();
        labels.m_Container = labels.transform;
        labels.m_DamLabel = Host.MakePrefab(new GameObject("DamLabel")).AddComponent<UILabel>();
        ComboSystem combo = Node(ui, "Combo", typeof(ComboSystem)).GetComponent<ComboSystem>();
        combo.m_ComboLb = Label(combo.transform, "lb-combo");
        combo.m_Digits = Label(combo.transform, "lb-digits");
        combo.m_Digits.gameObject.AddComponent<TweenScale>();
        // The RedFrame's renderer is the one on the node just made, found again by its name.
        Node(ui, "RedFrame", typeof(Renderer), typeof(RedFrame)).GetComponent<RedFrame>().m_Rend = ui.FindChild("RedFrame").GetComponent<Renderer>();
        Node(ui, "HP", typeof(PlayerHealthBar)).GetComponent<PlayerHealthBar>().m_Bar = Add<UISprite>(ui.FindChild("HP"), "bar");
        Node(ui, "MP", typeof(PlayerManaBar)).GetComponent<PlayerManaBar>().m_Bar = Add<UISprite>(ui.FindChild("MP"), "bar");
        PlayerExpBar exp = Node(ui, "EXP", typeof(PlayerExpBar)).GetComponent<PlayerExpBar>();
        exp.m_Bar = Add<UISprite>(exp.transform, "bar");
        exp.m_Level = Label(exp.transform, "lb-level");
        exp.m_LvUp = Node(exp.transform, "level-up");
        exp.m_LvUp.SetActive(false);
        // The blood prefab gets a Renderer after it is assigned, found back through the Blood
        // node.
        Node(ui, "Blood", typeof(BloodDropSystem)).GetComponent<BloodDropSystem>().m_Blood = Host.MakePrefab(new GameObject("Blood"));
        ui.FindChild("Blood").GetComponent<BloodDropSystem>().m_Blood.AddComponent<Renderer>();
        ChaosSystem chaos = Node(ui, "Chaos", typeof(AudioSource), typeof(ChaosSystem)).GetComponent<ChaosSystem>();
        chaos.m_Bar = Add<UISprite>(chaos.transform, "bar");
        PlayerSkillController skills = Node(ui, "Skills", typeof(PlayerSkillController)).GetComponent<PlayerSkillController>();
        // Five skill buttons, each holding its order 0 to 4 and a Disable sprite child.
        skills.m_SkillButtons = new SkillButton[5];
        for (int i = 0; i < 5; i++)
        {
            skills.m_SkillButtons[i] = Node(skills.transform, "Skill" + i, typeof(UISprite), typeof(TweenScale), typeof(SkillButton)).GetComponent<SkillButton>();
            skills.m_SkillButtons[i].m_Order = i;
            Add<UISprite>(skills.m_SkillButtons[i].transform, "Disable");
        }
        Node(ui, "Pause", typeof(PauseButton));

        RewardSystem reward = Node(ui, "Reward", typeof(RewardSystem)).GetComponent<RewardSystem>();
        Transform r = reward.transform;
        reward.m_MainLb = Add<UISprite>(r, "lb-main");
        reward.m_SubLb = Label(r, "lb-sub");
        reward.m_CdLb = Label(r, "lb-countdown");
        reward.m_GemLb = Label(r, "lb-gem");
        reward.m_GoldLb = Label(r, "lb-gold", true);
        reward.m_GoldComboLb = Label(r, "lb-gold-combo", true);
        reward.m_GoldCollectedLb = Label(r, "lb-gold-collected", true);
        reward.m_ItemSound = reward.gameObject.AddComponent<AudioSource>();
        for (int i = 1; i <= 6; i++)
        {
            Transform slot = Node(r, "ItemSlot" + i).transform;
            Add<UISprite>(slot, "item");
            Label(slot, "amount");
            Add<UISprite>(slot, "rarity");
        }
        foreach (string f in new[] { "revive", "retry", "map" })
            Node(r, "btn-" + f, typeof(BoxCollider), typeof(RewardButton)).GetComponent<RewardButton>().m_Function = f;
        reward.m_ReviveBtn = r.FindChild("btn-revive").gameObject;
        // Every reward child starts hidden. Reported reads the main label's visibility and sprite
        // once a result is shown.
        foreach (Transform child in r) child.gameObject.SetActive(false);

        // The boss avatar prefab carries the boss HP bar's foreground sprite and name label.
        GameObject prefab = Prefab("Prefabs/UI/BossAvatar", typeof(UISprite), typeof(TweenPosition), typeof(BossHpBar));
        prefab.GetComponent<BossHpBar>().Foreground = Node(prefab.transform, "Foreground", typeof(UISprite));
        prefab.GetComponent<BossHpBar>().m_NameLb = Label(prefab.transform, "lb-name");

        // GameScene is made last, and its mode, enemy target and UI references are set before any
        // root is activated.
        GameObject gs = root("GameScene", new[] { typeof(AudioSource), typeof(GameScene) });
        GameScene s = gs.GetComponent<GameScene>();
        s.Mode = mode;
        s.EnemyTargetType = target;
        // The Enemies parent is made with no parent, outside the UI root.
        s.EnemyObjParent = Node(null, "Enemies").transform;
        s.CharSpeakingParent = Node(ui, "Speaking");
        Add<UISprite>(s.CharSpeakingParent.transform, "messageBox");
        Label(s.CharSpeakingParent.transform, "messageText");
        s.m_BreakLB = Label(ui, "lb-break");
        s.m_BreakLB.gameObject.AddComponent<TweenScale>();
        s.m_TimerLabel = Label(ui, "lb-timer");
        s.m_TimerLabel.gameObject.SetActive(false);
        s.m_WaveLabel = Label(ui, "lb-wave");
        s.m_CenterLabel = Node(ui, "lb-ready");
        s.m_CenterLabel.SetActive(false);
        // The pause panel holds resume and exit buttons and starts hidden.
        s.m_PauseLb = Node(ui, "PausePanel");
        foreach (string b in new[] { "resume", "exit" }) Node(s.m_PauseLb.transform, b, typeof(PausePanelButton)).GetComponent<PausePanelButton>().m_btnName = b;
        s.m_PauseLb.SetActive(false);
        s.m_CenterAnchor = Node(ui, "Center", typeof(UIAnchor));
        s.m_BarAnchor = Node(ui, "Bars");
        s.m_EHBar = Host.MakePrefab(new GameObject("EnemyHealthBar"));
        s.m_EHBar.AddComponent<UISprite>();
        Add<UISprite>(s.m_EHBar.transform, "bg");
        s.m_EHBar.AddComponent<EnemyHealthBar>();
        s.m_ENavigator = Host.MakePrefab(new GameObject("Navigator"));
        // The first stage's tutorial (steps on an image whose button holds time while shown), then the skill arrow.
        GameObject tut = Prefab("Prefabs/UI/Tutorial", typeof(UIAnchor), typeof(TutorialScene));
        GameObject image = Node(tut.transform, "Image", typeof(UISprite), typeof(AudioSource), typeof(TutorialButton));
        tut.GetComponent<TutorialScene>().m_Image = image.GetComponent<UISprite>();
        tut.GetComponent<TutorialScene>().m_Label = Label(image.transform, "lb-step");
        image.SetActive(false);
        // The skill arrow goes on the first skill button.
        Node(skills.m_SkillButtons[0].transform, "SkillArrow", typeof(UISprite), typeof(TutSkillArrow));
        // Roots are activated in creation order, so GameScene comes last.
        foreach (GameObject g in roots) g.SetActive(true);
        return s;
    }

    /// <summary>A finger taps the ground at this point (the host stands in for the touch's ray that finds it).</summary>
    public static void Tap(Vector3 ground)
    {
        // The ground point goes straight to InputManager. The two touch events, one frame apart,
        // only mark the tap's begin and end.
        MonoSingleton<InputManager>.Instance.LastClickPosition = ground;
        TouchScript.TouchManager.Instance.RaiseTouchesBegan(new Vector2(640, 360));
        Host.Frame();
        TouchScript.TouchManager.Instance.RaiseTouchesEnded(new Vector2(640, 360));
    }

    /// <summary>A trigger contact, as physics reports it to the touched object.</summary>
    public static void Touch(Collider weapon, Component target) { target.gameObject.SendMessage("OnTriggerEnter", weapon, SendMessageOptions.DontRequireReceiver); }

    /// <summary>The battle's state, for a failed wait's message.</summary>
    public static string Dump()
    {
        GameScene game = MonoSingleton<GameScene>.Instance;
        Player p = game.getPlayer;
        // Joins the scene state; the hero's state, HP and position; the counted foes and the
        // current wave; and then each foe's name, state, HP and position.
        string dump = game.State + ", hero " + p.CState + " " + p.CurrentHP + " HP at " + p.CurrentPosition + ", " + game.m_CurNumberEnemy + " foes up, wave " + ModelScene.Scene.CurrentWaveIndex;
        foreach (Character e in Global.m_Enemies) dump += "; " + e.name + " " + e.CState + " " + e.CurrentHP + " HP at " + e.CurrentPosition;
        return dump;
    }

    public static Character NearestFoe(Vector3 from)
    {
        // Skips null and dead foes and compares squared distances. The result is null when no foe
        // is alive.
        Character nearest = null;
        foreach (Character e in Global.m_Enemies)
            if (e != null && e.CState != CharState.Dead && (nearest == null || (e.CurrentPosition - from).sqrMagnitude < (nearest.CurrentPosition - from).sqrMagnitude))
                nearest = e;
        return nearest;
    }

    /// <summary>Runs until done() holds while the living foes stand in a ring around the target (the idle hero, the
    /// carriage), as once they have run up to it.</summary>
    public static bool Besiege(Transform target, float radius, Func<bool> done)
    {
        // On each step the i-th living foe is put at radius from the target, turning 72 degrees
        // per foe, so five foes stand evenly around it. Dead foes use no slot. The run gives up
        // after 60 seconds.
        return Host.RunUntil(delegate() {
            int i = 0;
            foreach (Character e in Global.m_Enemies)
                if (e.CState != CharState.Dead) e.CurrentPosition = target.localPosition + Quaternion.Euler(0, 72 * i++, 0) * new Vector3(0, 0, radius);
            return done();
        }, 60f, 0.05f);
    }

    /// <summary>Plays the hero until done() holds (or the time is up): while it stands idle, it is put within its reach
    /// of the nearest risen foe (outside the foe's), inside the stage's walls where it has them and away from the other
    /// foes, and taps that foe, as a player runs up to each foe in turn.</summary>
    public static bool Fight(Func<bool> done, float seconds = 60f)
    {
        return Host.RunUntil(delegate() {
            // done is checked first, so the hero is no longer moved once the goal holds.
            if (done()) return true;
            GameScene game = MonoSingleton<GameScene>.Instance;
            Player p = game.getPlayer;
            Character foe = NearestFoe(p.CurrentPosition);
            // The hero is moved and tapped only while idle and while the game is running, so it is
            // left alone during an attack or a skill.
            if (foe != null && p.CState == CharState.Idle && game.State == GameState.Running)
            {
                float bestGap = -1f;
                // Tries twelve spots 2.9 units from the foe, one every 30 degrees, and keeps the
                // one whose nearest other living foe is farthest away. With no other foe alive,
                // every gap is float.MaxValue and the first valid spot wins.
                for (int angle = 0; angle < 360; angle += 30)
                {
                    Vector3 at = foe.CurrentPosition + Quaternion.Euler(0, angle, 0) * new Vector3(0, 0, 2.9f);
                    float gap = float.MaxValue;
                    foreach (Character e in Global.m_Enemies)
                        if (e != foe && e.CState != CharState.Dead) gap = Mathf.Min(gap, (e.CurrentPosition - at).sqrMagnitude);
                    // A spot must lie within minX..maxX and minZ..maxZ, unless maxX <= minX, in
                    // which case every spot is allowed.
                    if (gap > bestGap && (game.maxX <= game.minX || at.x >= game.minX && at.x <= game.maxX && at.z >= game.minZ && at.z <= game.maxZ))
                    {
                        bestGap = gap;
                        p.CurrentPosition = at;
                    }
                }
                // Taps at the foe's own position after the hero has been placed.
                Tap(foe.CurrentPosition);
            }
            return false;
        }, seconds, 0.05f);
    }
}

/// <summary>A signed-in warrior with the map and story stages ready, for the stage tests.</summary>
public abstract class StageTest : GameTest
{
    /// <summary>
    /// Server records of the signed-in account and its warrior. Tests read and change them under
    /// Server.State's lock.
    /// </summary>
    protected GameServer.AccountRecord account;
    protected GameServer.CharacterRecord hero;

    /// <summary>A warrior signed in (its best mode by stage order from 1, then setup on the server), its battle
    /// prefabs registered, and the Map, environment and Game-Survival scenes ready to build.</summary>
    protected void SignIn(int[] bestModes, Action<GameServer.AccountRecord, GameServer.CharacterRecord> setup = null)
    {
        lock (Server.State)
        {
            account = Server.State.NewAccount("hero" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            hero = Server.State.NewCharacter(account, "Hero", "warrior");
            // With LastLoginGift set to now, no login gift is due today, as in the refused-gift
            // test.
            account.LastLoginGift = DateTime.UtcNow;
            // SceneModes is keyed by stage order from 1; bestModes {1, 2} gives stage 1 mode 1 and
            // stage 2 mode 2.
            for (int i = 0; i < bestModes.Length; i++) hero.SceneModes[i + 1] = bestModes[i];
            if (setup != null) setup(account, hero);
        }
        PlayerPrefsX.SetString("email", account.Email);
        PlayerPrefsX.SetString("token", account.Token);
        StartGame();
        // The warrior and the Imp, DemonBoar and Dote prefabs are registered after StartGame.
        Battle.RegisterPlayer(CharacterClassType.WARRIOR);
        Battle.RegisterEnemy("Imp", typeof(EnemyImp));
        Battle.RegisterEnemy("DemonBoar", typeof(EnemyBoar));
        Battle.RegisterEnemy("Dote", typeof(BossDote));
        SceneBuilders["Environment-Forest-Survival"] = delegate() { Battle.BuildEnvironment(); };
        SceneBuilders["Game-Survival"] = delegate() { Battle.BuildGame(); };
    }

    protected MapChooser LoadMap()
    {
        MapChooser map = null;
        // The builder captures the chooser it builds. The wait needs that chooser, the loading
        // done and no server request pending.
        SceneBuilders["Map"] = delegate() { map = BuildMap(); };
        Application.LoadLevel("Map");
        Assert.True(Run(delegate() { return map != null && Global.DestroyLoadingImmediate && !MonoSingleton<ServerHelper>.Instance.m_IsRequesting; }));
        return map;
    }

    /// <summary>The Map scene: MapScene, the chooser with villages 1..12 (stars, arrow), flag, title and top buttons,
    /// the stage info with its labels, mode toggles and fight button, and the shop and arena badges.</summary>
    static MapChooser BuildMap()
    {
        GameObject scene = SceneObjects.Object("MapScene", null, typeof(Camera), typeof(MapScene));
        GameObject top = SceneObjects.Object("TopBtns", null);
        // Each top button gets a hidden exclamation child.
        foreach (string b in new[] { "arena", "boss", "bag", "skill", "shop" })
        {
            Battle.Node(top.transform, b, typeof(MapTopBtn)).GetComponent<MapTopBtn>().m_btnName = b;
            Battle.Node(top.transform.FindChild(b), "exclamation").SetActive(false);
        }
        foreach (string key in new[] { "noti-shop", "noti-arena" })
        {
            // The shop and arena badges are keyed noti-shop and noti-arena, each with its own
            // exclamation.
            MapNotification n = Battle.Node(top.transform, key, typeof(MapNotification)).GetComponent<MapNotification>();
            n.m_Key = key;
            n.m_Exclamation = Battle.Node(n.transform, "exclamation");
        }
        GameObject info = SceneObjects.Object("StageInfo", null, typeof(MapStageInfoView));
        MapStageInfoView view = info.GetComponent<MapStageInfoView>();
        foreach (string l in new[] { "lb-stage-id", "lb-stage-name", "lb-mode", "lb-reward" }) Battle.Node(info.transform, l, typeof(UILabel));
        view.m_StageMode = info.transform.FindChild("lb-mode").GetComponent<UILabel>();
        view.m_StageReward = info.transform.FindChild("lb-reward").GetComponent<UILabel>();
        foreach (string m in new[] { "normal", "time", "hardcore" })
        {
            GameObject b = Battle.Node(info.transform, "btn-mode-" + m, typeof(UIButton), typeof(UIToggle), typeof(MapModeBtn));
            // The three mode toggles share group 1, so choosing one clears the others.
            b.GetComponent<UIToggle>().group = 1;
            b.GetComponent<MapModeBtn>().m_btnName = m;
        }
        // The fight button calls the view's OnFightBtnClicked through its onClick list. The view
        // stays hidden until a village is chosen.
        EventDelegate.Add(Battle.Node(info.transform, "btn-fight", typeof(UIButton)).GetComponent<UIButton>().onClick, view.OnFightBtnClicked);
        view.SetActive(false);

        GameObject map = SceneObjects.Object("Map", null, typeof(TweenPosition), typeof(MapChooser));
        MapChooser chooser = map.GetComponent<MapChooser>();
        chooser.m_StageInfo = view;
        chooser.m_TopBtns = top;
        chooser.m_Flag = Battle.Node(map.transform, "Flag");
        chooser.m_TitleLb = Battle.Add<UILabel>(map.transform, "lb-title");
        chooser.m_VillageContainer = Battle.Node(map.transform, "Villages").transform;
        // Twelve villages named 1 to 12 stand 90 units apart on x, so village 12 sits at x = 1080.
        // Each has a hidden arrow and three star sprites named 1 to 3.
        for (int i = 1; i <= 12; i++)
        {
            GameObject v = Battle.Node(chooser.m_VillageContainer, i.ToString(), typeof(UISprite), typeof(MapVillageButton));
            v.transform.localPosition = new Vector3(90 * i, 0, 0);
            Battle.Node(v.transform, "arrow").SetActive(false);
            Transform stars = Battle.Node(v.transform, "Stars").transform;
            for (int s = 1; s <= 3; s++) Battle.Node(stars, s.ToString(), typeof(UISprite));
        }
        // The guided tutorial's prefab: its speakers, arrow, frame and colliders, and its text label.
        GameObject tut = Host.MakePrefab(new GameObject("Tutorial"));
        TutDataLoader loader = tut.AddComponent<TutDataLoader>();
        // Every public GameObject field of TutDataLoader gets a child named after the field with
        // its first two characters dropped, such as an m_ prefix.
        foreach (System.Reflection.FieldInfo f in typeof(TutDataLoader).GetFields())
            if (f.FieldType == typeof(GameObject)) f.SetValue(loader, Battle.Node(tut.transform, f.Name.Substring(2)));
        loader.m_Label = Battle.Add<UILabel>(tut.transform, "Label");
        Host.RegisterPrefab("Prefabs/Tutorial", tut);
        foreach (GameObject g in new[] { scene, top, info, map }) g.SetActive(true);
        return chooser;
    }

    protected static MapVillageButton Village(MapChooser map, int order) { return map.m_VillageContainer.FindChild(order.ToString()).GetComponent<MapVillageButton>(); }

    /// <summary>
    /// Returns the sprite name of one star of a village; the tests expect star or star-completed.
    /// </summary>
    protected static string Star(MapChooser map, int order, int star) { return map.m_VillageContainer.FindChild(order + "/Stars/" + star).GetComponent<UISprite>().spriteName; }

    /// <summary>Chooses the stage and mode on the map and presses Fight; runs until the stage's battle is running.</summary>
    protected GameScene Fight(MapChooser map, int order, string mode)
    {
        // Clicks the village, then the mode toggle, then Fight. The failure message includes any
        // alert, such as one refusing the fight.
        Village(map, order).SendMessage("OnClick");
        map.m_StageInfo.transform.FindChild("btn-mode-" + mode).SendMessage("OnClick");
        map.m_StageInfo.transform.FindChild("btn-fight").SendMessage("OnClick");
        Assert.True(Run(delegate() { return MonoSingleton<GameScene>.isInstanced && GameScene.Instance.State == GameState.Running; }), "no battle: " + AlertText);
        return GameScene.Instance;
    }

    protected static RewardSystem Panel { get { return MonoSingleton<RewardSystem>.Instance; } }
}

public class StageTests : StageTest
{
    [Fact]
    public void TheMapShowsUnlockedStagesAndBadges_AndFightSpendsStaminaAndLoadsTheStage()
    {
        // Stage 1 is cleared in mode 1, and ArenaNotification lights the arena badge.
        SignIn(new[] { 1 }, delegate(GameServer.AccountRecord a, GameServer.CharacterRecord c) { c.ArenaNotification = true; });
        MapChooser map = LoadMap();
        // Mode 1 on stage 1 fills only its first star.
        Assert.Equal("star-completed", Star(map, 1, 1));
        Assert.Equal("star", Star(map, 1, 2));
        // The stage after the cleared one is shown without stars, and stage 3 is hidden.
        Assert.True(Village(map, 2).gameObject.activeSelf);
        Assert.False(map.m_VillageContainer.FindChild("2/Stars").gameObject.activeSelf);
        Assert.False(Village(map, 3).gameObject.activeSelf);
        Assert.True(map.m_TopBtns.transform.FindChild("noti-arena/exclamation").gameObject.activeSelf);
        Assert.False(map.m_TopBtns.transform.FindChild("noti-shop/exclamation").gameObject.activeSelf);
        lock (Server.State) Assert.Equal("In progress", account.Quests[0].State);

        Village(map, 1).SendMessage("OnClick");
        Transform info = map.m_StageInfo.transform;
        Assert.Equal("Forest Gate", info.FindChild("lb-stage-name").GetComponent<UILabel>().text);
        // After a mode-1 clear the time toggle is preselected and hardcore is disabled. Choosing
        // the stage also sets the environment scene.
        Assert.True(info.FindChild("btn-mode-time").GetComponent<UIToggle>().value);
        Assert.False(info.FindChild("btn-mode-hardcore").GetComponent<UIButton>().isEnabled);
        Assert.Equal("Time", map.m_StageInfo.m_StageMode.text);
        Assert.Equal("Environment-Forest-Survival", Global.sceneEnvironment);

        GameScene game = Fight(map, 2, "normal");
        // Fighting loads Loading, then the environment, then Game-Survival, in that order, as the
        // last three loaded names show.
        Assert.Equal(new[] { "Loading", "Environment-Forest-Survival", "Game-Survival" }, LoadedScenes.GetRange(LoadedScenes.Count - 3, 3).ToArray());
        Assert.Equal("Dark Grove", ModelScene.Scene.Name);
        // Played mode 0 is normal. One stamina point below the maximum is spent.
        Assert.Equal(0, ModelScene.Scene.PlayedMode);
        Assert.Equal(StaminaSystem.Instance.MaxStamina() - 1, Account.Instance.CurrentCharacter.Stamina);
        lock (Server.State)
        {
            Assert.Equal("sc-2", hero.PlayingScene);
            // EnergyFullAt lands 290 to 300 seconds ahead of now, the range allowing for the time
            // spent since the fight began.
            Assert.InRange((hero.EnergyFullAt - DateTime.UtcNow).TotalSeconds, 290, 300);
        }
    }

    [Fact]
    public void AStoryStagePlaysFromItsWavesToAReportedWin()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        Player hero = game.getPlayer;
        // The hero's max HP is its config HP plus 40.
        Assert.Equal(Account.Instance.CurrentCharacter.Character.CurrentConfig.HP + 40, hero.MaxHP);

        // Pause sets timeScale to 0 and shows the pause panel; resume sets it back to 1.
        UnityEngine.Object.FindObjectOfType<PauseButton>().SendMessage("OnClick");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(game.m_PauseLb.activeSelf);
        game.m_PauseLb.transform.FindChild("resume").SendMessage("OnClick");
        Assert.Equal(1f, Time.timeScale);

        // most records the most foes up at once, and skillHits the skill hits that cost a foe HP.
        // mpInSkill holds the lowest MP seen while casting and maxInSkill the max MP at that time.
        int most = 0, skillHits = 0;
        float mpInSkill = hero.MaxMP, maxInSkill = 0;
        string speech = null;
        bool pausedInSpeech = false, speechKeptPause = false;
        UILabel speechLabel = game.CharSpeakingParent.transform.FindChild("messageText").GetComponent<UILabel>();
        Assert.True(Battle.Fight(delegate() {
            most = Math.Max(most, game.m_CurNumberEnemy);
            if (speechLabel.gameObject.activeSelf && speechLabel.text.Length > 0) speech = speechLabel.text;
            // A pause during the boss's speech (which plays at half speed) holds until the player resumes.
            if (game.m_PauseLb.activeSelf)
            {
                // speechKeptPause records whether the game was still stopped when the pause panel
                // was seen.
                speechKeptPause = Time.timeScale == 0f;
                game.m_PauseLb.transform.FindChild("resume").SendMessage("OnClick");
            }
            else if (Time.timeScale == 0.5f && !pausedInSpeech)
            {
                // pausedInSpeech makes the pause during the speech happen only once.
                UnityEngine.Object.FindObjectOfType<PauseButton>().SendMessage("OnClick");
                pausedInSpeech = true;
            }
            if (hero.CState == CharState.Skill)
            {
                mpInSkill = Math.Min(mpInSkill, hero.CurrentMP);
                maxInSkill = hero.MaxMP;
            }
            foreach (Character e in Global.m_Enemies)
                if (e is Boss && game.m_BossAppearID == null) e.CurrentPosition = Vector3.zero; // as it walks into the arena
            Character foe = Battle.NearestFoe(hero.CurrentPosition);
            // Once the hero attacks a foe, the first skill button is pressed, and only until one
            // skill hit has landed.
            if (foe != null && hero.CState == CharState.Attack && skillHits == 0)
                UnityEngine.Object.FindObjectOfType<PlayerSkillController>().m_SkillButtons[0].SendMessage("OnClick");
            if (hero.CState == CharState.Skill && foe != null && skillHits == 0)
                foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
                    if (c.CompareTag("PlayerSkill") && c.gameObject.activeInHierarchy)
                    {
                        int hp = foe.CurrentHP;
                        Battle.Touch(c, foe);
                        if (foe.CurrentHP < hp) skillHits++;
                    }
            // The run ends only when the victory art is shown and its report has been answered.
            return Battle.Reported("victory");
        }, 120f), Battle.Dump());
        Assert.InRange(most, 1, 5);
        // The label may still be typing the speech out, so any prefix of the full line is
        // accepted.
        Assert.True(speech != null && "Again you come.".StartsWith(speech), speech);
        Assert.True(pausedInSpeech && speechKeptPause);
        Assert.Equal(1, skillHits);
        // The lowest MP during the skill equals max MP minus the equipped skill's cost, so the
        // cost was spent exactly once.
        Assert.Equal(maxInSkill - hero.GetComponent<PlayerSkillSystem>().GetEquippedSkillSetting(0).MPCost, mpInSkill);
        Assert.Contains(Host.Log, l => l.Contains("action=Skill Use label=Fast Sword"));
        // The stage's experience takes the hero to level 2 or above and sets the hasNewSkill flag.
        Assert.True(int.Parse(UnityEngine.Object.FindObjectOfType<PlayerExpBar>().m_Level.text) >= 2);
        Assert.True(PlayerPrefsX.GetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, false));
        lock (Server.State)
        {
            Assert.Equal(1, this.hero.SceneModes[2]);
            Assert.Equal((int)Account.Instance.CurrentCharacter.EXP, this.hero.Exp);
            Assert.Contains(account.Gold - 1020 - ComboSystem.Instance.MaxCombo, new[] { 4, 8, 12 });
            Assert.Equal(account.Gold, Account.Instance.Gold);
            // The win adds 1 gem, so 50 becomes 51; quest progress is checked as ranges.
            Assert.Equal(51, account.Gem);
            Assert.InRange(account.Quests.Find(q => q.TypeId == "qt-1").Progress, 6, 9);
            Assert.Equal(1, account.Quests.Find(q => q.TypeId == "qt-2").Progress);
        }
    }

    [Fact]
    public void AfterALossGemsReviveTheHeroAndTheStageGoesOnToItsNextReport()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        // Foes are ringed 1 unit around the hero until the loss report is answered.
        Assert.True(Battle.Besiege(game.getPlayer.transform, 1f, delegate() { return Battle.Reported("lose"); }));
        Assert.True(Panel.m_ReviveBtn.activeSelf);
        // Revive costs 10 gem, shown in the gem label.
        Assert.Equal("[00deff]10[-]", Panel.m_GemLb.text);
        lock (Server.State)
        {
            // The loss is recorded on the server, and stage 2 gets no best mode.
            Assert.True(hero.PlayLost);
            Assert.False(hero.SceneModes.ContainsKey(2));
        }

        // Revive asks first. Yes spends 10 gem (50 to 40) and brings the hero back to full HP and
        // MP with the result panel hidden.
        Panel.m_ReviveBtn.SendMessage("OnSelect");
        Assert.Equal("Revive message", AlertText);
        PressAlert("Yes");
        Assert.True(Run(delegate() { return game.State == GameState.Running; }));
        Assert.Equal(game.getPlayer.MaxHP, game.getPlayer.CurrentHP);
        Assert.Equal(game.getPlayer.MaxMP, game.getPlayer.CurrentMP);
        Assert.False(Panel.m_MainLb.gameObject.activeSelf);
        Assert.Equal(40, Account.Instance.Gem);
        lock (Server.State) Assert.Equal(40, account.Gem);

        // A second loss after the revive is still reported and recorded.
        Assert.True(Battle.Besiege(game.getPlayer.transform, 1f, delegate() { return Battle.Reported("lose"); }));
        lock (Server.State) Assert.True(hero.PlayLost);
    }

    [Fact]
    public void TheLastBossKilledJustAfterAMobEndsTheWaveCountAtZeroAndTheWinPauseRuns()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        // boss finds any Boss among the foes, and mob finds a Mob that can be hurt.
        Func<Character> boss = delegate() { return Global.m_Enemies.Find(e => e is Boss); };
        Func<Character> mob = delegate() { return Global.m_Enemies.Find(e => e is Mob && !e.isInvulnerable); };
        // No mob is still rising (counted, not yet in Global.m_Enemies): the boss's kill-all cannot reach one.
        Assert.True(Battle.Fight(delegate() { return boss() != null && !boss().isInvulnerable && mob() != null
            && game.m_CurNumberEnemy == Global.m_Enemies.FindAll(e => e.CState != CharState.Dead).Count; }), Battle.Dump());
        // A hit may be dodged; no frame runs between the two kills.
        Character first = mob();
        while (first.CurrentHP > 0) first.ApplyDamage(100000);
        while (boss().CurrentHP > 0) boss().ApplyDamage(100000);
        // m_RunActionOneTime set marks the win pause. On failure the message shows the count of
        // foes left.
        Assert.True(Run(delegate() { return game.m_RunActionOneTime; }), "enemies " + game.m_CurNumberEnemy);
    }

    [Fact]
    public void AFoeBackFromThePoolGetsItsOwnArrow_AndTheArrowsStayWhenAFoeOnlyCrossesTheScreen()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        // The arrow is the private m_Navigator field of EnemyNavigator, read by reflection.
        BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        FieldInfo arrowOf = typeof(EnemyNavigator).GetField("m_Navigator", hidden);
        // A foe seen dead once and later alive again as a Mob has come back from the pool.
        HashSet<Character> fallen = new HashSet<Character>();
        Enemy back = null;
        Assert.True(Battle.Fight(delegate() {
            foreach (Character e in Global.m_Enemies)
                if (e.CState == CharState.Dead) fallen.Add(e);
                else if (fallen.Contains(e) && e is Mob) back = (Enemy)e;
            return back != null;
        }, 90f), Battle.Dump());
        // The returned foe's arrow is shown, and no other living foe holds the same arrow
        // Transform.
        Transform arrow = (Transform)arrowOf.GetValue(back.Navigator);
        Assert.True(arrow.gameObject.activeSelf);
        foreach (Character e in Global.m_Enemies)
            if (e != back && e.CState != CharState.Dead) Assert.NotSame(arrow, arrowOf.GetValue(((Enemy)e).Navigator));

        // The renderer tells a foe it came on screen, then off it again before the arrows were hidden.
        GameObject arrows = arrow.parent.gameObject;
        back.SendMessage("OnBecameVisible");
        RunFrames(10);
        back.SendMessage("OnBecameInvisible");
        // Seventy-five frames after the foe left the screen, the arrows' parent must still be
        // active.
        RunFrames(75);
        Assert.True(arrows.activeSelf);
    }

    [Fact]
    public void AMapWithEveryVillageUnlockedFlagsTheLastAndShowsItsChapter()
    {
        // All twelve stages cleared: the flag stands on village 12, and the title ends with " 2".
        SignIn(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 });
        MapChooser map = LoadMap();
        Assert.Equal(map.m_VillageContainer.FindChild("12").localPosition, map.m_Flag.transform.localPosition);
        Assert.EndsWith(" 2", map.m_TitleLb.text);
    }

    [Fact]
    public void AStunHitReadsItsSecondsWithAPointOnADeviceInGerman()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        Character foe = null;
        Assert.True(Run(delegate() { foe = Battle.NearestFoe(game.getPlayer.CurrentPosition); return foe != null; }), Battle.Dump());
        // The weapon node's name carries 0.5 seconds of stun. Under de-DE culture the comma is the
        // decimal mark, yet the value must still be read as half a second, so the stun has worn
        // off 52 frames later.
        GameObject stun = Battle.Node(game.getPlayer.transform, "Stun 0.5", typeof(BoxCollider));
        stun.tag = "PlayerWeapon";
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // The culture is restored in finally, so later tests keep their own culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Battle.Touch(stun.GetComponent<Collider>(), foe);
            RunFrames(2);
            Assert.Equal(StatusEffect.Stun, foe.Status & StatusEffect.Stun);
            RunFrames(50);
            Assert.Equal((StatusEffect)0, foe.Status & StatusEffect.Stun);
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void ARefusedReportTakesTheStagesKillsBackFromTheQuests()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        // tempProgress counts kills made in this stage that have not been reported yet.
        Quest kills = ModelQuest.Quests.Find(q => q.TypeID == "qt-1");
        int before = kills.Progress;
        Assert.True(Battle.Fight(delegate() { return kills.tempProgress > 0; }));
        // Clearing PlayingScene on the server makes the stage's report refused. The refused report
        // leaves Progress where it started.
        lock (Server.State) hero.PlayingScene = null;
        Assert.True(Battle.Besiege(game.getPlayer.transform, 1f, delegate() { return AlertText == "Stage not started"; }), Battle.Dump());
        Assert.Equal(before, kills.Progress);
    }

    [Fact]
    public void WithoutEnoughGemsALossOffersNoRevive()
    {
        // Gem 5 is below the 10-gem revive cost.
        SignIn(new[] { 1 }, delegate(GameServer.AccountRecord a, GameServer.CharacterRecord c) { a.Gem = 5; });
        GameScene game = Fight(LoadMap(), 2, "normal");
        Assert.True(Battle.Besiege(game.getPlayer.transform, 1f, delegate() { return Battle.Reported("lose"); }));
        Assert.False(Panel.m_ReviveBtn.activeSelf);
        // Even when Revive is called directly, the game stays lost, and gem, best mode and EXP are
        // unchanged.
        Panel.Revive();
        RunFrames(20);
        Assert.Equal(GameState.Lose, game.State);
        lock (Server.State)
        {
            Assert.Equal(5, account.Gem);
            Assert.False(hero.SceneModes.ContainsKey(2));
            Assert.Equal((int)Account.Instance.CurrentCharacter.EXP, hero.Exp);
        }
    }

    [Fact]
    public void TheTimeModeIsLostWhenItsTimeRunsOut()
    {
        // Stage 2 cleared in mode 1 makes time mode available there.
        SignIn(new[] { 1, 1 });
        GameScene game = Fight(LoadMap(), 2, "time");
        // The time-mode timer starts at 2:00 and shows 0:00 at the loss. Time mode offers no
        // revive.
        Assert.Equal("2:00", game.m_TimerLabel.text);
        Assert.True(Host.RunUntil(delegate() { return Battle.Reported("lose"); }, 30f, 0.1f));
        Assert.Equal("0:00", game.m_TimerLabel.text);
        Assert.False(Panel.m_ReviveBtn.activeSelf);
        lock (Server.State)
        {
            // The best mode on stage 2 stays 1, and the loss is recorded.
            Assert.Equal(1, hero.SceneModes[2]);
            Assert.True(hero.PlayLost);
        }
    }

    [Fact]
    public void AHardcoreStageCutsTheHeroToATenthAndItsWinGivesSoulStoneAndHonor()
    {
        // Stage 2 cleared in mode 2 makes hardcore available there.
        SignIn(new[] { 1, 2 });
        GameScene game = Fight(LoadMap(), 2, "hardcore");
        // Max HP is (300 + 40) / 10 = 34, and the timer label reads Hardcore in place of a time.
        Assert.Equal((300 + 40) / 10, game.getPlayer.MaxHP);
        Assert.Equal("Hardcore", game.m_TimerLabel.text);
        Assert.True(Battle.Fight(delegate() { return Battle.Reported("victory"); }, 120f), Battle.Dump());
        Assert.Equal(10, Account.Instance.Honor);
        lock (Server.State)
        {
            // The win records mode 3, one soul stone and 10 honor, and gem rises by 3, from 50 to
            // 53.
            Assert.Equal(3, hero.SceneModes[2]);
            Assert.Single(hero.SoulStones);
            Assert.Equal(10, account.Honor);
            Assert.Equal(53, account.Gem);
        }
    }

    [Fact]
    public void AFullBagAndTheLevelLocksKeepTheHeroFromFights()
    {
        // Eleven stages are cleared and the hero has only six item slots.
        SignIn(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, delegate(GameServer.AccountRecord a, GameServer.CharacterRecord c) { c.ItemSlots = 6; });
        MapChooser map = LoadMap();
        // The arena and boss buttons each answer with their lock alert.
        foreach (string[] lockText in new[] { new[] { "arena", "Arena Lock" }, new[] { "boss", "Boss Area Lock" } })
        {
            map.m_TopBtns.transform.FindChild(lockText[0]).SendMessage("OnSelect");
            Assert.Equal(lockText[1], AlertText);
            PressAlert("OK");
        }
        Village(map, 2).SendMessage("OnClick");
        map.m_StageInfo.transform.FindChild("btn-fight").SendMessage("OnClick");
        // The full bag stops the fight with an alert.
        Assert.Equal("Full Bag", AlertText);
        PressAlert("OK");

        // Slots are raised to 20 and the game restarted, so the client reloads the record.
        lock (Server.State) hero.ItemSlots = 20;
        StartGame();
        map = LoadMap();
        // Stage 12 uses the Death environment and requires level 2. The map stays loaded and no
        // stage is recorded as playing.
        Village(map, 12).SendMessage("OnClick");
        Assert.Equal("Environment-Death-Survival", Global.sceneEnvironment);
        map.m_StageInfo.transform.FindChild("btn-fight").SendMessage("OnClick");
        Assert.Equal("required level 2", AlertText);
        Assert.Equal("Map", Application.loadedLevelName);
        lock (Server.State) Assert.Null(hero.PlayingScene);
    }

    [Fact]
    public void AfterALongSessionTheMapAsksForARatingAndRewardsIt()
    {
        // No stage is cleared.
        SignIn(new int[0]);
        // The host's real-time clock is moved 901 seconds ahead, so the session counts as long.
        Host.RealTimeOffset = 901;
        LoadMap();
        Assert.Equal("rate string", AlertText);
        PressAlert("No");
        // No stores today's day in Rate, and the map does not ask again that day.
        Assert.Equal(DateTime.Now.Day, PlayerPrefsX.GetInt("Rate", 0));
        LoadMap();
        Assert.Null(AlertText);

        // Resetting Rate brings the prompt back on the next map load.
        PlayerPrefsX.SetInt("Rate", 0);
        LoadMap();
        PressAlert("Yes");
        // Yes opens a URL, marks the account rated and pays 10 gem (50 to 60). After that the map
        // no longer asks.
        Assert.True(Run(delegate() { return Account.Instance.rated; }));
        Assert.Contains(Host.Log, l => l.StartsWith("OpenURL: "));
        Assert.Equal(60, Account.Instance.Gem);
        lock (Server.State) Assert.True(account.Rated);
        LoadMap();
        Assert.Null(AlertText);
    }
}
