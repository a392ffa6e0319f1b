/*
 * Singleton player health bar whose Adjust writes the value straight to the sprite's fill.
 */
using UnityEngine;

[AddComponentMenu("3War/Bars/PlayerHealthBar")]
public class PlayerHealthBar : MonoSingleton<PlayerHealthBar>
{
    public UISprite m_Bar;

    public void Adjust(float percent)
    {
        m_Bar.fillAmount = percent;
    }
}
