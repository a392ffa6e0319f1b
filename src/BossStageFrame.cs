/*
 * Popup for the chosen boss stage. It shows the order, BP and bonus gold from
 * ModelBossStage.BossStage, and either starts the fight scene or returns to the boss cave through
 * the Loading scene.
 */
using UnityEngine;

public class BossStageFrame : MonoBehaviour
{
    public UILabel m_lbTitle;
    public UILabel m_lbBP;
    public UILabel m_lbGold;

    public void PopulateFrameInfo()
    {
        m_lbTitle.text = Localization.Get("Stage") + " " + ModelBossStage.BossStage.Order;
        // The bracketed hex codes are NGUI colour tags, and [-] ends the colour.
        m_lbBP.text = Localization.Get("BP:")+ " [18ff1d]" + ModelBossStage.BossStage.BP + "[-]";
        m_lbGold.text = Localization.Get("Bonus Gold:") + " [ffc600]" + ModelBossStage.BossStage.Gold + "[-]";
    }

    public void OnClickOut()
    {
        gameObject.SetActive(false);
    }

    public void OnFightBtnClick()
    {
        ModelDailyQuest.isBossRaidStarted = true;
        Global.nextScene = "Game-Coop";
        Application.LoadLevelAsync("Loading");
    }

    public void OnBack()
    {
        Global.nextScene = "BossCave";
        Global.DestroyLoadingImmediate = false;
        Application.LoadLevelAsync("Loading");
    }
}
