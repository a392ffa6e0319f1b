// Stands in for the game server's personal-screen calls: equipping, selling, bag slots, the forge (fuse, rank-up, evolve),
// soul stone and material purchases, skills and the lucky-box shop.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        // The client's PRICE_BAG_BUY_ITEM_SLOT (gold) and the slots one purchase adds.
        const int BagSlotPrice = 2000, BagSlotStep = 2;
        static readonly string[] PersonalEffectTypes = { "Weapon_Attack", "Def", "Life", "Mana", "Critical_Rate", "Critical_Damage", "Dodge_Rate", "Break_Rate", "UnBreak_Rate" };

        partial void AddPersonalCalls()
        {
            calls["EquipItem"] = PersonalCall(EquipItem);
            calls["EquipAvatar"] = PersonalCall(EquipAvatar);
            calls["SellItem"] = PersonalCall(SellItem);
            calls["SellMaterial"] = PersonalCall(SellMaterial);
            calls["SellSoulStone"] = PersonalCall(SellSoulStone);
            calls["BuyItemSlot"] = PersonalCall(BuyItemSlot);
            calls["UpgradeItem"] = PersonalCall(UpgradeItem);
            calls["RankupItem"] = PersonalCall(RankupItem);
            calls["EvolveItem"] = PersonalCall(EvolveItem);
            calls["BuySoulStone"] = PersonalCall(BuySoulStone);
            calls["BuyMaterial"] = PersonalCall(BuyMaterial);
            calls["UpgradeSkill"] = PersonalCall(UpgradeSkill);
            calls["EquipSkills"] = PersonalCall(EquipSkills);
            calls["PreviewBox"] = PersonalCall(PreviewBox);
            calls["BuyLuckyBox"] = PersonalCall(BuyLuckyBox);
        }

        // Runs a call for the signed-in account's character named by characterId.
        Func<Dictionary<string, string>, JsonNode> PersonalCall(Func<AccountRecord, CharacterRecord, Dictionary<string, string>, JsonNode> call)
        {
            return form => {
                AccountRecord a;
                CharacterRecord c = OwnCharacter(form, out a);
                return c == null ? Error("Invalid character or authentication token") : call(a, c, form);
            };
        }

        static ItemRecord PersonalItem(CharacterRecord c, string id) { return c.Items.Find(i => i.Id == id); }

        JsonObject PersonalType(ItemRecord item) { return GameData.Find(Data.Json["item_type"], "id", item.TypeId); }

        // Takes the amount from the account's gold, gems or honor; false (nothing taken) when short.
        static JsonObject PersonalShort(string currency) { return Error("Not enough " + (currency == "gem" ? "gems" : currency)); }

        // Bag slots in use as the client counts them: items, avatars, one per material kind, one for all soul stones.
        static int PersonalBagUsed(CharacterRecord c)
        {
            return c.Items.Count + c.Avatars.Count + new HashSet<string>(c.Materials.Values).Count + (c.SoulStones.Count > 0 ? 1 : 0);
        }

        JsonObject PersonalEffect()
        {
            string type = PersonalEffectTypes[State.PersonalRandom.Next(PersonalEffectTypes.Length)];
            int level = State.PersonalRandom.Next(1, 4);
            return new JsonObject { ["name"] = new JsonObject { ["en"] = type.Replace('_', ' ') }, ["type"] = type, ["value"] = 0.02 * level, ["level"] = level };
        }

        JsonNode EquipItem(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            ItemRecord item = PersonalItem(c, Field(f, "itemId"));
            if (item == null) return Error("Item not found");
            JsonObject t = PersonalType(item);
            if ((string)t["character_class"] != c.ClassKey) return Error("This item is for another class");
            if (!item.NoRequiredLevel && Data.Level(c.Exp) < (int)t["level_required"]) return Error("Your level is too low for this item");
            foreach (ItemRecord i in c.Items) if ((string)PersonalType(i)["item_type"] == (string)t["item_type"]) i.IsEquipped = false;
            item.IsEquipped = true;
            return Success();
        }

        JsonNode EquipAvatar(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            AvatarRecord avatar = c.Avatars.Find(x => x.Id == Field(f, "avatarId"));
            if (avatar == null) return Error("Avatar not found");
            foreach (AvatarRecord x in c.Avatars) x.IsEquipped = x == avatar;
            return Success();
        }

        // Gear sells for half its cost (the client's SELL_ITEM_FACTOR), an avatar for its sell price; both in gold, as the client counts them.
        JsonNode SellItem(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            string id = Field(f, "itemId");
            ItemRecord item = PersonalItem(c, id);
            AvatarRecord avatar = c.Avatars.Find(x => x.Id == id);
            if (item == null && avatar == null) return Error("Item not found");
            if (item != null ? item.IsEquipped : avatar.IsEquipped) return Error("An equipped item cannot be sold");
            if (item != null) a.Gold += (int)PersonalType(item)["cost"] / 2;
            else a.Gold += avatar.SellPrice;
            c.Items.Remove(item);
            c.Avatars.Remove(avatar);
            ApplyQuests(a, f);
            return Success();
        }

        JsonNode SellMaterial(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            string id = Field(f, "materialId"), type;
            if (id == null || !c.Materials.TryGetValue(id, out type)) return Error("Material not found");
            c.Materials.Remove(id);
            a.Gold += (int)GameData.Find(Data.Json["all_items"]["material"], "type_id", type)["sell_price"];
            ApplyQuests(a, f);
            return Success();
        }

        JsonNode SellSoulStone(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            if (!c.SoulStones.Remove(Field(f, "soulStoneId"))) return Error("Soul stone not found");
            a.Gold += (int)Data.Json["all_items"]["soul_stone"][0]["sell_price"];
            ApplyQuests(a, f);
            return Success();
        }

        JsonNode BuyItemSlot(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            if (!AddToBalance(a, "gold", -BagSlotPrice)) return PersonalShort("gold");
            c.ItemSlots += BagSlotStep;
            ApplyQuests(a, f);
            return Success();
        }

        // Fuse: the tribute (same kind, unequipped) is used up for the client's UPGRADE_ITEM_COST(level_required, level); a tribute
        // weaker than the item may fail (20% per star below it), else the item gains the EXP the client previews, up to Star × 200.
        JsonNode UpgradeItem(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            ItemRecord item = PersonalItem(c, Field(f, "itemId")), tribute = PersonalItem(c, Field(f, "materialItemId"));
            if (item == null || tribute == null || item == tribute) return Error("Item not found");
            JsonObject t = PersonalType(item);
            if ((string)PersonalType(tribute)["item_type"] != (string)t["item_type"] || tribute.IsEquipped) return Error("The tribute must be an unequipped item of the same kind");
            if (item.Exp >= item.Star * 200) return Error("The item has reached its max EXP");
            if (!AddToBalance(a, (string)t["currency"], -(((int)t["level_required"] + 1) * (item.Exp / 100 + 1) * 100))) return PersonalShort((string)t["currency"]);
            c.Items.Remove(tribute);
            if (State.PersonalRandom.NextDouble() >= 1 - 0.2 * (item.Star - tribute.Star))
            {
                f.Remove("quests");
                ApplyQuests(a, f);
                return Success("notice", "The fusion failed and the tribute was lost");
            }
            item.Exp = Math.Min(item.Star * 200, item.Exp + (int)((100 + tribute.Exp * 0.65f) * (1 - (item.Star - tribute.Star) * 0.15f)));
            ApplyQuests(a, f);
            return Success("item", item.ToJson());
        }

        // Rank-up: item and tribute the same item at the same star and max EXP, with the client's RANKUP_SOUL_STONE_AMOUNT soul stones
        // and RANKUP_ITEM_COST(level_required, next star); the item keeps its EXP and gains a property (two on reaching 6 stars).
        JsonNode RankupItem(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            ItemRecord item = PersonalItem(c, Field(f, "itemId")), tribute = PersonalItem(c, Field(f, "materialItemId"));
            if (item == null || tribute == null || item == tribute) return Error("Item not found");
            JsonObject t = PersonalType(item);
            int lr = (int)t["level_required"], need = item.Star * (lr / 10 + 1);
            if (item.Star >= 6) return Error("The item is at the highest rank");
            if (item.Exp < item.Star * 200) return Error("The item has not reached its max EXP");
            if (tribute.TypeId != item.TypeId || tribute.Star != item.Star || tribute.Exp < tribute.Star * 200 || tribute.IsEquipped)
                return Error("The tribute must be the same unequipped item at max EXP");
            List<string> stones = new List<string>();
            foreach (string s in (Field(f, "soulStoneIdsCsv") ?? "").Split(','))
                if (c.SoulStones.Contains(s) && !stones.Contains(s) && stones.Count < need) stones.Add(s);
            if (stones.Count < need) return Error("Not enough soul stones");
            if (!AddToBalance(a, (string)t["currency"], -((lr + 1) * (item.Star + 1) * 500))) return PersonalShort((string)t["currency"]);
            c.Items.Remove(tribute);
            c.SoulStones.RemoveAll(stones.Contains);
            item.Star++;
            for (int n = item.Star == 6 ? 2 : 1; n > 0; n--) item.Effects.Add(PersonalEffect());
            ApplyQuests(a, f);
            return Success("item", item.ToJson());
        }

        // Evolve: an item at max EXP becomes the next grade of its kind and class (keeping half its EXP) for evolve_mat_count of each
        // material made for its kind and the client's EVOLVE_ITEM_COST(next level_required); an equipped item needs the next grade's level.
        JsonNode EvolveItem(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            ItemRecord item = PersonalItem(c, Field(f, "itemId"));
            if (item == null) return Error("Item not found");
            JsonObject t = PersonalType(item), next = null;
            string kind = (string)t["item_type"];
            List<JsonObject> grades = GameData.Entries(Data.Json["item_type"]).FindAll(x => (string)x["item_type"] == kind);
            int i = grades.FindIndex(x => (string)x["id"] == item.TypeId);
            if (i + 1 < grades.Count && (string)grades[i + 1]["character_class"] == (string)t["character_class"]) next = grades[i + 1];
            if (next == null) return Error("The item is at its highest grade");
            if (item.Exp < item.Star * 200) return Error("The item has not reached its max EXP");
            if (item.IsEquipped && Data.Level(c.Exp) < (int)next["level_required"]) return Error("Your level is too low for the evolved item");
            List<string> used = new List<string>();
            string[] sent = (Field(f, "materialIdsCsv") ?? "").Split(',');
            foreach (JsonObject m in GameData.Entries(Data.Json["all_items"]["material"]))
            {
                bool fits = false;
                foreach (JsonNode k in (JsonArray)m["item_type"]) fits |= (string)k == kind;
                if (!fits) continue;
                int have = 0;
                string type;
                foreach (string id in sent)
                    if (have < (int)t["evolve_mat_count"] && c.Materials.TryGetValue(id, out type) && type == (string)m["type_id"] && !used.Contains(id)) { used.Add(id); have++; }
                if (have < (int)t["evolve_mat_count"]) return Error("Not enough materials");
            }
            if (!AddToBalance(a, (string)next["currency"], -(((int)next["level_required"] + 1) * 1000))) return PersonalShort((string)next["currency"]);
            foreach (string id in used) c.Materials.Remove(id);
            item.TypeId = (string)next["id"];
            item.Exp /= 2;
            ApplyQuests(a, f);
            return Success("item", item.ToJson());
        }

        JsonNode BuySoulStone(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            JsonNode stone = Data.Json["all_items"]["soul_stone"][0];
            int amount;
            if (!int.TryParse(Field(f, "amount"), out amount) || amount < 1) return Error("Invalid amount");
            if (!AddToBalance(a, (string)stone["currency"], -((int)stone["price"] * amount))) return PersonalShort((string)stone["currency"]);
            JsonArray ids = new JsonArray();
            for (int n = 0; n < amount; n++) { string id = State.NewId("soulstone"); c.SoulStones.Add(id); ids.Add(id); }
            ApplyQuests(a, f);
            return Success("materials", new JsonArray(new JsonObject { ["ids"] = ids }));
        }

        JsonNode BuyMaterial(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            JsonObject m = GameData.Find(Data.Json["all_items"]["material"], "type_id", Field(f, "materialId"));
            int amount;
            if (m == null || !int.TryParse(Field(f, "amount"), out amount) || amount < 1) return Error("Invalid material or amount");
            if (!AddToBalance(a, (string)m["currency"], -((int)m["price"] * amount))) return PersonalShort((string)m["currency"]);
            JsonArray ids = new JsonArray();
            for (int n = 0; n < amount; n++) { string id = State.NewId("material"); c.Materials[id] = (string)m["type_id"]; ids.Add(id); }
            ApplyQuests(a, f);
            return Success("materials", new JsonArray(new JsonObject { ["name"] = (string)m["name"]["en"], ["ids"] = ids }));
        }

        // An active skill at level L learns info[L] (level 0: not learned yet); a passive one is at info[L] and goes to info[L + 1].
        // It costs the level's upgrade_cost in gold from its unlock level on, before that 15 gems per missing level, as the client shows.
        JsonNode UpgradeSkill(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            string skillId = Field(f, "skillId");
            SkillRecord s = c.ActiveSkills.Find(x => x.Id == skillId);
            bool active = s != null;
            if (!active) s = c.PassiveSkills.Find(x => x.Id == skillId);
            if (s == null) return Error("Skill not found");
            JsonArray info = (JsonArray)GameData.Find(Data.Json["skills_info"][active ? "active_skills" : "passive_skills"], "id", s.TypeId)["info"];
            int next = active ? s.Level : s.Level + 1;
            if (next >= info.Count) return Error("The skill is at its max level");
            int unlock = (int)info[next][active ? "unlock_level" : "level_required"], level = Data.Level(c.Exp);
            if (level >= unlock ? !AddToBalance(a, "gold", -(int)info[next]["upgrade_cost"]) : !AddToBalance(a, "gem", -((unlock - level) * 15)))
                return PersonalShort(level >= unlock ? "gold" : "gem");
            s.Level++;
            ApplyQuests(a, f);
            return Success();
        }

        // The learned active skills in slot order (at most 5); the others are unequipped.
        JsonNode EquipSkills(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            List<SkillRecord> order = new List<SkillRecord>();
            foreach (JsonNode id in JsonArrayField(f, "skillIds"))
            {
                SkillRecord s = c.ActiveSkills.Find(x => x.Id == (string)id);
                if (s == null || s.Level <= 0 || order.Contains(s) || order.Count == 5) return Error("These skills cannot be equipped");
                order.Add(s);
            }
            foreach (SkillRecord s in c.ActiveSkills) s.EquipOrder = order.IndexOf(s) + 1;
            return Success();
        }

        JsonNode PreviewBox(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject box in GameData.Entries(Data.Server["lucky_boxes"]))
            {
                JsonObject b = (JsonObject)box.DeepClone();
                b["costx1"] = PersonalBoxPrice(box, 1);
                b["costx10"] = PersonalBoxPrice(box, 10);
                list.Add(new JsonObject { ["box"] = b, ["today_free_total"] = (int)box["free_per_day"],
                    ["today_free_remaining_count"] = (int)box["free_per_day"] - PersonalFreeUsed(c, box), ["will_be_free_in"] = PersonalFreeIn(c, box),
                    ["preview"] = PersonalBoxGoods(c, box) });
            }
            return Success("boxes_preview", list);
        }

        // One or ten opens: a single one is free when due (then the countdown restarts, else will_be_free_in is -1), otherwise paid;
        // each open gives one of the box's goods. HAS_ITEM quests (target: a star count) then count the character's items of that star.
        JsonNode BuyLuckyBox(AccountRecord a, CharacterRecord c, Dictionary<string, string> f)
        {
            JsonObject box = GameData.Find(Data.Server["lucky_boxes"], "type_id", Field(f, "boxId"));
            int amount;
            if (box == null || !int.TryParse(Field(f, "amount"), out amount) || (amount != 1 && amount != 10)) return Error("Invalid box or amount");
            if (PersonalBagUsed(c) >= c.ItemSlots) return Error("Your bag is full");
            string boxId = (string)box["type_id"], currency = (string)box["currency"];
            bool free = amount == 1 && PersonalFreeIn(c, box) == 0;
            if (free)
            {
                c.BoxFreeUsed[boxId] = PersonalFreeUsed(c, box) + 1;
                c.BoxFreeAt[boxId] = DateTime.UtcNow.AddSeconds((int)box["free_interval"]);
            }
            else if (!AddToBalance(a, currency, -PersonalBoxPrice(box, amount))) return PersonalShort(currency);
            JsonArray goods = PersonalBoxGoods(c, box), rewards = new JsonArray(), updated = new JsonArray();
            JsonNode boxGoods = box["goods"];
            for (int n = 0; n < amount; n++)
            {
                JsonNode good = goods[State.PersonalRandom.Next(goods.Count)], value;
                string type = (string)good["type"];
                if (type == "gold" || type == "gem")
                {
                    value = (int)boxGoods[type];
                    if (type == "gold") a.Gold += (int)value; else a.Gem += (int)value;
                }
                else if (type == "material")
                {
                    JsonObject m = null;
                    foreach (JsonObject x in GameData.Entries(Data.Json["all_items"]["material"])) if ((string)x["name"]["en"] == (string)good["name"]) m = x;
                    string id = State.NewId("material");
                    c.Materials[id] = (string)m["type_id"];
                    value = new JsonObject { ["id"] = id, ["name"] = m["name"].DeepClone() };
                }
                else if (type == "soul_stone")
                {
                    string id = State.NewId("soulstone");
                    c.SoulStones.Add(id);
                    value = new JsonObject { ["id"] = id };
                }
                else
                {
                    ItemRecord item = new ItemRecord { Id = State.NewId("item"), TypeId = (string)good["id"],
                        Star = State.PersonalRandom.Next((int)boxGoods["item"][0], (int)boxGoods["item"][1] + 1) };
                    for (int e = item.Star < 6 ? item.Star - 1 : 6; e > 0; e--) item.Effects.Add(PersonalEffect());
                    c.Items.Add(item);
                    value = item.ToJson();
                }
                rewards.Add(new JsonObject { ["type"] = type, ["value"] = value });
            }
            foreach (QuestRecord q in a.Quests)
            {
                JsonObject config = GameData.Find(Data.Json["all_items"]["quest"], "id", q.TypeId);
                if (q.State != "In progress" || (string)config["type"] != "HAS_ITEM") continue;
                q.Progress = c.Items.FindAll(i => i.Star.ToString() == (string)config["target"]).Count;
                if (q.Progress >= (int)config["unit"]) q.State = "Completed";
                updated.Add(new JsonObject { ["quest_id"] = q.Id, ["quest_progress"] = q.Progress });
            }
            ApplyQuests(a, f);
            JsonObject answer = Success("item", rewards);
            answer["gold"] = a.Gold;
            answer["gem"] = a.Gem;
            answer["honor"] = a.Honor;
            answer["will_be_free_in"] = free ? PersonalFreeIn(c, box) : -1;
            answer["quest_updated"] = updated;
            return answer;
        }

        // The box's cost for 1 or 10 opens, times the running event's sale factor for it.
        int PersonalBoxPrice(JsonNode box, int amount)
        {
            double factor = 1;
            if (Event != null && Event["event_shop"] is JsonArray sales)
                foreach (JsonNode s in sales)
                    if ((string)s["id"] == (string)box["type_id"]) factor = (double)s[amount == 1 ? "x1_factor" : "x10_factor"];
            return (int)Math.Round((int)box[amount == 1 ? "costx1" : "costx10"] * factor);
        }

        // The free opens of the box used today (UTC; the counts start again each day).
        int PersonalFreeUsed(CharacterRecord c, JsonNode box)
        {
            if (c.BoxFreeDay != DateTime.UtcNow.Date)
            {
                c.BoxFreeDay = DateTime.UtcNow.Date;
                c.BoxFreeUsed.Clear();
            }
            int used;
            c.BoxFreeUsed.TryGetValue((string)box["type_id"], out used);
            return used;
        }

        // Seconds until the box's next free open: 0 when one is due; when today's are used up, at least until the next UTC day.
        int PersonalFreeIn(CharacterRecord c, JsonNode box)
        {
            DateTime now = DateTime.UtcNow, at;
            c.BoxFreeAt.TryGetValue((string)box["type_id"], out at);
            if (PersonalFreeUsed(c, box) >= (int)box["free_per_day"] && at < now.Date.AddDays(1)) at = now.Date.AddDays(1);
            return Math.Max(0, (int)Math.Ceiling((at - now).TotalSeconds));
        }

        // What a box may give, as its preview shows: its gold, gems, material and soul stone, and each gear of the character's class at
        // the box's best star (an open gives it at a star of the box's range).
        JsonArray PersonalBoxGoods(CharacterRecord c, JsonNode box)
        {
            JsonNode g = box["goods"];
            JsonArray list = new JsonArray();
            if ((int)g["gold"] > 0) list.Add(new JsonObject { ["type"] = "gold" });
            if ((int)g["gem"] > 0) list.Add(new JsonObject { ["type"] = "gem" });
            if (!string.IsNullOrEmpty((string)g["material"])) list.Add(new JsonObject { ["type"] = "material", ["name"] = (string)g["material"] });
            if ((bool)g["soul_stone"]) list.Add(new JsonObject { ["type"] = "soul_stone" });
            foreach (JsonObject t in GameData.Entries(Data.Json["item_type"]))
                if ((string)t["character_class"] == c.ClassKey)
                    list.Add(new JsonObject { ["type"] = "item", ["id"] = (string)t["id"], ["name"] = (string)t["name"], ["item_type"] = (string)t["item_type"],
                        ["star"] = (int)g["item"][1], ["main_indicator"] = (int)(t["damage"] ?? t["health"] ?? t["defend"]) });
            return list;
        }
    }
}
