/*
 * Button component whose click handler does nothing.
 */
using UnityEngine;

public class MapFightButton : MonoBehaviour {
	
	void OnClick () {

	}
}
