// Stands in for the game server's reward calls: payment packs and exchanges, login gift, quest claims, gift codes.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        partial void AddRewardCalls()
        {
            calls["GetPaymentItems"] = GetPaymentItems;
            calls["BuyPaymentItem"] = BuyPaymentItem;
            calls["Exchange"] = Exchange;
            calls["ReceiveLoginGift"] = ReceiveLoginGift;
            calls["ClaimQuest"] = ClaimQuest;
            calls["ClaimDailyQuest"] = ClaimDailyQuest;
            calls["InputGiftCode"] = InputGiftCode;
        }

        JsonNode GetPaymentItems(Dictionary<string, string> form)
        {
            JsonObject o = Success("payment_items", Data.Server["payment_items"].DeepClone());
            o["exchanges"] = Data.Server["exchanges"].DeepClone();
            return o;
        }

        // A pack that billing reported paid: its gems with the sale, rounded down as the pack's label.
        JsonNode BuyPaymentItem(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            if (a == null) return Error("Invalid email or authentication token");
            JsonObject pack = GameData.Find(Data.Server["payment_items"], "sku", Field(form, "sku"));
            if (pack == null) return Error("Unknown pack");
            a.Gem += (int)((int)pack["gem_amount"] * (1 + (int)pack["sale"] / 100f));
            return Success("gem", a.Gem);
        }

        JsonNode Exchange(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            if (a == null) return Error("Invalid email or authentication token");
            JsonObject ex = GameData.Find(Data.Server["exchanges"], "id", Field(form, "exchangeId"));
            if (ex == null) return Error("Unknown exchange");
            string currency = (string)ex["base_currency"];
            if (!AddToBalance(a, currency, -(int)ex["base_amount"])) return Error("Not enough " + currency);
            AddToBalance(a, (string)ex["target_currency"], (int)ex["target_amount"]);
            JsonObject o = Success("gold", a.Gold);
            o["gem"] = a.Gem;
            o["honor"] = a.Honor;
            return o;
        }

        // The gift of the account's calendar day, once a UTC day; the calendar then moves on a day (after the last, back to the first).
        JsonNode ReceiveLoginGift(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord ch = OwnCharacter(form, out a);
            if (ch == null) return Error("Invalid email or authentication token");
            if (!a.CanReceiveLoginGift) return Error("Login gift already received today");
            List<JsonObject> gifts = GameData.Entries(Data.Json["all_items"]["login_gift"]);
            JsonObject gift = gifts.Find(g => (int)g["day"] == a.LoginGiftDay);
            string type = (string)gift["type"];
            int amount = (int)gift["amount"];
            JsonObject o = Success();
            if (type == "material")
            {
                JsonObject mat = GameData.Entries(Data.Json["all_items"]["material"]).Find(m => (string)m["name"]["en"] == (string)gift["name"]["en"]);
                o["material"] = new JsonArray(new JsonObject { ["name"] = (string)mat["name"]["en"], ["ids"] = NewMaterials(ch, (string)mat["type_id"], amount) });
            }
            else if (type == "soul_stone") o["stone"] = new JsonArray(new JsonObject { ["ids"] = NewSoulStones(ch, amount) });
            else
            {
                AddToBalance(a, type, amount);
                o[type] = amount;
            }
            a.LoginGiftDay = a.LoginGiftDay % gifts.Count + 1;
            a.LastLoginGift = DateTime.UtcNow;
            ApplyQuests(a, form);
            return o;
        }

        JsonNode ClaimQuest(Dictionary<string, string> form)
        {
            AccountRecord a;
            if (OwnCharacter(form, out a) == null) return Error("Invalid email or authentication token");
            QuestRecord q = a.Quests.Find(x => x.Id == Field(form, "questId"));
            if (q == null) return Error("Quest not found");
            if (q.State != "Completed") return Error("Quest is not completed");
            q.State = "Rewarded";
            JsonObject o = PayQuest(a, GameData.Find(Data.Json["all_items"]["quest"], "id", q.TypeId));
            ApplyQuests(a, form);
            return o;
        }

        JsonNode ClaimDailyQuest(Dictionary<string, string> form)
        {
            AccountRecord a;
            if (OwnCharacter(form, out a) == null) return Error("Invalid email or authentication token");
            DailyQuestRecord q = a.DailyQuests.Find(x => x.Id == Field(form, "dailyQuestId"));
            if (q == null) return Error("Quest not found");
            if (q.State != "Completed") return Error("Quest is not completed");
            q.State = "Rewarded";
            return PayQuest(a, GameData.Find(Data.Json["all_items"]["daily_quest"], "id", q.TypeId));
        }

        // The goods of a code in server.json "gift_codes", once per character; answers the goods and the new gold and gem totals.
        JsonNode InputGiftCode(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord ch = OwnCharacter(form, out a);
            if (ch == null) return Error("Invalid email or authentication token");
            string code = Field(form, "code") ?? "";
            if (!(Data.Server["gift_codes"][code] is JsonArray goods)) return Error("Gift code is not valid");
            if (!ch.UsedGiftCodes.Add(code)) return Error("Gift code has already been used");
            JsonArray given = new JsonArray();
            foreach (JsonNode g in goods)
            {
                string type = (string)g["type"];
                int amount = (int)g["amount"];
                if (type == "material")
                {
                    JsonObject mat = GameData.Find(Data.Json["all_items"]["material"], "type_id", (string)g["type_id"]);
                    JsonObject value = new JsonObject { ["name"] = (string)mat["name"]["en"], ["ids"] = NewMaterials(ch, (string)g["type_id"], amount) };
                    given.Add(new JsonObject { ["type"] = type, ["value"] = new JsonArray(value) });
                }
                else if (type == "soul_stone")
                    foreach (JsonNode id in NewSoulStones(ch, amount))
                        given.Add(new JsonObject { ["type"] = type, ["value"] = new JsonObject { ["id"] = (string)id }, ["amount"] = 1 });
                else
                {
                    AddToBalance(a, type, amount);
                    given.Add(new JsonObject { ["type"] = type, ["value"] = amount });
                }
            }
            ApplyQuests(a, form);
            JsonObject o = Success("goods", given);
            o["gem"] = a.Gem;
            o["gold"] = a.Gold;
            return o;
        }

        // A quest's reward ({reward, reward_unit}) paid to the account: {type, amount}.
        static JsonObject PayQuest(AccountRecord a, JsonObject config)
        {
            AddToBalance(a, (string)config["reward_unit"], (int)config["reward"]);
            JsonObject o = Success("type", (string)config["reward_unit"]);
            o["amount"] = (int)config["reward"];
            return o;
        }

        JsonArray NewMaterials(CharacterRecord ch, string typeId, int amount)
        {
            JsonArray ids = new JsonArray();
            for (int i = 0; i < amount; i++)
            {
                string id = State.NewId("material");
                ch.Materials[id] = typeId;
                ids.Add(id);
            }
            return ids;
        }

        JsonArray NewSoulStones(CharacterRecord ch, int amount)
        {
            JsonArray ids = new JsonArray();
            for (int i = 0; i < amount; i++)
            {
                string id = State.NewId("stone");
                ch.SoulStones.Add(id);
                ids.Add(id);
            }
            return ids;
        }
    }
}
