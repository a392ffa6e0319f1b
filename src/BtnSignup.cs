/*
 * Clears the three sign-up fields whenever the object is enabled. On click it checks the password
 * before calling AuthenticationSys.SignUp.
 */
using UnityEngine;

public class BtnSignup : MonoBehaviour {
    public UIInput m_Email;
    public UIInput m_Pass;
    public UIInput m_PassConfirm;

    void OnEnable() {
        if (m_Email != null) m_Email.value = string.Empty;
        if (m_Pass != null) m_Pass.value = string.Empty;
        if (m_PassConfirm != null) m_PassConfirm.value = string.Empty;
    }

    void OnClick() {
        // The mismatch check comes before the length check, so "abc" against "abd" reports a
        // mismatch. Matching passwords under 8 characters, such as the 7-character "abc1234",
        // report that the password is too short.
        if (m_Pass.value != m_PassConfirm.value) {
            Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Pass not matched"));
        } else if (m_Pass.value.Length < 8) {
            Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Pass too short"));
        } else {
            MonoSingleton<AuthenticationSys>.Instance.SignUp(m_Email.value, m_Pass.value, m_PassConfirm.value);
        }
	}
}
