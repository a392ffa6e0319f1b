/*
 * Fires the active skill at m_Order when clicked, but only while the game state is Running. Awake
 * caches the tween and sprite on the same object.
 */
using UnityEngine;

[AddComponentMenu("3War/UI/SkillButton")]
public class SkillButton : MonoBehaviour
{
    public int m_Order;

    [HideInInspector]
    public UITweener m_Tween;
    [HideInInspector]
    public UISprite m_Sprite;

    void Awake()
    {
        m_Tween = GetComponent<UITweener>();
        m_Sprite = GetComponent<UISprite>();
    }

    void OnClick()
    {
        if (GameScene.Instance.State == GameState.Running)
        {
            PlayerSkillController.Instance.UseSkill(m_Order);
        }
    }
}
