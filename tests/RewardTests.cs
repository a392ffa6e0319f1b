// Payment screen and exchange, login gift, quests, daily quests, gift code and chat.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RewardTests : GameTest
{
    /// <summary>
    /// Creates an account with a unique email and one warrior named Hero, lets setup change that
    /// record while the server state is still locked, and then stores the email and token in prefs
    /// so that StartGame signs in as it. Setup runs before StartGame, so the client loads the
    /// changed record rather than the default one.
    /// </summary>
    GameServer.AccountRecord SignIn(Action<GameServer.AccountRecord> setup)
    {
        GameServer.AccountRecord a;
        // Server.State is only read or written under its lock, both here and in every assertion
        // below.
        lock (Server.State)
        {
            // Eight hex characters of a fresh Guid ("N" format has no hyphens) make each email
            // distinct, so accounts left by earlier tests do not clash.
            a = Server.State.NewAccount("reward" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test", "secret123");
            Server.State.NewCharacter(a, "Hero", "warrior");
            if (setup != null) setup(a);
        }
        PlayerPrefsX.SetString("email", a.Email);
        PlayerPrefsX.SetString("token", a.Token);
        StartGame();
        return a;
    }

    /// <summary>
    /// Components are added by type name through Battle.Node, and the child is parented under the
    /// given object.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params Type[] components) { return Battle.Node(parent.transform, name, components); }

    /// <summary>
    /// Shortcut for a child with a single component; it returns that component rather than the
    /// object.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component { return Child(parent, name, typeof(T)).GetComponent<T>(); }

    /// <summary>
    /// Collects the direct children of table that carry T, in transform order, and skips children
    /// without it. Inactive children are included, which is why CompletedRow and the
    /// uncompleted-quest test filter on activeSelf.
    /// </summary>
    static List<T> Rows<T>(GameObject table) where T : Component
    {
        List<T> rows = new List<T>();
        foreach (Transform t in table.transform) if (t.GetComponent<T>()) rows.Add(t.GetComponent<T>());
        return rows;
    }

    // The Payment scene: PaymentScene with its two grids and row prefabs.
    static void BuildPayment()
    {
        // The two row prefabs are only handed to PaymentScene as references; the rows the tests
        // later find under the grids are made from them by the scene.
        GameObject pay = Host.MakePrefab(new GameObject("PaymentItem"));
        PaymentItemUI p = pay.AddComponent<PaymentItemUI>();
        p.m_GemAmount = Child<UILabel>(pay, "Gem");
        p.m_Price = Child<UILabel>(pay, "Price");
        p.m_Icon = Child<UISprite>(pay, "Icon");
        p.m_lbName = Child<UILabel>(pay, "Name");
        p.m_FakeGemAmount = Child<UILabel>(pay, "Fake");
        p.m_LbSale = Child<UILabel>(pay, "Sale");
        GameObject ex = Host.MakePrefab(new GameObject("ExchangeItem"));
        ExchangeItemUI e = ex.AddComponent<ExchangeItemUI>();
        e.NameLb = Child<UILabel>(ex, "Name");
        e.Icon = Child<UISprite>(ex, "Icon");
        e.TargetAmount = Child<UILabel>(ex, "Target");
        e.BaseAmount = Child<UILabel>(ex, "Base");
        e.TargetCurrency = Child<UISprite>(ex, "TargetCurrency");
        e.BaseCurrency = Child<UISprite>(ex, "BaseCurrency");
        // The scene object is activated only at the end, after every field and grid has been set.
        GameObject go = SceneObjects.Object("Payment", null, typeof(PaymentScene));
        PaymentScene s = go.GetComponent<PaymentScene>();
        s.m_PaymentItemPrefab = pay;
        s.m_ExchangeItemPrefab = ex;
        s.m_PaymentGrid = Child(go, "PaymentGrid", typeof(UIGrid));
        s.m_ExchangeGrid = Child(go, "ExchangeGrid", typeof(UIGrid));
        go.SetActive(true);
    }

    [Fact]
    public void MoneyHeaderOpensPaymentAnExchangeConvertsAndAPaidPackIsCredited()
    {
        GameServer.AccountRecord a = SignIn(null);
        // Loading the Payment scene now runs BuildPayment in place of a scene file.
        SceneBuilders["Payment"] = BuildPayment;
        MoneyHeader("payment");
        // The wait needs the Payment scene loaded and Global.DestroyLoadingImmediate set.
        Assert.True(Run(delegate() { return LoadedScenes.Contains("Payment") && Global.DestroyLoadingImmediate; }));
        PaymentScene scene = UnityEngine.Object.FindObjectOfType<PaymentScene>();
        // Index 1 is the second payment row. The expected texts pin its name, gem amount, price
        // and sale label, in that order.
        PaymentItemUI big = Rows<PaymentItemUI>(scene.m_PaymentGrid)[1];
        Assert.Equal(new[] { "Big Pack", "1150", "$9.99", "+15%" }, new[] { big.m_lbName.text, big.m_GemAmount.text, big.m_Price.text, big.m_LbSale.text });

        // The first exchange row is kept as it is now, so the wait below can tell that switching
        // to exchange rebuilt the grid with a new row object.
        ExchangeItemUI toGold = Rows<ExchangeItemUI>(scene.m_ExchangeGrid)[0];
        MoneyHeader("exchange");
        // The wait needs both the exchange grid shown and a row that differs from the one kept
        // above. The payment grid must be hidden at the same time.
        Assert.True(Run(delegate() { return scene.m_ExchangeGrid.activeSelf && Rows<ExchangeItemUI>(scene.m_ExchangeGrid)[0] != toGold; }));
        Assert.False(scene.m_PaymentGrid.activeSelf);
        toGold = Rows<ExchangeItemUI>(scene.m_ExchangeGrid)[0];
        // A click only asks for confirmation. Nothing changes until Yes is pressed.
        toGold.SendMessage("OnClick");
        Assert.Equal("Are you sure to exchange 10 gem for 1000 gold", AlertText);
        PressAlert("Yes");
        // The account starts with 1000 gold and 50 gem, so the 10-gem exchange gives 1000 + 1000 =
        // 2000 gold and 50 - 10 = 40 gem. The client and the server record must agree.
        Assert.True(Run(delegate() { return Account.Instance.Gold == 2000; }));
        Assert.Equal(40, Account.Instance.Gem);
        lock (Server.State) Assert.Equal(new[] { 2000, 40 }, new[] { a.Gold, a.Gem });

        MoneyHeader("payment");
        // Switching back to payment rebuilds the rows, so the row is fetched anew below instead of
        // reusing big.
        Assert.True(Run(delegate() { return scene.m_PaymentGrid.activeSelf && Rows<PaymentItemUI>(scene.m_PaymentGrid)[1] != big; }));
        // The big pack's product is marked paid in the billing library's test hook before the
        // click, so the purchase goes through.
        OnePF.OpenIAB.TestMarkPaid("gems.big");
        Rows<PaymentItemUI>(scene.m_PaymentGrid)[1].SendMessage("OnClick");
        // Gem goes from 40 to 40 + 1150 = 1190. If the wait fails, its message shows whatever
        // alert did appear.
        Assert.True(Run(delegate() { return AlertText == "+1150 Gem"; }), AlertText);
        Assert.Equal(1190, Account.Instance.Gem);
        lock (Server.State) Assert.Equal(1190, a.Gem);
        PressAlert("OK");
    }

    [Fact]
    public void APurchaseTheBillingLeavesUnpaidCreditsNothing()
    {
        GameServer.AccountRecord a = SignIn(null);
        SceneBuilders["Payment"] = BuildPayment;
        // Payment is opened here through the not-enough-money prompt rather than the money header;
        // pressing Yes on that prompt loads the Payment scene.
        Constants.NOT_ENOUGH_MONEY_TO_PAYMENT("payment");
        PressAlert("Yes");
        Assert.True(Run(delegate() { return LoadedScenes.Contains("Payment") && Global.DestroyLoadingImmediate; }));
        // No product has been marked paid, so a click on the first pack ends in the billing
        // library's failure alert.
        Rows<PaymentItemUI>(UnityEngine.Object.FindObjectOfType<PaymentScene>().m_PaymentGrid)[0].SendMessage("OnClick");
        Assert.Equal("Purchase failed: unpaid", AlertText);
        // Twenty frames give any late credit a chance to arrive. Gem must still be the starting 50
        // on both the client and the server.
        RunFrames(20);
        Assert.Equal(50, Account.Instance.Gem);
        lock (Server.State) Assert.Equal(50, a.Gem);
    }

    // A tap on the money header's button of that function.
    static void MoneyHeader(string function)
    {
        // A fresh header object is built for each call. Function is set before activation, and the
        // calls here use payment and exchange.
        GameObject money = SceneObjects.Object("Money", null, typeof(MoneyStatsBtn));
        money.GetComponent<MoneyStatsBtn>().Function = function;
        money.SetActive(true);
        // The header answers OnSelect, and Function decides which screen the tap opens.
        money.SendMessage("OnSelect");
    }

    // The login-gift button and the panel prefab it adds (LoginGift with its Grid and day prefab).
    static LoginGift OpenLoginGift()
    {
        GameObject day = Host.MakePrefab(new GameObject("LoginGiftItem"));
        LoginGiftItem d = day.AddComponent<LoginGiftItem>();
        d.m_Icon = Child<UISprite>(day, "Icon");
        d.m_Amount = Child<UILabel>(day, "Amount");
        d.m_Day = Child<UILabel>(day, "Day");
        d.m_Mask = Child(day, "Mask");
        d.m_Grow = Child(day, "Grow");
        // Mask and Grow start hidden, so the assertions see only what the gift panel itself turned
        // on for each day.
        d.m_Mask.SetActive(false);
        d.m_Grow.SetActive(false);
        GameObject panel = Host.MakePrefab(new GameObject("LoginGift"));
        LoginGift gift = panel.AddComponent<LoginGift>();
        panel.AddComponent<TweenAlpha>();
        gift.m_Grid = Child(panel, "Grid", typeof(UIGrid));
        gift.m_LoginGiftItem = day;
        // The button holds the panel prefab and the parent to add it under. After the click, one
        // frame lets the panel lay out its days before it is looked up under that parent.
        GameObject btn = SceneObjects.Object("LoginGiftBtn", null, typeof(LoginGiftBtn));
        LoginGiftBtn b = btn.GetComponent<LoginGiftBtn>();
        b.m_LoginGiftPanel = panel;
        b.m_LoginGiftParent = SceneObjects.Object("UI", null);
        b.m_Exclamination = Child(btn, "!");
        b.m_LoginGiftParent.SetActive(true);
        btn.SetActive(true);
        btn.SendMessage("OnClick");
        RunFrames(1);
        return b.m_LoginGiftParent.GetComponentInChildren<LoginGift>();
    }

    /// <summary>
    /// Day rows are found by the name "Gift Day N" under Grid, with N counting from 1.
    /// </summary>
    static LoginGiftItem Day(LoginGift gift, int day) { return gift.transform.FindChild("Grid/Gift Day " + day).GetComponent<LoginGiftItem>(); }

    [Fact]
    public void TodaysLoginGiftIsClaimedOnce()
    {
        GameServer.AccountRecord a = SignIn(null);
        LoginGift gift = OpenLoginGift();
        // For a fresh account today is day 1. The panel shows seven days, day 1 glows, and later
        // days are masked.
        Assert.Equal(7, gift.m_Grid.transform.childCount);
        Assert.True(Day(gift, 1).m_Grow.activeSelf);
        Assert.True(Day(gift, 2).m_Mask.activeSelf);
        // Claiming adds 500 gold (1000 to 1500) and moves the day counter from 1 to 2. On the
        // server the gift is no longer receivable today.
        gift.ClaimReward();
        Assert.True(Run(delegate() { return AlertText == "You've received 500 Gold"; }), AlertText);
        Assert.Equal(1500, Account.Instance.Gold);
        Assert.Equal(2, Account.Instance.loginGiftDay);
        Assert.False(Day(gift, 1).m_Grow.activeSelf);
        lock (Server.State) Assert.Equal(new object[] { 1500, 2, false }, new object[] { a.Gold, a.LoginGiftDay, a.CanReceiveLoginGift });
    }

    [Fact]
    public void ALoginGiftAlreadyClaimedTodayIsRefused()
    {
        // LastLoginGift set to now means today's gift counts as already taken, so day 1 is masked
        // from the start.
        GameServer.AccountRecord a = SignIn(delegate(GameServer.AccountRecord x) { x.LastLoginGift = DateTime.UtcNow; });
        LoginGift gift = OpenLoginGift();
        Assert.True(Day(gift, 1).m_Mask.activeSelf);
        gift.ClaimReward();
        Assert.True(Run(delegate() { return AlertText == "Login gift already received today"; }), AlertText);
        // The refusal pays nothing: gold stays at 1000 and the server's day counter stays at 1.
        Assert.Equal(1000, Account.Instance.Gold);
        lock (Server.State) Assert.Equal(1, a.LoginGiftDay);
    }

    // The quest button and the QuestPanel prefab it adds (rows, the reward view; a UI camera for the reward effect).
    static QuestPanel OpenQuestPanel()
    {
        GameObject row = Host.MakePrefab(new GameObject("QuestItem"));
        QuestItem q = row.AddComponent<QuestItem>();
        q.m_lbName = Child<UILabel>(row, "Name");
        q.m_lbRequire = Child<UILabel>(row, "Require");
        q.m_lbProgress = Child<UILabel>(row, "Progress");
        q.m_lbRewardAmount = Child<UILabel>(row, "Amount");
        q.m_RewardIcon = Child<UISprite>(row, "Icon");
        // The claim button gets a BoxCollider, so a row can turn claiming off by disabling it; the
        // uncompleted-quest test reads that collider.
        q.m_btnClaim = Child(row, "Claim", typeof(UIButton), typeof(BoxCollider)).GetComponent<UIButton>();
        GameObject panel = Host.MakePrefab(new GameObject("QuestPanel"));
        QuestPanel p = panel.AddComponent<QuestPanel>();
        panel.AddComponent<TweenAlpha>();
        p.m_Prefab = row;
        // Rows go into the Table inside Scroll. That is the m_Parent that CompletedRow and Rows
        // search.
        p.m_Parent = Child(Child(panel, "Scroll", typeof(UIScrollView)), "Table", typeof(UITable));
        GameObject claim = Child(panel, "QuestClaimReward", typeof(QuestClaimReward), typeof(AudioSource));
        QuestClaimReward c = claim.GetComponent<QuestClaimReward>();
        c.m_Unbox = Child(claim, "Unbox", typeof(UISprite), typeof(TweenPosition), typeof(TweenScale), typeof(TweenAlpha)).transform;
        c.m_LbName = Child(claim, "Name", typeof(UILabel)).transform;
        c.m_Eff = Child(claim, "Effect", typeof(ParticleSystem)).transform;
        // Like the login-gift button, the quest button adds its panel under m_Parent on click, and
        // the panel is looked up there after one frame.
        GameObject btn = SceneObjects.Object("QuestBtn", null, typeof(QuestBtn));
        QuestBtn b = btn.GetComponent<QuestBtn>();
        b.m_QuestPanel = panel;
        b.m_Parent = SceneObjects.Object("UI", null, typeof(Camera), typeof(UICamera));
        b.m_Exclamation = Child(btn, "!");
        b.m_Parent.SetActive(true);
        btn.SetActive(true);
        btn.SendMessage("OnClick");
        RunFrames(1);
        return b.m_Parent.GetComponentInChildren<QuestPanel>();
    }

    /// <summary>
    /// Returns the active row whose object is named Completed, or null when there is none, as on
    /// the main tab when only a daily quest is done.
    /// </summary>
    static QuestItem CompletedRow(QuestPanel panel) { return Rows<QuestItem>(panel.m_Parent).Find(r => r.name == "Completed" && r.gameObject.activeSelf); }

    [Fact]
    public void AQuestCompletedByAnotherCallShowsTheBannerAndItsClaimPaysTheReward()
    {
        GameServer.QuestRecord rich = null;
        // Gold is set to 4900 and quest qt-3 is put in progress. The 500 gold from the login gift
        // claimed below lifts gold to 5400, and the server marks the quest completed in that same
        // call.
        GameServer.AccountRecord a = SignIn(delegate(GameServer.AccountRecord x) {
            x.Gold = 4900;
            rich = x.Quests.Find(q => q.TypeId == "qt-3");
            rich.State = "In progress";
        });
        // The login gift claim is the other call that completes the quest. The quest system's
        // label then names the quest, with its colour tags.
        OpenLoginGift().ClaimReward();
        QuestSystem quests = QuestSystem.Instance;
        Assert.True(Run(delegate() { return quests.m_Label.text == "[ffff00]Quest Completed:[-] [44b4d5]Rich[-]"; }));
        lock (Server.State) Assert.Equal("Completed", rich.State);
        // Closes the gift's alert before the quest panel is opened.
        PressAlert("OK");

        QuestPanel panel = OpenQuestPanel();
        // The quest button's exclamation is lit while a completed quest waits to be claimed.
        Assert.True(UnityEngine.Object.FindObjectOfType<QuestBtn>().m_Exclamation.activeSelf);
        CompletedRow(panel).Claim();
        // The reward is 5 gem, so 50 becomes 55. The reward view's name label shows "5 gem", and
        // the quest is Rewarded on both sides.
        Assert.True(Run(delegate() { return Account.Instance.Gem == 55; }));
        Assert.Equal("[00ffff]5 gem[-]", panel.m_ClaimObject.m_LbName.GetComponent<UILabel>().text);
        Assert.Equal(QuestState.Rewarded, ModelQuest.Quests.Find(q => q.TypeID == "qt-3").State);
        lock (Server.State) Assert.Equal(new object[] { "Rewarded", 55 }, new object[] { rich.State, a.Gem });
    }

    [Fact]
    public void AQuestNotCompletedIsNotPaid()
    {
        // Quest qt-1 is only in progress, so its row's claim collider is disabled. Calling Claim
        // directly anyway must end in the refusal alert, with gem left at 50 and the state
        // unchanged.
        GameServer.AccountRecord a = SignIn(delegate(GameServer.AccountRecord x) { x.Quests.Find(q => q.TypeId == "qt-1").State = "In progress"; });
        QuestItem row = Rows<QuestItem>(OpenQuestPanel().m_Parent).Find(r => r.gameObject.activeSelf);
        Assert.False(row.m_btnClaim.collider.enabled);
        row.Claim();
        Assert.True(Run(delegate() { return AlertText == "Quest is not completed"; }), AlertText);
        Assert.Equal(50, Account.Instance.Gem);
        lock (Server.State) Assert.Equal(new object[] { "In progress", 50 }, new object[] { a.Quests.Find(q => q.TypeId == "qt-1").State, a.Gem });
    }

    [Fact]
    public void ACompletedDailyQuestIsClaimedFromTheDailyTab()
    {
        GameServer.DailyQuestRecord training = null;
        GameServer.AccountRecord a = SignIn(delegate(GameServer.AccountRecord x) {
            // Daily quest dq-2 is made completed, with progress 1, before sign-in so the client
            // loads it that way.
            training = x.DailyQuests.Find(q => q.TypeId == "dq-2");
            training.State = "Completed";
            training.Progress = 1;
        });
        QuestPanel panel = OpenQuestPanel();
        // The main tab lists no completed row. The daily quest's row appears only after switching
        // to the daily tab.
        Assert.Null(CompletedRow(panel));
        panel.OnDailyQuestClicked();
        CompletedRow(panel).Claim();
        // The daily reward is 2 gem, so 50 becomes 52, and dq-2 becomes Rewarded on the client and
        // the server.
        Assert.True(Run(delegate() { return Account.Instance.Gem == 52; }));
        Assert.Equal(DailyQuestState.Rewarded, ModelDailyQuest.DailyQuests.Find(q => q.TypeID == "dq-2").State);
        lock (Server.State) Assert.Equal(new object[] { "Rewarded", 52 }, new object[] { training.State, a.Gem });
    }

    // The gift-code form (input and confirm button) and the reward view holding GiftCodeForm, as MainMenu's form opens.
    static GiftCodeConfirmBtn OpenGiftCode()
    {
        GameObject row = Host.MakePrefab(new GameObject("GiftReward"));
        GiftCodeRewardScrollItem r = row.AddComponent<GiftCodeRewardScrollItem>();
        r.m_Icon = Child<UISprite>(row, "Icon");
        r.m_LbAmount = Child<UILabel>(row, "Amount");
        r.m_LbName = Child<UILabel>(row, "Name");
        // The reward view is a separate object that holds GiftCodeForm and the row prefab. The
        // confirm button gets it as m_RewardObj.
        GameObject view = SceneObjects.Object("GiftCodeReward", null, typeof(GiftCodeForm));
        GiftCodeForm f = view.GetComponent<GiftCodeForm>();
        f.m_ObjRewardScroll = row;
        f.m_ScrollParent = Child(view, "Rewards", typeof(UITable));
        GameObject form = SceneObjects.Object("GiftCodeForm", null);
        // Confirm is a child of the form, so confirm.transform.parent is the form; the form being
        // hidden is how success shows.
        GiftCodeConfirmBtn b = Child<GiftCodeConfirmBtn>(form, "Confirm");
        b.m_InputGiftCode = Child<UIInput>(form, "Input");
        b.m_RewardObj = view;
        form.SetActive(true);
        return b;
    }

    [Fact]
    public void AGiftCodePaysItsGoods()
    {
        GameServer.AccountRecord a = SignIn(null);
        GiftCodeConfirmBtn confirm = OpenGiftCode();
        confirm.m_InputGiftCode.value = "WELCOME";
        confirm.SendMessage("OnClick");
        // Success hides the form. On a failed wait, the message shows the alert instead.
        Assert.True(Run(delegate() { return !confirm.transform.parent.gameObject.activeSelf; }), AlertText);
        List<GiftCodeRewardScrollItem> rows = Rows<GiftCodeRewardScrollItem>(GiftCodeForm.Instance.m_ScrollParent);
        // The code's goods come as four rows; the first row reads 500 and the third x2.
        Assert.Equal(4, rows.Count);
        Assert.Equal(new[] { "[ffff00]500[-]", "[ffff00]x2[-]" }, new[] { rows[0].m_LbAmount.text, rows[2].m_LbAmount.text });
        // Gold rises by 500 (1000 to 1500) and gem by 10 (50 to 60). The hero gains one soul stone
        // and two materials, which the server's character record also holds.
        Assert.Equal(new[] { 1500, 60 }, new[] { Account.Instance.Gold, Account.Instance.Gem });
        CharacterStruct hero = Account.Instance.CurrentCharacter;
        Assert.Single(hero.Misc.CharacterSoulStone);
        // Every material list on the hero must hold two ids.
        foreach (List<string> ids in hero.Misc.CharacterMaterials.Values) Assert.Equal(2, ids.Count);
        // New goods set the hasNewItem flag keyed by the hero's character id.
        Assert.True(PlayerPrefsX.GetBool("hasNewItem-" + hero.CharacterID));
        // The input is cleared after a successful code.
        Assert.Equal("", confirm.m_InputGiftCode.value);
        lock (Server.State) Assert.Equal(new[] { 1500, 60, 2, 1 }, new[] { a.Gold, a.Gem, a.Characters[0].Materials.Count, a.Characters[0].SoulStones.Count });
    }

    [Fact]
    public void AnEmptyAndAnUnknownGiftCodeAreRefused()
    {
        GameServer.AccountRecord a = SignIn(null);
        GiftCodeConfirmBtn confirm = OpenGiftCode();
        // Each case pairs an input with the alert it must raise. OK is pressed after each one, so
        // the next case starts with no alert open.
        string[][] cases = { new[] { "", "Not enter gift code" }, new[] { "NOPE", "Gift code is not valid" } };
        foreach (string[] c in cases)
        {
            confirm.m_InputGiftCode.value = c[0];
            confirm.SendMessage("OnClick");
            Assert.True(Run(delegate() { return AlertText == c[1]; }), AlertText);
            PressAlert("OK");
        }
        // Both refusals leave the form shown and gold at the starting 1000.
        Assert.True(confirm.transform.parent.gameObject.activeSelf);
        lock (Server.State) Assert.Equal(1000, a.Gold);
    }

    [Fact]
    public void AChatMessageReachesTheOtherPlayerStrippedAndTheLog()
    {
        SignIn(null);
        GameServer.CharacterRecord rival;
        // A second account with a witch named Rival. Only its character id is used, to address the
        // reply below.
        lock (Server.State) rival = Server.State.NewCharacter(Server.State.NewAccount(null, null), "Rival", "witch");
        GameObject chat = SceneObjects.Object("Chat", null, typeof(ChatSystem));
        ChatSystem system = chat.GetComponent<ChatSystem>();
        system.textList = Child<UITextList>(chat, "Lines");
        system.exclamation = Child(chat, "!");
        // The chat panel starts inactive and shares the system's text list. Lines are checked only
        // after the panel is shown.
        GameObject panelObj = Child(chat, "Panel", typeof(ChatPanel));
        panelObj.SetActive(false);
        panelObj.GetComponent<ChatPanel>().textList = system.textList;
        GameObject input = Child(chat, "Input", typeof(UIInput));
        chat.SetActive(true);

        // A second socket client plays the other player. It connects to the test server's port.
        WebSocketRails.WebSocketRailsDispatcher other = new WebSocketRails.WebSocketRailsDispatcher(new Uri("ws://127.0.0.1:" + Server.Port + "/websocket"));
        List<JSONObject> received = new List<JSONObject>();
        try
        {
            other.Connect();
            WebSocketRails.WebSocketRailsChannel global = other.Subscribe("global");
            global.Bind("message", delegate(object s, WebSocketRails.WebSocketRailsDataEventArgs e) { received.Add(e.Data); });
            // The second client's events are handled when Dispatch is called, so every wait on it
            // calls Dispatch. Both clients must be subscribed to global before anything is sent.
            Assert.True(Run(delegate() { other.Dispatch(); return global.isSubscribed && SocketHelper.Instance.GetChannel("global").isSubscribed; }));

            // A Guid makes the text unique, so a message left over from another test cannot match.
            string text = "Hello " + Guid.NewGuid().ToString("N");
            // The text is wrapped in a colour tag. The other player must receive it without the
            // tag, along with the sender's name Hero.
            input.GetComponent<UIInput>().value = "[ff0000]" + text + "[-]";
            system.TriggerMessage(input);
            Assert.True(Run(delegate() { other.Dispatch(); return received.Count > 0; }));
            Assert.Equal(new[] { text, "Hero" }, new[] { received[0]["message"].str, received[0]["character_name"].str });

            panelObj.SetActive(true);
            // The local log shows the sender's name in bold and colour before the text.
            Assert.True(Run(delegate() { return system.textList.lines.Contains("[b][0fb601]Hero[-][/b]: " + text); }));
            JSONObject reply = new JSONObject();
            reply.AddField("message", "Hi " + text);
            reply.AddField("character_id", rival.Id);
            // The reply carries only the rival's character id, yet the log line must show the name
            // Rival for it.
            global.Trigger("message", reply);
            Assert.True(Run(delegate() { return system.textList.lines.Contains("[b][d45137]Rival[-][/b]: Hi " + text); }));
        }
        finally { other.Disconnect(); }
    }
}
