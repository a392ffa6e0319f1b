// Stands in for the game server's records of the personal screen: the lucky boxes' free opens per character.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class State
    {
        /// <summary>Draws box rewards, item effects and whether a fuse succeeds.</summary>
        public readonly Random PersonalRandom = new Random();
    }

    public partial class CharacterRecord
    {
        /// <summary>By box type_id: when a free open is due again, and the free opens used on BoxFreeDay (UTC date).</summary>
        public Dictionary<string, DateTime> BoxFreeAt = new Dictionary<string, DateTime>();
        public Dictionary<string, int> BoxFreeUsed = new Dictionary<string, int>();
        public DateTime BoxFreeDay;
    }
}
