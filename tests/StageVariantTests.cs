// The carriage escort, chaos mode, and the battle and map tutorials.
using System;
using UnityEngine;
using Xunit;

public class StageVariantTests : StageTest
{
    /// <summary>Game-Escort: the carriage (tag Carriage) 30 units before its finish, its health and road bars, then the
    /// game scene, whose enemies go for the carriage.</summary>
    static Carriage BuildEscort()
    {
        // Creates the carriage with a rigidbody, box collider, animation, audio source and its
        // Carriage script. Its z of -60 is what the arrival test measures against the finish.
        GameObject c = SceneObjects.Object("Carriage", null, typeof(Rigidbody), typeof(BoxCollider), typeof(Animation), typeof(AudioSource), typeof(Carriage));
        c.tag = "Carriage";
        c.transform.localPosition = new Vector3(0, 0, -60);
        c.transform.localScale = new Vector3(2, 2, 4);
        Carriage carriage = c.GetComponent<Carriage>();
        // The two shadow nodes are children of the carriage, so they move with it.
        carriage.m_ShadowCarriage = Battle.Node(c.transform, "ShadowCarriage");
        carriage.m_ShadowPangolin = Battle.Node(c.transform, "ShadowPangolin");
        GameObject finish = SceneObjects.Object("Finish", null);
        // At z = -30 the finish is 30 units ahead of the carriage's z = -60. The arrival test
        // accepts -31 to -29, which is the finish within one unit.
        finish.transform.localPosition = new Vector3(0, 0, -30);
        carriage.m_FinishObject = finish.transform;
        GameObject bars = SceneObjects.Object("CarriageBars", null);
        Transform hp = Battle.Node(bars.transform, "HP", typeof(TweenScale), typeof(CarriageHealthBar)).transform;
        hp.GetComponent<CarriageHealthBar>().m_Bar = Battle.Add<UISprite>(hp, "bar");
        CarriageRoadBar road = Battle.Node(bars.transform, "Road", typeof(CarriageRoadBar)).GetComponent<CarriageRoadBar>();
        road.m_BG = Battle.Add<UISprite>(road.transform, "bg");
        road.m_BG.width = 564;
        road.m_Carriage = Battle.Node(road.transform, "carriage").transform;
        // All three objects are activated only after every reference above is assigned.
        foreach (GameObject g in new[] { c, finish, bars }) g.SetActive(true);
        // Builds the normal game scene with EnemyTarget.Carriage, so enemies pick the carriage
        // instead of the hero.
        Battle.BuildGame(GameMode.Normal, EnemyTarget.Carriage);
        return carriage;
    }

    /// <summary>
    /// Signs in, registers the lizard enemy and swaps in builders for the escort scenes, then
    /// fights stage 4 on normal.
    /// </summary>
    Carriage EscortStage()
    {
        SignIn(new[] { 1, 1, 1 });
        Battle.RegisterEnemy("Lizard", typeof(EnemyLizard));
        Carriage carriage = null;
        SceneBuilders["Environment-Forest-Escort"] = delegate() { Battle.BuildEnvironment(15, 75); };
        // The closure fills carriage only when the Game-Escort scene is actually built, so the
        // method returns null if that scene never loads.
        SceneBuilders["Game-Escort"] = delegate() { carriage = BuildEscort(); };
        Fight(LoadMap(), 4, "normal");
        return carriage;
    }

    [Fact]
    public void TheCarriageWalksToItsFinishWhileEnemiesGoForIt_AndArrivingWins()
    {
        Carriage carriage = EscortStage();
        // The hero starts at (-3, 0, -65), which is 5 units behind the carriage's z of -60 and 3
        // units to the side.
        Assert.Equal(new Vector3(-3, 0, -65), GameScene.Instance.getPlayer.CurrentPosition);
        UISprite health = UnityEngine.Object.FindObjectOfType<CarriageHealthBar>().m_Bar;
        // Keeps enemies around the carriage within 2.5 units until its health bar drops below
        // full.
        Assert.True(Battle.Besiege(carriage.transform, 2.5f, delegate() { return health.fillAmount < 1f; }));
        Assert.Equal(carriage.gameObject, ((Mob)Global.m_Enemies[0]).m_Target);
        // A first hit takes only a sliver: health ends between 95% and 99%.
        Assert.InRange(health.fillAmount, 0.95f, 0.99f);

        Assert.True(Battle.Fight(delegate() { return Battle.Reported("victory"); }, 60f));
        // Victory leaves the carriage at the finish, z = -30 give or take one unit.
        Assert.InRange(carriage.transform.localPosition.z, -31f, -29f);
        Assert.InRange(UnityEngine.Object.FindObjectOfType<CarriageRoadBar>().m_Carriage.localPosition.x, 230f, 250f);
        // Server state is read under its lock. Stage 4's mode entry of 1 records the win.
        lock (Server.State) Assert.Equal(1, hero.SceneModes[4]);
    }

