/*
 * Shows leaderboard reward amounts per rank band and a countdown to the next reward period. Reward
 * data arrives through a messenger notification, fills the labels and starts a one-second
 * countdown coroutine. At zero the server is asked for fresh rewards, and a successful reply is
 * rebroadcast on the same notification, restarting the cycle.
 */
using UnityEngine;
using System.Collections;
using System;

public class EngagementReward : MonoBehaviour
{
    public UILabel m_lb1st;
    public UILabel m_lb2nd;
    public UILabel m_lb3rd;
    public UILabel m_lb4To10;
    public UILabel m_lb11To20;
    public UILabel m_lb21To50;
    public UILabel m_lb51To100;
    public UILabel m_lb101To150;
    public UILabel m_lb151To200;
    public UILabel m_lbTimeCountDown;
    /// <summary>
    /// Seconds left in the reward period, set from the server reply and decremented by the
    /// coroutine.
    /// </summary>
    private int m_remainTime;

    void Start()
    {
        Messenger.AddListener<JSONObject>(Constants.NOTIFICATION_ENGAGEMENT_UPDATE_REWARD_LABEL, UpdateRewardLabel);
    }

    void UpdateRewardLabel(JSONObject rewardJSON)
    {
        m_lb1st.text = "x" + rewardJSON["reward1"].f;
        m_lb2nd.text = "x" + rewardJSON["reward2"].f;
        m_lb3rd.text = "x" + rewardJSON["reward3"].f;
        m_lb4To10.text = "x" + rewardJSON["reward4"].f;
        m_lb11To20.text = "x" + rewardJSON["reward5"].f;
        m_lb21To50.text = "x" + rewardJSON["reward6"].f;
        m_lb51To100.text = "x" + rewardJSON["reward7"].f;
        m_lb101To150.text = "x" + rewardJSON["reward8"].f;
        m_lb151To200.text = "x" + rewardJSON["reward9"].f;
        m_remainTime = (int)rewardJSON["timeleft"].f;
        // A non-positive timeleft falls back to days plus one full days, e.g. days 2 gives 3 * 24
        // * 3600 = 259200 seconds.
        if(m_remainTime <= 0)
        {
            m_remainTime = ((int)rewardJSON["days"].f + 1) * 24 * 3600;
        }
        StartCoroutine(CountDownTimer());
    }

    IEnumerator CountDownTimer()
    {
        m_remainTime -= 1;
        TimeSpan ts = TimeSpan.FromSeconds(m_remainTime);
        // Whole days are folded into hours, so 90000 seconds shows 25:00:00.
        m_lbTimeCountDown.text = Localization.Get("Reward:") + string.Format(" {0:D2}:{1:D2}:{2:D2}", ts.Hours + ts.Days * 24, ts.Minutes, ts.Seconds);
        yield return new WaitForSeconds(1.0f);
        if (m_remainTime > 0)
        {
            // Each tick starts a nested coroutine and waits for it until the time runs out.
            yield return StartCoroutine(CountDownTimer());
        }
        else
        {
            RequestRefeshLeaderbroadReward();
        }
    }

    void RequestRefeshLeaderbroadReward()
    {
        MonoSingleton<ServerHelper>.Instance.GetArenaLeaderbroadReward((requestJSON, error) =>
        {
            if (error != null)
            {
                // The alert's callback retries this same request.
                Messenger.Broadcast<string, Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => { RequestRefeshLeaderbroadReward(); });
                return;
            }
            if (requestJSON["status"].str != "success")
            {
                // A non-success status stops further requests, and closing the alert loads the
                // main menu.
                MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                Messenger.Broadcast<string, Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, requestJSON["errors"].str, () => { Application.LoadLevel("MainMenu"); });
                return;
            }
            //refresh
            Messenger.Broadcast<JSONObject>(Constants.NOTIFICATION_ENGAGEMENT_UPDATE_REWARD_LABEL, requestJSON["rewards"]);
        });


    }
}
