/*
 * Drives the delete-character flow on the main menu. One component class serves the "delete",
 * "confirm" and "cancel" buttons, chosen by m_btnName. The delete button reads the active slot
 * toggle, stores that slot's index and ID in static fields, and opens the form. The confirm button
 * sends the stored ID and the typed password to the server. On success it removes the slot
 * locally, then either closes the form or loads character creation when no characters remain.
 */
using UnityEngine;

public class MainMenuDeleteBtn : MonoBehaviour {

	public string m_btnName;
	public GameObject m_DeleteForm;
	public UIInput m_InputPass;
	public UILabel m_LabelQuestion;

	public GameObject m_DeleteBtn;

	/// <summary>
	/// These fields are static so that the selection made by the "delete" instance can be read by
	/// the separate "confirm" instance. They are set only in DisplayDeleteCharacterForm.
	/// </summary>
	private static int selectedCharacterIndex;
	static string selectedCharacterID = string.Empty;

	void OnClick () {
		switch(m_btnName){
		case "delete":
			DisplayDeleteCharacterForm();
			gameObject.SetActive(false);
			break;
		case "confirm":
			if(m_InputPass.value.Length == 0) {
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Pass is none"));
				return;
			}
			ServerHelper.Instance.DeleteCharacter(selectedCharacterID, m_InputPass.value, (requestJson, error) => {
				if(error != null) {
					// On a network error, the alert's callback reruns OnClick, which retries with
					// the same stored ID and password.
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {
						OnClick();
					});
					return;
				}
				
				if(requestJson["status"].str != "success") {
					ServerHelper.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJson["errors"].str);
					return;
				}

				m_InputPass.value = string.Empty;
				// Removes the slot chosen when the form opened. CurrentCharacterIndex is reset to
				// 0, which still exists whenever any characters remain.
				Account.Instance.AllCharactersInfo.RemoveAt(selectedCharacterIndex);
				Account.Instance.CurrentCharacterIndex = 0;
				Messenger.Broadcast(Constants.NOTIFICATION_RELOAD_CHARACTER_NAME);
				if(Account.Instance.AllCharactersInfo.Count > 0) {
					m_DeleteForm.SetActive(false);
					m_DeleteBtn.SetActive(true);
				}
				else {
					Application.LoadLevel("CreateCharacter");
				}
			});
			break;
		case "cancel":
			m_DeleteForm.SetActive(false);
			m_DeleteBtn.SetActive(true);
			break;
		}
	}

	void DisplayDeleteCharacterForm() {
		// The active toggle in group 1 carries a MainMenuToggleBtn whose userData names the slot:
		// "btn2" gives index 1, "btn3" gives 2, and anything else gives 0.
		UIToggle tog = UIToggle.GetActiveToggle(1);
		string condition = tog.gameObject.GetComponent<MainMenuToggleBtn>().userData;
		
		selectedCharacterIndex = 0;
		if(condition == "btn2") {
			selectedCharacterIndex = 1;
		}
		if(condition == "btn3") {
			selectedCharacterIndex = 2;
		}
		
		CharacterStruct cstat = Account.Instance.AllCharactersInfo[selectedCharacterIndex];
		
		m_DeleteForm.SetActive(true);
		m_LabelQuestion.text = Localization.Get("Delete chararacter question") + cstat.Name;
		selectedCharacterID = cstat.CharacterID;
	}
}
