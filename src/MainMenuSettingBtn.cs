/*
 * Shows m_Form on click and hides it again when Exit is called.
 */
using UnityEngine;

public class MainMenuSettingBtn : MonoBehaviour {

	public GameObject m_Form;

	void OnClick () {
		m_Form.SetActive(true);
	}

	public void Exit() {
		m_Form.SetActive(false);
	}
}
