// Stands in for the game server's records of redeemed gift codes.
using System.Collections.Generic;

namespace GameServer
{
    public partial class CharacterRecord
    {
        /// <summary>The gift codes this character has redeemed.</summary>
        public HashSet<string> UsedGiftCodes = new HashSet<string>();
    }
}
