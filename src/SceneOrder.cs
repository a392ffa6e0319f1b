// Scene order of a scene without combat (story stages count from 1).
public enum SceneOrder
{
	Non_Combat = 0
}
