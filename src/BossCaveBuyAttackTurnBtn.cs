/*
 * Clicking asks the player to confirm buying one extra boss cave attack turn for gems, then
 * requests it from the server along with gem-related quest ids. On success the turn count and gem
 * total are updated locally, and the scene and money display are refreshed.
 */
using UnityEngine;
using System.Collections;

class BossCaveBuyAttackTurnBtn : MonoBehaviour
{
    void OnClick()
    {
        Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, string.Format(Localization.Get("Engagement Buy Attack Turn"), Constants.PRICE_ENGAGEMENT_BUY_ATTACK_TURN), delegate()
        {
            RequestBuyTurn();
        });
    }

    void RequestBuyTurn()
    {
        ArrayList updatedQuests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
        JSONObject questJSON = JSONObject.arr;
        foreach (Quest item in updatedQuests)
        {
            JSONObject itemJSON = new JSONObject();
            itemJSON.AddField("quest_id", item.ID);
            questJSON.Add(itemJSON);
        }
        ServerHelper.Instance.BuyBossStageTurn(Account.Instance.CurrentCharacter.CharacterID, questJSON, delegate(JSONObject requestJSON, string error)
        {
            // Connection errors offer a retry of the full request, quest collection included.
            if (error != null)
            {
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate()
                {
                    RequestBuyTurn();
                });
                return;
            }

            if (requestJSON["status"].str != "success")
            {
                ServerHelper.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            // The current character is read, incremented and written back so that Account holds
            // the new turn count.
            CharacterStruct ch = Account.Instance.CurrentCharacter;
            ch.BossCaveGameAvailable++;
            Account.Instance.CurrentCharacter = ch;

            BossCaveScene.Instance.RefreshAttackTurnAndBP();

            // Gems are reduced by the known price here rather than taken from the server reply.
            Account.Instance.Gem -= Constants.PRICE_ENGAGEMENT_BUY_ATTACK_TURN;
            Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);

            #region live update quest progress
            // Quest entries without quest_progress are passed 0.
            foreach (JSONObject updatedQuestJSON in questJSON.list)
            {
                QuestSystem.Instance.UpdateQuestProgress(updatedQuestJSON["quest_id"].str, updatedQuestJSON.HasField("quest_progress") ? (int)updatedQuestJSON["quest_progress"].f : 0);
            }
            #endregion
        });
    }
}
