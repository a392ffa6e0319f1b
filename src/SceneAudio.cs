/*
 * Single shared holder of the scene's audio source and music clips; Backup copies the source's
 * current clip into audioPrevious.
 */
using UnityEngine;

public class SceneAudio : MonoSingleton<SceneAudio>
{
	public AudioSource Source;
	public AudioClip AudioFight; 
    public AudioClip AudioVictory;
    public AudioClip AudioLose;
    public AudioClip AudioBossFight;
    public AudioClip AudioSpawn1;
    public AudioClip AudioSpawn2;
	
	[HideInInspector] public AudioClip audioPrevious;
	
	public void Backup(){
		audioPrevious = Source.clip;
	}
}
