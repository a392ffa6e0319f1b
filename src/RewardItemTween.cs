/*
 * Plays a reward item's scale and fade intro on enable, followed by a sound, a camera shake and a
 * particle effect once the scale tween has finished.
 */
using UnityEngine;
using System.Collections;

public class RewardItemTween : MonoBehaviour {
	public float delay;
	public Transform m_Cam;

	protected ParticleSystem m_Eff;
	/// <summary>
	/// Static, so every instance shares the camera tween taken from the first one to wake.
	/// </summary>
	protected static UITweener m_CamTween;
	
	private UITweener m_Scale;
	private UITweener m_Alpha;
	
	private void Awake () {
		m_Scale = GetComponent<TweenScale>();
		m_Scale.delay = delay;
		m_Alpha = GetComponent<TweenAlpha>();
		m_Alpha.delay = delay;
		m_Eff = transform.GetChild(0).GetComponent<ParticleSystem>();
		if (m_CamTween == null) {
			m_CamTween = m_Cam.GetComponent<UITweener>();
		}
	}
	
	private void OnEnable()
	{
		m_Scale.ResetToBeginning();
		m_Scale.PlayForward();
		m_Alpha.ResetToBeginning();
		m_Alpha.PlayForward();
		StartCoroutine(RunEffect());
	}
	
	private IEnumerator RunEffect()
	{
		// Waits for the scale tween's delay plus duration, e.g. a 0.5 s delay and a 0.3 s duration
		// give 0.8 s.
		yield return new WaitForSeconds(m_Scale.duration + m_Scale.delay);
		// play sounds
		MonoSingleton<RewardSystem>.Instance.m_ItemSound.Play();
		
		// shake it baby!
		m_CamTween.enabled = true;
		m_CamTween.ResetToBeginning();
		m_CamTween.PlayForward();
		
		m_Eff.Play();
		
		yield return new WaitForSeconds(m_CamTween.duration);
		// Puts the camera back at its origin once the shake has run.
		m_Cam.localPosition = Vector3.zero;
	}
}
