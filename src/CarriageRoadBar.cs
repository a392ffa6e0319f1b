/*
 * Moves a carriage marker along a track that spans the road background's width less 64 units,
 * centred on zero.
 */
using UnityEngine;

[AddComponentMenu("3War/Bars/CarriageRoadBar")]
public class CarriageRoadBar : MonoSingleton<CarriageRoadBar> {

    public Transform m_Carriage;
    public UISprite m_BG;

    private float m_CarriageStartPos;

    void Awake()
    {
        // Left end of the track, e.g. a 464-wide background gives -200.
        m_CarriageStartPos = -(m_BG.localSize.x - 64f) / 2;
    }

    public void Adjust(float percent)
    {
        if (percent < 0) percent = 0;
        else if (percent > 100) percent = 100;
        m_Carriage.localPosition = new Vector2(m_CarriageStartPos + (m_BG.localSize.x - 64f) * (1 - percent), 0); 
    }
}
