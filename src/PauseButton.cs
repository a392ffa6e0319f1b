using UnityEngine;

[AddComponentMenu("3War/UI/PauseButton")]
public class PauseButton : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		//don't display this button in non-combat scene like Map
        if ( ModelScene.Scene.Order == (int)SceneOrder.Non_Combat )
		{
            // It is disabled in Start, so it stays hidden for the whole non-combat scene.
            gameObject.SetActive(false);
		}
	}
	
	void OnClick()
	{
		GameScene.Instance.Pause();
	}
}
