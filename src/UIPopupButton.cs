/*
 * Opens a popup on click and closes it whenever this button is disabled.
 */
using UnityEngine;

public class UIPopupButton : MonoBehaviour {

	public GameObject m_Popup;

	void OnClick () {
		m_Popup.SetActive(true);
	}
	
	void OnDisable () {
		DisableHelp();
	}
	
	public void DisableHelp() {
		m_Popup.SetActive(false);
	}
}
