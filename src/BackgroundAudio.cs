/*
 * Plays looping background music that survives scene loads. In Start an instance destroys its own
 * object when more than one BackgroundAudio is found, and otherwise keeps it across loads.
 * SetAudio disables the source for scenes whose name contains "Game-" and restarts playback only
 * when the requested clip differs from the remembered one.
 */
using UnityEngine;

/// <summary>
/// Only use for music backgrounds.
/// </summary>
public class BackgroundAudio : MonoSingleton<BackgroundAudio> {

    private AudioClip currentBgAudio;

    private void Start() {
        BackgroundAudio[] backgroundAudios = FindObjectsOfType<BackgroundAudio>();
        if (backgroundAudios.Length > 1) {
            Destroy(gameObject);
        } else {
            DontDestroyOnLoad(gameObject);
        }
    }

    public void SetAudio(AudioClip nextBgAudio, string nextScene) {
        if (nextScene.Contains("Game-")) {
            audio.enabled = false;
        } else {
            audio.enabled = true;
            // Comparing with the remembered clip lets consecutive scenes that request the same
            // track keep it playing without a restart.
            if (currentBgAudio != nextBgAudio) {
                audio.Stop();
                audio.clip = nextBgAudio;
                audio.loop = true;
                audio.Play();
                currentBgAudio = nextBgAudio;
            }
        }
    }
}
