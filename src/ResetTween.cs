/*
 * Restarts every UITweener on this object from its beginning each time the object is enabled.
 */
using UnityEngine;

public class ResetTween : MonoBehaviour {

	private UITweener[] m_Tweens;

	private void Awake()
	{
		m_Tweens = GetComponents<UITweener>();
	}

	private void OnEnable()
	{
		for (int n = 0; n < m_Tweens.Length; n++) {
			m_Tweens[n].ResetToBeginning();
			m_Tweens[n].PlayForward();
		}
	}
}
