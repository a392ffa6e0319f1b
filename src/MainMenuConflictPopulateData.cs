/*
 * Conflict popup that lists the local characters and the server's characters side by side. It
 * sends the player's choice with the Google ID and the old user ID, stores the returned email and
 * token, and reloads the Login scene.
 */
using UnityEngine;
using System;

public class MainMenuConflictPopulateData : MonoBehaviour {
	public UILabel m_localLabel;
	public UILabel m_serverLabel;
	private string mOldUserID;
	public void PopulateData(string oldUserID, JSONObject dataJSON) {
		this.mOldUserID = oldUserID;
		// Local lines use each character's name and the level computed from EXP; server lines use
		// the name and level fields, one character per line.
		string[] arr = new string[Account.Instance.AllCharactersInfo.Count];
		for (int i = 0; i < Account.Instance.AllCharactersInfo.Count; i++) {
			CharacterStruct charInfo = Account.Instance.AllCharactersInfo[i];
			arr[i] = charInfo.Name + " Lv" + ModelCharacter.CalculateLevelFromEXP(charInfo.EXP);
		}
		m_localLabel.text = string.Join("\n", arr);
		arr = new string[dataJSON.list.Count];
		for (int i = 0; i < dataJSON.list.Count; i++) {
			JSONObject charJSON = dataJSON.list[i];
			arr[i] = charJSON["name"].str + " Lv" + charJSON["level"].f;
		}
		m_serverLabel.text = string.Join("\n", arr);
	}
	public void OnChooseLocal() {
		RequestChooseData ("local");
	}
	public void OnChooseServer() {
		RequestChooseData ("server");
	}
	private void RequestChooseData(string useData) {
		MonoSingleton<ServerHelper>.Instance.ChooseDataIfConflict(useData, Social.localUser.id, mOldUserID, delegate(JSONObject requestJSON, string error) {
			if (error != null) {
				Messenger.Broadcast<string, Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("Connection to server failed"), delegate() {RequestChooseData (useData);});
				return;
			}
			// The returned credentials are saved before the Login scene loads.
			PlayerPrefsX.SetString("email", requestJSON["email"].str);
			PlayerPrefsX.SetString("token", requestJSON["token"].str);
			Application.LoadLevel("Login");
		});
	}
}
