/*
 * Shows the exclamation marker at awake if a daily quest is completed; a click hides it.
 */
using UnityEngine;

public class DailyQuestBtn : MonoBehaviour {
	public GameObject m_Exclamation;
	
	void Awake () {
		if(ModelDailyQuest.IsHasCompleted()){
			m_Exclamation.SetActive(true);
		}else{
			m_Exclamation.SetActive(false);
		}
	}
	
	void OnClick(){
		m_Exclamation.SetActive(false);
	}
}
