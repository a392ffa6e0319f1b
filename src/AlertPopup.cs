using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's alert / confirmation window, one per scene: shows the text of the four
/// NOTIFICATION_SHOW_ALERT_* events with their buttons (OK; Yes + No; Yes + No + Cancel) and runs the
/// given action when one is pressed (Cancel only closes). Alerts raised while one is open wait their
/// turn. The buttons call
/// OnOk / OnYes / OnNo / OnCancel (NGUI button delegates in the scene).
/// </summary>
public class AlertPopup : MonoBehaviour {
	public GameObject m_Window;
	public UILabel m_Text;
	public GameObject m_OkButton;
	public GameObject m_YesButton;
	public GameObject m_NoButton;
	public GameObject m_CancelButton;

	private class Alert {
		public string text;
		public bool confirm;	// Yes + No instead of OK
		public bool cancel;		// a Cancel button too
		public Action onOk;		// OK or Yes
		public Action onNo;		// No

		public Alert(string text, bool confirm, bool cancel, Action onOk, Action onNo) {
			this.text = text;
			this.confirm = confirm;
			this.cancel = cancel;
			this.onOk = onOk;
			this.onNo = onNo;
		}
	}

	private Queue<Alert> m_Pending = new Queue<Alert>();
	private Alert m_Shown;

	void Awake() {
		m_Window.SetActive(false);
	}

	// Messenger drops every listener when a scene unloads, so each scene's popup listens while enabled.
	void OnEnable() {
		Messenger.AddListener<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Notice);
		Messenger.AddListener<string, Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, NoticeCallback);
		Messenger.AddListener<string, Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, YesNoCallback);
		Messenger.AddListener<string, Action, Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK, YesNoCancelCallback);
	}

	void OnDisable() {
		Messenger.RemoveListener<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Notice);
		Messenger.RemoveListener<string, Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, NoticeCallback);
		Messenger.RemoveListener<string, Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, YesNoCallback);
		Messenger.RemoveListener<string, Action, Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK, YesNoCancelCallback);
	}

	void Notice(string text) {
		Enqueue(new Alert(text, false, false, null, null));
	}

	void NoticeCallback(string text, Action onOk) {
		Enqueue(new Alert(text, false, false, onOk, null));
	}

	void YesNoCallback(string text, Action onYes) {
		Enqueue(new Alert(text, true, false, onYes, null));
	}

	void YesNoCancelCallback(string text, Action onYes, Action onNo) {
		Enqueue(new Alert(text, true, true, onYes, onNo));
	}

	public void OnOk() {
		Close(true, true);
	}

	public void OnYes() {
		Close(true, true);
	}

	public void OnNo() {
		Close(true, false);
	}

	public void OnCancel() {
		Close(false, false);
	}

	private void Enqueue(Alert alert) {
		m_Pending.Enqueue(alert);
		if (m_Shown == null) {
			ShowNext();
		}
	}

	private void ShowNext() {
		m_Shown = m_Pending.Count > 0 ? m_Pending.Dequeue() : null;
		m_Window.SetActive(m_Shown != null);
		if (m_Shown == null) {
			return;
		}
		m_Text.text = m_Shown.text;
		m_OkButton.SetActive(!m_Shown.confirm);
		m_YesButton.SetActive(m_Shown.confirm);
		m_NoButton.SetActive(m_Shown.confirm);
		m_CancelButton.SetActive(m_Shown.cancel);
	}

	// The window closes before the action (if run) runs, since the action may raise the next alert.
	private void Close(bool run, bool positive) {
		if (m_Shown == null) {
			return;
		}
		Action action = positive ? m_Shown.onOk : m_Shown.onNo;
		ShowNext();
		if (run && action != null) {
			action();
		}
	}
}
