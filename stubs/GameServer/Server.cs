// Stands in for the game's server: the HTTP calls, the config files and the chat websocket, on a loopback port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public partial class Server
    {
        public int Port { get; private set; }
        /// <summary>Sent as game_version by /_config_files; setting GAME_SERVER_VERSION, else 1.</summary>
        public int GameVersion;
        /// <summary>Sent as "event" by /_config_files when set ({event_exp, event_shop[]{id, x1_factor, x10_factor}}).</summary>
        public JsonObject Event;
        public readonly GameData Data;
        /// <summary>The in-memory state; lock it while reading it from a test while the server runs.</summary>
        public readonly State State;
        /// <summary>The calls by path; each gets the form fields and answers while State is locked.</summary>
        readonly Dictionary<string, Func<Dictionary<string, string>, JsonNode>> calls;
        readonly List<ChatConnection> sockets = new List<ChatConnection>();
        HttpListener listener;
        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public Server(string dataDir = null)
        {
            Data = new GameData(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"));
            State = new State(Data);
            string version = Environment.GetEnvironmentVariable("GAME_SERVER_VERSION");
            GameVersion = string.IsNullOrEmpty(version) ? 1 : int.Parse(version);
            calls = new Dictionary<string, Func<Dictionary<string, string>, JsonNode>> {
                { "SignUp", SignUp }, { "GetUserProfile", GetUserProfile }, { "ErrorReport", ErrorReport }, { "GetChatLog", GetChatLog } };
            AddAccountCalls(); AddStageCalls(); AddPersonalCalls(); AddRewardCalls(); AddArenaCalls(); AddBossCaveCalls();
        }

        // Each group of calls registers its paths in its own file (Server.<Group>.cs).
        partial void AddAccountCalls();
        partial void AddStageCalls();
        partial void AddPersonalCalls();
        partial void AddRewardCalls();
        partial void AddArenaCalls();
        partial void AddBossCaveCalls();

        /// <summary>Listens on http://127.0.0.1:port/ (and localhost) (port 0: a free port, then in Port).</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            HttpListener l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Prefixes.Add("http://localhost:" + port + "/");
            l.Start();
            listener = l;
            Port = port;
            Task.Run(() => Loop(l));
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l != null) l.Close();
            lock (sockets)
            {
                foreach (ChatConnection c in sockets) c.Socket.Abort();
                sockets.Clear();
            }
        }

        async Task Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { return; } // closed by Stop
                _ = Task.Run(() => Handle(ctx));
            }
        }

        async Task Handle(HttpListenerContext ctx)
        {
            HttpListenerResponse res = ctx.Response;
            string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            if (path == "websocket" && ctx.Request.IsWebSocketRequest)
            {
                await Chat(ctx);
                return;
            }
            try
            {
                byte[] body;
                byte[] bin;
                Func<Dictionary<string, string>, JsonNode> call;
                res.ContentType = "application/json";
                if (path == "_config_files")
                    body = Encoding.UTF8.GetBytes(ConfigFiles().ToJsonString(JsonOut));
                else if (Data.Bin.TryGetValue(path, out bin))
                {
                    body = bin;
                    res.ContentType = "application/octet-stream";
                }
                else if (ctx.Request.HttpMethod == "POST" && calls.TryGetValue(path, out call))
                {
                    Dictionary<string, string> form = ReadForm(ctx.Request);
                    JsonNode answer;
                    lock (State) answer = call(form);
                    if (answer is JsonObject o) o["server_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    body = Encoding.UTF8.GetBytes(answer.ToJsonString(JsonOut));
                }
                else
                {
                    res.StatusCode = 404;
                    body = Encoding.UTF8.GetBytes(Error("Not found: " + path).ToJsonString(JsonOut));
                }
                res.ContentLength64 = body.Length;
                await res.OutputStream.WriteAsync(body, 0, body.Length);
                res.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                res.StatusCode = 500;
                res.Close();
            }
        }

        JsonObject ConfigFiles()
        {
            JsonArray settings = new JsonArray();
            foreach (string file in GameData.ConfigFiles)
                settings.Add(new JsonObject { ["url"] = file, ["md5"] = Data.Md5[file] });
            JsonObject o = new JsonObject { ["game_version"] = GameVersion };
            if (Event != null) o["event"] = Event.DeepClone();
            o["settings"] = settings;
            return o;
        }

        /// <summary>The url-encoded body fields, then the query fields not in the body.</summary>
        static Dictionary<string, string> ReadForm(HttpListenerRequest req)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            string body;
            using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            System.Collections.Specialized.NameValueCollection fields = HttpUtility.ParseQueryString(body);
            foreach (string key in fields.AllKeys) if (key != null) form[key] = fields[key];
            foreach (string key in req.QueryString.AllKeys) if (key != null && !form.ContainsKey(key)) form[key] = req.QueryString[key];
            return form;
        }

        static string Field(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : null;
        }

        static JsonObject Success(string key = null, JsonNode value = null)
        {
            JsonObject o = new JsonObject { ["status"] = "success" };
            if (key != null) o[key] = value;
            return o;
        }

        static JsonObject Error(string text) { return new JsonObject { ["status"] = "error", ["errors"] = text }; }

        /// <summary>Applies the client's quest arrays (fields "quests" [{quest_id, quest_progress?, hash?}] and "dailyQuests"
        /// [{quest_id, quest_progress}]) to the account's quests in progress; a HAS_GOLD/HAS_GEM entry sent without progress takes
        /// the account's gold/gem; a quest reaching its config's unit is Completed.</summary>
        void ApplyQuests(AccountRecord a, Dictionary<string, string> form)
        {
            foreach (JsonNode e in JsonArrayField(form, "quests"))
            {
                QuestRecord q = a.Quests.Find(x => x.Id == (string)e["quest_id"]);
                if (q == null || q.State != "In progress") continue;
                string type = (string)GameData.Find(Data.Json["all_items"]["quest"], "id", q.TypeId)["type"];
                if (e["quest_progress"] != null) q.Progress = (int)(double)e["quest_progress"];
                else if (type == "HAS_GOLD" || type == "HAS_GEM") q.Progress = type == "HAS_GOLD" ? a.Gold : a.Gem;
                if (e["hash"] is JsonObject h) q.Hash = (JsonObject)h.DeepClone();
                if (q.Progress >= QuestUnit("quest", q.TypeId)) q.State = "Completed";
            }
            foreach (JsonNode e in JsonArrayField(form, "dailyQuests"))
            {
                DailyQuestRecord q = a.DailyQuests.Find(x => x.Id == (string)e["quest_id"]);
                if (q == null || (q.State != "Uncompleted" && q.State != "In progress" && q.State != "New")) continue;
                if (e["quest_progress"] != null) q.Progress = (int)(double)e["quest_progress"];
                if (q.Progress >= QuestUnit("daily_quest", q.TypeId)) q.State = "Completed";
            }
        }

        int QuestUnit(string kind, string typeId)
        {
            foreach (JsonNode t in (JsonArray)Data.Json["all_items"][kind]) if ((string)t["id"] == typeId) return (int)t["unit"];
            return int.MaxValue;
        }

        /// <summary>A form field holding a JSON array (absent or not an array: empty).</summary>
        static JsonArray JsonArrayField(Dictionary<string, string> form, string name)
        {
            string text = Field(form, name);
            JsonNode node = string.IsNullOrEmpty(text) ? null : JsonNode.Parse(text);
            return node as JsonArray ?? new JsonArray();
        }

        /// <summary>Changes the balance of "gold", "gem" or "honor"; false (and no change) when it would fall below 0.</summary>
        static bool AddToBalance(AccountRecord a, string currency, int amount)
        {
            int now = currency == "gold" ? a.Gold : currency == "gem" ? a.Gem : currency == "honor" ? a.Honor : -1;
            if (now < 0 || now + amount < 0) return false;
            if (currency == "gold") a.Gold += amount;
            else if (currency == "gem") a.Gem += amount;
            else a.Honor += amount;
            return true;
        }

        /// <summary>The signed-in account's character named by the form's characterId, or null.</summary>
        CharacterRecord OwnCharacter(Dictionary<string, string> form, out AccountRecord a)
        {
            a = Auth(form);
            string id = Field(form, "characterId");
            return a == null ? null : a.Characters.Find(c => c.Id == id);
        }

        AccountRecord Auth(Dictionary<string, string> form) { return State.Authenticate(Field(form, "auth_email"), Field(form, "auth_token")); }

        // email, password and passwordConfirm all absent: a guest account; else a registered one.
        JsonNode SignUp(Dictionary<string, string> form)
        {
            string email = Field(form, "email"), password = Field(form, "password"), confirm = Field(form, "passwordConfirm");
            if (email == null && password == null && confirm == null) return Success("user", State.NewAccount(null, null).ToJson(Data));
            if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Error("Email is invalid");
            if (string.IsNullOrEmpty(password)) return Error("Password can't be blank");
            if (password != confirm) return Error("Password confirmation doesn't match Password");
            if (State.FindByEmail(email) != null) return Error("Email has already been taken");
            return Success("user", State.NewAccount(email, password).ToJson(Data));
        }

        JsonNode GetUserProfile(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            return a == null ? Error("Invalid email or authentication token") : Success("user", a.ToJson(Data));
        }

        JsonNode ErrorReport(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            State.ErrorReports.Add(new ErrorReport { AccountId = a == null ? null : a.Id, Time = DateTime.UtcNow,
                DeviceModel = Field(form, "deviceModel"), DeviceName = Field(form, "deviceName"), DeviceId = Field(form, "deviceId"),
                OperatingSystem = Field(form, "operatingSystem"), Condition = Field(form, "condition"),
                StackTrace = Field(form, "stackTrace"), LogType = Field(form, "logType") });
            return Success();
        }

        // ChatPanel reads the answer itself as the list of messages, so it is a bare array (no status, no server_time).
        JsonNode GetChatLog(Dictionary<string, string> form)
        {
            JsonArray log = new JsonArray();
            List<JsonObject> messages;
            if (State.ChatLogs.TryGetValue("global", out messages))
                foreach (JsonObject m in messages) log.Add(m.DeepClone());
            return log;
        }

        class ChatConnection
        {
            public WebSocket Socket;
            public readonly SemaphoreSlim Sending = new SemaphoreSlim(1);
            public readonly HashSet<string> Channels = new HashSet<string>();
            /// <summary>The character named by the socket URL's character_id when auth_email/auth_token match its owner.</summary>
            public CharacterRecord Character;
        }

        static readonly string[] ChatColors = { "d45137", "44b4d5", "e5c400", "b05fd6", "3fbf7f", "ff8f38" };

        async Task Chat(HttpListenerContext ctx)
        {
            HttpListenerWebSocketContext ws = await ctx.AcceptWebSocketAsync(null);
            ChatConnection c = new ChatConnection { Socket = ws.WebSocket };
            System.Collections.Specialized.NameValueCollection q = ctx.Request.QueryString;
            lock (State)
            {
                AccountRecord owner;
                AccountRecord a = State.Authenticate(q["auth_email"], q["auth_token"]);
                CharacterRecord ch = q["character_id"] == null ? null : State.FindCharacter(q["character_id"], out owner);
                if (a != null && ch != null && a.Characters.Contains(ch)) c.Character = ch;
            }
            lock (sockets) sockets.Add(c);
            byte[] buffer = new byte[8192];
            try
            {
                while (c.Socket.State == WebSocketState.Open)
                {
                    MemoryStream text = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await c.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close)
                        {
                            await c.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                            return;
                        }
                        text.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    await OnChatMessage(c, JsonNode.Parse(text.ToArray()) as JsonObject);
                }
            }
            catch (WebSocketException) { } // the client went away
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                c.Socket.Abort();
            }
            finally
            {
                lock (sockets) sockets.Remove(c);
            }
        }

        // subscribe → subscribed; trigger → the event to every subscriber of the channel, sender included ("message" events are logged).
        async Task OnChatMessage(ChatConnection c, JsonObject msg)
        {
            string command = (string)msg["command"], channel = (string)msg["channel"];
            if (command == "subscribe")
            {
                lock (sockets) c.Channels.Add(channel);
                await Send(c, new JsonObject { ["command"] = "subscribed", ["channel"] = channel });
            }
            else if (command == "trigger")
            {
                string name = (string)msg["event"];
                JsonObject data = msg["data"] is JsonObject d ? (JsonObject)d.DeepClone() : new JsonObject();
                lock (State)
                {
                    AccountRecord owner;
                    CharacterRecord sender = c.Character;
                    if (sender == null && data["character_id"] != null) sender = State.FindCharacter((string)data["character_id"], out owner);
                    if (sender != null) data["character_id"] = sender.Id;
                    if (data["character_id"] == null) data["character_id"] = "";
                    if (data["character_name"] == null) data["character_name"] = sender == null ? "" : sender.Name;
                    if (data["color"] == null)
                    {
                        int sum = 0;
                        foreach (char ch in (string)data["character_id"]) sum += ch;
                        data["color"] = ChatColors[sum % ChatColors.Length];
                    }
                    if (name == "message") State.AddChat(channel, (JsonObject)data.DeepClone());
                }
                JsonObject ev = new JsonObject { ["command"] = "event", ["channel"] = channel, ["event"] = name, ["data"] = data };
                List<ChatConnection> subscribers = new List<ChatConnection>();
                lock (sockets)
                    foreach (ChatConnection s in sockets) if (s.Channels.Contains(channel)) subscribers.Add(s);
                foreach (ChatConnection s in subscribers) await Send(s, ev);
            }
        }

        static async Task Send(ChatConnection c, JsonObject msg)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(msg.ToJsonString(JsonOut));
            await c.Sending.WaitAsync();
            try { await c.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { } // a subscriber that went away misses the message
            finally { c.Sending.Release(); }
        }
    }
}
