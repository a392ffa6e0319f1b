/*
 * On select, queues the Map scene and loads the Loading scene.
 */
using UnityEngine;
public class ToMap : MonoBehaviour {

	void OnSelect () {
		Global.nextScene = "Map";
		Application.LoadLevelAsync("Loading");
	}
}
