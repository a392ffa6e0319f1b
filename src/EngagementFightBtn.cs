/*
 * Starts an arena opponent search. With no games left it alerts and stops; otherwise it asks the
 * server for opponents, shows the find-opponent frame and broadcasts the opponent list for the
 * frame to fill its rows.
 */
using UnityEngine;

public class EngagementFightBtn : MonoBehaviour
{
    public GameObject m_FindOpponentFrame;

    void OnClick()
    {
        if ( Account.Instance.CurrentCharacter.ArenaGameAvailable == 0 )
        {
            Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Out of game"));
            return;
        }

        MonoSingleton<ServerHelper>.Instance.FindOpponent(Account.Instance.CurrentCharacter.CharacterID, (requestJSON,error) =>
        {
            //error
            if ( error != null )
            {
                Messenger.Broadcast<string,System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                {
                    // Retry reruns the full click, including the games-left check.
                    OnClick();
                });
                return;
            }

            if ( requestJSON["status"].str != "success" )
            {
                MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }
            // Activating the frame first lets the frame's listener exist before the opponent list
            // is broadcast.
            m_FindOpponentFrame.SetActive(true);
            Messenger.Broadcast<JSONObject>(Constants.NOTIFICATION_ENGAGEMENT_POPULATE_OPPONENT_ROW, requestJSON["opponents"]);
        });
    }
}
