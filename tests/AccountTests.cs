// Email login, sign-up, Google link, the main menu, create and delete character, mail, settings and the intro.
using System;
using System.Reflection;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The constructor registers a builder for each scene these tests load. Each builder stores the new
/// scene root in scene, and the MainMenu builder also stores its component in menu. Find and the
/// form helpers therefore always act on the most recently built scene.
/// </summary>
public class AccountTests : GameTest
{
    GameObject scene;
    MainMenu menu;

    public AccountTests()
    {
        // Builders are keyed by scene name. Other scenes reached here, such as Login, Map or
        // Notice, are only checked through LoadedScenes and are not searched with Find.
        SceneBuilders["MainMenu"] = BuildMainMenu;
        SceneBuilders["CreateCharacter"] = BuildCreateCharacter;
        SceneBuilders["Intro"] = BuildIntro;
    }

    [Fact]
    public void EmailLoginOpensTheMainMenu_OrCreateCharacterWithoutCharacters()
    {
        // A guest session with a warrior is opened first, so logging in with b's email has to
        // replace it. b owns a witch. c owns no characters, and that is what sends the second
        // login to CreateCharacter instead of MainMenu.
        EnterMainMenu(MakeAccount(true, "warrior"));
        AccountRecord b = MakeAccount(false, "witch"), c = MakeAccount(false);
        Reach("MainMenu", () => LogIn(b.Email, "secret123"));
        Assert.Equal(b.Id, Account.Instance.ID);
        Assert.Equal(CharacterClassType.WITCH, Account.Instance.CurrentCharacter.ClassType);
        // The server-issued token of b is saved under "token" by the login itself.
        Assert.Equal(b.Token, PlayerPrefsX.GetString("token", null));
        // Character labels read "<name> Lv<level>", so b's only character shows as Hero1 at level
        // 1.
        Assert.Equal("Hero1 Lv1", Find("Characters/characterBtn1/Label").GetComponent<UILabel>().text);
        Reach("CreateCharacter", () => LogIn(c.Email, "secret123"));
        // For c only the saved email is checked. The empty character list confirms why
        // CreateCharacter was reached.
        Assert.Equal(c.Email, PlayerPrefsX.GetString("email", null));
        Assert.Empty(Account.Instance.AllCharactersInfo);
    }

    [Fact]
    public void AGuestSignsUp_ThenLogsInWithTheNewEmailAndPassword()
    {
        AccountRecord a = MakeAccount(true, "taoist");
        EnterMainMenu(a);
        // The sign-up button's collider is enabled for the guest and must be disabled once the
        // account has an email.
        Assert.True(menu.m_SignUp.collider.enabled);
        // A random address for each run keeps this sign-up from colliding with accounts already in
        // the server state.
        string email = "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test";
        Reach("MainMenu", () => SignUp(email, "password1", "password1"));
        // Server records are read under lock (Server.State), as everywhere in these tests. Sign-up
        // upgrades the guest record a in place, which is why the later login returns a's id.
        lock (Server.State) { Assert.False(a.IsGuest); Assert.Equal(email, a.Email); }
        Assert.Equal(email, PlayerPrefsX.GetString("email", null));
        Assert.False(menu.m_SignUp.collider.enabled);
        Reach("MainMenu", () => LogIn(email, "password1"));
        Assert.Equal(a.Id, Account.Instance.ID);
        Assert.False(Account.Instance.isGuest);
    }

