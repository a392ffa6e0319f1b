/*
 * On click, sends the entered email and password to AuthenticationSys.Login, or shows an alert
 * instead if either field is empty.
 */
using UnityEngine;

public class BtnLogin : MonoBehaviour {
	public UIInput m_InputEmail;
	public UIInput m_InputPass;

	void OnClick() {
		if (m_InputEmail.value.Length == 0 || m_InputPass.value.Length == 0) {
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Not enter email and pass."));
		} else {
			MonoSingleton<AuthenticationSys>.Instance.Login(m_InputEmail.value, m_InputPass.value);
		}
	}
}
