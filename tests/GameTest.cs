// The tests' shared host: the server stand-in in-process, a fresh engine and data folder per test, the scenes'
// objects built when a scene loads, and the login the start does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    public static readonly GameServer.Server Server = StartServer();
    protected readonly string DataPath;
    /// <summary>Builds a scene's objects when it loads (every scene also gets its alert popup).</summary>
    protected readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
    protected readonly List<string> LoadedScenes = new List<string>();

    static GameServer.Server StartServer()
    {
        GameServer.Server s = new GameServer.Server();
        s.Start(0);
        return s;
    }

    protected GameTest()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + Server.Port);
        typeof(Account).GetField("instanceAccount", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Game statics a test may leave behind: the loading screen's flag (a test ended mid-load), the enemy stats
        // cache (a co-op stage stores its enemies' levels with no EXP), a stage's wave and the tutorial flags.
        typeof(LoadingScene).GetField("oneTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ModelEnemy.EnemyInfo.Clear();
        ModelEnemy.BossInfo.Clear();
        ModelScene.Scene.CurrentWaveIndex = 1;
        Global.tutorialIsDisplayed = MapChooser.cacheDisplayLoginGift = false;
        Global.nextScene = null;
        Global.DestroyLoadingImmediate = true;
        Host.Reset();
        SceneBuilders["Loading"] = BuildLoading;
        Host.OnSceneLoad = delegate(string scene) {
            LoadedScenes.Add(scene);
            if (scene != "Login") SceneObjects.Alert().gameObject.SetActive(true);
            Action build;
            if (SceneBuilders.TryGetValue(scene, out build)) build();
        };
    }

    /// <summary>Fails the test when the game logged an exception (the engine logs them and goes on, as Unity does).</summary>
    public void Dispose()
    {
        string exception = Host.Log.Find(delegate(string line) { return line.StartsWith("Exception: "); });
        Host.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
        Assert.Null(exception);
    }

    protected static bool Run(Func<bool> condition, float seconds = 20f) { return Host.RunUntil(condition, seconds); }

    protected static void RunFrames(int frames) { for (int i = 0; i < frames; i++) Host.Frame(); }

    /// <summary>The text of the alert shown now, or null.</summary>
    protected static string AlertText
    {
        get
        {
            foreach (AlertPopup p in UnityEngine.Object.FindObjectsOfType<AlertPopup>())
                if (p.m_Window.activeSelf) return p.m_Text.text;
            return null;
        }
    }

    /// <summary>Presses a button ("OK", "Yes", "No", "Cancel") of the alert shown now.</summary>
    protected static void PressAlert(string button)
    {
        foreach (AlertPopup p in UnityEngine.Object.FindObjectsOfType<AlertPopup>())
            if (p.m_Window.activeSelf) p.m_Window.transform.FindChild(button).gameObject.SendMessage("OnClick");
    }

    /// <summary>The Loading scene: LoadingScene with its tip label and progress bar.</summary>
    static void BuildLoading()
    {
        GameObject go = SceneObjects.Object("Loading", null, typeof(LoadingScene));
        LoadingScene loading = go.GetComponent<LoadingScene>();
        loading.m_lbTip = SceneObjects.Object("Tip", go.transform, typeof(UILabel)).GetComponent<UILabel>();
        loading.m_ProgressBar = SceneObjects.Object("Progress", go.transform, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
        loading.m_lbTip.gameObject.SetActive(true);
        loading.m_ProgressBar.gameObject.SetActive(true);
        go.SetActive(true);
    }

    /// <summary>Starts the game as the start does (scene 0, Login) and runs it until "touch to start" shows.</summary>
    protected LoginLogic StartGame()
    {
        LoginLogic logic = null;
        SceneBuilders["Login"] = delegate() { logic = SceneObjects.Login(); };
        Application.LoadLevel(0);
        Assert.True(Run(delegate() { return logic && logic.m_TouchObj.activeSelf; }), "touch to start did not show: " + AlertText);
        return logic;
    }

    /// <summary>A registered account on the server with one character of the class, signed in through the Login scene.</summary>
    protected GameServer.AccountRecord SignInWithCharacter(string classKey = "warrior")
    {
        GameServer.AccountRecord a;
        lock (Server.State)
        {
            a = Server.State.NewAccount("player" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            Server.State.NewCharacter(a, "Hero", classKey);
        }
        PlayerPrefsX.SetString("email", a.Email);
        PlayerPrefsX.SetString("token", a.Token);
        StartGame();
        return a;
    }
}
