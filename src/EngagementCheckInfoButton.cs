/*
 * Opens another player's profile for the id in m_ID, which a leaderboard row assigns. On click it
 * requests the player's info and retries the whole lookup from the failure alert. A non-success
 * status stops requests and shows the errors text; otherwise it creates the info view if needed,
 * fills the opponent model and enables the view.
 */
using UnityEngine;

public class EngagementCheckInfoButton : MonoBehaviour
{
    [HideInInspector]
    public string m_ID;

    void OnClick()
    {
        CheckInfo();
    }

    void CheckInfo()
    {
        MonoSingleton<ServerHelper>.Instance.GetOtherPlayerInfo(m_ID, (requestJSON,error) =>
        {
            //error
            if ( error != null )
            {
                Messenger.Broadcast<string,System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                {
                    CheckInfo();
                });
                return;
            }

            if ( requestJSON["status"].str != "success" )
            {
                MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            if ( PlayerCheckInfoRoot.isInstanced == false )
            {
                GameObject infoView = Instantiate(Resources.Load("Prefabs/UI/RootInfoView", typeof(GameObject))) as GameObject;
            }
            ModelOpponent.Instance.PopulateOpponent(requestJSON["character"]);
            PlayerCheckInfoRoot.Instance.Enable();
        });
    }
}
