/*
 * Shows an exclamation when any quest or daily quest is completed. A click spawns the quest panel,
 * and the panel calls PanelExit to recheck.
 */
using UnityEngine;

public class QuestBtn : MonoBehaviour {
    public GameObject m_Parent;
    public GameObject m_QuestPanel;
    public GameObject m_Exclamation;
    
    void OnEnable(){
        if(ModelQuest.IsHasCompleted() || ModelDailyQuest.IsHasCompleted()){
            m_Exclamation.SetActive(true);
        }else{
            m_Exclamation.SetActive(false);
        }
    }
    
    void OnClick(){
        GameObject questPanel = NGUITools.AddChild(m_Parent, m_QuestPanel);
		questPanel.GetComponent<QuestPanel>().m_QBtn = this;
    }
	
	public void PanelExit(){
		OnEnable();
	}
}
