/*
 * Boss health bar. The base fill comes from the Foreground sprite, SetBoss shows the boss name and
 * picks an avatar sprite from it, and each Adjust replays every attached tween from its start.
 */
using UnityEngine;

public class BossHpBar : Bar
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

        // Tweens are rewound so none plays before the first Adjust.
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

    public void SetBoss(string name)
    {
        m_NameLb.text = name;
        m_Avatar.spriteName = "avatar/avatar-" + name.ConvertName();
    }
}
