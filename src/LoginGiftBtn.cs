/*
 * Button that adds a login gift panel under m_LoginGiftParent on each click and hides the
 * m_Exclamination marker.
 */
using UnityEngine;

public class LoginGiftBtn : MonoBehaviour {

	public GameObject m_Exclamination;
	public GameObject m_LoginGiftPanel;
	public GameObject m_LoginGiftParent;
	private bool clicked = false;
	void OnClick ()
	{
		NGUITools.AddChild (m_LoginGiftParent, m_LoginGiftPanel);
		m_Exclamination.SetActive (false);
		clicked = true;
	}
}
