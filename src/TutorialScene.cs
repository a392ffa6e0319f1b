/*
 * Shows five tutorial pages in turn, each pairing sprite "1" to "5" with one '~'-separated part of
 * a localized string. The first page appears 4 s after Start, and each NextTut hides the page and
 * shows the next one 7 s later.
 */
using UnityEngine;
using System.Collections;

public class TutorialScene : MonoSingleton<TutorialScene>
{
    public UISprite m_Image;
    public UILabel m_Label;

    private int m_ScriptOrder;
    private string[] m_Scripts;

    void Start()
    {
        m_ScriptOrder = 0;
        m_Scripts = Localization.Get("tutorial-scene-1").Split('~');
        StartCoroutine(ActivateTut(4f));
    }
    void SetActive(bool value)
    {
        m_Image.gameObject.SetActive(value);
    }
    IEnumerator ActivateTut(float delay)
    {
        yield return new WaitForSeconds(delay);
        m_Image.spriteName = (m_ScriptOrder + 1).ToString();
        m_Label.text = m_Scripts[m_ScriptOrder];
        if (!m_Image.gameObject.activeSelf)
        {
            SetActive(true);
        }
    }
    public void NextTut()
    {
        SetActive(false);
        m_ScriptOrder++;
        // After the fifth page the skill arrow is enabled and this object is destroyed.
        if (m_ScriptOrder < 5)
        {
            StartCoroutine(ActivateTut(7f));
        }
        else
        {
            TutSkillArrow.Instance.Enable(true);
            Destroy(gameObject);
        }
    }
}
