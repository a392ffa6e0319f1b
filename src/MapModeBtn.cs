/*
 * Mode buttons on the stage panel set the scene's played mode ("time" as 1, "hardcore" as 2). They
 * then refresh the panel's mode and reward text.
 */
using UnityEngine;

public class MapModeBtn : MonoBehaviour {

	public string m_btnName;

	void OnClick() {
		switch(m_btnName) {
		case "normal":
			ModelScene.Scene.PlayedMode = (int)SceneModelMode.MODE_STORY;
			break;
		case "time":
			ModelScene.Scene.PlayedMode = 1;
			break;
		case "hardcore":
			ModelScene.Scene.PlayedMode = 2;
			break;
		}
		
		MonoSingleton<MapStageInfoView>.Instance.SetStageMode();
		
	}
}
