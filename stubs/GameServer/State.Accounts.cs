// Stands in for the game server's account records: the linked Google account and the unread mail count.
namespace GameServer
{
    public partial class AccountRecord
    {
        /// <summary>The Google Play user id linked to this account, or null.</summary>
        public string GoogleId;
        /// <summary>Mails not read yet (the main menu shows a badge while there are any).</summary>
        public int UnreadMail;
    }
}
