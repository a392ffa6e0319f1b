/*
 * Singleton health bar for the carriage that starts full. Each Adjust sets the fill and replays
 * every attached tween from its start.
 */
using UnityEngine;

[AddComponentMenu("3War/Bars/CarriageHealthBar")]
public class CarriageHealthBar : MonoSingleton<CarriageHealthBar>
{
    public UISprite m_Bar;
    UITweener[] m_Tweens;

    void Start()
    {
        m_Bar.fillAmount = 1;

        m_Tweens = GetComponents<UITweener>();
        // Tweens are rewound here so none plays before the first Adjust.
        for (int i = 0; i < m_Tweens.Length; i++)
        {
            m_Tweens[i].ResetToBeginning();
        }
    }

    public void Adjust(float percent)
    {
        m_Bar.fillAmount = percent;

        for (int i = 0; i < m_Tweens.Length; i++)
        {
            m_Tweens[i].ResetToBeginning();
            m_Tweens[i].PlayForward();
        }
    }
}
