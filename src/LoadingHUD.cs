/*
 * Shows or hides a loading overlay by toggling every child of this singleton, with isShowing
 * tracking the current state.
 */
using UnityEngine;


public class LoadingHUD : MonoSingleton<LoadingHUD> {
	public UILabel label;

	public bool isShowing = false;

	// Use this for initialization
	void Start () {
	
	}

	public void showHUD()
	{
		isShowing = true;
		foreach(Transform child in transform){
			child.gameObject.SetActive(true);
		}
		label.text = string.Empty;
	}

	public void showHUD(string text)
	{
		isShowing = true;
		// The parameterless overload clears the label, so the text must be set after it.
		showHUD();
		label.text = text;
	}

	public void setText(string text){
		label.text = text;
	}

	public void hideHUD()
	{
		isShowing = false;
		foreach(Transform child in transform){
			child.gameObject.SetActive(false);
		}
	}
}
