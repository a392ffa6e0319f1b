/*
 * Opponent health bar. The base fill comes from the Foreground sprite, SetOpp sets the name label
 * and a class-based avatar, and each Adjust replays every attached tween from its start.
 */
using UnityEngine;

public class OpponentHpBar : Bar
{
    public GameObject Foreground;
    public UILabel m_NameLb;
    private UISprite m_Avatar;
    private UITweener[] m_Tweens;

    protected override void Awake()
    {
        base.Awake();

        m_FG = Foreground.GetComponent<UISprite>();
        m_Avatar = GetComponent<UISprite>();
        m_Tweens = GetComponents<UITweener>();

        // Rewinding here keeps the tweens idle until the first Adjust sets a value.
        for (int i = 0; i < m_Tweens.Length; i++)
        {
            m_Tweens[i].ResetToBeginning();
        }
    }

    public override void Adjust(float percent)
    {
        base.Adjust(percent);

        for (int i = 0; i < m_Tweens.Length; i++)
        {
            m_Tweens[i].ResetToBeginning();
            m_Tweens[i].PlayForward();
        }
    }

    public void SetOpp(string name, CharacterClassType pClass)
    {
        m_NameLb.text = name;
        m_Avatar.spriteName = "avatar/avatar-" + pClass.ToString().ConvertName();
    }
}
