/*
 * Waits 35 seconds after start, then sets the character's played scene to the first scene summary
 * in story mode, queues the survival game and forest environment, and loads the Loading scene.
 */
using UnityEngine;
using System.Collections;

public class SkipIntro : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		StartCoroutine (GoToTutorialScene());
	}
	private IEnumerator GoToTutorialScene()
	{
		yield return new WaitForSeconds (35);
		OnClick ();
	}

	private void OnClick()
	{
		Account.Instance.CurrentCharacter.Character.CurrentConfig.PlayedSceneID = ModelScene.GetSceneSummary(1).ID;
		Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();	
		ModelScene.Scene.PlayedMode = (int) SceneModelMode.MODE_STORY;
		Global.nextScene = "Game-Survival";
		Global.sceneEnvironment = "Environment-Forest-Survival";
		Application.LoadLevelAsync("Loading");
	}
}
