/*
 * Redeems a typed gift code for the current character. Empty input is rejected locally; otherwise
 * the ids of HAS_GOLD and HAS_GEM quests go with the request. On success the reward view is shown
 * and filled and the input cleared. Progress is then updated for the sent quests and for any
 * quest_updated entries from the server, and the form closes.
 */
using UnityEngine;
using System.Collections;

public class GiftCodeConfirmBtn : MonoBehaviour 
{
    public UIInput m_InputGiftCode;
    public GameObject m_RewardObj;

    void OnClick()
    {
        // Only an empty string is rejected; whitespace passes.
        if ( m_InputGiftCode.value.Length == 0 )
        {
            Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Not enter gift code"));
            return;
        }

        // Gold quests, then gem quests, are appended to one array of objects holding only
        // quest_id.
        ArrayList goldql = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
        ArrayList gemql = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
        JSONObject questJSON = JSONObject.arr;
        foreach ( Quest quest in goldql )
        {
            JSONObject tmpJSON = new JSONObject();
            tmpJSON.AddField("quest_id", quest.ID);
            questJSON.Add(tmpJSON);
        }
        foreach ( Quest quest in gemql )
        {
            JSONObject tmpJSON = new JSONObject();
            tmpJSON.AddField("quest_id", quest.ID);
            questJSON.Add(tmpJSON);
        }

        MonoSingleton<ServerHelper>.Instance.InputGiftCode(Account.Instance.CurrentCharacter.CharacterID, m_InputGiftCode.value, questJSON, (requestJSON,error) =>
        {
            //error
            if ( error != null )
            {
                Messenger.Broadcast<string,System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                {
                    // Retry runs the whole click again, rebuilding the quest list from current
                    // statistics.
                    OnClick();
                });
                return;
            }

            if (requestJSON["status"].str != "success")
            {
                MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            m_RewardObj.SetActive(true);
            MonoSingleton<GiftCodeForm>.Instance.ReceiveReward(requestJSON);
            m_InputGiftCode.value = string.Empty;

            foreach ( JSONObject quest in questJSON.list )
            {
                MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(quest["quest_id"].str, quest.HasField("quest_progress") ? (int)quest["quest_progress"].f : 0, null);
            }
            // quest_updated is optional in the response; when present, each entry's quest_progress
            // is used, or 0 if it is missing.
            if ( requestJSON["quest_updated"] != null )
            {
                foreach ( JSONObject quest in requestJSON["quest_updated"].list )
                {
                    MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(quest["quest_id"].str, quest.HasField("quest_progress") ? (int)quest["quest_progress"].f : 0, null);
                }
            }
            // The form closes last, after the rewards and quest progress are applied.
            transform.parent.gameObject.SetActive(false);
        });
    }
}