    [Fact]
    public void AGoogleAccountHeldByAnotherAccountOffersTheChoice_ServerDataSwitchesToIt_ThenUnlink()
    {
        string google = "g" + Guid.NewGuid().ToString("N").Substring(0, 8);
        AccountRecord old = MakeAccount(false, "witch");
        // The old account is bound to "local-" plus the random id, the form the free-account
        // Google test expects the local sign-in to store. Exp 300 is what makes that account's
        // Hero1 read Lv3 in the server column below.
        lock (Server.State) { old.GoogleId = "local-" + google; old.Characters[0].Exp = 300; }
        EnterMainMenu(MakeAccount(false, "warrior", "witch"));
        Find("Characters/characterBtn2").SendMessage("OnClick");
        // Before linking, the Google label offers "Connect". At the end the same button unlinks.
        Assert.Equal("Connect", menu.m_lbGoogle.text);
        // The local Google sign-in succeeds only with this variable set, as the failed sign-in
        // test shows. SignOutOfGoogle clears it in the finally block so later tests start signed
        // out.
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_LOCAL_ACCOUNT", google);
        try
        {
            GameObject popup = Find("Conflict");
            menu.OnClickBtnGoogle(menu.m_lbGoogle.gameObject, popup);
            Assert.True(Run(() => popup.activeSelf));
            MainMenuConflictPopulateData choice = popup.GetComponent<MainMenuConflictPopulateData>();
            // The popup appears only after the server answers, hence the Run. The local column
            // lists each character of the signed-in account on its own line; the server column
            // lists those of the account already holding the Google id.
            Assert.Equal("Hero1 Lv1\nHero2 Lv1", choice.m_localLabel.text);
            Assert.Equal("Hero1 Lv3", choice.m_serverLabel.text);
            // Choosing the server data switches the session to the old account and restarts at
            // Login, whose touch object must show before continuing.
            Reach("Login", choice.OnChooseServer);
            Assert.True(Run(() => UnityEngine.Object.FindObjectOfType<LoginLogic>().m_TouchObj.activeSelf));
            Assert.Equal(old.Id, Account.Instance.ID);

            // Touching through with Next returns to the main menu, now showing the old account's
            // Hero1 at level 3.
            Reach("MainMenu", UnityEngine.Object.FindObjectOfType<LoginLogic>().Next);
            Assert.Equal("Hero1 Lv3", Find("Characters/characterBtn1/Label").GetComponent<UILabel>().text);
            Reach("Login", () => menu.OnClickBtnGoogle(menu.m_lbGoogle.gameObject, Find("Conflict")));
            Assert.False(Social.localUser.authenticated);
            // With true as the default, this assertion proves the flag was stored as false rather
            // than left missing.
            Assert.False(PlayerPrefsX.GetBool(Constants.PLAYER_PREF_GOOGLE_LOGINED, true));
        }
        finally { SignOutOfGoogle(); }
    }

    [Fact]
    public void TheMainMenuShowsSlotsAndTheMailBadge_SwitchesCharacter_AndStoryOpensTheMap()
    {
        AccountRecord a = MakeAccount(false, "warrior", "witch");
        // Two unread mails should light the badge. Marking SceneModes[1] on the witch is what
        // makes her Story button open the Map; a new witch's Story plays the Intro instead, as the
        // intro test shows.
        lock (Server.State) { a.UnreadMail = 2; a.Characters[1].SceneModes[1] = 1; }
        EnterMainMenu(a);
        Assert.True(menu.m_MailNotification.activeSelf);
        Assert.Equal("Hero2 Lv1", Find("Characters/characterBtn2/Label").GetComponent<UILabel>().text);
        // Slot 3 has no character, so its button shows the plus object.
        Assert.True(Find("Characters/characterBtn3/plus").activeSelf);
        // Each slot holds an instance of its class model, named after the prefab with the
        // "(Clone)" suffix.
        Assert.Equal("witch(Clone)", menu.m_CharacterSlot[1].transform.GetChild(0).name);
        Find("Characters/characterBtn2").SendMessage("OnClick");
        // One frame lets the toggle's selection reach Account before the current index is read.
        RunFrames(1);
        Assert.Equal(1, Account.Instance.CurrentCharacterIndex);
        // The witch's preview equips her weapon under the Hand object that BuildMainMenu gives as
        // m_WeaponParent.
        Assert.Equal("OldStaff(Clone)", Find("Preview2/Model/Hand").transform.GetChild(0).name);
        Reach("Map", menu.OnClickBtnStory);
        // Global.nextScene keeps the target the loading screen went to.
        Assert.Equal("Map", Global.nextScene);
    }

