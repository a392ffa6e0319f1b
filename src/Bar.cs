/*
 * Base for bars. Awake caches the transform for SetParent, and Adjust writes fillAmount to m_FG,
 * which subclasses must assign first.
 */
using UnityEngine;

[AddComponentMenu("3War/Bars/Bar")]
public class Bar : MonoBehaviour
{
    protected UISprite m_FG;

    protected Transform m_Trans;

    protected virtual void Awake()
    {
        m_Trans = transform;
    }

    public void SetParent(Transform par)
    {
        m_Trans.parent = par;
    }

    public virtual void Adjust(float percent)
    {
        m_FG.fillAmount = percent;
    }
}
