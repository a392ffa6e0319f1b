// Config loading, auto-login, guest login and error reporting, as the start runs them.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives the real start sequence through GameTest, with its in-process server's state in
/// Server.State and the client's saved login in PlayerPrefsX.
/// </summary>
public class LoginTests : GameTest
{
    [Fact]
    public void ConfigFilesAreDownloadedSavedAndParsed_ThenReadFromDiskWhenTheMd5Matches()
    {
        // The first start downloads each config listed by the server into DataPath and parses it;
        // the first assertion compares the saved scene file with the server's bytes one for one.
        StartGame();
        string scene = Path.Combine(DataPath, "scene.bin");
        Assert.Equal(Server.Data.Bin["scene.bin"], File.ReadAllBytes(scene));
        Assert.NotNull(ModelScene.GetSceneSummary(1));
        Assert.Contains("warrior", ModelCharacter.AllCharacterConfigs.Keys);
        Assert.NotEmpty(ModelQuest.Quests);

        // Backdating scene.bin makes a rewrite visible: if the second start saved the file again,
        // its write time would no longer equal old.
        DateTime old = new DateTime(2020, 1, 1);
        File.SetLastWriteTimeUtc(scene, old);
        // enemy.bin gets five local bytes, and the assertion below expects the second start to
        // replace them with the server's bytes.
        File.WriteAllBytes(Path.Combine(DataPath, "enemy.bin"), new byte[] { 5, 0, 0, 0, 0 });
        // Clearing the parsed scenes shows that the second start parses again, this time from the
        // file already on disk.
        ModelScene.AllSceneConfigs = null;
        StartGame();
        Assert.Equal(old, File.GetLastWriteTimeUtc(scene));
        Assert.Equal(Server.Data.Bin["enemy.bin"], File.ReadAllBytes(Path.Combine(DataPath, "enemy.bin")));
        Assert.NotNull(ModelScene.AllSceneConfigs);
    }

    [Fact]
    public void SavedEmailAndTokenSignInThroughGetUserProfile()
    {
        GameServer.AccountRecord a = SignInWithCharacter("witch");
        Assert.Equal(a.Id, Account.Instance.ID);
        Assert.Equal(CharacterClassType.WITCH, Account.Instance.AllCharactersInfo[0].ClassType);
        // Tapping the login screen's touch object; for this account, which has a character, the
        // start goes on to MainMenu.
        UnityEngine.Object.FindObjectOfType<LoginLogic>().m_TouchObj.SendMessage("OnClick");
        // Run polls the condition and returns whether it came true in time; asserting that result
        // turns a timeout into a failure.
        Assert.True(Run(delegate() { return LoadedScenes.Contains("MainMenu"); }));
    }

