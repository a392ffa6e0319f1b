/*
 * Buys one extra arena attack turn for gems after a yes/no confirmation. It sends the ids of
 * HAS_GEM quests along with the purchase. On success it increments the current character's
 * available games, refreshes the scene's turn and rank display, deducts the price locally,
 * broadcasts a money refresh and updates the progress of each listed quest.
 */
using UnityEngine;
using System.Collections;

internal class EngagementBuyAttackTurnBtn : MonoBehaviour
{
    void OnClick()
    {
        // The price is formatted into the confirmation text, and the request is sent only from the
        // yes callback.
        Messenger.Broadcast<string,System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, string.Format(Localization.Get("Engagement Buy Attack Turn"), Constants.PRICE_ENGAGEMENT_BUY_ATTACK_TURN), () =>
        {
            RequestBuyTurn();
        });
    }

    void RequestBuyTurn()
    {
        // The HAS_GEM quests are gathered into a JSON array of objects holding only quest_id,
        // which goes with the request.
        ArrayList ql = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
        JSONObject questJSON = JSONObject.arr;
        foreach ( Quest quest in ql )
        {
            JSONObject tmpJSON = new JSONObject();
            tmpJSON.AddField("quest_id", quest.ID);
            questJSON.Add(tmpJSON);
        }

        MonoSingleton<ServerHelper>.Instance.BuyAttackTurn(Account.Instance.CurrentCharacter.CharacterID, questJSON, (requestJSON,error) =>
        {
            //error
            if ( error != null )
            {
                Messenger.Broadcast<string,System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                {
                    RequestBuyTurn();
                });
                return;
            }

            if ( requestJSON["status"].str != "success" )
            {
                MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            CharacterStruct _characterData = Account.Instance.CurrentCharacter;
            _characterData.ArenaGameAvailable++;
            Account.Instance.CurrentCharacter = _characterData;
            MonoSingleton<EngagementScene>.Instance.RefreshAttackTurnAndRank();
            // The local gem balance drops by the turn price only after the server confirms; the money
            // display refreshes next.
            Account.Instance.Gem -= Constants.PRICE_ENGAGEMENT_BUY_ATTACK_TURN;
            Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);

            foreach ( JSONObject quest in questJSON.list )
            {
                // Each entry without a quest_progress field passes 0 as its progress.
                MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(quest["quest_id"].str, quest.HasField("quest_progress") ? (int)quest["quest_progress"].f : 0, null);
            }
        });
    }
}
