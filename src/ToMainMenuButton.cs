/*
 * On select, loads the main menu through the Loading scene.
 */
using UnityEngine;

public class ToMainMenuButton : MonoBehaviour {
	void OnSelect() {
		Global.DestroyLoadingImmediate = false;
		Global.nextScene = "MainMenu";
		Application.LoadLevelAsync("Loading");
	}
}
