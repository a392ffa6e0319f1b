// Stands in for the game server's map and story-stage calls: map badges, stage start (spends stamina), the result
// with its reward, revive, the rate-the-game reward and quest activation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>Stamina: 20 + 2 a level, one point back every 300 s; a stage costs one point (bonus energy first).</summary>
        public const int EnergyBase = 20, EnergyInterval = 300, StageEnergy = 1, RateGems = 10;

        partial void AddStageCalls()
        {
            calls["MapNotification"] = MapNotification; calls["StartScene"] = StartScene; calls["FinishSceneAndReward"] = FinishSceneAndReward;
            calls["Revive"] = Revive; calls["RateReward"] = RateReward; calls["StartQuests"] = StartQuests;
        }

        public static int ReviveCost(int order) { return 5 * order; }

        static int PlayInt(Dictionary<string, string> form, string name)
        {
            double v;
            return double.TryParse(Field(form, name), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? (int)v : 0;
        }

        JsonNode MapNotification(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = OwnCharacter(form, out a);
            if (c == null) return Error("Character not found");
            JsonObject o = Success("arena_notification", c.ArenaNotification);
            o["box_free"] = c.FreeBoxAt <= DateTime.UtcNow;
            c.ArenaNotification = false;
            return o;
        }

        JsonNode StartScene(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = OwnCharacter(form, out a);
            JsonObject scene = GameData.Find(Data.Json["scene"], "id", Field(form, "sceneId"));
            if (c == null || scene == null) return Error("Stage not found");
            int order = (int)scene["scene_order"], level = Data.Level(c.Exp);
            if (order > 1 && !c.SceneModes.ContainsKey(order - 1)) return Error("Stage locked");
            if (order - level > 10) return Error("Required level " + (order - 10));
            DateTime now = DateTime.UtcNow;
            double left = (c.EnergyFullAt - now).TotalSeconds;
            int stamina = EnergyBase + 2 * level - (left > 0 ? (int)(left / EnergyInterval) + 1 : 0);
            if (c.BonusEnergy >= StageEnergy) c.BonusEnergy -= StageEnergy;
            else if (stamina < StageEnergy) return Error("Not enough energy");
            else c.EnergyFullAt = (left > 0 ? c.EnergyFullAt : now).AddSeconds(EnergyInterval * StageEnergy);
            c.PlayingScene = (string)scene["id"];
            c.PlayLost = false;
            JsonObject character = c.ToJson(Data);
            JsonObject o = Success("energy_will_be_full_at", character["energy_will_be_full_at"].DeepClone());
            o["bonus_energy"] = c.BonusEnergy;
            return o;
        }

        /// <summary>Result of the stage being played. A win records the mode (1 normal, 2 time, 3 hardcore) and gives the
        /// stage's reward: 10 gold an order, an item of the class per chest picked, a gem for a mode won the first time, a
        /// material in time mode, a soul stone and honor in hardcore; a character more than 10 levels above the stage gets
        /// the gold only. A loss shows the chest items as lost. The reported gold (combo and picked gold) and EXP count
        /// either way; requestGold answers the reported gold less the max combo, which the game adds itself.</summary>
        JsonNode FinishSceneAndReward(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = OwnCharacter(form, out a);
            if (c == null) return Error("Character not found");
            if (c.PlayingScene == null || c.PlayingScene != Field(form, "sceneId")) return Error("Stage not started");
            JsonObject scene = GameData.Find(Data.Json["scene"], "id", c.PlayingScene);
            int order = (int)scene["scene_order"], mode = PlayInt(form, "playedMode"), gold = Math.Max(0, PlayInt(form, "maxComboPlusGold"));
            int best;
            c.SceneModes.TryGetValue(order, out best);
            if (mode < 1 || mode > Math.Min(3, best + 1)) return Error("Mode locked");
            bool win = Field(form, "result") == "win";
            c.Exp += Math.Max(0, PlayInt(form, "exp"));
            bool goldOnly = order + 10 < Data.Level(c.Exp);
            JsonArray rewards = new JsonArray();
            List<JsonObject> kinds = GameData.Entries(Data.Json["item_type"]).FindAll(t => (string)t["character_class"] == c.ClassKey && (int)t["level_required"] <= order);
            for (int i = 0; i < PlayInt(form, "chest") && !goldOnly && kinds.Count > 0; i++)
            {
                ItemRecord item = new ItemRecord { Id = State.NewId("item"), TypeId = (string)kinds[i % kinds.Count]["id"] };
                if (win) c.Items.Add(item);
                rewards.Add(item.ToJson());
            }
            int honor = 0, sceneGold = win ? 10 * order : 0;
            if (win && !goldOnly)
            {
                if (mode > best) { rewards.Add(new JsonObject { ["type"] = "gem", ["value"] = mode }); a.Gem += mode; }
                if (mode == 2)
                {
                    JsonObject m = GameData.Entries(Data.Json["all_items"]["material"])[order % 2];
                    string id = State.NewId("material");
                    c.Materials[id] = (string)m["type_id"];
                    JsonObject entry = (JsonObject)m.DeepClone();
                    entry["id"] = id;
                    entry["misc_type"] = "material";
                    rewards.Add(entry);
                }
                if (mode == 3)
                {
                    JsonObject s = (JsonObject)Data.Json["all_items"]["soul_stone"][0].DeepClone();
                    s["id"] = State.NewId("soul");
                    s["misc_type"] = "soul_stone";
                    s["name"] = new JsonObject { ["en"] = "Soul Stone" };
                    c.SoulStones.Add((string)s["id"]);
                    rewards.Add(s);
                    honor = 5 * order;
                }
            }
            if (win) c.SceneModes[order] = Math.Max(best, mode);
            c.PlayLost = !win;
            a.Gold += gold + sceneGold;
            a.Honor += honor;
            ApplyQuests(a, form);
            JsonObject o = Success("rewarded", new JsonObject { [win ? "chest_rewarded" : "locked_items"] = rewards, ["scene_reward"] = sceneGold, ["honor_rewarded"] = honor });
            o["requestGold"] = gold - PlayInt(form, "maxCombo");
            o["revive_cost"] = ReviveCost(order);
            return o;
        }

        JsonNode Revive(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = OwnCharacter(form, out a);
            if (c == null || !c.PlayLost || c.PlayingScene != Field(form, "sceneId")) return Error("Nothing to revive");
            int cost = ReviveCost((int)GameData.Find(Data.Json["scene"], "id", c.PlayingScene)["scene_order"]);
            if (a.Gem < cost) return Error("Not enough gems");
            a.Gem -= cost;
            c.PlayLost = false;
            ApplyQuests(a, form);
            return Success();
        }

        JsonNode RateReward(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            if (a == null) return Error("Invalid email or authentication token");
            if (a.Rated) return Error("Already rewarded");
            a.Rated = true;
            a.Gem += RateGems;
            return Success("gem", a.Gem);
        }

        /// <summary>Starts the listed locked quests (quest instance ids, comma separated) that the character's level
        /// reaches; answers them.</summary>
        JsonNode StartQuests(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = OwnCharacter(form, out a);
            if (c == null) return Error("Character not found");
            JsonArray started = new JsonArray();
            foreach (string id in (Field(form, "questIdsCsv") ?? "").Split(','))
            {
                QuestRecord q = a.Quests.Find(x => x.Id == id);
                if (q == null || q.State != "Locked") continue;
                JsonObject config = GameData.Find(Data.Json["all_items"]["quest"], "id", q.TypeId);
                if ((int)config["level_require"] > Data.Level(c.Exp)) continue;
                q.State = "In progress";
                started.Add(new JsonObject { ["quest_type"] = q.TypeId, ["id"] = q.Id, ["state"] = q.State, ["hash"] = q.Hash.DeepClone(), ["progress"] = q.Progress });
            }
            return Success("quests", started);
        }
    }
}
