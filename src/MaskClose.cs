/*
 * Hides its own game object when OnClickOut is called.
 */
using UnityEngine;

public class MaskClose : MonoBehaviour {

	public void OnClickOut() {
		gameObject.SetActive(false);
	}
}
