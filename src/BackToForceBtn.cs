/*
 * Button component whose click handler is empty, so clicking it does nothing.
 */
using UnityEngine;

public class BackToForceBtn : MonoBehaviour {

	void OnClick () {
	}
}
