/*
 * Freezes game time while shown; clicking resumes time, plays a sound and advances the tutorial.
 */
using UnityEngine;

public class TutorialButton : MonoBehaviour 
{
	public AudioClip m_BtnSound;
	
	void OnEnable()
	{
		Time.timeScale = 0;
	}
	
	void OnClick()
	{
		Time.timeScale = 1;
        audio.PlayOneShot(m_BtnSound);
		TutorialScene.Instance.NextTut();
	}
}
