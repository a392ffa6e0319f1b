// Stands in for the game server's boss cave calls: lobby, boosts, turns, boss point exchange, allies, parties and boss stage results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        partial void AddBossCaveCalls()
        {
            calls["AllBossCaveInfo"] = AllBossCaveInfo; calls["BuyBoost"] = BuyBoost; calls["BuyBossStageTurn"] = BuyBossStageTurn;
            calls["ExchangeBossPointToHonor"] = ExchangeBossPointToHonor; calls["FindAllies"] = FindAllies; calls["CreateParty"] = CreateParty;
            calls["FinishBossStage"] = FinishBossStage; calls["SendFriendRequest"] = SendFriendRequest;
        }

        JsonNode BossCfg(string key) { return Data.Server["boss_cave"][key]; }

        /// <summary>The signed-in account's character named by "characterId" (with today's boss cave counters), or null.</summary>
        CharacterRecord CaveCharacter(Dictionary<string, string> form, out AccountRecord a)
        {
            CharacterRecord c = OwnCharacter(form, out a);
            return c == null ? null : State.BossToday(c);
        }

        /// <summary>The order ("stage") of a boss stage id, 0 for none or unknown.</summary>
        int StageOrder(string id)
        {
            JsonObject s = id == null ? null : GameData.Find(Data.Json["boss_stage"], "id", id);
            return s == null ? 0 : (int)s["stage"];
        }

        bool Befriended(CharacterRecord c, CharacterRecord other) { return c.FriendRequests.Contains(other.Id) || other.FriendRequests.Contains(c.Id); }

        JsonArray AllyList(CharacterRecord c, List<string> ids)
        {
            JsonArray list = new JsonArray();
            AccountRecord owner;
            foreach (string id in ids)
            {
                CharacterRecord o = State.BossToday(State.FindCharacter(id, out owner));
                list.Add(new JsonObject { ["id"] = o.Id, ["name"] = o.Name, ["class_type"] = new JsonObject { ["en"] = o.ClassKey },
                    ["level"] = Data.Level(o.Exp), ["party_per_day_available"] = o.PartyPerDayAvailable, ["friend_requested_to"] = Befriended(c, o) });
            }
            return list;
        }

        /// <summary>Picks up to 3 characters of other accounts that can still join a party today, at random.</summary>
        void SearchAllies(AccountRecord a, CharacterRecord c)
        {
            List<string> found = new List<string>();
            foreach (AccountRecord other in State.Accounts.Values)
                if (other != a)
                    foreach (CharacterRecord o in other.Characters) if (State.BossToday(o).PartyPerDayAvailable > 0) found.Add(o.Id);
            Random.Shared.Shuffle(System.Runtime.InteropServices.CollectionsMarshal.AsSpan(found));
            c.SearchedAllies = found.GetRange(0, Math.Min(3, found.Count));
        }

        JsonNode AllBossCaveInfo(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            List<CharacterRecord> ranked = new List<CharacterRecord>();
            foreach (AccountRecord x in State.Accounts.Values) ranked.AddRange(x.Characters);
            ranked.Sort((p, q) => p.MaxBossStageId == q.MaxBossStageId ? q.BossPoint.CompareTo(p.BossPoint) : StageOrder(q.MaxBossStageId).CompareTo(StageOrder(p.MaxBossStageId)));
            JsonArray top = new JsonArray();
            for (int i = 0; i < ranked.Count && i < (int)BossCfg("leaderboard"); i++)
                top.Add(new JsonObject { ["id"] = ranked[i].Id, ["name"] = ranked[i].Name, ["max_boss_stage"] = StageOrder(ranked[i].MaxBossStageId),
                    ["class_type"] = new JsonObject { ["en"] = ranked[i].ClassKey } });
            if (c.SearchedAllies.Count == 0) SearchAllies(a, c);
            JsonObject o = Success("top_rank_characters", top);
            o["searched_allies"] = AllyList(c, c.SearchedAllies);
            o["available_refresh_time"] = c.FreeRefresh;
            o["boss_game_available"] = c.BossGameAvailable;
            o["boss_game_played"] = c.BossGamePlayed;
            o["boss_point"] = c.BossPoint;
            o["boost_attack"] = c.BoostAttack;
            o["boost_health"] = c.BoostHealth;
            o["max_boss_stage_id"] = c.MaxBossStageId;
            o["character_rank"] = ranked.IndexOf(c) + 1;
            return o;
        }

        JsonNode BuyBoost(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            string type = Field(form, "type");
            if (type != "attack" && type != "health") return Error("Unknown boost " + type);
            int boost = type == "attack" ? c.BoostAttack : c.BoostHealth, price = (int)BossCfg("boost_price");
            if (boost >= (int)BossCfg("max_boost")) return Error("Boost is full");
            if (a.Gem < price) return Error("Not enough gem");
            a.Gem -= price;
            if (type == "attack") c.BoostAttack = ++boost; else c.BoostHealth = ++boost;
            ApplyQuests(a, form);
            JsonObject o = Success("current_gem", a.Gem);
            o["boost"] = boost;
            return o;
        }

        JsonNode BuyBossStageTurn(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            if (a.Gem < (int)BossCfg("turn_price")) return Error("Not enough gem");
            a.Gem -= (int)BossCfg("turn_price");
            c.BossGameAvailable++;
            ApplyQuests(a, form);
            return Success();
        }

        JsonNode ExchangeBossPointToHonor(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            int amount;
            if (!int.TryParse(Field(form, "amount"), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount) || amount <= 0) return Error("Invalid amount");
            if (c.BossPoint < amount) return Error("Not enough boss points");
            c.BossPoint -= amount;
            a.Honor += amount * (int)BossCfg("honor_per_bp");
            ApplyQuests(a, form);
            JsonObject o = Success("honor", a.Honor);
            o["boss_point"] = c.BossPoint;
            return o;
        }

        // "friend": the characters this one sent a friend request to or got one from; "world": a new search, free while
        // free refreshes last, then for gems.
        JsonNode FindAllies(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            if (Field(form, "type") == "friend")
            {
                List<string> friends = new List<string>();
                foreach (AccountRecord x in State.Accounts.Values)
                    foreach (CharacterRecord o in x.Characters) if (o != c && Befriended(c, o)) friends.Add(o.Id);
                return Success("allies", AllyList(c, friends));
            }
            if (Field(form, "type") != "world") return Error("Unknown search " + Field(form, "type"));
            if (c.FreeRefresh > 0) c.FreeRefresh--;
            else if (a.Gem < (int)BossCfg("refresh_price")) return Error("Not enough gem");
            else a.Gem -= (int)BossCfg("refresh_price");
            SearchAllies(a, c);
            ApplyQuests(a, form);
            JsonObject answer = Success("allies", AllyList(c, c.SearchedAllies));
            answer["available_refresh_time"] = c.FreeRefresh;
            answer["gem_available"] = a.Gem;
            return answer;
        }

        // Starts a party with up to two allies of other accounts: takes a turn and each ally's party of the day, and
        // spends the boosts bought (the client keeps them for the party's fights).
        JsonNode CreateParty(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            if (c.BossGameAvailable <= 0) return Error("Out of game");
            List<string> ids = new List<string>();
            List<CharacterRecord> allies = new List<CharacterRecord>();
            foreach (JsonNode n in JsonArrayField(form, "allyCharacterIds"))
            {
                AccountRecord owner;
                CharacterRecord o = State.FindCharacter((string)n, out owner);
                if (o == null || owner == a || ids.Contains(o.Id)) return Error("Invalid ally");
                if (State.BossToday(o).PartyPerDayAvailable <= 0) return Error(o.Name + " has no party left today");
                ids.Add(o.Id);
                allies.Add(o);
            }
            if (ids.Count > 2) return Error("Bosscave full party");
            c.BossGameAvailable--;
            c.BossGamePlayed++;
            c.BoostAttack = c.BoostHealth = 0;
            c.Party = ids;
            JsonArray party = new JsonArray();
            foreach (CharacterRecord o in allies)
            {
                o.PartyPerDayAvailable--;
                party.Add(o.ToJson(Data));
            }
            return Success("party", party);
        }

        // A win gives the stage's gold and each party member a share of its boss points by the damage dealt to the
        // bosses (of total_blood); a loss gives nothing and ends the party.
        JsonNode FinishBossStage(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            JsonObject stage = GameData.Find(Data.Json["boss_stage"], "id", Field(form, "bossStageId"));
            if (stage == null) return Error("Boss stage not found");
            if (c.Party == null) return Error("No party");
            if ((int)stage["stage"] > StageOrder(c.MaxBossStageId) + 1) return Error("Boss stage locked");
            bool won = Field(form, "result") == "win";
            string damageText = Field(form, "damageDealt");
            JsonObject damage = (string.IsNullOrEmpty(damageText) ? null : JsonNode.Parse(damageText)) as JsonObject ?? new JsonObject();
            double total = damage["total_blood"] == null ? 0 : (double)damage["total_blood"];
            List<string> members = new List<string> { c.Id };
            members.AddRange(c.Party);
            JsonArray bp = new JsonArray();
            foreach (string id in members)
            {
                AccountRecord owner;
                CharacterRecord m = State.FindCharacter(id, out owner);
                double dealt = damage[id] == null ? 0 : (double)damage[id];
                int share = won && total > 0 ? (int)Math.Round((int)stage["boss_point"] * Math.Min(1, dealt / total)) : 0;
                m.BossPoint += share;
                bp.Add(share);
            }
            int gold = won ? (int)stage["gold"] : 0;
            a.Gold += gold;
            if (won && (int)stage["stage"] > StageOrder(c.MaxBossStageId)) c.MaxBossStageId = (string)stage["id"];
            if (!won) c.Party = null;
            ApplyQuests(a, form);
            JsonObject o = Success("reward_gold", gold);
            o["party_bp"] = bp;
            return o;
        }

        JsonNode SendFriendRequest(Dictionary<string, string> form)
        {
            AccountRecord a, owner;
            CharacterRecord c = CaveCharacter(form, out a);
            if (c == null) return Error("Character not found");
            CharacterRecord friend = State.FindCharacter(Field(form, "friendCharacterId"), out owner);
            if (friend == null || owner == a) return Error("Character not found");
            if (Befriended(c, friend)) return Error("Friend request already sent");
            c.FriendRequests.Add(friend.Id);
            return Success();
        }
    }
}
