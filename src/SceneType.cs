// Stage type; names are the config's "scene_type".
public enum SceneType
{
	Escort
}
