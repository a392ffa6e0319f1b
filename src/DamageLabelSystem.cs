/*
 * Shows pooled damage labels that rise on screen from a world position and then return to the
 * pool. GenerateLabel spawns and sizes one label, and Move animates it, converting the world point
 * through ConvertPosition at each step.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// This system can instantiate the damage label when attack by the player and monster
/// </summary>
[AddComponentMenu("3War/Systems/DamageLabelSystem")]
public class DamageLabelSystem : MonoSingleton<DamageLabelSystem>
{
	public UILabel m_DamLabel;
	public Transform m_Container;
	/// <summary>
	/// Camera and screen size are static and are captured once, by the first instance's Awake.
	/// </summary>
	private static Camera m_Cam;
	private static int m_Width, m_Height;

	private float MoveConstant = 0.0035f;
	private float MoveTimer = 0.5f;
	private float ExistTimer = 0.6f;

	private static int DEFAULT_SIZE = 22;
	void Awake()
	{
		if (m_Cam == null)
        {
			m_Cam = Camera.main;
            m_Width = Screen.width;
			m_Height = Screen.height;
		}
	}

    /// <summary>
    /// This method is generating the label of damage for target to the camera.
    /// </summary>
    /// <param name="damage">Damage.</param>
    /// <param name="pos">Pos.</param>
    /// <param name="sizeFactor">Size factor.</param>
    public void GenerateLabel(string damage, Vector3 pos, float sizeFactor = 1f)
	{
        UILabel damageLabel = PoolManager.Spawn(m_DamLabel.gameObject).GetComponent<UILabel>();
		damageLabel.text = damage;
        damageLabel.fontSize = (int)(DEFAULT_SIZE * sizeFactor);

		StartCoroutine(Move(damageLabel.transform, pos));
	}

    IEnumerator Move(Transform label, Vector3 initPosition)
    {
        float Duration = 0;
        label.parent = m_Container;
        label.localPosition = ConvertPosition(initPosition);
        while(Duration < ExistTimer)
        {
            Duration += Time.fixedDeltaTime;

            Vector2 pos = ConvertPosition(initPosition);
            // The world point is reconverted at each step, so the label follows camera motion. The
            // rise stops after 0.5 s while the label stays until 0.6 s; with a 0.02 s step the
            // rise tops out at 0.0035 × 25 × 720 = 63 units.
            float moveTime = Mathf.Min(Duration, MoveTimer);
            pos.y += MoveConstant * (moveTime / Time.fixedDeltaTime) * 720f;
            label.localPosition = pos;

            yield return new WaitForFixedUpdate();
        }
        PoolManager.Despawn(label.gameObject);
    }

    Vector2 ConvertPosition(Vector3 position)
    {
        Vector2 viewportPos = m_Cam.WorldToViewportPoint(position);
        // This reduces to aspect × 720 for x and 720 for y, mapping the viewport onto a 720-high
        // space; 1920 × 1080 gives x from 0 to 1280.
        viewportPos.x *= m_Width / 1280f / (m_Height / 720f) * 1280f;
        viewportPos.y *= 720f;
        return viewportPos;
    }
}
