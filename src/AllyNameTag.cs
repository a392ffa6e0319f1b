/*
 * Keeps a label placed just above a head transform by projecting it through the main camera into
 * viewport space and scaling it each frame. SetName must run before Update reads m_HeadPos.
 */
using UnityEngine;

public class AllyNameTag : MonoBehaviour
{
	private Transform m_Trans, m_HeadPos;

	private UILabel m_NameTag;

	/// <summary>
	/// Static, so the camera and screen size come from whichever instance wakes first, and later
	/// screen changes are not seen.
	/// </summary>
	private static Camera m_Cam;
	private static int m_Width, m_Height;

	void Awake ()
	{
		if(m_Cam == null)
		{
			m_Cam = Camera.main;
			m_Width = Screen.width;
			m_Height = Screen.height;
		}
		m_Trans = transform;
		m_NameTag = GetComponent<UILabel>();
	}

	void Start ()
	{
		m_Trans.localScale = Vector3.one;
	}

	public void SetName(Transform head, string name)
	{
		m_HeadPos = head;

		m_NameTag.text = name;
	}

	public void SetParent(Transform par)
	{
		m_Trans.parent = par;
	}

	void Update ()
	{
		Vector2 viewportPos = m_Cam.WorldToViewportPoint(m_HeadPos.position);
		// Example: at 2560x1080, 2/1.5*1280 ≈ 1707, so viewport x 0.5 gives about 853.
		viewportPos.x *= (m_Width / (float)(1280)) / (m_Height / (float)(720)) * 1280;
		viewportPos.y = ((viewportPos.y) + 0.06f) * 720;
		m_Trans.localPosition = viewportPos;
	}
}
