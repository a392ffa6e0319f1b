/*
 * Drives a map exclamation marker. The shop key listens for free-box notices and persists its flag
 * in PlayerPrefs; any other key listens for arena notices without writing a flag.
 */
using UnityEngine;

public class MapNotification : MonoBehaviour {

	public string m_Key;
	public GameObject m_Exclamation;
	
	void Start () {
		if(m_Key == "noti-shop"){
			Messenger.AddListener(Constants.NOTIFICATION_HAS_FREE_BOX, new Callback(ShopNotification));
		}else{
			Messenger.AddListener(Constants.NOTIFICATION_HAS_ARENA_NOTI, new Callback(ArenaReportNotification));
		}
		
		if(PlayerPrefsX.GetBool(m_Key, false)){
			m_Exclamation.SetActive(true);
		}else{
			m_Exclamation.SetActive(false);
		}
	}
	
	void OnClick(){
		m_Exclamation.SetActive(false);
		// Only the shop flag is cleared on click, because only the shop notice stores one.
		if(m_Key == "noti-shop"){
			PlayerPrefsX.SetBool(m_Key, false);
		}
	}
	
	void ShopNotification(){
		m_Exclamation.SetActive(true);
		PlayerPrefsX.SetBool(m_Key, true);
	}
	
	void ArenaReportNotification(){
		m_Exclamation.SetActive(true);
	}
}
