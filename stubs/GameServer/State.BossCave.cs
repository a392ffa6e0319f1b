// Stands in for the game server's boss cave records: daily turns, boosts, boss points, refreshes, friend requests and parties.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class State
    {
        /// <summary>The character's boss cave counters, first reset to the day's allowance (server.json "boss_cave") on a new UTC day.</summary>
        public CharacterRecord BossToday(CharacterRecord c)
        {
            if (c.BossDay == DateTime.UtcNow.Date) return c;
            JsonNode cfg = Data.Server["boss_cave"];
            c.BossDay = DateTime.UtcNow.Date;
            c.BossGamePlayed = 0;
            c.BossGameAvailable = (int)cfg["games_per_day"];
            c.PartyPerDayAvailable = (int)cfg["party_per_day"];
            c.FreeRefresh = (int)cfg["free_refresh"];
            return c;
        }
    }

    public partial class CharacterRecord
    {
        public DateTime BossDay;
        public int BossGamePlayed, BossGameAvailable, PartyPerDayAvailable, FreeRefresh, BossPoint, BoostAttack, BoostHealth;
        /// <summary>The id of the highest boss stage won (null: none).</summary>
        public string MaxBossStageId;
        /// <summary>The characters offered by the last world search; the characters this one sent a friend request to.</summary>
        public List<string> SearchedAllies = new List<string>(), FriendRequests = new List<string>();
        /// <summary>The allies of the party made by CreateParty (null: no party, or it lost).</summary>
        public List<string> Party;
    }
}
