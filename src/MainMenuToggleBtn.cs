/*
 * Handles a character slot toggle. A filled slot becomes the current character: its data is
 * reloaded, a stat reset is broadcast, and the preview model is dressed. An empty slot goes
 * through the Loading scene to character creation.
 */
using UnityEngine;

public class MainMenuToggleBtn : MonoBehaviour {

	public string userData;
	public bool hasCharater;
	
	void OnClick () {
		if(hasCharater) {
			switch(userData) {
			case "btn1":
				Account.Instance.CurrentCharacterIndex = 0;
				break;
			case "btn2":
				Account.Instance.CurrentCharacterIndex = 1;
				break;
			case "btn3":
				Account.Instance.CurrentCharacterIndex = 2;
				break;
			}
			
			Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();
			Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
			
			// The first object this toggle activates must have, as its first child, a
			// ModelItemEquipper that shows the new current character.
			GetComponent<UIToggledObjects>().activate[0].transform.GetChild(0).GetComponent<ModelItemEquipper>().SetCharacter(Account.Instance.CurrentCharacter);

		}
		else {
			Global.nextScene = "CreateCharacter";
			Application.LoadLevel("Loading");
		}
	}
}
