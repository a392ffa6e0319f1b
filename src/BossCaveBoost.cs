/*
 * Lets the player buy boss cave health or attack boosts with gems after a yes/no prompt. The
 * purchase is sent along with gem-related quest ids. On success it stores the server's gem total
 * and boost value, then redraws the counters. Start subscribes RefreshBoostCount to the
 * boost-update notification, so other code can also trigger a redraw.
 */
using UnityEngine;
using System.Collections;

public class BossCaveBoost : MonoBehaviour
{
    public UILabel m_HealthCount;
    public UILabel m_AttackCount;


    private void Start()
    {
        Messenger.AddListener(Constants.NOTIFICATION_BOSS_CAVE_UPDATE_BOOST, RefreshBoostCount);
    }

    public void BuyHealthBoost()
    {
        // The prompt is the localized template filled with the boost price, and the purchase runs
        // only if the player accepts.
        Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, string.Format(Localization.Get("Boost hp"),Constants.PRICE_BOSSCAVE_BOOST), delegate()
        {
            BuyBoost("health");
        });
    }

    public void BuyAttackBoost()
    {
        Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, string.Format(Localization.Get("Boost atk"), Constants.PRICE_BOSSCAVE_BOOST), delegate()
        {
            BuyBoost("attack");
        });
    }

    void BuyBoost(string type)
    {
        // Gem quests whose progress changes are collected as id-only objects. The same array is
        // sent to the server and later read back to update progress, passing 0 where an entry has
        // no quest_progress field.
        ArrayList updatedQuests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
        JSONObject questJSON = JSONObject.arr;
        foreach (Quest item in updatedQuests)
        {
            JSONObject itemJSON = new JSONObject();
            itemJSON.AddField("quest_id", item.ID);
            questJSON.Add(itemJSON);
        }
        ServerHelper.Instance.BuyBoost(Account.Instance.CurrentCharacter.CharacterID, type, questJSON, delegate(JSONObject requestJSON, string error)
        {
            // On a connection error the alert offers to repeat the whole purchase with the same
            // type.
            if (error != null)
            {
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate()
                {
                    BuyBoost(type);
                });
                return;
            }

            if (requestJSON["status"].str != "success")
            {
                // A server-side failure stops further requests and only shows the returned error
                // text.
                ServerHelper.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            Account.Instance.Gem = (int)requestJSON["current_gem"].f;
            Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);

            // A type other than these two leaves both boosts untouched.
            switch (type)
            {
                case "attack":
                    ModelAlly.Instance.BoostAttack = (int)requestJSON["boost"].f;
                    break;
                case "health":
                    ModelAlly.Instance.BoostHealth = (int)requestJSON["boost"].f;
                    break;
            }

            RefreshBoostCount();

            #region live update quest progress
            foreach (JSONObject updatedQuestJSON in questJSON.list)
            {
                QuestSystem.Instance.UpdateQuestProgress(updatedQuestJSON["quest_id"].str, updatedQuestJSON.HasField("quest_progress") ? (int)updatedQuestJSON["quest_progress"].f : 0);
            }
            #endregion
        });
    }

    void RefreshBoostCount()
    {
        // Counters are shown out of a fixed 5, e.g. a boost of 2 reads 2/5.
        m_AttackCount.text = ModelAlly.Instance.BoostAttack + "/5";
        m_HealthCount.text = ModelAlly.Instance.BoostHealth + "/5";
    }
}
