/*
 * Keeps one listener object alive across scene loads, and destroys this one if another
 * AudioListener already exists.
 */
using UnityEngine;

public class AudioListenerNoDestroyObject : MonoBehaviour {
	// Use this for initialization
	void Awake () {
		if (FindObjectsOfType (typeof(AudioListener)).Length > 1) {
			Destroy (this.gameObject);
		} else {
			DontDestroyOnLoad (this.gameObject);
		}
	}
}