    [Fact]
    public void ABrokenCarriageLosesTheEscortWithoutARevive()
    {
        Carriage carriage = EscortStage();
        Assert.True(Battle.Besiege(carriage.transform, 2.5f, delegate() { return Battle.Reported("lose"); }));
        Assert.Equal(0f, UnityEngine.Object.FindObjectOfType<CarriageHealthBar>().m_Bar.fillAmount);
        // The carriage broke before reaching z = -31, so it never got to the finish.
        Assert.True(carriage.transform.localPosition.z < -31f);
        // An escort loss offers no revive.
        Assert.False(Panel.m_ReviveBtn.activeSelf);
        lock (Server.State)
        {
            Assert.False(hero.SceneModes.ContainsKey(4));
            Assert.True(hero.PlayLost);
        }
    }

    [Fact]
    public void KillsFillTheChaosBarAndTheFormSpeedsAndStrengthensTheHero_KillsDuringItExtendIt()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        Player hero = game.getPlayer;
        float attackSpeed = hero.AttackSpeed;
        // A delegate is used so the base damage is recomputed on each call. It can then be
        // compared both during and after chaos.
        Func<float> damage = delegate() { return hero.GetSetting().AttackDamage + Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped.GetItemValue(); };
        UISprite bar = ChaosSystem.Instance.m_Bar;
        Assert.True(Battle.Fight(delegate() { return hero.SpeedFactor > 1f; }));
        // Once chaos is on, movement, attack speed and damage all carry the chaos multipliers.
        Assert.Equal(ModelChaos.SpeedMovementMult, hero.SpeedFactor);
        Assert.Equal(attackSpeed * ModelChaos.SpeedAttackMult, hero.AttackSpeed, 3);
        Assert.Equal(damage() * ModelChaos.DamageMult, hero.RawDamage, 3);

