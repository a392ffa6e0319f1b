using UnityEngine;

/// <summary>
/// One bag action button ("info", "upgrade", "sell" or "equip"): takes the state the bag broadcasts
/// for its name, and is disabled with the others when no slot is selected.
/// </summary>
public class BagButton : MonoBehaviour {
	public string m_BtnName;

	void OnEnable() {
		Messenger.AddListener<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, DisableButton);
		Messenger.AddListener(Constants.NOTIFICATION_DISABLE_ALL_BAG_BUTTON, DisableAllButton);
	}

	void OnDisable() {
		Messenger.RemoveListener<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, DisableButton);
		Messenger.RemoveListener(Constants.NOTIFICATION_DISABLE_ALL_BAG_BUTTON, DisableAllButton);
	}

	void DisableButton(bool disable, string btnName) {
		if(btnName == m_BtnName) {
			GetComponent<UIButton>().isEnabled = !disable;
		}
	}

	void DisableAllButton() {
		GetComponent<UIButton>().isEnabled = false;
	}
}
