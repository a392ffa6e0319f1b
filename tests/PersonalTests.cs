// The personal screen (tabs and stats, bag, forge, evolution, skills, shop), entered from the map's top buttons.
using System;
using System.Collections.Generic;
using System.Reflection;
using GameServer;
using UnityEngine;
using Xunit;

public class PersonalTests : GameTest
{
    /// <summary>
    /// The server records of the signed-in player, set by SignIn and read under the lock when tests
    /// compare server and client.
    /// </summary>
    AccountRecord account;
    CharacterRecord hero;
    // The Personal scene's objects the tests press or read.
    readonly Dictionary<string, GameObject> ui = new Dictionary<string, GameObject>();
    /// <summary>
    /// The stats label, which PlayerInfoPanel on the same object fills with newline-separated
    /// values that the tests compare as one string.
    /// </summary>
    UILabel stats;

    public PersonalTests()
    {
        // Static scene state the engine reset leaves behind (a scene change would clear it).
        PersonalBackButton.PrevScene.Clear();
        PlayerInfoItemSlot.m_Character = null;
        PlayerLevelLabel.m_Character = null;
        // xUnit makes a new instance for each test, so this reset and the builder registration
        // happen before every test; loading Personal then calls BuildPersonal.
        SceneBuilders["Personal"] = BuildPersonal;
    }

    /// <summary>A scene object (inactive while it has no parent, so a whole scene or prefab is built before it gets messages).</summary>
    static GameObject Obj(string name, GameObject parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        // Deactivating before adding components keeps the engine from calling their Awake and
        // OnEnable until the object and its parent are active.
        go.SetActive(false);
        if (parent != null) go.transform.parent = parent.transform;
        foreach (Type t in components) go.AddComponent(t.Name);
        // An object with no parent stays inactive; BuildPersonal activates its root last, so every
        // component wakes with the whole tree and all prefabs already in place.
        if (parent != null) go.SetActive(true);
        return go;
    }

    static T Add<T>(string name, GameObject parent) where T : Component { return Obj(name, parent, typeof(T)).GetComponent<T>(); }

    static GameObject Button(string name, GameObject parent, EventDelegate.Callback onClick)
    {
        GameObject go = Obj(name, parent, typeof(UIButton));
        EventDelegate.Add(go.GetComponent<UIButton>().onClick, onClick);
        return go;
    }

    // An item picture with its labels (the forge's and evolution's item views).
    static Transform ItemView(string name, GameObject parent)
    {
        GameObject go = Obj(name, parent, typeof(UISprite));
        foreach (string n in new[] { "lb-item-name", "lb-force", "lb-item-value", "lb-req-lv" }) Add<UILabel>(n, go);
        return go.transform;
    }

    /// <summary>Sets each named field of c (a GameObject, Transform or component) to a new child named after it.</summary>
    static T Fill<T>(T c, params string[] fields) where T : Component
    {
        foreach (string f in fields)
        {
            // GetField with no binding flags finds only public instance fields, so a name that is
            // not such a field gives null here and the next lines throw.
            FieldInfo fi = c.GetType().GetField(f);
            // GameObject and Transform fields get an empty child; any other field type is taken as
            // a component type and added to the child.
            bool bare = fi.FieldType == typeof(GameObject) || fi.FieldType == typeof(Transform);
            GameObject child = Obj(f, c.gameObject, bare ? new Type[0] : new[] { fi.FieldType });
            // For a UILabel field named m_LbGold, for example, a child m_LbGold holding a UILabel
            // is made and that label is stored in the field; c is returned so calls can be
            // chained.
            fi.SetValue(c, fi.FieldType == typeof(GameObject) ? child : bare ? child.transform : (object)child.GetComponent(fi.FieldType));
        }
        return c;
    }

    // A shop box tile: its price, free countdown, sale mark and exclamation.
    static ShopBoxView BoxTile(GameObject go)
    {
        go.AddComponent<BoxCollider>();
        // The same tile fields serve the grid's prefab and the box info popup's preview.
        return Fill(go.AddComponent<ShopBoxView>(), "m_IconCurrency", "m_LbCurrency", "m_lbTime", "m_Exclamation", "m_SaleOff", "m_BtnTime");
    }

