/*
 * Exchanges a set amount of boss points for honor through the server. It then copies the returned
 * honor and boss point totals into Account and updates the money display and the scene's BP label.
 */
using UnityEngine;

public class BossCaveExchange : MonoBehaviour
{
    public int amount;

    public void Exchange()
    {
        // An empty quest array is sent because this exchange collects no quest updates.
        JSONObject questJSON = JSONObject.arr;

        ServerHelper.Instance.ExchangeBossPointToHonor(Account.Instance.CurrentCharacter.CharacterID, amount, questJSON, delegate(JSONObject requestJSON, string error)
        {
            if (error != null)
            {
                // On connection failure the alert retries the same exchange.
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate()
                {
                    Exchange();
                });
                return;
            }

            if (requestJSON["status"].str != "success")
            {
                ServerHelper.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            Account.Instance.Honor = (int)requestJSON["honor"].f;
            Account.Instance.CurrentCharacter.BP = (int)requestJSON["boss_point"].f;
            Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
            BossCaveScene.Instance.m_CharacterBP.text = Localization.Get("BP:") + " " + Account.Instance.CurrentCharacter.BP;
        });
    }
}
