/*
 * Singleton experience bar for the player. Start shows the level and the fill within the current
 * level's EXP range, and attaches a level-up particle effect to the player. LevelUp refreshes
 * both, then plays a rising level-up label together with the effect.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("3War/Bars/PlayerExpBar")]
public class PlayerExpBar : MonoSingleton<PlayerExpBar>
{
    public UISprite m_Bar;
    public UILabel m_Level;
    public GameObject m_LvUp;
    public ParticleSystem m_LevelUp;

    void Start()
    {
        m_Level.text = Account.Instance.CurrentCharacter.Character.CurrentConfig.Level.ToString();
        // The fill is the share of the current level's EXP range already earned.
        m_Bar.fillAmount = (Account.Instance.CurrentCharacter.EXP - Account.Instance.CurrentCharacter.Character.CurrentConfig.MinEXP) / (Account.Instance.CurrentCharacter.Character.CurrentConfig.MaxEXP - Account.Instance.CurrentCharacter.Character.CurrentConfig.MinEXP);
        m_LevelUp = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "LevelUp", typeof(ParticleSystem))) as ParticleSystem;
        m_LevelUp.transform.parent = GameScene.Instance.getPlayer.transform;
        m_LevelUp.transform.localPosition = new Vector3(0, -0.5f, 0);
    }

    public void Adjust(float percent)
    {
        m_Bar.fillAmount = percent;
    }

    public void LevelUp(int level)
    {
        m_Bar.fillAmount = (Account.Instance.CurrentCharacter.EXP - Account.Instance.CurrentCharacter.Character.CurrentConfig.MinEXP) / (Account.Instance.CurrentCharacter.Character.CurrentConfig.MaxEXP - Account.Instance.CurrentCharacter.Character.CurrentConfig.MinEXP);
        m_Level.text = level.ToString();
        m_LvUp.SetActive(true);
        // The label starts at the player's viewport position and runs for a duration of 0.75.
        StartCoroutine(LvTextureMove(Camera.main.WorldToViewportPoint(GameScene.Instance.getPlayer.m_Transform.localPosition), 0.75F));
        m_LevelUp.Play();
    }

    IEnumerator LvTextureMove(Vector2 position, float duration)
    {
        // Each fixed step takes 0.02 off the duration and raises y by 0.005 while more than 0.25
        // remains. The label therefore rises for about 25 steps and holds for about 13 before
        // hiding.
        while (duration > 0)
        {
            if (duration > 0.25F)
            {
                position.y += 0.005F;
            }
            duration -= 0.02F;
            // Viewport coordinates are mapped into the same 1280x720 UI space as the enemy bars,
            // with x adjusted for aspect ratio.
            m_LvUp.transform.localPosition = new Vector2(position.x * (Screen.width / 1280f / (Screen.height / 720f)) * 1280, position.y * 720);
            yield return new WaitForFixedUpdate();
        }
        m_LvUp.SetActive(false);
    }
}
