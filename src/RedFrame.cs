/*
 * Shows a renderer for half a second when Play is called while the renderer is not visible.
 */
using UnityEngine;
using System.Collections;

public class RedFrame : MonoSingleton<RedFrame>
{
    public Renderer m_Rend;
	
	public void Play()
    {
        if (!m_Rend.isVisible)
        {
            m_Rend.enabled = true;
            StartCoroutine(Hide());
        }
    }

    IEnumerator Hide()
    {
        yield return new WaitForSeconds(0.5f);
        m_Rend.enabled = false;
    }
}
