/*
 * Starts an arena game against the stored opponent when games remain, recording the opponent's
 * rank in Global first; the id and rank are set by a report row.
 */
using UnityEngine;

public class EngagementRevengeBtn : MonoBehaviour 
{
    public string OpponentID;
    public int OpponentRank;

    void OnClick()
    {
        if ( Account.Instance.CurrentCharacter.ArenaGameAvailable == 0 )
        {
            Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Out of game"));
            return;
        }

        Global.OpponentRank = OpponentRank;
        MonoSingleton<EngagementScene>.Instance.StartArenaGame(OpponentID);
    }
}
