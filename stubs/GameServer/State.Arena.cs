// Stands in for the game server's arena records: the games fought, the leaderboard reward season and the seeded opponents.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class State
    {
        /// <summary>Every arena game, oldest first.</summary>
        public readonly List<ArenaGame> ArenaGames = new List<ArenaGame>();
        /// <summary>When the leaderboard season ends: its rewards are then paid and a new season starts.</summary>
        public DateTime ArenaSeasonEnd = DateTime.UtcNow.AddDays(ArenaSeasonDays);
        public const int ArenaSeasonDays = 7, ArenaTurnPrice = 2, ArenaWinGold = 200, ArenaWinHonor = 10, ArenaLoseGold = 50;
        /// <summary>The season's gem reward per leaderboard bracket (1st, 2nd, 3rd, 4–10, 11–20, 21–50, 51–100, 101–150, 151–200).</summary>
        public static readonly int[] ArenaRewards = { 100, 80, 60, 40, 30, 20, 10, 5, 2 };
        static readonly int[] ArenaBracketEnds = { 1, 2, 3, 10, 20, 50, 100, 150, 200 };

        public static int ArenaReward(int rank)
        {
            for (int i = 0; i < ArenaBracketEnds.Length; i++) if (rank >= 1 && rank <= ArenaBracketEnds[i]) return ArenaRewards[i];
            return 0;
        }

        /// <summary>Every character of every account with its owner, best rank first.</summary>
        public List<KeyValuePair<CharacterRecord, AccountRecord>> ArenaRanking()
        {
            List<KeyValuePair<CharacterRecord, AccountRecord>> all = new List<KeyValuePair<CharacterRecord, AccountRecord>>();
            foreach (AccountRecord a in Accounts.Values)
                foreach (CharacterRecord c in a.Characters) all.Add(new KeyValuePair<CharacterRecord, AccountRecord>(c, a));
            all.Sort((x, y) => x.Key.Rank.CompareTo(y.Key.Rank));
            return all;
        }

        /// <summary>Pays each ended season's gems to the owners by their characters' ranks and starts the next season.</summary>
        public void SettleArenaSeason()
        {
            while (DateTime.UtcNow >= ArenaSeasonEnd)
            {
                foreach (KeyValuePair<CharacterRecord, AccountRecord> e in ArenaRanking()) e.Value.Gem += ArenaReward(e.Key.Rank);
                ArenaSeasonEnd = ArenaSeasonEnd.AddDays(ArenaSeasonDays);
            }
        }

        /// <summary>Bot accounts with one character each (warrior, witch, taoist in turn, levels 5 to 9), so the arena has opponents.</summary>
        public void SeedArenaBots()
        {
            string[] classes = { "warrior", "witch", "taoist" };
            int[] exps = { 3600, 2800, 2100, 1500, 1000 };
            for (int i = 0; i < exps.Length; i++)
            {
                AccountRecord a = NewAccount("arena-bot-" + (i + 1) + "@bots.local", null);
                NewCharacter(a, "Bot " + (i + 1), classes[i % classes.Length]).Exp = exps[i];
            }
        }
    }

    public partial class CharacterRecord
    {
        /// <summary>The best arena rank reached (0: none yet, then the starting rank counts).</summary>
        public int ArenaBestRank;
    }

    public class ArenaGame
    {
        public string Id;
        public CharacterRecord Attacker, Defender;
        /// <summary>The ranks after the game.</summary>
        public int AttackerRank, DefenderRank;
        /// <summary>The attacker's result, "win" or "lose"; null while the game runs.</summary>
        public string Result;
        /// <summary>A lost defence the defender has not avenged yet.</summary>
        public bool CanRevenge;
    }
}
