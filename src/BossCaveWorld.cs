/*
 * Displays up to three allies found across the world for the boss cave and lets the player refresh
 * that search. A world-allies notification or a finished refresh opens the panel, fills one row
 * per entry of the scene's SearchedAlliesJSON, hides the rest and shows whether the next refresh
 * is free. RefreshAllies asks the server for new allies and stores the free refresh count, gem
 * total and allies before redrawing.
 */
using UnityEngine;
using System.Collections;

public class BossCaveWorld : MonoBehaviour
{
    public BossCaveWorldCharacter[] m_Characters;
    public UILabel m_Price;
    public GameObject m_GemIcon;

    public GameObject m_Child;

    private void Start()
    {
        Messenger.AddListener(Constants.NOTIFICATION_BOSS_CAVE_UPDATE_WORLD_ALLIES, UpdateWorldCharacter);
    }

    void UpdateWorldCharacter()
    {
        m_Child.SetActive(true);

        UITweener[] t = m_Child.GetComponents<UITweener>();
        foreach (UITweener ui in t)
        {
            ui.ResetToBeginning();
            ui.PlayForward();
        }

        // Rows are filled by index from the search results. With two results, rows 0 and 1 are
        // filled and the next loop hides row 2.
        for (int i = 0; i < BossCaveScene.Instance.SearchedAlliesJSON.Count; i++)
        {
            JSONObject charJSON = BossCaveScene.Instance.SearchedAlliesJSON[i];
            m_Characters[i].PopulateCharacter(charJSON);
        }

        for (int i = BossCaveScene.Instance.SearchedAlliesJSON.Count; i < 3; i++)
        {
            m_Characters[i].ClearCharacter();
        }

        // The label reads FREE while free refreshes remain, otherwise a gem price of 2 with the
        // gem icon.
        if (Account.Instance.CurrentCharacter.AvailableFreeRefreshBossCave > 0)
        {
            m_Price.text = "FREE";
            m_GemIcon.SetActive(false);
        }
        else
        {
            m_Price.text = "2";
            m_GemIcon.SetActive(true);
        }
    }

    public void OnClose()
    {
        m_Child.SetActive(false);
    }

    public void RefreshAllies()
    {
        ArrayList updatedQuests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
        JSONObject questJSON = JSONObject.arr;
        foreach (Quest item in updatedQuests)
        {
            JSONObject itemJSON = new JSONObject();
            itemJSON.AddField("quest_id", item.ID);
            questJSON.Add(itemJSON);
        }
        ServerHelper.Instance.FindAllies(Account.Instance.CurrentCharacter.CharacterID,"world", questJSON, delegate(JSONObject requestJSON, string error)
        {
            if (error != null)
            {
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate()
                {
                    RefreshAllies();
                });
                return;
            }

            if (requestJSON["status"].str != "success")
            {
                ServerHelper.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            // The free refresh count is stored before the redraw so the price label reflects it.
            Account.Instance.CurrentCharacter.AvailableFreeRefreshBossCave = (int)requestJSON["available_refresh_time"].f;
            Account.Instance.Gem = (int)requestJSON["gem_available"].f;

            // The scene's results are replaced first, since UpdateWorldCharacter reads them to
            // fill the rows.
            BossCaveScene.Instance.SearchedAlliesJSON = requestJSON["allies"];
            BossCaveScene.Instance.RefreshSearchedAllies();
            Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);

            UpdateWorldCharacter();

            #region live update quest progress
            foreach (JSONObject updatedQuestJSON in questJSON.list)
            {
                QuestSystem.Instance.UpdateQuestProgress(updatedQuestJSON["quest_id"].str, updatedQuestJSON.HasField("quest_progress") ? (int)updatedQuestJSON["quest_progress"].f : 0);
            }
            #endregion
        });
    }
}