    [Fact]
    public void AnEmptySlotOpensCreateCharacter_TheClassSwitchShowsItsStats_AndANameCreatesIt()
    {
        // This is a static value set before the scene is built, so CreateCharacter opens on the
        // assassin. One prev click then lands on the taoist, as the stats and avatar asserts show.
        CreateCharacterLogic.CurrentCharacterType = CharacterClassType.ASSASSIN;
        AccountRecord a = MakeAccount(false, "warrior");
        EnterMainMenu(a);
        Reach("CreateCharacter", () => Find("Characters/characterBtn2").SendMessage("OnClick"));
        Assert.Equal("The Assassin class.", Find("Stats/Description").GetComponent<UILabel>().text);
        Find("prev").SendMessage("OnClick");
        // The stats label must start with the taoist's hp from the first info entry of its config,
        // followed by a newline.
        Assert.StartsWith(ModelCharacter.AllCharacterConfigs["taoist"]["info"][0]["hp"].doubleValue + "\n", Find("Stats/Values").GetComponent<UILabel>().text);
        Assert.True(Find("Avatar2").activeSelf);
        Assert.False(Find("Avatar3").activeSelf);
        Find("Name").GetComponent<UIInput>().value = "Mira";
        Reach("Intro", () => Find("ok").SendMessage("OnClick"));
        // The new character is appended as the server's second character and becomes the current
        // one locally.
        lock (Server.State) { Assert.Equal(2, a.Characters.Count); Assert.Equal("taoist", a.Characters[1].ClassKey); }
        Assert.Equal("Mira", Account.Instance.CurrentCharacter.Name);
        Assert.Equal(CharacterClassType.TAOIST, Account.Instance.CurrentCharacter.ClassType);
    }

    [Fact]
    public void TheSelectedCharacterIsDeletedWithThePassword_AndDeletingTheLastOpensCreateCharacter()
    {
        AccountRecord a = MakeAccount(false, "warrior", "witch");
        EnterMainMenu(a);
        // Selecting Hero2 first makes it the character the delete form names and removes.
        Find("Characters/characterBtn2").SendMessage("OnClick");
        Find("Delete").SendMessage("OnClick");
        // The question is the localized prompt followed directly by the selected character's name.
        Assert.Equal("Delete chararacter questionHero2", Find("DeleteForm/Question").GetComponent<UILabel>().text);
        Find("DeleteForm/Pass").GetComponent<UIInput>().value = "secret123";
        Find("DeleteForm/confirm").SendMessage("OnClick");
        // The local list is waited for until it shrinks to one, and only then is the server
        // checked.
        Assert.True(Run(() => Account.Instance.AllCharactersInfo.Count == 1));
        lock (Server.State) Assert.Equal("Hero1", Assert.Single(a.Characters).Name);
        // The freed second slot shows its plus again and loses its model.
        Assert.True(Find("Characters/characterBtn2/plus").activeSelf);
        Assert.Equal(0, menu.m_CharacterSlot[1].transform.childCount);
        Assert.False(Find("DeleteForm").activeSelf);

        Find("Delete").SendMessage("OnClick");
        Find("DeleteForm/Pass").GetComponent<UIInput>().value = "secret123";
        // With Hero1 now the only character, deleting it leaves none, so the menu moves on to
        // CreateCharacter.
        Reach("CreateCharacter", () => Find("DeleteForm/confirm").SendMessage("OnClick"));
        lock (Server.State) Assert.Empty(a.Characters);
    }