    /// <summary>The Personal scene as its file holds it: the tab buttons over the bag, skill and shop views (their systems stay
    /// active), the stats, gear slot, level and money views, the character model, the item info, forge, evolution, box info and
    /// open-box popups, Back, and the prefabs it instantiates.</summary>
    void BuildPersonal()
    {
        // The root stays inactive until the end of this method, so nothing in the scene wakes
        // before all its fields are set.
        GameObject root = Obj("Personal", null);
        // The UI camera's TweenRotation is handed to the open-box panel below as its camera tween.
        GameObject uiCam = Obj("UICamera", root, typeof(Camera), typeof(UICamera), typeof(TweenRotation));
        PlayerModelLoader model = Obj("ModelCamera", root, typeof(Camera), typeof(PlayerModelLoader)).GetComponent<PlayerModelLoader>();
        model.m_AnchorCamera = uiCam.GetComponent<Camera>();
        model.m_PlayerAnchor = Obj("ModelAnchor", root).transform;
        // The character model prefab is registered under the warrior's resource path, with the
        // renderer and avatar loader the model loading uses.
        GameObject character = Host.MakePrefab(new GameObject("WARRIOR"));
        character.AddComponent<SkinnedMeshRenderer>();
        character.AddComponent<PlayerAvatarLoader>();
        Host.RegisterPrefab("Prefabs/CharacterPersonal/WARRIOR", character);

        stats = Obj("Stats", root, typeof(UILabel), typeof(PlayerInfoPanel)).GetComponent<UILabel>();
        // The weapon slot's bg child shows the equipped weapon's quality sprite, which the bag
        // test reads after equipping.
        ui["weapon-slot"] = Obj("SlotWeapon", root, typeof(UISprite), typeof(UIToggle), typeof(PlayerInfoItemSlot));
        ui["weapon-slot"].GetComponent<PlayerInfoItemSlot>().m_SlotType = "weapon";
        Add<UISprite>("bg", ui["weapon-slot"]);
        ui["level"] = Obj("Level", root, typeof(UILabel), typeof(PlayerLevelLabel));
        ui["level"].GetComponent<PlayerLevelLabel>().m_levelName = "Level";
        ui["money"] = Obj("Money", root, typeof(MoneyStatView));
        // The first of these labels is the gold label, which the first test reads as 1000.
        Fill(ui["money"].GetComponent<MoneyStatView>(), "m_LbGold", "m_LbGem", "m_LbHonor", "m_LbEnergy");

        // The skill system sits under the root rather than in the skill view, so it stays active
        // while the skill tab is off.
        GameObject skillSys = Obj("Skills", root, typeof(SkillsSys), typeof(AudioSource));
        // Each tab has a view and a button; toggle group 1 keeps one tab on at a time, and
        // UIToggledObjects shows the view only while its toggle is on.
        foreach (string tab in new[] { "bag", "skill", "shop" })
        {
            ui[tab] = Obj(tab + "View", root);
            GameObject b = ui["tab-" + tab] = Obj("tab-" + tab, root);
            Component top = b.AddComponent("PersonalTopBtn");
            UIToggle toggle = b.AddComponent<UIToggle>();
            toggle.group = 1;
            b.AddComponent<UIToggledObjects>().activate.Add(ui[tab]);
            Obj("exclamation", b).SetActive(false);
            // Every tab button gets its name, its own toggle and the same skill system.
            foreach (KeyValuePair<string, object> f in new Dictionary<string, object> { { "m_btnName", tab }, { "m_BtnSelected", toggle }, { "m_SkillPanel", skillSys } })
                top.GetType().GetField(f.Key).SetValue(top, f.Value); // PersonalTopBtn is internal to the game
        }

        // The bag: its grid, capacity and buttons (the upgrade button hands the selected slot to the forge).
        GameObject slot = Host.MakePrefab(new GameObject("ScrollItemSlot"));
        slot.AddComponent<UISprite>();
        // The item slot toggle group lets the upgrade action below find the selected slot with
        // GetActiveToggle.
        slot.AddComponent<UIToggle>().group = Constants.GROUP_ITEM_SLOT;
        slot.AddComponent<ItemSlotView>();
        // lb-required is read by the level test as the slot's required-level text.
        foreach (string n in new[] { "lb-new", "lb-item-name", "lb-force", "lb-currency", "lb-required" }) Add<UILabel>(n, slot);
        Host.RegisterPrefab("Prefabs/UI/ScrollItemSlot", slot);
        BagSys bag = Obj("Bag", root, typeof(BagSys), typeof(AudioSource)).GetComponent<BagSys>();
        bag.m_ItemSlotCap = Add<UILabel>("cap", ui["bag"]);
        // The bag grid sits inside a scroll view; Slot and Shown search its direct children.
        bag.m_ScrollParent = ui["bag-grid"] = Obj("Grid", Obj("Scroll", ui["bag"], typeof(UIScrollView)), typeof(UIGrid));
        // Each action button is stored as btn-<key> and given a BagButton with that key; upgrade
        // hands the selected slot's object to the forge.
        Dictionary<string, EventDelegate.Callback> actions = new Dictionary<string, EventDelegate.Callback> {
            { "info", bag.ViewItemInfo }, { "equip", bag.EquipItem }, { "sell", bag.SellItem },
            { "upgrade", delegate() { ForcePanel.Instance.SetItemForce(UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT).gameObject); } } };
        foreach (KeyValuePair<string, EventDelegate.Callback> a in actions)
            (ui["btn-" + a.Key] = Button("btn-" + a.Key, ui["bag"], a.Value)).AddComponent<BagButton>().m_BtnName = a.Key;
        ui["btn-buy-slot"] = Button("btn-buy-slot", ui["bag"], bag.BuyItemSlot);
        // The item info popup's first label is the item name that the bag test reads.
        ui["info"] = Obj("ItemInfo", root, typeof(TweenScale), typeof(ItemInfoView));
        Add<UILabel>("lb-item-name", ui["info"]);

        // The forge.
        ForcePanel force = Add<ForcePanel>("Force", root);
        GameObject fp = force.gameObject;
        // The forge's labels and slots; the progress bars hang under the EXP label, and the
        // material amount label under the soul stone slot shows the stones held against those
        // needed.
        Fill(force, "m_LbCost", "m_LbQuality", "m_LbLevel", "m_LbValue", "m_LbProperty", "m_LbEXP", "m_SoulStoneSlot", "m_SuccessLb", "m_FailLb", "m_ItemEff1");
        Add<UISprite>("progress-bar", force.m_LbEXP.gameObject);
        Add<UISprite>("pre-apply-progress-bar", force.m_LbEXP.gameObject);
        Add<UILabel>("lb-material-amount", force.m_SoulStoneSlot.gameObject);
        force.m_OriginalItem = ItemView("original", fp);
        force.m_TributeItem = ItemView("tribute", fp);
        Obj("bg-material-item", fp);
        // The three forge buttons are stored as btn-fuse, btn-evolve and btn-rankup; their
        // colliders are what the rank-up test checks to see whether a button can be tapped.
        foreach (string n in new[] { "fuse", "evolve", "rankup" })
            (ui["btn-" + n] = Obj("btn-" + n, fp, typeof(UIButton), typeof(BoxCollider), typeof(ForceButton))).GetComponent<ForceButton>().m_BtnName = n;
        // Tribute slots reuse the bag slot prefab, so Tribute can read their item data the same
        // way.
        force.m_TributeParent = Obj("Tributes", Obj("TributeScroll", fp, typeof(UIScrollView)), typeof(UITable));
        force.m_TributeSlotPrefab = slot;

