// Stands in for the game server's database: accounts, characters and what they own, error reports and chat logs, in memory.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class State
    {
        public readonly GameData Data;
        /// <summary>Accounts by id.</summary>
        public readonly Dictionary<string, AccountRecord> Accounts = new Dictionary<string, AccountRecord>();
        public readonly List<ErrorReport> ErrorReports = new List<ErrorReport>();
        /// <summary>The last 50 chat messages (the "data" of each message event) per channel.</summary>
        public readonly Dictionary<string, List<JsonObject>> ChatLogs = new Dictionary<string, List<JsonObject>>();
        int lastId;

        public State(GameData data) { Data = data; }

        public string NewId(string kind) { return kind + "-" + (++lastId); }

        public AccountRecord FindByEmail(string email)
        {
            foreach (AccountRecord a in Accounts.Values)
                if (a.Email == email) return a;
            return null;
        }

        /// <summary>The account with this email and token, or null.</summary>
        public AccountRecord Authenticate(string email, string token)
        {
            AccountRecord a = string.IsNullOrEmpty(email) ? null : FindByEmail(email);
            return a != null && !string.IsNullOrEmpty(token) && a.Token == token ? a : null;
        }

        public CharacterRecord FindCharacter(string id, out AccountRecord owner)
        {
            foreach (AccountRecord a in Accounts.Values)
                foreach (CharacterRecord c in a.Characters)
                    if (c.Id == id) { owner = a; return c; }
            owner = null;
            return null;
        }

        /// <summary>A new account with a fresh token; a null email makes a guest with a generated email.
        /// Its quests come from the quest config (Locked), its daily quests from the daily quest config.</summary>
        public AccountRecord NewAccount(string email, string password)
        {
            JsonNode start = Data.Server["new_account"];
            AccountRecord a = new AccountRecord { Id = NewId("account"), Password = password, IsGuest = email == null,
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                Gold = (int)start["gold"], Gem = (int)start["gem"], Honor = (int)start["honor"] };
            a.Email = email ?? "guest-" + a.Id + "@guest.local";
            foreach (JsonObject q in GameData.Entries(Data.Json["all_items"]["quest"]))
                a.Quests.Add(new QuestRecord { Id = NewId("quest"), TypeId = (string)q["id"], State = "Locked" });
            foreach (JsonObject q in GameData.Entries(Data.Json["all_items"]["daily_quest"]))
                a.DailyQuests.Add(new DailyQuestRecord { Id = NewId("daily"), TypeId = (string)q["id"], State = "Uncompleted" });
            Accounts.Add(a.Id, a);
            return a;
        }

        /// <summary>A new character of a class ("warrior", "witch", "taoist", "assassin") with full energy, the class's
        /// lowest-level item of each slot equipped, its active skills (the first learned and in slot 1), every passive
        /// skill unlearned and the class's default avatar; ranked last in the arena.</summary>
        public CharacterRecord NewCharacter(AccountRecord owner, string name, string classKey)
        {
            if (Data.Json["character_class_info"][classKey] == null) throw new ArgumentException("Unknown class " + classKey);
            JsonNode start = Data.Server["new_character"];
            int count = 0;
            foreach (AccountRecord a in Accounts.Values) count += a.Characters.Count;
            CharacterRecord c = new CharacterRecord { Id = NewId("character"), Name = name, ClassKey = classKey, EnergyFullAt = DateTime.UtcNow,
                Rank = count + 1, ItemSlots = (int)start["item_slots"], BonusEnergy = (int)start["bonus_energy"],
                EnergyTurnAvailable = (int)start["energy_turn_available"], RankGameAvailable = (int)start["rank_game_available"] };
            Dictionary<string, JsonObject> lowest = new Dictionary<string, JsonObject>();
            foreach (JsonObject t in GameData.Entries(Data.Json["item_type"]))
            {
                string slot = (string)t["item_type"];
                if ((string)t["character_class"] == classKey && (!lowest.ContainsKey(slot) || (int)t["level_required"] < (int)lowest[slot]["level_required"]))
                    lowest[slot] = t;
            }
            foreach (JsonObject t in lowest.Values)
                c.Items.Add(new ItemRecord { Id = NewId("item"), TypeId = (string)t["id"], IsEquipped = true });
            foreach (JsonObject s in GameData.Entries(Data.Json["skills_info"]["active_skills"]))
                if ((string)s["character_class"] == classKey)
                {
                    bool first = c.ActiveSkills.Count == 0;
                    c.ActiveSkills.Add(new SkillRecord { Id = NewId("skill"), TypeId = (string)s["id"], Level = first ? 1 : 0, EquipOrder = first ? 1 : 0 });
                }
            foreach (JsonObject s in GameData.Entries(Data.Json["skills_info"]["passive_skills"]))
                c.PassiveSkills.Add(new SkillRecord { Id = NewId("skill"), TypeId = (string)s["id"] });
            c.Avatars.Add(new AvatarRecord { Id = NewId("avatar"), Name = (string)Data.Server["avatars"][classKey], ClassKey = classKey,
                IsDefault = true, IsEquipped = true, SellCurrency = "gold" });
            owner.Characters.Add(c);
            return c;
        }

        /// <summary>Appends a message to a channel's log, keeping the last 50.</summary>
        public void AddChat(string channel, JsonObject data)
        {
            List<JsonObject> log;
            if (!ChatLogs.TryGetValue(channel, out log)) ChatLogs[channel] = log = new List<JsonObject>();
            log.Add(data);
            if (log.Count > 50) log.RemoveAt(0);
        }
    }

    public partial class AccountRecord
    {
        public string Id, Email, Password, Token;
        public int Gold, Gem, Honor;
        public bool IsGuest, Rated;
        /// <summary>The login-gift calendar day (1..7) and when a gift was last received.</summary>
        public int LoginGiftDay = 1;
        public DateTime LastLoginGift = DateTime.MinValue;
        public List<CharacterRecord> Characters = new List<CharacterRecord>();
        public List<QuestRecord> Quests = new List<QuestRecord>();
        public List<DailyQuestRecord> DailyQuests = new List<DailyQuestRecord>();

        public bool CanReceiveLoginGift { get { return LastLoginGift.Date < DateTime.UtcNow.Date; } }

        public JsonObject ToJson(GameData data)
        {
            JsonArray characters = new JsonArray(), quests = new JsonArray(), daily = new JsonArray();
            foreach (CharacterRecord c in Characters) characters.Add(c.ToJson(data));
            foreach (QuestRecord q in Quests)
                quests.Add(new JsonObject { ["quest_type"] = q.TypeId, ["id"] = q.Id, ["state"] = q.State, ["hash"] = q.Hash.DeepClone(), ["progress"] = q.Progress });
            foreach (DailyQuestRecord q in DailyQuests)
                daily.Add(new JsonObject { ["daily_quest_type"] = q.TypeId, ["id"] = q.Id, ["state"] = q.State, ["progress"] = q.Progress });
            return new JsonObject {
                ["id"] = Id, ["email"] = Email, ["authentication_token"] = Token, ["gold"] = Gold, ["gem"] = Gem, ["honor"] = Honor,
                ["can_receive_login_gift"] = CanReceiveLoginGift, ["login_gift_day"] = LoginGiftDay, ["is_guest"] = IsGuest, ["rated"] = Rated,
                ["characters"] = characters, ["chaos"] = data.Server["chaos"].DeepClone(), ["quests"] = quests, ["daily_quests"] = daily };
        }
    }

    public partial class CharacterRecord
    {
        public string Id, Name, ClassKey;
        public int Exp, BonusEnergy, EnergyTurnAvailable, Rank, RankGamePlayed, RankGameAvailable, ItemSlots;
        /// <summary>When the energy is full again (UTC).</summary>
        public DateTime EnergyFullAt;
        public List<SkillRecord> ActiveSkills = new List<SkillRecord>(), PassiveSkills = new List<SkillRecord>();
        public List<ItemRecord> Items = new List<ItemRecord>();
        public List<AvatarRecord> Avatars = new List<AvatarRecord>();
        /// <summary>Owned materials: instance id → material type_id.</summary>
        public Dictionary<string, string> Materials = new Dictionary<string, string>();
        public List<string> SoulStones = new List<string>();
        /// <summary>Best mode played (1..3) by scene order.</summary>
        public SortedDictionary<int, int> SceneModes = new SortedDictionary<int, int>();

        public JsonObject ToJson(GameData data)
        {
            JsonArray active = new JsonArray(), passive = new JsonArray(), items = new JsonArray(), avatars = new JsonArray();
            JsonArray materials = new JsonArray(), stones = new JsonArray(), modes = new JsonArray();
            foreach (SkillRecord s in ActiveSkills)
                active.Add(new JsonObject { ["id"] = s.Id, ["active_skill_type_id"] = s.TypeId, ["level"] = s.Level, ["equip_order"] = s.EquipOrder });
            foreach (SkillRecord s in PassiveSkills)
                passive.Add(new JsonObject { ["id"] = s.Id, ["passive_skill_type_id"] = s.TypeId, ["level"] = s.Level });
            foreach (ItemRecord i in Items) items.Add(i.ToJson());
            foreach (AvatarRecord a in Avatars) avatars.Add(a.ToJson());
            Dictionary<string, JsonArray> byType = new Dictionary<string, JsonArray>();
            foreach (KeyValuePair<string, string> m in Materials)
            {
                if (!byType.ContainsKey(m.Value))
                {
                    byType[m.Value] = new JsonArray();
                    JsonObject type = GameData.Find(data.Json["all_items"]["material"], "type_id", m.Value);
                    materials.Add(new JsonObject { ["name"] = (string)type["name"]["en"], ["ids"] = byType[m.Value] });
                }
                byType[m.Value].Add(m.Key);
            }
            if (SoulStones.Count > 0)
            {
                JsonArray ids = new JsonArray();
                foreach (string id in SoulStones) ids.Add(id);
                stones.Add(new JsonObject { ["ids"] = ids });
            }
            foreach (KeyValuePair<int, int> m in SceneModes) modes.Add(new JsonObject { ["scene_order"] = m.Key, ["mode_played"] = m.Value });
            return new JsonObject {
                ["id"] = Id, ["name"] = Name, ["exp"] = Exp, ["class_type"] = new JsonObject { ["en"] = ClassKey },
                ["energy_will_be_full_at"] = new JsonObject { ["year"] = EnergyFullAt.Year, ["month"] = EnergyFullAt.Month, ["day"] = EnergyFullAt.Day,
                    ["hour"] = EnergyFullAt.Hour, ["min"] = EnergyFullAt.Minute, ["sec"] = EnergyFullAt.Second },
                ["bonus_energy"] = BonusEnergy, ["energy_turn_available"] = EnergyTurnAvailable, ["rank"] = Rank,
                ["rank_game_played"] = RankGamePlayed, ["rank_game_available"] = RankGameAvailable, ["item_slots"] = ItemSlots,
                ["skills"] = new JsonObject { ["active_skills"] = active, ["passive_skills"] = passive },
                ["items"] = items, ["avatars"] = avatars, ["materials"] = materials, ["soul_stones"] = stones, ["character_scene_modes"] = modes };
        }
    }

    public partial class SkillRecord
    {
        public string Id, TypeId;
        /// <summary>Level 0 is unlearned; EquipOrder 1..5 is the skill slot, 0 unequipped (active skills only).</summary>
        public int Level, EquipOrder;
    }

    public partial class ItemRecord
    {
        public string Id, TypeId;
        public bool IsEquipped, NoRequiredLevel;
        public int Star = 1, Exp;
        /// <summary>Each {name{en}, type (ItemEffectType name), value, level}.</summary>
        public JsonArray Effects = new JsonArray();

        public JsonObject ToJson()
        {
            return new JsonObject { ["id"] = Id, ["item_type_id"] = TypeId, ["is_equipped"] = IsEquipped, ["star"] = Star, ["exp"] = Exp,
                ["no_required_level"] = NoRequiredLevel, ["item_effects"] = Effects.DeepClone() };
        }
    }

    public partial class AvatarRecord
    {
        public string Id, Name, ClassKey, SellCurrency;
        public bool IsDefault, IsEquipped;
        public int SellPrice;
        /// <summary>Each {name, type (ItemEffectType name), percent}.</summary>
        public JsonArray Effects = new JsonArray();

        public JsonObject ToJson()
        {
            return new JsonObject { ["id"] = Id, ["name"] = new JsonObject { ["en"] = Name }, ["is_defaut_avatar"] = IsDefault, ["is_equipped"] = IsEquipped,
                ["character_class"] = ClassKey, ["sell_price"] = SellPrice, ["sell_currency"] = SellCurrency, ["effects"] = Effects.DeepClone() };
        }
    }

    public partial class QuestRecord
    {
        public string Id, TypeId;
        /// <summary>"Locked", "In progress", "Completed" or "Rewarded".</summary>
        public string State;
        public int Progress;
        public JsonObject Hash = new JsonObject();
    }

    public partial class DailyQuestRecord
    {
        public string Id, TypeId;
        /// <summary>A DailyQuestState name ("Uncompleted" until done, then "Completed", "Rewarded").</summary>
        public string State;
        public int Progress;
    }

    public class ErrorReport
    {
        public string AccountId, DeviceModel, DeviceName, DeviceId, OperatingSystem, Condition, StackTrace, LogType;
        public DateTime Time;
    }
}
