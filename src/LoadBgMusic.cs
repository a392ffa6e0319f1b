/*
 * On start, passes its clip and the loaded level name to the shared background audio.
 */
using UnityEngine;

public class LoadBgMusic : MonoBehaviour {

	public AudioClip m_BackgroundAudio;

	void Start () {
        MonoSingleton<BackgroundAudio>.Instance.SetAudio(m_BackgroundAudio, Application.loadedLevelName);
	}
	
}
