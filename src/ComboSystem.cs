/*
 * Counts consecutive hits within a 5 s window, shows the count with a scale tween, and clears it
 * when the window lapses.
 */
using UnityEngine;

[AddComponentMenu("3War/Systems/ComboSystem")]
public class ComboSystem : MonoSingleton<ComboSystem>
{
	public UILabel m_ComboLb;
	public UILabel m_Digits;

	int m_MaxCombo;

	public int MaxCombo
	{
		get { return m_MaxCombo; }
	}

	int ComboCount;
	float ComboTimer;

	TweenScale m_ScaleDigits;

	void Awake()
	{
		Break();
        m_ScaleDigits = m_Digits.GetComponent<TweenScale>();
	}

	void FixedUpdate()
	{
		// FixedUpdate runs the window down, and Break fires once it reaches zero while a combo is
		// live.
		if (ComboTimer > 0)
			ComboTimer -= Time.fixedDeltaTime;
		else if (ComboCount > 0) {
			Break();
		}
	}

	public void Hit()
	{
		ComboTimer = 5;
		ComboCount += 1;
		// The best combo is recorded before the displayed count is clamped at 999.
		if (ComboCount > m_MaxCombo)
			m_MaxCombo = ComboCount;
		if (ComboCount > 999) {
			ComboCount = 999;
		}

		m_Digits.text = string.Empty + ComboCount;
		ScaleDigits();
		
        m_ComboLb.enabled = true;
	}

	public void Break()
	{
		ComboTimer = 0;
		ComboCount = 0;
		m_ComboLb.enabled = false;
		m_Digits.text = string.Empty;
	}

    void ScaleDigits()
    {
        m_ScaleDigits.ResetToBeginning();
        m_ScaleDigits.PlayForward();
    }
}
