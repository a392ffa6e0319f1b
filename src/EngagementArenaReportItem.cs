/*
 * Renders one arena report row. Populate picks a localized message from whether the player
 * attacked or was attacked and whether they won. For a lost defense it may also enable a revenge
 * button carrying the opponent's id and rank. Clicking the row fetches the opponent's profile by
 * the stored id, creates the info view if none exists yet, fills the opponent model and shows it.
 */
using UnityEngine;

public class EngagementArenaReportItem : MonoBehaviour
{
    string m_ID;

    public void Populate( EngagementArenaReportStruct ars )
    {
        // Kept for the click handler, which looks up this opponent.
        m_ID = ars.OpponentID;

        UILabel messageLabel = transform.FindChild("lb").GetComponent<UILabel>();

        // The four checks cover every combination of the two flags, so exactly one message is set.
        if ( ars.isAttacked == false && ars.isWon == true )
        {
            messageLabel.text = string.Format(Localization.Get("Attack Win"), ars.OpponentName, ars.PlayerRank);
        }

        if ( ars.isAttacked == false && ars.isWon == false )
        {
            messageLabel.text = string.Format(Localization.Get("Attack Lose"), ars.OpponentName);
        }

        if ( ars.isAttacked == true && ars.isWon == true )
        {
            messageLabel.text = string.Format(Localization.Get("Defend Win"), ars.OpponentName);
        }

        if ( ars.isAttacked == true && ars.isWon == false )
        {
            if ( ars.canRevenge == true )
            {
                GameObject revengeButton = transform.FindChild("lb-btn-revenge").gameObject;
                revengeButton.SetActive(true);
                revengeButton.GetComponent<EngagementRevengeBtn>().OpponentID = ars.OpponentID;
                revengeButton.GetComponent<EngagementRevengeBtn>().OpponentRank = ars.OpponentRank;
            }

            // Attack-win and defend-lose messages also take the player's rank as a second format
            // argument.
            messageLabel.text = string.Format(Localization.Get("Defend Lose"), ars.OpponentName, ars.PlayerRank);
        }
    }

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

            // The info view prefab is instantiated only when no PlayerCheckInfoRoot instance
            // exists, and the opponent data is loaded before Enable shows it.
            if ( PlayerCheckInfoRoot.isInstanced == false )
            {
                GameObject infoView = Instantiate(Resources.Load("Prefabs/UI/RootInfoView", typeof(GameObject))) as GameObject;
            }
            ModelOpponent.Instance.PopulateOpponent(requestJSON["character"]);
            PlayerCheckInfoRoot.Instance.Enable();
        });
    }
}
