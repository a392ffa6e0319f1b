/*
 * Handles main menu top buttons. Only "mail" acts, sending the player through the Loading scene to
 * the Notice scene.
 */
using UnityEngine;

public class MainMenuTopBtn : MonoBehaviour {

	public string m_btnName;

	void OnClick () {
		switch(m_btnName) {
		case "mail" :
			Global.DestroyLoadingImmediate = false;
			Global.nextScene = "Notice";
			Application.LoadLevel("Loading");
			break;
		}
	}
}
