/*
 * Reloads the first build scene whenever this object's popup list selection changes.
 */
using UnityEngine;

public class RestartGameOnChange : MonoBehaviour {

	void Start () 
	{
		UIPopupList langList = GetComponent<UIPopupList>();
		EventDelegate.Add(langList.onChange, OnChange);
	}

	void OnChange()
	{
		Application.LoadLevel(0);
	}
}
