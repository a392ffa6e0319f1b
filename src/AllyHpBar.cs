/*
 * Health bar for an ally. The base fill comes from the Foreground sprite, its own sprite shows the
 * class avatar, and each Adjust replays every attached tween from its start.
 */
using UnityEngine;

public class AllyHpBar : Bar
{
    public GameObject Foreground;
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

    public void SetAvatar(CharacterClassType pClass)
    {
        m_Avatar.spriteName = "avatar/avatar-" + pClass.ToString().ConvertName();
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
}
