/*
 * Health bar that follows an enemy on screen. After being disabled it stays hidden until the next
 * Adjust. Every Update it maps the enemy's viewport position into a 1280x720 UI space.
 */
using UnityEngine;

[AddComponentMenu("3War/Bars/EnemyHealthBar")]
public class EnemyHealthBar : Bar
{
    public Transform Enemy { set { m_Enemy = value; } }

    private Transform m_Enemy;
    private UISprite m_BG;
    bool isEnable = false;

    private static Camera m_Cam;
    private static int m_Width;
    private static int m_Height;

    protected override void Awake()
    {
        base.Awake();

        // Camera and screen size are cached once in static fields shared by every bar.
        if (m_Cam == null)
        {
            m_Cam = Camera.main;
            m_Width = Screen.width;
            m_Height = Screen.height;
        }

        m_FG = GetComponent<UISprite>();
        m_BG = m_Trans.GetChild(0).GetComponent<UISprite>();

        Adjust(100);
    }

    void Start()
    {
        m_Trans.localScale = Vector3.one;
    }

    void OnDisable()
    {
        isEnable = false;

        m_FG.enabled = false;
        m_BG.enabled = false;
    }

    void Update()
    {
        Vector2 screenXY = m_Cam.WorldToViewportPoint(m_Enemy.position);
        // x is scaled by the screen's aspect relative to 1280x720, e.g. a 1920x1080 screen puts
        // the right edge at 1280. y is raised by 0.035 viewport units.
        screenXY.x *= (((float)m_Width / 1280) / ((float)m_Height / 720)) * 1280;
        screenXY.y = (screenXY.y + 0.035f) * 720;
        m_Trans.localPosition = screenXY;
    }

    public override void Adjust(float percent)
    {
        base.Adjust(percent);
        if (!isEnable)
        {
            isEnable = true;

            m_FG.enabled = true;
            m_BG.enabled = true;
        }
    }
}