        // Evolution, with one material slot (each item kind has one evolution material here).
        EvolutionPanel evo = Add<EvolutionPanel>("Evolution", root);
        evo.m_OriginalObj = ItemView("original", evo.gameObject);
        evo.m_EvolvedObj = ItemView("evolved", evo.gameObject);
        evo.m_LbCost = Add<UILabel>("lb-cost", evo.gameObject);
        // material-0 also holds ButtonBuyMaterial, so tapping it buys evolution material; its
        // child label shows held against needed.
        evo.m_MaterialIcons = new[] { (ui["material-0"] = Obj("material-0", evo.gameObject, typeof(UISprite), typeof(ButtonBuyMaterial))).GetComponent<UISprite>() };
        Add<UILabel>("lb-material-amount", ui["material-0"]);
        // All children of the forge and evolution panels start hidden.
        foreach (GameObject popup in new[] { fp, evo.gameObject })
            foreach (Transform t in popup.transform) t.gameObject.SetActive(false);

        // Skills: the tabs, the five slots, the details and the plate list.
        SkillsSys skills = skillSys.GetComponent<SkillsSys>();
        GameObject sv = ui["skill"];
        skills.m_ActiveTab = Obj("tab-active", sv, typeof(TabSkillButton));
        skills.m_ActiveTab.GetComponent<TabSkillButton>().isActiveTab = true;
        skills.m_PassiveTab = Obj("tab-passive", sv, typeof(TabSkillButton));
        skills.m_SlotParent = Obj("Slots", sv);
        // Five active skill slots.
        skills.m_Slots = new SkillSlot[5];
        for (int i = 0; i < 5; i++) skills.m_Slots[i] = Obj("slot-" + i, skills.m_SlotParent, typeof(UISprite), typeof(SkillSlot)).GetComponent<SkillSlot>();
        Fill(skills, "m_SlotBG", "m_CurrentLv", "m_NextLv", "m_Description", "m_Price", "m_CurrencyIcon");
        skills.m_UpgradeBtn = Obj("btn-upgrade", sv, typeof(UILabel), typeof(BoxCollider), typeof(SkillPanelButton)).GetComponent<UILabel>();
        // m_Function selects what each skill button does: upgrade or equip.
        skills.m_UpgradeBtn.GetComponent<SkillPanelButton>().m_Function = "upgrade";
        skills.m_EquipBtn = Obj("btn-equip", sv, typeof(UIButton), typeof(BoxCollider), typeof(SkillPanelButton));
        skills.m_EquipBtn.GetComponent<SkillPanelButton>().m_Function = "equip";
        Add<UILabel>("label", skills.m_EquipBtn);
        skills.m_ScrollParent = Obj("Grid", Obj("Scroll", sv, typeof(UIScrollView)), typeof(UIGrid));
        GameObject plate = Host.MakePrefab(new GameObject("ScrollSkillPlate"));
        // Each skill plate gets a child for every named field; the skills test finds plates by
        // m_SkillIndex.
        Fill(plate.AddComponent<SkillInfoView>(), "BG", "Exclamation", "Icon", "SkillName", "Level", "LvUp");
        Host.RegisterPrefab("Prefabs/UI/ScrollSkillPlate", plate);

        // The shop: the box tiles, the box info popup with its previews and buy buttons, and the open-box popup.
        ShopSys shop = Obj("Shop", root, typeof(ShopSys), typeof(AudioSource)).GetComponent<ShopSys>();
        shop.m_ScrollParent = ui["shop-grid"] = Obj("Grid", ui["shop"], typeof(UIGrid));
        GameObject tile = Host.MakePrefab(new GameObject("ShopBox"));
        // The tile prefab is inactive; the tests find its copies in the shop grid by name, the
        // first as 0 box-1.
        tile.SetActive(false);
        BoxTile(tile);
        shop.m_BoxPrefab = tile;
        ShopBoxInfo boxInfo = Add<ShopBoxInfo>("BoxInfo", root);
        // One object serves as the shop's box info panel, as ui box-info, and as the ShopBoxInfo
        // component's object.
        GameObject bi = shop.m_BoxInfoPanel = ui["box-info"] = boxInfo.gameObject;
        Fill(boxInfo, "m_IconCurrency1", "m_IconCurrency10", "m_LbCurrency1", "m_LbCurrency10", "m_LbSaleOff1", "m_LbSaleOff10", "m_LbDescription");
        GameObject infoTile = Obj("box", bi);
        infoTile.SetActive(false);
        boxInfo.m_ViewBox = BoxTile(infoTile);
        // Four goods previews; the shop test reads the icons of the first three.
        boxInfo.m_Goods = new BoxGoodView[4];
        for (int i = 0; i < boxInfo.m_Goods.Length; i++)
            boxInfo.m_Goods[i] = Fill(Add<BoxGoodView>("good-" + i, bi), "m_Bg", "m_Icon", "m_Arrow", "m_LbChange");
        (ui["buy-1"] = Obj("buy-1", bi, typeof(ShopBuyButton))).GetComponent<ShopBuyButton>().amount = 1;
        (ui["buy-10"] = Obj("buy-10", bi, typeof(ShopBuyButton))).GetComponent<ShopBuyButton>().amount = 10;
        // The box info popup stays hidden until a box tile is tapped.
        bi.SetActive(false);
        OpenBoxPanel open = Obj("OpenBox", root, typeof(AudioSource), typeof(OpenBoxPanel)).GetComponent<OpenBoxPanel>();
        // Opened rewards go into this table; the shop test counts its children after buying ten.
        open.m_ScrollParent = Obj("Rewards", Obj("RewardPanel", open.gameObject, typeof(UIPanel)), typeof(UITable));
        GameObject unbox = Host.MakePrefab(new GameObject("Unbox"));
        unbox.AddComponent<UISprite>();
        unbox.AddComponent<TweenScale>();
        unbox.AddComponent<TweenAlpha>();
        Add<UILabel>("lb-name", unbox);
        Add<UISprite>("bg", unbox);
        open.m_ObjectUnbox = unbox;
        open.m_BtnExit = ui["open-exit"] = Obj("btn-exit", open.gameObject, typeof(OpenBoxDisable));
        open.m_Eff = Obj("eff", open.gameObject, typeof(ParticleSystem)).transform;
        open.m_CameraTween = uiCam.GetComponent<TweenRotation>();
        // The bag also holds the open-box panel, which starts hidden, and its exit button is ui
        // open-exit.
        bag.m_OpenBox = ui["open-box"] = open.gameObject;
        open.gameObject.SetActive(false);

