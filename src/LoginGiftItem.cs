/*
 * Fills one gift cell. The icon sprite name comes from the gift's name, or its type when the name
 * is null, with spaces removed and lowercased; "Soul Stone" gives "icon-soulstone".
 */
using UnityEngine;

public class LoginGiftItem : MonoBehaviour {

	public UISprite m_Icon;
	public UILabel m_Amount;
	public UILabel m_Day;
	public GameObject m_Mask;
	public GameObject m_Grow;

	public void PopulateLoginGift(LoginGiftStruct lgs) {
		if (lgs.Name != null) {
			m_Icon.spriteName = "icon-" + lgs.Name.Replace(" ", string.Empty).ToLower();
		}
		else {
			m_Icon.spriteName = "icon-" + lgs.Type.Replace(" ", string.Empty).ToLower();
		}
		m_Amount.text = "x" + lgs.Amount;
		// Past days get a plain cyan label, later days a gold label plus the mask, and the current
		// day glows if it can still be claimed and is masked otherwise.
		if (lgs.Day < Account.Instance.loginGiftDay) {
			m_Day.text = "[00ffde]" + Localization.Get("Day") + " " + lgs.Day + "[-]";
		}
		else if (lgs.Day > Account.Instance.loginGiftDay) {
			m_Day.text = "[ffcc00]" + Localization.Get("Day") + " " + lgs.Day + "[-]";
			m_Mask.SetActive(true);
		}
		else {
			m_Day.text = "[00ffde]" + Localization.Get("Day") + " " + lgs.Day + "[-]";
			if (Account.Instance.canReceiveLoginGift) {
				m_Grow.SetActive(true);
			}
			else {
				m_Mask.SetActive(true);
			}
		}
	}
}