    [Fact]
    public void AnEquippedItemOfATypeInNoCatalogFillsNoSlot_AndTheSignInGoesOn()
    {
        GameServer.AccountRecord a;
        GameServer.CharacterRecord c;
        lock (Server.State)
        {
            // Server.State is locked while the server records change; eight hex characters of a
            // fresh Guid give each test its own address.
            a = Server.State.NewAccount("player" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            c = Server.State.NewCharacter(a, "Hero", "warrior");
            // The equipped item's type id is one the client finds in no catalog; it is still
            // counted in the items, and the weapon slot keeps the starting weapon.
            c.Items.Add(new GameServer.ItemRecord { Id = Server.State.NewId("item"), TypeId = "it-retired", IsEquipped = true });
        }
        PlayerPrefsX.SetString("email", a.Email);
        PlayerPrefsX.SetString("token", a.Token);
        StartGame();
        ModelItem items = Account.Instance.AllCharactersInfo[0].Items;
        Assert.Equal(c.Items.Count, items.CharacterItems.Count);
        Assert.Equal("weapon", items.CharacterWeaponEquipped.data.Type);
    }

    [Fact]
    public void WithoutASavedTokenAGuestAccountIsMadeAndSaved()
    {
        // No email or token is saved here, so the start registers a guest and saves its
        // credentials, which the next lines compare with the server's record.
        StartGame();
        string email = PlayerPrefsX.GetString("email", null);
        Assert.Equal(Account.Instance.email, email);
        Assert.Equal(Account.Instance.AuthenticationToken, PlayerPrefsX.GetString("token", null));
        lock (Server.State) Assert.True(Server.State.FindByEmail(email).IsGuest);
        UnityEngine.Object.FindObjectOfType<LoginLogic>().m_TouchObj.SendMessage("OnClick");
        // A guest has no character yet, so the tap goes through the Loading scene with
        // CreateCharacter as the next scene.
        Assert.True(Run(delegate() { return LoadedScenes.Contains("Loading"); }));
        Assert.Equal("CreateCharacter", Global.nextScene);
    }

    [Fact]
    public void ALoggedErrorReachesErrorReportOnce()
    {
        StartGame();
        string condition = "broken " + Guid.NewGuid();
        // Counts the server's reports with this exact condition; the Guid in it keeps reports from
        // other tests out of the count.
        Func<int> reports = delegate() {
            lock (Server.State) return Server.State.ErrorReports.FindAll(r => r.Condition == condition).Count;
        };
        // The same error from the same place twice (one stack trace); the repeat comes after the first report's answer.
        for (int i = 0; i < 2; i++)
        {
            Debug.LogError(condition);
            int sent = i;
            // Each pass waits until more reports exist than were sent before it and no request is
            // in flight; the first pass may take 20 seconds, the repeat only 1, and the result is
            // not asserted, so the repeat's wait simply runs out when no second report comes.
            Run(delegate() { return reports() > sent && !MonoSingleton<ServerHelper>.Instance.m_IsRequesting; }, i == 0 ? 20f : 1f);
        }
        Assert.Equal(1, reports());
    }

    [Fact]
    public void ANewerServerVersionOpensTheStorePageAndQuits()
    {
        // The server announces a version one above the client's; the finally block sets it back so
        // the other tests see matching versions.
        Server.GameVersion = Constants.GAME_VERSION + 1;
        try
        {
            SceneBuilders["Login"] = delegate() { SceneObjects.Login(); };
            Application.LoadLevel(0);
            Assert.True(Run(delegate() { return AlertText != null; }));
            Assert.Equal(Constants.STRING_NEW_VERSION, AlertText);
            PressAlert("OK");
            // Host records the calls the game makes to the engine: the quit request and an OpenURL
            // line in its log.
            Assert.True(Host.QuitRequested);
            Assert.Contains(Host.Log, l => l.StartsWith("OpenURL: "));
        }
        finally { Server.GameVersion = Constants.GAME_VERSION; }
    }

    [Fact]
    public void ConfigNamesOutsideThePersistentFolderAndAServerThatDoesNotAnswerGiveTheRetryAlert()
    {
        // A local listener that answers one request with a config list whose single file name
        // climbs out of the data folder.
        HttpListener evil = new HttpListener();
        int port = FreePort();
        evil.Prefixes.Add("http://127.0.0.1:" + port + "/");
        evil.Start();
        // GetContext serves only the first request; once the listener is closed, later requests
        // get no answer.
        Task.Run(delegate() {
            HttpListenerContext ctx = evil.GetContext();
            byte[] body = Encoding.UTF8.GetBytes("{\"game_version\":1,\"settings\":[{\"url\":\"../evil.bin\",\"md5\":\"0\"}]}");
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        });
        // GAME_SERVER_URL points the client at the listener's port.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port);
        SceneBuilders["Login"] = delegate() { SceneObjects.Login(); };
        Application.LoadLevel(0);
        Assert.True(Run(delegate() { return AlertText != null; }));
        Assert.Equal("Connection to server failed", AlertText);
        // The check is one folder above DataPath, where the climbing name would have put the file.
        Assert.False(File.Exists(Path.Combine(DataPath, "..", "evil.bin")));
        evil.Close();

        // After OK the client tries again; the listener is closed by now, so the retry fails with
        // the same alert.
        PressAlert("OK");
        Assert.True(Run(delegate() { return AlertText != null; }));
        Assert.Equal("Connection to server failed", AlertText);
    }

    [Fact]
    public void ARejectedTokenIsDeletedAndAGuestIsMade()
    {
        // A saved email and token that match no server account.
        PlayerPrefsX.SetString("email", "nobody@mail.test");
        PlayerPrefsX.SetString("token", "stale");
        SceneBuilders["Login"] = delegate() { SceneObjects.Login(); };
        Application.LoadLevel(0);
        Assert.True(Run(delegate() { return AlertText != null; }));
        PressAlert("OK");
        // The alert's OK leads to the stale token being replaced; the wait ends when a token is
        // saved again, this time for a new guest.
        Assert.True(Run(delegate() { return PlayerPrefsX.GetString("token", null) != null; }));
        Assert.True(Account.Instance.isGuest);
        Assert.NotEqual("nobody@mail.test", PlayerPrefsX.GetString("email", null));
    }

    /// <summary>
    /// Binding port 0 lets the system pick an unused loopback port, which is read from the endpoint
    /// and then released for the listener to take.
    /// </summary>
    static int FreePort()
    {
        System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}