    [Fact]
    public void TheMailButtonOpensTheNoticeSceneThroughLoading()
    {
        EnterMainMenu(MakeAccount(false, "warrior"));
        Find("Mail").SendMessage("OnClick");
        Assert.True(Run(() => LoadedScenes[LoadedScenes.Count - 1] == "Notice"));
        // Five frames after Notice has loaded, the loading screen must still be up, because
        // nothing closes it on its own.
        RunFrames(5);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingScene>());
        // The Notice scene's own script (not in src) lets the loading screen close when it is ready.
        Global.DestroyLoadingImmediate = true;
        Assert.True(Run(() => !UnityEngine.Object.FindObjectOfType<LoadingScene>()));
    }

    [Fact]
    public void TheSettingsFormOpensAndCloses_AndChoosingALanguageRestartsAtLevel0()
    {
        EnterMainMenu(MakeAccount(false, "warrior"));
        Find("Settings").SendMessage("OnClick");
        // The popup list is fetched while the form is open. The same reference is used after the
        // form is hidden and reopened.
        UIPopupList languages = Find("SettingsForm/Language").GetComponent<UIPopupList>();
        // Exit hides the form directly, without a click.
        Find("Settings").GetComponent<MainMenuSettingBtn>().Exit();
        Assert.False(Find("SettingsForm").activeSelf);
        Find("Settings").SendMessage("OnClick");
        RunFrames(1);
        // The player's choice (the table holds English only, so the language itself stays).
        Reach("Login", () => languages.value = "Deutsch");
        Assert.Equal("Login", Application.loadedLevelName);
        // The check uses ==, as Unity objects are compared, so a destroyed MainMenu counts as
        // null. The restart must have torn down the old menu.
        Assert.True(menu == null);
    }

    [Fact]
    public void TheStoryButtonOfANewCharacterPlaysTheIntro_WhoseSkipLoadsTheFirstStage()
    {
        EnterMainMenu(MakeAccount(false, "witch"));
        // A new witch has no played mode, so Story plays the Intro instead of opening the map.
        Reach("Intro", menu.OnClickBtnStory);
        IntroScene intro = scene.GetComponent<IntroScene>();
        // The intro text is one localized string whose '~'-separated parts fill the four captions
        // in order.
        string[] script = Localization.Get("intro-witch").Split('~');
        Assert.Equal(script[0], intro.m_Labels[0].text);
        Assert.Equal(script[3], intro.m_Labels[3].text);
        // The witch set (textures[1] in BuildIntro) fills the panels, and each panel tween ends at
        // the witch target position.
        Assert.Same(intro.m_Witch[2], intro.m_Textures[2].mainTexture);
        Assert.Equal(intro.m_TweenTargetPosWit[1].x, intro.m_Textures[1].GetComponent<TweenPosition>().to.x);
        Reach("Game-Survival", () => Find("Skip").SendMessage("OnClick"));
        // The forest environment is the scene loaded just before Game-Survival.
        Assert.Equal("Environment-Forest-Survival", LoadedScenes[LoadedScenes.Count - 2]);
        // The first stage is recorded as played by the current character, in story mode.
        Assert.Equal(ModelScene.GetSceneSummary(1).ID, Account.Instance.CurrentCharacter.Character.CurrentConfig.PlayedSceneID);
        Assert.Equal((int)SceneModelMode.MODE_STORY, ModelScene.Scene.PlayedMode);
    }

    [Fact]
    public void AnEmptyEmailOrPasswordAndAWrongPasswordAreRefused()
    {
        AccountRecord a = MakeAccount(false, "warrior");
        // The session is a guest witch, not a, so a refused login must leave the guest's id in
        // place.
        EnterMainMenu(MakeAccount(true, "witch"));
        string id = Account.Instance.ID;
        // An empty password is refused on the client, so its alert is checked at once. The wrong
        // password goes to the server, so its alert is waited for with Run.
        LogIn(a.Email, "");
        Assert.Equal("Not enter email and pass.", AlertText);
        PressAlert("OK");
        LogIn(a.Email, "wrong-password");
        Assert.True(Run(() => AlertText != null));
        Assert.Equal("Invalid email or password", AlertText);
        Assert.Equal(id, Account.Instance.ID);
    }

    [Fact]
    public void SignUpRefusesPasswordsThatDoNotMatchFirst_ThenTooShortOnes()
    {
        AccountRecord a = MakeAccount(true, "warrior");
        EnterMainMenu(a);
        // With both problems present, the mismatch is reported first. Only matching but short
        // passwords reach the length check.
        SignUp("x@mail.test", "short", "other");
        Assert.Equal("Pass not matched", AlertText);
        PressAlert("OK");
        SignUp("x@mail.test", "short", "short");
        Assert.Equal("Pass too short", AlertText);
        // The extra frames give any stray request time to reach the server; the record must still
        // be a guest.
        RunFrames(5);
        lock (Server.State) Assert.True(a.IsGuest);
    }

    [Fact]
    public void ANameUnder3OrOver12CharactersIsRefused()
    {
        // A fresh start leads straight to CreateCharacter. The session's account is then found on
        // the server by its email.
        Reach("CreateCharacter", StartGame().Next);
        // "Al" has 2 characters and "ThirteenChars" has 13, one on each side of the 3 to 12 range.
        // Both give the same "too short" alert.
        foreach (string name in new[] { "Al", "ThirteenChars" })
        {
            Find("Name").GetComponent<UIInput>().value = name;
            Find("ok").SendMessage("OnClick");
            Assert.Equal("Username too short", AlertText);
            PressAlert("OK");
        }
        RunFrames(5);
        lock (Server.State) Assert.Empty(Server.State.FindByEmail(Account.Instance.email).Characters);
    }

    [Fact]
    public void AnEmptyDeletePasswordIsRefusedHere_AndAWrongOneByTheServer()
    {
        AccountRecord a = MakeAccount(false, "warrior", "witch");
        EnterMainMenu(a);
        Find("Delete").SendMessage("OnClick");
        // Confirming with the password left empty is stopped on the client, before any request.
        Find("DeleteForm/confirm").SendMessage("OnClick");
        Assert.Equal("Pass is none", AlertText);
        PressAlert("OK");
        Find("DeleteForm/Pass").GetComponent<UIInput>().value = "wrong-password";
        Find("DeleteForm/confirm").SendMessage("OnClick");
        // The wrong password is refused by the server. Both the server record and the local list
        // keep the two characters.
        Assert.True(Run(() => AlertText != null));
        Assert.Equal("Wrong password", AlertText);
        lock (Server.State) Assert.Equal(2, a.Characters.Count);
        Assert.Equal(2, Account.Instance.AllCharactersInfo.Count);
    }

    [Fact]
    public void AFailedGoogleSignInIsReported_AndAFreeGoogleAccountLinksWithoutConflict()
    {
        AccountRecord a = MakeAccount(false, "warrior");
        EnterMainMenu(a);
        GameObject popup = Find("Conflict");
        // With GOOGLE_PLAY_LOCAL_ACCOUNT unset, the sign-in fails and an alert reports it.
        menu.OnClickBtnGoogle(menu.m_lbGoogle.gameObject, popup);
        Assert.Equal("Connect Google Failed", AlertText);
        PressAlert("OK");
        string google = "g" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_LOCAL_ACCOUNT", google);
        try
        {
            // A Google id that no account holds links without the conflict popup. The label turns
            // to "Disconnect", and the server stores the id with its "local-" prefix.
            menu.OnClickBtnGoogle(menu.m_lbGoogle.gameObject, popup);
            Assert.True(Run(() => menu.m_lbGoogle.text == "Disconnect"));
            Assert.False(popup.activeSelf);
            lock (Server.State) Assert.Equal("local-" + google, a.GoogleId);
        }
        finally { SignOutOfGoogle(); }
    }

    /// <summary>An account on the server (password "secret123", or a guest) with characters Hero1, Hero2, … of these classes.</summary>
    static AccountRecord MakeAccount(bool guest, params string[] classes)
    {
        lock (Server.State)
        {
            // NewAccount(null, null) makes a guest. A random address keeps each registered account
            // unique.
            AccountRecord a = guest ? Server.State.NewAccount(null, null)
                : Server.State.NewAccount("p" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            // Names are numbered from 1 in class order, so ("warrior", "witch") gives Hero1 the
            // warrior and Hero2 the witch.
            for (int i = 0; i < classes.Length; i++) Server.State.NewCharacter(a, "Hero" + (i + 1), classes[i]);
            return a;
        }
    }

    static void SignOutOfGoogle()
    {
        // The variable is cleared first. Social.Active must be a PlayGamesPlatform here, or the
        // cast throws InvalidCastException.
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_LOCAL_ACCOUNT", null);
        ((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
    }

    /// <summary>Signs in with the account's saved credentials and touches to start, to the main menu.</summary>
    void EnterMainMenu(AccountRecord a)
    {
        // The saved email and token let the start-up sign in without opening a form.
        PlayerPrefsX.SetString("email", a.Email);
        PlayerPrefsX.SetString("token", a.Token);
        Reach("MainMenu", StartGame().Next);
    }

    /// <summary>Runs the action, then frames until the scene has loaded, the loading screen is gone and no request is pending.</summary>
    void Reach(string name, Action action)
    {
        // Counting scenes before the action means only a load after it counts, even if the scene
        // was loaded before. For example, with MainMenu earlier at index 3 and n = 5, a new load
        // at index 6 passes because 6 >= 5, while the old index 3 alone would fail.
        int n = LoadedScenes.Count;
        action();
        Assert.True(Run(() => LoadedScenes.LastIndexOf(name) >= n && !UnityEngine.Object.FindObjectOfType<LoadingScene>()), name + " not reached: " + AlertText);
        // After two more frames, the wait continues until ServerHelper has no request pending, so
        // the next step does not run while a reply is still in flight.
        RunFrames(2);
        Assert.True(Run(() => !MonoSingleton<ServerHelper>.Instance.m_IsRequesting));
    }

    /// <summary>
    /// Paths are resolved from the current scene root. A path that does not exist makes FindChild
    /// return null, and .gameObject then throws NullReferenceException.
    /// </summary>
    GameObject Find(string path) { return scene.transform.FindChild(path).gameObject; }

    void LogIn(string email, string password)
    {
        // The login form starts hidden, so it is opened through the menu before it is filled and
        // its button gets the OnClick a tap would send.
        menu.OnClickBtnSignIn();
        Find("LoginForm/Email").GetComponent<UIInput>().value = email;
        Find("LoginForm/Pass").GetComponent<UIInput>().value = password;
        Find("LoginForm/Login").SendMessage("OnClick");
    }

    void SignUp(string email, string password, string confirm)
    {
        menu.OnClickBtnSignUp();
        Find("SignUpForm/Email").GetComponent<UIInput>().value = email;
        Find("SignUpForm/Pass").GetComponent<UIInput>().value = password;
        Find("SignUpForm/Confirm").GetComponent<UIInput>().value = confirm;
        Find("SignUpForm/Signup").SendMessage("OnClick");
    }

    static GameObject Obj(string name, GameObject parent, params Type[] components)
    {
        // Each object is switched active after creation. Hidden turns chosen forms off only once
        // their children are in place.
        GameObject go = SceneObjects.Object(name, parent.transform, components);
        go.SetActive(true);
        return go;
    }

    static T Add<T>(string name, GameObject parent) where T : Component { return Obj(name, parent, typeof(T)).GetComponent<T>(); }

    static GameObject Hidden(GameObject go) { go.SetActive(false); return go; }

    /// <summary>The MainMenu scene: character toggles (each showing its model preview), slots, sign-in / sign-up forms,
    /// mail badge, Google label, conflict popup, delete form, settings form with the language popup, mail button.</summary>
    void BuildMainMenu()
    {
        scene = SceneObjects.Object("MainMenu", null, typeof(MainMenu));
        menu = scene.GetComponent<MainMenu>();
        menu.m_ParentCharacterBtns = Obj("Characters", scene);
        menu.m_CharacterSlot = new GameObject[3];
        // Buttons, previews and slots are numbered 1 to 3, and slot i is stored at
        // m_CharacterSlot[i - 1].
        for (int i = 1; i <= 3; i++)
        {
            GameObject btn = Obj("characterBtn" + i, menu.m_ParentCharacterBtns, typeof(UIToggle), typeof(MainMenuToggleBtn), typeof(UIToggledObjects));
            // Sharing group 1 makes the three toggles exclusive, so selecting one clears the
            // others.
            btn.GetComponent<UIToggle>().group = 1;
            btn.GetComponent<MainMenuToggleBtn>().userData = "btn" + i;
            Add<UILabel>("Label", btn);
            Obj("plus", btn);
            GameObject preview = Obj("Preview" + i, scene);
            ModelItemEquipper model = Add<ModelItemEquipper>("Model", preview);
            model.m_WeaponParent = new GameObject[] { Obj("Hand", model.gameObject) };
            // Toggling a button activates its own preview through UIToggledObjects. That is why
            // Preview2 holds the weapon after switching to the witch.
            btn.GetComponent<UIToggledObjects>().activate.Add(preview);
            menu.m_CharacterSlot[i - 1] = Obj("Slot" + i, scene);
        }
        menu.m_SignIn = Obj("SignIn", scene, typeof(UIButton));
        menu.m_SignUp = Obj("SignUp", scene, typeof(UIButton), typeof(BoxCollider));
        menu.m_LoginForm = Obj("LoginForm", scene);
        BtnLogin login = Add<BtnLogin>("Login", menu.m_LoginForm);
        login.m_InputEmail = Add<UIInput>("Email", menu.m_LoginForm);
        login.m_InputPass = Add<UIInput>("Pass", menu.m_LoginForm);
        // The forms are filled first and hidden afterwards, so they start closed and open only
        // through the menu.
        Hidden(menu.m_LoginForm);
        menu.m_SignUpForm = Obj("SignUpForm", scene);
        BtnSignup signup = Add<BtnSignup>("Signup", menu.m_SignUpForm);
        signup.m_Email = Add<UIInput>("Email", menu.m_SignUpForm);
        signup.m_Pass = Add<UIInput>("Pass", menu.m_SignUpForm);
        signup.m_PassConfirm = Add<UIInput>("Confirm", menu.m_SignUpForm);
        Hidden(menu.m_SignUpForm);
        menu.m_GiftCodeForm = Hidden(Obj("GiftCodeForm", scene));
        menu.m_MailNotification = Obj("MailBadge", scene);
        menu.m_lbGoogle = Add<UILabel>("GoogleLabel", scene);
        MainMenuConflictPopulateData conflict = Add<MainMenuConflictPopulateData>("Conflict", scene);
        conflict.m_localLabel = Add<UILabel>("Local", conflict.gameObject);
        conflict.m_serverLabel = Add<UILabel>("Server", conflict.gameObject);
        Hidden(conflict.gameObject);
        GameObject delete = Obj("Delete", scene, typeof(MainMenuDeleteBtn)), deleteForm = Obj("DeleteForm", scene);
        UILabel question = Add<UILabel>("Question", deleteForm);
        UIInput pass = Add<UIInput>("Pass", deleteForm);
        // The Delete button on the scene and confirm and cancel in the form are all
        // MainMenuDeleteBtn, told apart only by m_btnName. All three share the form, password
        // input, question label and Delete button.
        foreach (string role in new[] { "delete", "confirm", "cancel" })
        {
            MainMenuDeleteBtn b = role == "delete" ? delete.GetComponent<MainMenuDeleteBtn>() : Add<MainMenuDeleteBtn>(role, deleteForm);
            b.m_btnName = role;
            b.m_DeleteForm = deleteForm;
            b.m_InputPass = pass;
            b.m_LabelQuestion = question;
            b.m_DeleteBtn = delete;
        }
        Hidden(deleteForm);
        GameObject settings = Obj("SettingsForm", scene);
        // The language popup carries the selection and restart components together, so changing
        // its value is what restarts the game at Login.
        Obj("Language", settings, typeof(UIPopupList), typeof(LanguageSelection), typeof(RestartGameOnChange));
        Add<MainMenuSettingBtn>("Settings", scene).m_Form = Hidden(settings);
        Add<MainMenuTopBtn>("Mail", scene).m_btnName = "mail";
        scene.SetActive(true);
    }

    /// <summary>The CreateCharacter scene: next / prev class switches with the class label and the four class avatars,
    /// the class stats, the name input and the ok / back buttons.</summary>
    void BuildCreateCharacter()
    {
        scene = SceneObjects.Object("CreateCharacter", null);
        UILabel className = Add<UILabel>("ClassName", scene);
        GameObject[] avatars = new GameObject[4];
        for (int i = 0; i < avatars.Length; i++) avatars[i] = Obj("Avatar" + i, scene);
        // The next and prev buttons, like ok and back below, are one component type told apart by
        // their button name. The class switches share the class label and the four avatars.
        foreach (string role in new[] { "next", "prev" })
        {
            SwitchCharacterBtn b = Add<SwitchCharacterBtn>(role, scene);
            b.m_btnName = role;
            b.m_CharacterNameLabel = className;
            b.m_CharacterAvatar = avatars;
        }
        DefaultCharacterStat stat = Add<DefaultCharacterStat>("Stats", scene);
        stat.m_StatLabel = Add<UILabel>("Values", stat.gameObject);
        stat.m_DescriptionLabel = Add<UILabel>("Description", stat.gameObject);
        UIInput name = Add<UIInput>("Name", scene);
        foreach (string role in new[] { "ok", "back" })
        {
            CreateCharacterConfirmBtn b = Add<CreateCharacterConfirmBtn>(role, scene);
            b.m_BtnName = role;
            b.m_CharacterName = name;
        }
        scene.SetActive(true);
    }

    /// <summary>The Intro scene: three story panels (texture with its tween) under a title and three captions, each
    /// class's textures and tween positions, and the skip button.</summary>
    void BuildIntro()
    {
        scene = SceneObjects.Object("Intro", null, typeof(IntroScene));
        IntroScene intro = scene.GetComponent<IntroScene>();
        intro.m_Labels = new UILabel[4];
        intro.m_Textures = new UITexture[3];
        for (int i = 0; i < 4; i++) intro.m_Labels[i] = Add<UILabel>("Caption" + i, scene);
        for (int i = 0; i < 3; i++) intro.m_Textures[i] = Obj("Panel" + i, scene, typeof(UITexture), typeof(TweenPosition)).GetComponent<UITexture>();
        // Textures are grouped by class (0 warrior, 1 witch, 2 taoist). Each class has two tween
        // arrays, start then target, so tweens[2c] and tweens[2c + 1] belong to class c.
        Texture[][] textures = new Texture[3][];
        Vector2[][] tweens = new Vector2[6][];
        for (int c = 0; c < 3; c++)
        {
            textures[c] = new Texture[3];
            tweens[2 * c] = new Vector2[3];
            tweens[2 * c + 1] = new Vector2[3];
            for (int i = 0; i < 3; i++)
            {
                textures[c][i] = (Texture)Resources.Load("Textures/Intro/" + c + "-" + i, typeof(Texture));
                // Start positions sit at x -600 and targets at x 100 * c, with y 200, 0 and -200
                // for panels 0 to 2. For the witch (c = 1), the target x is 100.
                tweens[2 * c][i] = new Vector2(-600, 200 - 200 * i);
                tweens[2 * c + 1][i] = new Vector2(100 * c, 200 - 200 * i);
            }
        }
        intro.m_Warrior = textures[0]; intro.m_Witch = textures[1]; intro.m_Taoist = textures[2];
        intro.m_TweenFromPosWar = tweens[0]; intro.m_TweenTargetPosWar = tweens[1];
        intro.m_TweenFromPosWit = tweens[2]; intro.m_TweenTargetPosWit = tweens[3];
        intro.m_TweenFromPosTao = tweens[4]; intro.m_TweenTargetPosTao = tweens[5];
        Obj("Skip", scene, typeof(SkipIntro));
        scene.SetActive(true);
    }
}
