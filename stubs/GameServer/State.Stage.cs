// Stands in for the game server's records of story play: the stage being played and the map's badges.
using System;

namespace GameServer
{
    public partial class CharacterRecord
    {
        /// <summary>The stage id of the last StartScene (a retry replays it without a new start) and whether its last
        /// reported result was a loss, which a revive takes back.</summary>
        public string PlayingScene;
        public bool PlayLost;
        /// <summary>Map badges: set when the character has news from the arena (cleared once the map shows it), and when
        /// a free lucky box is due.</summary>
        public bool ArenaNotification;
        public DateTime FreeBoxAt = DateTime.MaxValue;
    }
}