        ui["back"] = Obj("btn-back", root, typeof(PersonalBackButton));
        root.SetActive(true);
    }

    /// <summary>A registered account with a warrior on the server (changed by setup first), signed in, the character picked as
    /// the main menu does.</summary>
    void SignIn(Action setup = null)
    {
        // setup runs inside the lock, so it may change account and hero directly, and Give may be
        // called from it.
        lock (Server.State)
        {
            account = Server.State.NewAccount("p" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            hero = Server.State.NewCharacter(account, "Hero", "warrior");
            if (setup != null) setup();
        }
        PlayerPrefsX.SetString("email", account.Email);
        PlayerPrefsX.SetString("token", account.Token);
        StartGame();
        // Reloads the current character's data as the main menu would, before any Personal scene
        // is opened.
        Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();
    }

    /// <summary>
    /// Adds an item to hero without taking the lock; the tests call it only from SignIn's setup,
    /// which holds the lock; star defaults to 1 and exp to 0.
    /// </summary>
    ItemRecord Give(string typeId, int star = 1, int exp = 0)
    {
        ItemRecord item = new ItemRecord { Id = Server.State.NewId("item"), TypeId = typeId, Star = star, Exp = exp };
        hero.Items.Add(item);
        return item;
    }

    /// <summary>From a map holding the top button of the tab, as a player taps it, to the Personal scene with the loading
    /// screen gone.</summary>
    void OpenPersonal(string tab)
    {
        // The Map scene is built as a single top button carrying the tab's name, so tapping it
        // leads to the Personal scene with that tab.
        SceneBuilders["Map"] = delegate() {
            GameObject b = Obj("top-" + tab, null, typeof(MapTopBtn));
            b.GetComponent<MapTopBtn>().m_btnName = tab;
            b.SetActive(true);
        };
        Application.LoadLevel("Map");
        // Two frames let the map's objects start before the tap.
        RunFrames(2);
        UICamera.Touch(UnityEngine.Object.FindObjectOfType<MapTopBtn>().gameObject);
        // AlertText is the failure message, so an error alert shown instead of the scene appears
        // in the test output.
        Assert.True(Run(delegate() { return LoadedScenes.Contains("Personal") && UnityEngine.Object.FindObjectOfType<LoadingScene>() == null; }), AlertText);
    }

    // The bag slot of an item or avatar id.
    ItemSlotView Slot(string id)
    {
        foreach (Transform t in ui["bag-grid"].transform)
        {
            ItemSlotView s = t.GetComponent<ItemSlotView>();
            // Matches either item or avatar data; null means no slot, which the tests use to show
            // a sold slot is gone.
            if ((s.itemData != null && s.itemData.ID == id) || (s.avatarData != null && s.avatarData.ID == id)) return s;
        }
        return null;
    }

    static int Shown(GameObject parent)
    {
        int n = 0;
        // Only active children count, so hidden children of the grid are left out.
        foreach (Transform t in parent.transform) if (t.gameObject.activeSelf) n++;
        return n;
    }

    static bool Enabled(GameObject button) { return button.GetComponent<UIButton>().isEnabled; }

    // Runs until the request sent last is answered (nothing waits in ServerHelper).
    static void Answered() { RunFrames(1); Assert.True(Run(delegate() { return !ServerHelper.Instance.m_IsRequesting; })); RunFrames(2); }

    /// <summary>Runs until the scene a button left for is loaded, and lets its loading screen go as that scene's script does.</summary>
    void LeaveTo(string scene)
    {
        // Comparing the last index of the scene with the first index of Personal counts only a
        // load after Personal; for loads Map, Personal, Map the last Map is at index 2, after
        // Personal at 1.
        Assert.True(Run(delegate() { return LoadedScenes.LastIndexOf(scene) > LoadedScenes.IndexOf("Personal"); }));
        // Setting this global lets the loading screen close at once, as the scene's script would.
        Global.DestroyLoadingImmediate = true;
        Assert.True(Run(delegate() { return UnityEngine.Object.FindObjectOfType<LoadingScene>() == null; }));
    }

    GameObject Tribute(string id)
    {
        foreach (Transform t in ForcePanel.Instance.m_TributeParent.transform)
            if (t.GetComponent<ItemSlotView>().itemData.ID == id) return t.gameObject;
        return null;
    }

    /// <summary>Taps the item's bag slot, then the upgrade button, and lets the forge's tribute list start.</summary>
    void OpenForge(string itemId)
    {
        UICamera.Touch(Slot(itemId).gameObject);
        ui["btn-upgrade"].SendMessage("OnClick");
        RunFrames(2);
    }

    // The client's gold, gems, items, materials and soul stones, and the bag grid, agree with the server's.
    void BagMatchesServer()
    {
        CharacterStruct me = Account.Instance.CurrentCharacter;
        int materials = 0;
        // The client keeps material ids in lists per material type, so the count adds up all the
        // lists.
        foreach (List<string> ids in me.Misc.CharacterMaterials.Values) materials += ids.Count;
        lock (Server.State)
        {
            Assert.Equal(new[] { account.Gold, account.Gem, hero.Items.Count, hero.Materials.Count, hero.SoulStones.Count },
                new[] { Account.Instance.Gold, Account.Instance.Gem, me.Items.CharacterItems.Count, materials, me.Misc.CharacterSoulStone.Count });
            // A slot for each item and avatar, one for each distinct material type, and one for
            // all soul stones together; in the bag test that is 6 + 2 + 1 + 1 = 10.
            Assert.Equal(hero.Items.Count + hero.Avatars.Count + new HashSet<string>(hero.Materials.Values).Count + (hero.SoulStones.Count > 0 ? 1 : 0),
                Shown(ui["bag-grid"]));
        }
    }

    static void Notice(string text)
    {
        // Waits for an alert, checks its text, then dismisses it with OK, for a refusal that sends
        // no request.
        Assert.True(Run(delegate() { return AlertText != null; }));
        Assert.Equal(text, AlertText);
        PressAlert("OK");
    }

    void Confirm(string expected = null)
    {
        // Answers Yes and then waits for the request that the answer sends.
        Assert.True(Run(delegate() { return AlertText != null; }));
        if (expected != null) Assert.Equal(expected, AlertText);
        PressAlert("Yes");
        Answered();
    }

    [Fact]
    public void TheMapsBagButtonOpensThePersonalScreenWithStatsTabsAndBack()
    {
        SignIn();
        // The new-item flag is set before opening, and the bag tab clears it.
        PlayerPrefsX.SetBool("hasNewItem-" + hero.Id, true);
        OpenPersonal("bag");
        Assert.True(ui["bag"].activeInHierarchy);
        Assert.False(ui["shop"].activeInHierarchy);
        Assert.False(PlayerPrefsX.GetBool("hasNewItem-" + hero.Id, true));
        // The first label in the bag view is its capacity label: slots used over slots owned.
        Assert.Equal("[11e824]6/20", ui["bag"].GetComponentInChildren<UILabel>().text);
        // Warrior level 1 (HP 300, MP 80, attack 30, defense 20) with its starting gear (+10 attack, +40 HP, +10 defense).
        Assert.Equal("340\n80\n40\n30\n10.0%\n150.0%\n5.0%\n10.0%\n10.0%", stats.text);
        Assert.Equal("Lv1", ui["level"].GetComponent<UILabel>().text);
        Assert.Equal("1000", ui["money"].GetComponentInChildren<UILabel>().text);

        UICamera.Touch(ui["tab-skill"]);
        RunFrames(5);
        Assert.True(ui["skill"].activeInHierarchy);
        Assert.False(ui["bag"].activeInHierarchy);
        // Three skill plates are shown for the warrior.
        Assert.Equal(3, Shown(SkillsSys.Instance.m_ScrollParent));
        Assert.StartsWith("[00ffff]Lv1[-]", SkillsSys.Instance.m_CurrentLv.text);

        ui["back"].SendMessage("OnClick");
        LeaveTo("Map");
    }

    [Fact]
    public void TheBagEquipsGearAndAvatarsSellsAndBuysSlots()
    {
        ItemRecord better = null, oldSword = null;
        AvatarRecord robe = null;
        SignIn(delegate() {
            account.Gold = 5000;
            oldSword = hero.Items.Find(i => i.TypeId == "it-warrior-weapon-1");
            better = Give("it-warrior-weapon-1", 3);
            robe = new AvatarRecord { Id = Server.State.NewId("avatar"), Name = "Dragon Robe", ClassKey = "warrior", SellPrice = 300, SellCurrency = "gold" };
            hero.Avatars.Add(robe);
            hero.Materials[Server.State.NewId("material")] = "mt-1";
            hero.Materials[Server.State.NewId("material")] = "mt-1";
            hero.SoulStones.Add(Server.State.NewId("soulstone"));
        });
        OpenPersonal("bag");
        // Six items, two avatars, one slot for both mt-1 units and one for the soul stone make ten
        // slots.
        Assert.Equal(10, ui["bag-grid"].transform.childCount);
        // With nothing selected, equip is off.
        Assert.False(Enabled(ui["btn-equip"]));

        UICamera.Touch(Slot(better.Id).gameObject);
        // Selecting the three-star sword previews attack 42, two above the 40 of the equipped
        // gear.
        Assert.StartsWith("340\n80\n[00ff00]42 (+2)[-]\n", stats.text);
        Assert.True(Enabled(ui["btn-equip"]) && Enabled(ui["btn-sell"]));
        ui["btn-equip"].SendMessage("OnClick");
        Answered();
        lock (Server.State) Assert.True(better.IsEquipped && !oldSword.IsEquipped);
        Assert.Equal(better.Id, Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped.ID);
        Assert.StartsWith("340\n80\n42\n", stats.text);
        // The equipped three-star weapon gives the slot an uncommon background.
        Assert.Equal("Layout/bg-item-slot-uncommon", ui["weapon-slot"].transform.FindChild("bg").GetComponent<UISprite>().spriteName);
        Assert.StartsWith(Constants.GET_PREFIX_EUIPPED_BY_ITEM("weapon"), Slot(better.Id).name);
        // An equipped item can be neither equipped again nor sold.
        Assert.False(Enabled(ui["btn-equip"]) || Enabled(ui["btn-sell"]));

        UICamera.Touch(Slot(robe.Id).gameObject);
        ui["btn-equip"].SendMessage("OnClick");
        Answered();
        // Equipping the robe unequips the avatar the hero had before.
        lock (Server.State) Assert.True(robe.IsEquipped && !hero.Avatars[0].IsEquipped);
        Assert.Equal(robe.Id, Account.Instance.CurrentCharacter.Items.CharacterAvatarEquipped.ID);

        UICamera.Touch(Slot(oldSword.Id).gameObject);
        ui["btn-info"].SendMessage("OnClick");
        Assert.Equal("[808080]Old Sword[-]", ui["info"].GetComponentInChildren<UILabel>().text);
        // The slot sold goes, whichever slot the player picks while the sale is on its way.
        ui["btn-sell"].SendMessage("OnClick");
        UICamera.Touch(Slot(better.Id).gameObject);
        Answered();
        Assert.Null(Slot(oldSword.Id));
        Assert.NotNull(Slot(better.Id));
        Assert.False(Enabled(ui["btn-sell"]) || Enabled(ui["btn-info"]));
        // A material sells one unit of its stack (its slot goes with the last), the soul stone its slot; each for its
        // sell price.
        foreach (string prefix in new[] { Constants.ITEM_PREFIX_MATERIAL, Constants.ITEM_PREFIX_MATERIAL, Constants.ITEM_PREFIX_SOUL_STONE })
        {
            // Touches every slot with this prefix; after the first material sale one mt-1 unit is
            // left, so the loop sells two material units and then the soul stone.
            foreach (Transform t in ui["bag-grid"].transform) if (t.name.StartsWith(prefix)) UICamera.Touch(t.gameObject);
            Assert.False(Enabled(ui["btn-equip"]));
            ui["btn-sell"].SendMessage("OnClick");
            UICamera.Touch(Slot(better.Id).gameObject);
            Answered();
            Assert.NotNull(Slot(better.Id));
        }
        // Four sales add 180 gold: the old sword, two material units and the soul stone.
        lock (Server.State) Assert.Equal(5000 + 50 + 50 + 50 + 30, account.Gold);
        BagMatchesServer();
        // After the sales, five items and two avatars use seven slots.
        Assert.Equal("[11e824]7/20", ui["bag"].GetComponentInChildren<UILabel>().text);

        ui["btn-buy-slot"].SendMessage("OnClick");
        // Buying slots takes capacity from 20 to 22, and gold from 5180 to 3180.
        Confirm("Buy Item Slot");
        lock (Server.State) Assert.Equal(22, hero.ItemSlots);
        Assert.Equal(3180, Account.Instance.Gold);
        Assert.Equal("[11e824]7/22", ui["bag"].GetComponentInChildren<UILabel>().text);
    }

    [Fact]
    public void FusingAddsTheTributesExpForItsCostOrFailsAndLosesTheTribute()
    {
        ItemRecord sword = null, tribute = null, sixStar = null, weak = null;
        SignIn(delegate() {
            sword = hero.Items.Find(i => i.TypeId == "it-warrior-weapon-1");
            tribute = Give("it-warrior-weapon-1", 1, 50);
            sixStar = Give("it-warrior-weapon-1", 6);
            weak = Give("it-warrior-weapon-1");
        });
        OpenPersonal("bag");
        OpenForge(sword.Id);
        ForcePanel force = ForcePanel.Instance;
        // The three other swords of the same type are offered as tributes.
        Assert.Equal(3, force.m_TributeParent.transform.childCount);
        UICamera.Touch(Tribute(tribute.Id));
        // (100 + 0.65 × 50) EXP for UPGRADE_ITEM_COST(level_required 1, level 0) gold.
        Assert.Equal("0/200 [ffee99](+132)[-]", force.m_LbEXP.text);
        // The fuse cost shown is 200 gold.
        Assert.Equal("200", force.m_LbCost.text);
        ui["btn-fuse"].SendMessage("OnClick");
        Answered();
        // Starting gold of 1000 less the 200 cost is 800, and the tribute is removed from the
        // server.
        lock (Server.State) Assert.Equal(new[] { 132, 800, 0 }, new[] { sword.Exp, account.Gold, hero.Items.FindAll(i => i == tribute).Count });
        Assert.Equal(132, Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped.EXP);
        Assert.Equal("132/200", force.m_LbEXP.text);
        Assert.Null(Slot(tribute.Id));
        BagMatchesServer();

        // A tribute five stars below the item fails: it is used up and the cost paid, the item gains nothing.
        force.OnClickOut();
        OpenForge(sixStar.Id);
        UICamera.Touch(Tribute(weak.Id));
        ui["btn-fuse"].SendMessage("OnClick");
        Answered();
        Assert.True(force.m_FailLb.gameObject.activeSelf);
        // The failed fuse also costs 200: 800 becomes 600, and the six-star sword's EXP stays 0.
        lock (Server.State) Assert.Equal(new[] { 0, 600 }, new[] { sixStar.Exp, account.Gold });
        // At six stars the bar's full mark is 1200.
        Assert.Equal("0/1200", force.m_LbEXP.text);
        Assert.Null(Slot(weak.Id));
        BagMatchesServer();
    }

    [Fact]
    public void RankUpTakesTheTwinAndSoulStonesWhichAreBoughtUpToTheNeed()
    {
        ItemRecord target = null, twin = null;
        SignIn(delegate() {
            account.Gold = 5000;
            target = Give("it-warrior-weapon-1", 2, 400);
            twin = Give("it-warrior-weapon-1", 2, 400);
        });
        OpenPersonal("bag");
        OpenForge(target.Id);
        ForcePanel force = ForcePanel.Instance;
        // Fuse is off for this item, and only the two-star twin is listed as tribute.
        Assert.False(ui["btn-fuse"].collider.enabled);
        Assert.Equal(1, force.m_TributeParent.transform.childCount);
        UICamera.Touch(Tribute(twin.Id));
        UILabel stones = force.m_SoulStoneSlot.GetComponentInChildren<UILabel>();
        // No soul stones held, two needed.
        Assert.Equal("0/2", stones.text);
        Assert.True(ui["btn-rankup"].collider.enabled);
        ui["btn-rankup"].SendMessage("OnClick");
        // Rank-up is refused before a request while stones are missing.
        Notice("Rankup not enough soulstone");

        force.BuySoulStone();
        Confirm();
        Assert.Equal("2/2", stones.text);
        // The purchase buys exactly the two missing stones, at 3 gems each.
        Assert.Contains(Host.Log, l => l.Contains("item=Soul Stone price=3 quantity=2 "));
        BagMatchesServer();
        force.BuySoulStone();
        // With the need met, buying more is refused.
        Notice("Cannot buy more");

        ui["btn-rankup"].SendMessage("OnClick");
        Answered();
        // RANKUP_SOUL_STONE_AMOUNT(1, 2) stones at 3 gems, RANKUP_ITEM_COST(1, 3) gold; one property more.
        lock (Server.State) Assert.Equal(new[] { 3, 1, 50 - 6, 5000 - 3000 }, new[] { target.Star, target.Effects.Count, account.Gem, account.Gold });
        Assert.Equal(3, force.getItem.Star);
        Assert.Single(force.getItem.Passive);
        BagMatchesServer();
    }

    [Fact]
    public void EvolvingTakesTheMaterialsWhichAreBoughtUpToTheNeed()
    {
        ItemRecord sword = null;
        SignIn(delegate() {
            account.Gold = 10000;
            sword = Give("it-warrior-weapon-1", 1, 200);
        });
        OpenPersonal("bag");
        OpenForge(sword.Id);
        ui["btn-evolve"].SendMessage("OnClick");
        EvolutionPanel evo = EvolutionPanel.Instance;
        UILabel amount = ui["material-0"].GetComponentInChildren<UILabel>();
        // No material held, two needed, and 6000 gold to evolve.
        Assert.Equal("0/2", amount.text);
        Assert.Equal("6000", evo.m_LbCost.text);
        evo.EvolveItem();
        Notice("Evolve not enough material");

        // Tapping the material icon buys the missing units after a confirmation.
        ui["material-0"].SendMessage("OnClick");
        Confirm();
        Assert.Equal("2/2", amount.text);
        BagMatchesServer();
        ui["material-0"].SendMessage("OnClick");
        Notice("Cannot buy more");

        evo.EvolveItem();
        Answered();
        // The sword becomes the next type in the line, its EXP drops from 200 to 100, and gold
        // from 10000 to 4000.
        lock (Server.State) Assert.Equal(new object[] { "it-warrior-weapon-2", 100, 4000 }, new object[] { sword.TypeId, sword.Exp, account.Gold });
        Assert.Equal("Fine Sword", ForcePanel.Instance.getItem.data.Name);
        // The evolved sword's next evolution needs four units.
        Assert.Equal("0/4", amount.text);
        BagMatchesServer();
        // The capacity label counts exactly the slots shown, now that the materials are used up.
        Assert.Equal("[11e824]" + Shown(ui["bag-grid"]) + "/20", BagSys.Instance.m_ItemSlotCap.text);
    }

    [Fact]
    public void SkillsAreUpgradedLearnedAndEquippedAndTheOrderIsSavedOnBack()
    {
        SignIn(delegate() { account.Gem = 200; });
        OpenPersonal("skill");
        SkillsSys skills = SkillsSys.Instance;
        // Fast Sword at level 1: level 2 unlocks at character level 3, so the level-1 character pays 15 gems a missing level.
        Assert.Equal("[66f7e3]30[-]", skills.m_Price.text);
        skills.m_UpgradeBtn.SendMessage("OnClick");
        Answered();
        Assert.Equal("[66f7e3]60[-]", skills.m_Price.text);
        skills.m_UpgradeBtn.SendMessage("OnClick");
        Answered();
        Assert.Equal("Max", skills.m_UpgradeBtn.text);
        skills.m_UpgradeBtn.SendMessage("OnClick");
        Notice("Skill max level");

        // Selects the plate of skill index 1, which is not yet learned, so the button offers
        // Learn.
        foreach (Transform plate in skills.m_ScrollParent.transform)
            if (plate.gameObject.activeSelf && plate.GetComponent<SkillInfoView>().m_SkillIndex == 1) UICamera.Touch(plate.gameObject);
        Assert.Equal("Learn", skills.m_UpgradeBtn.text);
        skills.m_UpgradeBtn.SendMessage("OnClick");
        Answered();
        UICamera.Touch(skills.m_Slots[1].gameObject);
        skills.m_EquipBtn.SendMessage("OnClick");
        Assert.Equal("Unequip", skills.m_EquipBtn.GetComponentInChildren<UILabel>().text);
        // 200 gems less 30 and 60 for the upgrades and 45 for learning leaves 65.
        Assert.Equal(200 - 30 - 60 - 45, Account.Instance.Gem);

        // Back sends the skill levels and equip order, which the server then holds: skill 0 at
        // level 3 in slot 1, skill 1 at level 1 in slot 2, skill 2 unlearned.
        ui["back"].SendMessage("OnClick");
        LeaveTo("Map");
        lock (Server.State)
            Assert.Equal(new[] { 3, 1, 1, 2, 0, 0, 65 }, new[] { hero.ActiveSkills[0].Level, hero.ActiveSkills[0].EquipOrder, hero.ActiveSkills[1].Level,
                hero.ActiveSkills[1].EquipOrder, hero.ActiveSkills[2].Level, hero.ActiveSkills[2].EquipOrder, account.Gem });
    }

    [Fact]
    public void TheShopOpensABoxFreeThenTenForTheirPriceIntoTheBag()
    {
        SignIn(delegate() { account.Gold = 10000; });
        OpenPersonal("shop");
        // Two box tiles are shown.
        Assert.Equal(2, Shown(ui["shop-grid"]));
        ShopBoxView wooden = ui["shop-grid"].transform.FindChild("0 box-1").GetComponent<ShopBoxView>();
        RunFrames(2);
        // None of the box's five free opens has been used yet.
        Assert.Equal("[00fff6]Free[-] (0/5)", wooden.m_lbTime.text);
        UICamera.Touch(wooden.gameObject);
        ShopBoxInfo info = ui["box-info"].GetComponent<ShopBoxInfo>();
        // One box is free and ten cost 4500 gold.
        Assert.Equal(new[] { "[ffff00]Free[-]", "[ffff00]4500[-]" }, new[] { info.m_LbCurrency1.text, info.m_LbCurrency10.text });
        Assert.Equal(new[] { "Consume/goldpack", "Consume/Material/ironore", "Equip/weapon/oldsword" },
            new[] { info.m_Goods[0].m_Icon.spriteName, info.m_Goods[1].m_Icon.spriteName, info.m_Goods[2].m_Icon.spriteName });

        ui["buy-1"].SendMessage("OnClick");
        Confirm();
        Assert.True(Run(delegate() { return ui["open-exit"].activeSelf; }));
        BagMatchesServer();
        // A free open costs nothing; gold may rise, because a box can hold gold.
        lock (Server.State) Assert.True(account.Gold >= 10000);
        // The next free open is shown less than five minutes away, and one box now costs 500.
        Assert.StartsWith("[00fff6]Free[-] in 00:04:", wooden.m_lbTime.text);
        Assert.Equal("[ffff00]500[-]", info.m_LbCurrency1.text);

        ui["buy-10"].SendMessage("OnClick");
        Confirm();
        // Opening ten boxes may take up to 60 seconds.
        Assert.True(Run(delegate() { return ui["open-exit"].activeSelf; }, 60));
        Assert.Equal(10, OpenBoxPanel.Instance.m_ScrollParent.transform.childCount);
        BagMatchesServer();
        // The server records one free open used.
        lock (Server.State) Assert.Equal(1, hero.BoxFreeUsed["box-1"]);
        ui["open-exit"].SendMessage("OnClick");
        Assert.False(ui["open-box"].activeSelf);
    }

    [Fact]
    public void WithoutEnoughGoldOrGemsBuyingAsksToGoToThePaymentScreen()
    {
        ItemRecord sword = null, tribute = null;
        SignIn(delegate() {
            account.Gold = 100;
            account.Gem = 10;
            sword = hero.Items.Find(i => i.TypeId == "it-warrior-weapon-1");
            tribute = Give("it-warrior-weapon-1");
        });
        OpenPersonal("bag");
        ui["btn-buy-slot"].SendMessage("OnClick");
        // Each paid action with 100 gold and 10 gems brings the not-enough-money alert; No stays
        // on the screen.
        NotEnoughMoney("No");
        OpenForge(sword.Id);
        UICamera.Touch(Tribute(tribute.Id));
        ui["btn-fuse"].SendMessage("OnClick");
        NotEnoughMoney("No");
        ForcePanel.Instance.OnClickOut();

        UICamera.Touch(ui["tab-skill"]);
        RunFrames(5);
        SkillsSys.Instance.m_UpgradeBtn.SendMessage("OnClick");
        NotEnoughMoney("No");

        UICamera.Touch(ui["tab-shop"]);
        RunFrames(5);
        UICamera.Touch(ui["shop-grid"].transform.FindChild("0 box-1").gameObject);
        ui["buy-10"].SendMessage("OnClick");
        // Nothing is charged or added before the answer: six items are the five starting ones plus
        // the tribute.
        lock (Server.State) Assert.Equal(new[] { 100, 10, 6 }, new[] { account.Gold, account.Gem, hero.Items.Count });
        // Yes sets Payment as the next scene and leaves for it.
        NotEnoughMoney("Yes");
        Assert.Equal("Payment", Global.nextScene);
        LeaveTo("Payment");
    }

    void NotEnoughMoney(string answer)
    {
        // Waits for the not-enough-money alert and answers it with the given button.
        Assert.True(Run(delegate() { return AlertText != null; }));
        Assert.Equal("Not enough money", AlertText);
        PressAlert(answer);
    }

    [Fact]
    public void GearAboveTheLevelCannotBeEquippedAndAFullBagTakesNoBox()
    {
        ItemRecord fine = null;
        SignIn(delegate() {
            fine = Give("it-warrior-weapon-2");
            // Six items and the starting avatar fill all seven slots.
            hero.ItemSlots = 7;
        });
        OpenPersonal("bag");
        ItemSlotView slot = Slot(fine.Id);
        // The evolved sword type needs character level 5.
        Assert.Equal("REQ LV5", slot.transform.FindChild("lb-required").GetComponent<UILabel>().text);
        UICamera.Touch(slot.gameObject);
        Assert.False(Enabled(ui["btn-equip"]));
        // The disabled button is pressed and EquipItem is called directly; ten frames give any
        // request time, and neither server nor client shows the sword equipped.
        ui["btn-equip"].SendMessage("OnClick");
        BagSys.Instance.EquipItem();
        RunFrames(10);
        lock (Server.State) Assert.False(fine.IsEquipped);
        Assert.False(Account.Instance.CurrentCharacter.Items.CharacterItems.Find(i => i.ID == fine.Id).IsEquipped);

        UICamera.Touch(ui["tab-shop"]);
        RunFrames(5);
        UICamera.Touch(ui["shop-grid"].transform.FindChild("0 box-1").gameObject);
        ui["buy-1"].SendMessage("OnClick");
        // Confirming the buy then brings the Full Bag notice, and the server still holds six
        // items.
        PressAlert("Yes");
        Notice("Full Bag");
        RunFrames(10);
        lock (Server.State) Assert.Equal(6, hero.Items.Count);
    }
}
