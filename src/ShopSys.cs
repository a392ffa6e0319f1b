/*
 * Singleton that drives the shop. LoadShop fetches the box preview once per instance, fills
 * ModelMiscItem.ShopBoxes and spawns ShopBoxView slots. Clicking a slot goes through
 * DisplayShopBoxInfo, which sets m_Box. CheckEnoughMoney and BuyItem both act on that m_Box, so a
 * box must be selected before either is called. BuyItem sends the purchase together with the quest
 * IDs to update, then applies the balances and the free timer returned by the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShopSys : MonoSingleton<ShopSys> 
{
    public GameObject m_ScrollParent;
    public GameObject m_BoxPrefab;
    public GameObject m_BoxInfoPanel;
    public AudioClip m_AudioCash;

    [HideInInspector]
    public MiscItem m_Box;

    /// <summary>
    /// Cached preview response. DisplayShopBoxInfo searches it, so it must be loaded before any box
    /// info is shown.
    /// </summary>
    private JSONObject m_PreviewJSON;
    /// <summary>
    /// Set only after a successful preview load, so a failed load retries on the next LoadShop.
    /// </summary>
    private bool isCreated;

	// Use this for initialization
	void Start () 
    {
        // Subscribes a no-op handler to the bag-button notification. Nothing is done with the
        // value.
        Messenger.AddListener<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, Nothing);
        isCreated = false;
	}

    public void LoadShop()
    {
        LoadPreviewTreasure();
    }

    public bool CheckEnoughMoney(int amount)
    {
        if (m_Box != null)
        {
            // Any amount above 1 is priced with PriceX10, whatever the exact amount.
            if (amount > 1)
            {
                if (m_Box.Currency == "gold")
                {
                    return Account.Instance.Gold >= m_Box.PriceX10;
                }
                else if (m_Box.Currency == "gem")
                {
                    return Account.Instance.Gem >= m_Box.PriceX10;
                }
                else
                {
                    return Account.Instance.Honor >= m_Box.PriceX10;
                }
            }
            else
            {
                // A single open is free when the timer has run out and either there is no daily
                // limit (TotalFree 0) or uses remain. Example: Total 3, Opened 2 is free.
                if (m_Box.FreeIn == 0)
                {
                    if (m_Box.TotalFree == 0 || m_Box.OpenedFree < m_Box.TotalFree)
                    {
                        return true;
                    }
                }

                if (m_Box.Currency == "gold")
                {
                    return Account.Instance.Gold >= m_Box.Price;
                }
                else if (m_Box.Currency == "gem")
                {
                    return Account.Instance.Gem >= m_Box.Price;
                }
                else
                {
                    return Account.Instance.Honor >= m_Box.Price;
                }
            }
        }
        return false;
    }
    
    public void BuyItem(int amount)
    {
        audio.PlayOneShot(m_AudioCash);
        // Collects the IDs of gold and gem holding quests so the server can re-evaluate them after
        // the balance changes.
        ArrayList questArr = QuestSystem.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
        JSONObject questJSON = JSONObject.arr;

        foreach (Quest quest in questArr)
        {
            JSONObject childJSON = new JSONObject();
            childJSON.AddField("quest_id", quest.ID);
            questJSON.Add(childJSON);
        }

        questArr = QuestSystem.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
        foreach (Quest quest in questArr)
        {
            JSONObject childJSON = new JSONObject();
            childJSON.AddField("quest_id", quest.ID);
            questJSON.Add(childJSON);
        }


        ArrayList dailyQuestArr = ModelDailyQuest.GameStatistic("chest");
        JSONObject dailyQuestJSON = JSONObject.arr;
        foreach (DailyQuest dailyQuest in dailyQuestArr)
        {
            JSONObject childJSON = new JSONObject();
            childJSON.AddField("quest_id", dailyQuest.ID);
            // Daily chest quest progress is sent already advanced by the amount bought. Example:
            // Progress 4, buying 10, sends 14.
            childJSON.AddField("quest_progress", dailyQuest.Progress + amount);
            dailyQuestJSON.Add(childJSON);
        }

        ServerHelper.Instance.BuyLuckyBox(Account.Instance.CurrentCharacter.CharacterID, m_Box.ID, amount, questJSON, dailyQuestJSON, (JSONObject requestJSON, string error) =>
        {
            if (error != null)
            {
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                {
                    // The retry calls BuyItem again. This replays the cash sound and rebuilds the
                    // quest lists before resending.
                    BuyItem(amount);
                });
                return;
            }
            
            if (requestJSON["status"].str != "success")
            {
                ServerHelper.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            StartCoroutine(BagSys.Instance.AddItem(requestJSON["item"]));
            // The server's balances replace the local ones. The float values are truncated to int.
            Account.Instance.Gem = (int)requestJSON["gem"].f;
            Account.Instance.Gold = (int)requestJSON["gold"].f;
            Account.Instance.Honor = (int)requestJSON["honor"].f;
            int freeIn = (int)requestJSON["will_be_free_in"].f;

            // A negative will_be_free_in sends no timer reset. Zero or more is broadcast so the
            // matching ShopBoxView restarts its countdown.
            if (freeIn >= 0)
            {
                Messenger.Broadcast<string, int>(Constants.NOTIFICATION_BOX_RESET_TIME_LABEL, m_Box.ID, (int)requestJSON["will_be_free_in"].f);
            }

            // Refresh money
            Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
            Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_SHOP_OPEN_BOX, m_Box.SpriteName + " x" + amount, amount);

            foreach (JSONObject questResult in questJSON.list)
            {
                // Locally built entries carry no quest_progress field, so these quests are updated
                // with 0.
                QuestSystem.Instance.UpdateQuestProgress(questResult["quest_id"].str, questResult.HasField("quest_progress") ? (int)questResult["quest_progress"].f : 0);
            }

            foreach (JSONObject questResult in requestJSON["quest_updated"].list)
            {
                QuestSystem.Instance.UpdateQuestProgress(questResult["quest_id"].str, questResult.HasField("quest_progress") ? (int)questResult["quest_progress"].f : 0);
            }

            foreach (JSONObject questResult in dailyQuestJSON.list)
            {
                // Applies the same advanced progress that was sent to the server.
                ModelDailyQuest.UpdateQuestProgress(questResult["quest_id"].str, (int)questResult["quest_progress"].f);
            }
        });
    }

    public void DisplayShopBoxInfo(MiscItem box)
    {
        m_Box = box;
        m_BoxInfoPanel.GetComponent<ShopBoxInfo>().m_Box = m_Box;
        m_BoxInfoPanel.SetActive(true);
        // The first preview entry whose box type_id equals the box ID supplies the goods list.
        // With no match, the panel opens without calling SetGoods.
        foreach (JSONObject shopBox in m_PreviewJSON["boxes_preview"].list)
        {
            if (m_Box.ID == shopBox["box"]["type_id"].str)
            {
                m_BoxInfoPanel.GetComponent<ShopBoxInfo>().SetGoods(shopBox);
                break;
            }
        }
    }
   
    // Add shop box
    private void AddShopBox()
    {
        // Slots are built only when the grid is empty, so a repeated load does not duplicate them.
        if (m_ScrollParent.transform.childCount <= 0)
        {
            AddMiscItem(ModelMiscItem.ShopBoxes);
            // Flags the grid to lay out the new children.
            m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
        }
    }

    private void AddMiscItem(List<MiscItem> miscItems)
    {
        // Indices start at 0, so every shop slot gets a non-negative index and stays clickable in
        // ShopBoxView.SetBoxData.
        int index = 0;

        foreach (MiscItem misc in miscItems)
        {
            Transform newSlotTrans = NGUITools.AddChild(m_ScrollParent, m_BoxPrefab).transform;
            // SetBoxData runs before SetActive(true), so the slot already has its MiscItem when
            // activation triggers ShopBoxView.OnEnable.
            newSlotTrans.GetComponent<ShopBoxView>().SetBoxData(misc, index);
            newSlotTrans.localPosition = Vector3.zero;
            newSlotTrans.localScale = Vector3.one;
            newSlotTrans.gameObject.SetActive(true);
            index++;
        }
    }

    private void LoadPreviewTreasure()
    {
        if (isCreated)
        {
            // The shop already exists, so the only remaining step is releasing the loading screen.
            Global.DestroyLoadingImmediate = true;
            return;
        }

        ServerHelper.Instance.PreviewBox(Account.Instance.CurrentCharacter.CharacterID, (JSONObject requestJSON, string error) =>
        {
            if (error != null)
            {
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                {
                    LoadPreviewTreasure();
                });
                return;
            }
            if (requestJSON["status"].str != "success")
            {
                ServerHelper.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                return;
            }

            m_PreviewJSON = requestJSON;
            // The model list is cleared first, so each successful load replaces the boxes rather
            // than appending to them.
            ModelMiscItem.ShopBoxes.Clear();
            foreach (JSONObject shopBox in m_PreviewJSON["boxes_preview"].list)
            {
                MiscItem box = ModelMiscItem.AddShopBoxes(shopBox["box"]);
                box.TotalFree = (int)shopBox["today_free_total"].f;
                // Opened count is derived from the remaining count. Example: total 5, remaining 2,
                // gives OpenedFree 3.
                box.OpenedFree = box.TotalFree - (int)shopBox["today_free_remaining_count"].f;
                box.FreeIn = (int)shopBox["will_be_free_in"].f;
            }

            isCreated = true;

            AddShopBox();

            Global.DestroyLoadingImmediate = true;
        });
    }

    /// <summary>
    /// Empty handler for NOTIFICATION_DISABLE_BAG_BUTTON. Both arguments are ignored.
    /// </summary>
    private void Nothing(bool value, string btn)
    {

    }
}