        float last = bar.fillAmount;
        // The closure stores the bar level on every poll. It passes only when one step rises by
        // more than 0.01 while chaos is still active, for example 0.40 to 0.45. That shows kills
        // during chaos keep filling the bar.
        Assert.True(Battle.Fight(delegate() { bool up = bar.fillAmount > last + 0.01f && hero.SpeedFactor > 1f; last = bar.fillAmount; return up; }));
        Assert.True(hero.SpeedFactor > 1f);
        // Polls every 0.1 s for up to 20 s until chaos ends. The stats then return to their
        // pre-chaos values.
        Assert.True(Host.RunUntil(delegate() { return hero.SpeedFactor == 1f; }, 20f, 0.1f));
        Assert.Equal(damage(), hero.RawDamage, 3);
        Assert.Equal(attackSpeed, hero.AttackSpeed, 3);
    }

    [Fact]
    public void ChaosFilledWhileTheStageIsLostStartsOnceTheRevivedHeroFightsOn()
    {
        SignIn(new[] { 1 });
        GameScene game = Fight(LoadMap(), 2, "normal");
        Player hero = game.getPlayer;
        Assert.True(Battle.Besiege(hero.transform, 1f, delegate() { return Battle.Reported("lose"); }));
        // A foe's death fills the bar after the loss (Mob.Die gives its chaos points).
        ChaosSystem.Instance.AbsorbChaosPower(100);
        RunFrames(5);
        // With the stage lost, a full bar does not start chaos.
        Assert.Equal(1f, hero.SpeedFactor);
        // Reviving takes the button press plus a "Yes" on the confirmation alert.
        Panel.m_ReviveBtn.SendMessage("OnSelect");
        PressAlert("Yes");
        Assert.True(Run(delegate() { return game.State == GameState.Running; }));
        RunFrames(2);
        // Chaos begins once the revived hero is running again.
        Assert.Equal(ModelChaos.SpeedMovementMult, hero.SpeedFactor);
    }

    [Fact]
    public void TheFirstStageTeachesInFiveStepsWhileTimeStands_ThenPointsAtTheSkill()
    {
        SignIn(new int[0]);
        GameScene game = Fight(LoadMap(), 1, "normal");
        TutorialScene tut = TutorialScene.Instance;
        // The localized text is split on '~' into the step lines. Step i shows line i and sprite
        // "i+1".
        string[] steps = Localization.Get("tutorial-scene-1").Split('~');
        for (int i = 0; i < 5; i++)
        {
            Assert.True(Run(delegate() { return tut.m_Image.gameObject.activeSelf; }));
            Assert.Equal(steps[i], tut.m_Label.text);
            Assert.Equal((i + 1).ToString(), tut.m_Image.spriteName);
            // Time stands still while each step is shown.
            Assert.Equal(0f, Time.timeScale);
            UnityEngine.Object.FindObjectOfType<PauseButton>().SendMessage("OnClick");
            // The pause button does not bring up the pause label during the tutorial.
            Assert.False(game.m_PauseLb.activeSelf);
            tut.m_Image.SendMessage("OnClick");
            Assert.Equal(1f, Time.timeScale);
        }
        RunFrames(1);
        // Unity's bool conversion makes a destroyed object false, so this checks the tutorial is
        // gone.
        Assert.False(tut);
        TutSkillArrow arrow = UnityEngine.Object.FindObjectOfType<TutSkillArrow>();
        Assert.True(arrow.GetComponent<UISprite>().enabled);
        UnityEngine.Object.FindObjectOfType<PlayerSkillController>().m_SkillButtons[0].SendMessage("OnClick");
        // Tapping the first skill button removes the arrow.
        Assert.True(Run(delegate() { return !arrow; }));
    }

    /// <summary>Waits until the line is typed out (a tap while typing only completes it).</summary>
    static void Typed(TutDataLoader tut, string line)
    {
        // On timeout the failure message carries the text actually shown.
        Assert.True(Run(delegate() { return tut.m_Label.text == line; }), tut.m_Label.text);
        RunFrames(5);
    }

    [Fact]
    public void TheMapTutorialAdvancesOnlyOnItsNamedObjectAndSavesItsProgress()
    {
        SignIn(new[] { 1 });
        // Sets the per-account story flag before the map loads, after which the map tutorial
        // shows.
        PlayerPrefsX.SetBool(Account.Instance.ID + "story", true);
        MapChooser map = LoadMap();
        TutDataLoader tut = UnityEngine.Object.FindObjectOfType<TutDataLoader>();
        Assert.True(Global.tutorialIsDisplayed);
        string key = Account.Instance.ID + "WARRIORTut1";
        Typed(tut, "[00b4ff]Veto[-]: The first stage is cleared and the next village is open.");
        // The first save point is stored as soon as the first line appears.
        Assert.Equal(1, PlayerPrefsX.GetInt(key + "-save", 0));
        UICamera.Touch(tut.m_InnerCollider);
        Typed(tut, "[00b4ff]Hero[-]: On to the next one!");
        UICamera.Touch(tut.m_InnerCollider);
        Assert.True(tut.m_Arrow.activeSelf);
        Assert.False(tut.m_Label.gameObject.activeSelf);

        // Touching village 1 leaves the arrow up. Only village 2, the named object, advances the
        // tutorial.
        UICamera.Touch(Village(map, 1).gameObject);
        Assert.True(tut.m_Arrow.activeSelf);
        UICamera.Touch(Village(map, 2).gameObject);
        Assert.False(tut.m_Arrow.activeSelf);
        Assert.Equal("Dark Grove", map.m_StageInfo.transform.FindChild("lb-stage-name").GetComponent<UILabel>().text);
        // Reaching village 2 marks every saving point as passed.
        Assert.True(PlayerPrefsX.GetBool(key + "-passAllSavingPoint", false));

        Typed(tut, "[00b4ff]Veto[-]: Time and hardcore modes open as you win.");
        UICamera.Touch(tut.m_InnerCollider);
        RunFrames(1);
        // After the last line the tutorial is destroyed and the global flag is cleared.
        Assert.False(tut);
        Assert.False(Global.tutorialIsDisplayed);
    }
}
