/*
 * Holds the player's sound clips as public fields, one per action, set in the Inspector; it has no
 * behaviour of its own.
 */
using UnityEngine;

public class PlayerSound : MonoBehaviour
{	
	public AudioClip audioAtk1;
	public AudioClip audioAtk2;
	public AudioClip audioSlash1;
	public AudioClip audioSlash2;
	public AudioClip audioDie;
	public AudioClip audioBreak;
    public AudioClip audioSlide;
    public AudioClip audioSkill;
    public AudioClip audioChaos;
    public AudioClip audioLvUp;
    public AudioClip audioEat;
}
