// Mode a stage is played in (ModelScene.Scene.PlayedMode; the server gets it + 1).
public enum SceneModelMode
{
	MODE_STORY = 0
}
