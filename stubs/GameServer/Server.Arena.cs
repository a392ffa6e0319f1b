// Stands in for the game server's arena calls: lobby, opponents, games and their results, attack turns, other players' info.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        partial void AddArenaCalls()
        {
            State.SeedArenaBots();
            calls["AllArenaInfo"] = AllArenaInfo; calls["FindOpponent"] = FindOpponent; calls["StartArenaGame"] = StartArenaGame;
            calls["FinishArenaGame"] = FinishArenaGame; calls["BuyAttackTurn"] = BuyAttackTurn;
            calls["GetArenaLeaderbroadReward"] = GetArenaLeaderbroadReward; calls["GetOtherPlayerInfo"] = GetOtherPlayerInfo;
        }

        JsonObject ArenaRow(CharacterRecord c)
        {
            return new JsonObject { ["id"] = c.Id, ["name"] = c.Name, ["level"] = Data.Level(c.Exp), ["rank"] = c.Rank, ["class_type"] = new JsonObject { ["en"] = c.ClassKey } };
        }

        JsonObject ArenaRewardTable()
        {
            State.SettleArenaSeason();
            JsonObject o = new JsonObject();
            for (int i = 0; i < State.ArenaRewards.Length; i++) o["reward" + (i + 1)] = State.ArenaRewards[i];
            double left = Math.Ceiling((State.ArenaSeasonEnd - DateTime.UtcNow).TotalSeconds);
            o["timeleft"] = (int)left;
            o["days"] = (int)(left / 86400);
            return o;
        }

        // The top 20 of the leaderboard, the character's last 10 finished games (newest first) and the reward table.
        JsonNode AllArenaInfo(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord me = OwnCharacter(form, out a);
            if (me == null) return Error("Character not found");
            JsonObject o = Success("reward", ArenaRewardTable());
            JsonArray top = new JsonArray(), games = new JsonArray();
            foreach (KeyValuePair<CharacterRecord, AccountRecord> e in State.ArenaRanking())
                if (top.Count < 20) top.Add(ArenaRow(e.Key));
            for (int i = State.ArenaGames.Count - 1; i >= 0 && games.Count < 10; i--)
            {
                ArenaGame g = State.ArenaGames[i];
                if (g.Result == null || (g.Attacker != me && g.Defender != me)) continue;
                games.Add(new JsonObject { ["attacker_id"] = g.Attacker.Id, ["defender_id"] = g.Defender.Id, ["attacker_name"] = g.Attacker.Name,
                    ["defender_name"] = g.Defender.Name, ["attacker_rank"] = g.AttackerRank, ["defender_rank"] = g.DefenderRank,
                    ["status"] = g.Result, ["can_revenge"] = g.CanRevenge });
            }
            o["top_rank"] = top;
            o["games"] = games;
            return o;
        }

        // The four characters of other accounts nearest the character's rank, best rank first.
        JsonNode FindOpponent(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord me = OwnCharacter(form, out a);
            if (me == null) return Error("Character not found");
            List<CharacterRecord> near = new List<CharacterRecord>();
            foreach (KeyValuePair<CharacterRecord, AccountRecord> e in State.ArenaRanking()) if (e.Value != a) near.Add(e.Key);
            near.Sort((x, y) => Math.Abs(x.Rank - me.Rank).CompareTo(Math.Abs(y.Rank - me.Rank)));
            if (near.Count > 4) near.RemoveRange(4, near.Count - 4);
            near.Sort((x, y) => x.Rank.CompareTo(y.Rank));
            JsonArray list = new JsonArray();
            foreach (CharacterRecord c in near) list.Add(ArenaRow(c));
            return Success("opponents", list);
        }

        // Spends a turn and opens a game against the opponent; fighting back at an attacker uses up that revenge.
        JsonNode StartArenaGame(Dictionary<string, string> form)
        {
            AccountRecord a, owner;
            CharacterRecord me = OwnCharacter(form, out a);
            CharacterRecord opponent = State.FindCharacter(Field(form, "opponentId") ?? "", out owner);
            if (me == null || opponent == null || owner == a) return Error("Character not found");
            if (me.RankGameAvailable <= 0) return Error("Out of game");
            me.RankGameAvailable--;
            me.RankGamePlayed++;
            foreach (ArenaGame g in State.ArenaGames) if (g.Defender == me && g.Attacker == opponent) g.CanRevenge = false;
            ArenaGame game = new ArenaGame { Id = State.NewId("arena"), Attacker = me, Defender = opponent };
            State.ArenaGames.Add(game);
            JsonObject o = Success("opponent", opponent.ToJson(Data));
            o["game_id"] = game.Id;
            return o;
        }

        // A win over a better-ranked defender swaps their ranks; a new best rank pays one gem per place gained; the defender's map shows the news.
        JsonNode FinishArenaGame(Dictionary<string, string> form)
        {
            AccountRecord a = Auth(form);
            string result = Field(form, "result");
            ArenaGame g = State.ArenaGames.Find(x => x.Id == Field(form, "gameId"));
            if (a == null || g == null || !a.Characters.Contains(g.Attacker)) return Error("Game not found");
            if (g.Result != null) return Error("Game already finished");
            if (result != "win" && result != "lose") return Error("Invalid result");
            CharacterRecord me = g.Attacker, foe = g.Defender;
            if (me.ArenaBestRank == 0) me.ArenaBestRank = me.Rank;
            int gold = State.ArenaLoseGold, honor = 0, gem = 0;
            if (result == "win")
            {
                if (foe.Rank < me.Rank) { int r = foe.Rank; foe.Rank = me.Rank; me.Rank = r; }
                gold = State.ArenaWinGold;
                honor = State.ArenaWinHonor;
                if (me.Rank < me.ArenaBestRank) { gem = me.ArenaBestRank - me.Rank; me.ArenaBestRank = me.Rank; }
            }
            g.Result = result;
            g.CanRevenge = result == "win";
            foe.ArenaNotification = true;
            g.AttackerRank = me.Rank;
            g.DefenderRank = foe.Rank;
            a.Gold += gold; a.Honor += honor; a.Gem += gem;
            ApplyQuests(a, form);
            JsonObject o = Success("rank", me.Rank);
            o["reward_gold"] = gold; o["reward_honor"] = honor; o["reward_gem"] = gem;
            return o;
        }

        JsonNode BuyAttackTurn(Dictionary<string, string> form)
        {
            AccountRecord a;
            CharacterRecord me = OwnCharacter(form, out a);
            if (me == null) return Error("Character not found");
            if (a.Gem < State.ArenaTurnPrice) return Error("Not enough gem");
            a.Gem -= State.ArenaTurnPrice;
            me.RankGameAvailable++;
            ApplyQuests(a, form);
            return Success();
        }

        JsonNode GetArenaLeaderbroadReward(Dictionary<string, string> form)
        {
            return Auth(form) == null ? Error("Invalid email or authentication token") : Success("rewards", ArenaRewardTable());
        }

        JsonNode GetOtherPlayerInfo(Dictionary<string, string> form)
        {
            AccountRecord owner;
            CharacterRecord c = State.FindCharacter(Field(form, "characterId") ?? "", out owner);
            return c == null ? Error("Character not found") : Success("character", c.ToJson(Data));
        }
    }
}
