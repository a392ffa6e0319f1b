/*
 * Each shop box slot shows one box's price, name, picture, effect and free-open countdown.
 * ShopSys.AddMiscItem calls SetBoxData, which fills the widgets and stamps m_OnDisableTime. Each
 * OnEnable then subtracts the seconds spent inactive from misc.FreeIn and starts CountDownTimer.
 * When a purchase or a finished countdown broadcasts NOTIFICATION_BOX_RESET_TIME_LABEL, ResetLabel
 * on the slot with the matching box ID takes the new time. The countdown mutates the shared
 * MiscItem directly, so ShopSys.CheckEnoughMoney sees the same FreeIn value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Timers;
using System.Collections.Generic;

public class ShopBoxView : MonoBehaviour
{
    /// <summary>
    /// Kept public so other code can reach the box data, but hidden from the Inspector because
    /// SetBoxData assigns it at runtime.
    /// </summary>
    [HideInInspector]
    public MiscItem misc;
    public UISprite m_IconCurrency;
    public UILabel m_LbCurrency;
    public UILabel m_lbTime;
    public GameObject m_Exclamation;
    public GameObject m_SaleOff;
    public GameObject m_BtnTime;
    /// <summary>
    /// When true, the "affordable" exclamation is never shown, whatever the account balance.
    /// </summary>
    public bool isSuperModel;

    private GameObject m_Eff;
    /// <summary>
    /// Effect instance from the last SetBoxData call, destroyed before a new one is added so slots
    /// never stack effects.
    /// </summary>
    private int m_RemainingTime;
    /// <summary>
    /// Realtime stamp of the last disable (or of SetBoxData), used by OnEnable to charge elapsed
    /// time against FreeIn.
    /// </summary>
    private float m_OnDisableTime;

    void Awake()
    {
        // Registered in Awake and removed in OnDestroy, so inactive slots still receive time
        // resets.
        Messenger.AddListener<string, int>(Constants.NOTIFICATION_BOX_RESET_TIME_LABEL, ResetLabel);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<string, int>(Constants.NOTIFICATION_BOX_RESET_TIME_LABEL, ResetLabel);
    }

    public void SetBoxData(MiscItem mid, int index)
    {
        misc = mid;
        // A negative index marks a display-only slot. Disabling the collider blocks OnClick.
        // Hiding m_BtnTime stops CountDownTimer, which only runs while that button is active.
        if (index >= 0)
        {
            // Gives the object a name such as "2 boxId".
            name = index.ToString() + " " + mid.ID;
        }
        else
        {
            collider.enabled = false;
            m_BtnTime.SetActive(false);
        }
        m_IconCurrency.spriteName = "Layout/" + mid.Currency;
        m_Exclamation.SetActive(false);
        // Each known currency gets its own price colour and is compared against its own account
        // balance. An unknown currency leaves the price label and exclamation untouched.
        if (mid.Currency == "gold")
        {
            m_LbCurrency.text = "[ffff00]" + mid.Price + "[-]";
            if (Account.Instance.Gold >= mid.Price && !isSuperModel)
            {
                m_Exclamation.SetActive(true);
            }
        }
        else if (mid.Currency == "gem")
        {
            m_LbCurrency.text = "[45d6bd]" + mid.Price + "[-]";
            if (Account.Instance.Gem >= mid.Price && !isSuperModel)
            {
                m_Exclamation.SetActive(true);
            }
        }
        else if (mid.Currency == "honor")
        {
            m_LbCurrency.text = "[ff8f38]" + mid.Price + "[-]";
            if (Account.Instance.Honor >= mid.Price && !isSuperModel)
            {
                m_Exclamation.SetActive(true);
            }
        }


        // Check show Sale off.
        if (ModelEvent.EventShop.ContainsKey(misc.ID))
        {
            m_SaleOff.SetActive(true);
        }
        else
        {
            m_SaleOff.SetActive(false);
        }

        foreach (Transform childTrans in transform)
        {
            switch (childTrans.name)
            { 
                case "lb-item-name":
                    childTrans.GetComponent<UILabel>().text = "[fff600]"+mid.Name+"[-]";
                    break;
                case "sprite-item":
                    childTrans.GetComponent<UISprite>().spriteName = "Consume/Box/" + mid.SpriteName.ConvertName();
                    break;
                case "lb-description":
                    childTrans.GetComponent<UILabel>().text = mid.SpecialDes;
                    break;
            }
        }


        if (m_Eff)
        {
            NGUITools.Destroy(m_Eff);
        }
        GameObject effObj = Resources.Load(Constants.EFFECT_PREFABS + "Shop/" + mid.SpriteName.ConvertName()) as GameObject;
        m_Eff = NGUITools.AddChild(gameObject, effObj);
        m_Eff.transform.localPosition = effObj.transform.localPosition;
        m_Eff.transform.localRotation = effObj.transform.localRotation;
        // Starts the inactive-time clock here, so the first OnEnable only subtracts the time since
        // the data was set.
        m_OnDisableTime = Time.realtimeSinceStartup;
    }

    void OnEnable()
    {
        // The fractional part is truncated. Example: FreeIn 100, inactive for 30.7 s, gives 100 -
        // 30 = 70. The next line clamps the result at 0.
        misc.FreeIn -= (int)(Time.realtimeSinceStartup - m_OnDisableTime);
        misc.FreeIn = misc.FreeIn > 0 ? misc.FreeIn : 0;
        StartCoroutine(CountDownTimer());
    }

    void OnDisable()
    {
        m_OnDisableTime = Time.realtimeSinceStartup;
    }

    void OnClick()
    {
        m_Exclamation.SetActive(false);
        ShopSys.Instance.DisplayShopBoxInfo(misc);
    }


    private void ResetLabel(string id, int time)
    {
        if (id != misc.ID)
        {
            return;
        }

        // Only a box that was free right now counts a free open. OpenedFree is incremented, then
        // capped at TotalFree. Example: Total 3, Opened 3 gives 4, which is capped back to 3.
        if (misc.FreeIn == 0)
        {
            misc.OpenedFree = (misc.OpenedFree += 1) > misc.TotalFree ? misc.TotalFree : misc.OpenedFree;
        }

        // Reset time mean the misc has been opened.
        misc.FreeIn = time;
        m_lbTime.fontSize = 24;
        // A time of 0 sets FreeIn but starts no countdown. The label then keeps whatever text it
        // already had, with the smaller font.
        if (time > 0)
            StartCoroutine(CountDownTimer());
    }

    // Count Down timer
    IEnumerator CountDownTimer()
    {
        // Waiting one frame lets SetBoxData or other setup finish before m_BtnTime.activeSelf is
        // read.
        yield return new WaitForEndOfFrame();

        if (m_BtnTime.activeSelf)
        {
            // The post-decrement shows the value after subtracting. Example: FreeIn 3 shows
            // 00:00:02, 00:00:01 and 00:00:00, one second apart, and the loop exits once the check
            // sees 0. Days are folded into hours, so 90000 s shows 25:00:00.
            while (misc.FreeIn-- > 0)
            {
                TimeSpan ts = TimeSpan.FromSeconds(misc.FreeIn);
                m_lbTime.text = string.Format("[00fff6]" + Localization.Get("Free") + "[-] " + Localization.Get("in") + " {0:D2}:{1:D2}:{2:D2}", ts.Hours + ts.Days * 24, ts.Minutes, ts.Seconds);
                yield return new WaitForSeconds(1);
            }

            // TotalFree 0 means no daily limit, so only "Free" is shown. Otherwise the label shows
            // the used/total count, and the exclamation is kept off when every free open is spent.
            if (misc.TotalFree == 0)
            {
                m_lbTime.text = "[00fff6]" + Localization.Get("Free") + "[-]";
                m_Exclamation.SetActive(true);
            }
            else if (misc.TotalFree == misc.OpenedFree)
            {
                m_lbTime.text = "(" + misc.OpenedFree + "/" + misc.TotalFree + ")";
            }
            else
            {
                m_lbTime.text = "[00fff6]" + Localization.Get("Free") + "[-] (" + misc.OpenedFree + "/" + misc.TotalFree + ")";
                m_Exclamation.SetActive(true);
            }
            m_lbTime.fontSize = 30;
            // Announces that this box is now free. ResetLabel on the matching slot then sets
            // FreeIn to 0.
            Messenger.Broadcast<string, int>(Constants.NOTIFICATION_BOX_RESET_TIME_LABEL, misc.ID, 0);
        }
    }
}
