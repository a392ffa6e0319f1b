/*
 * Fills one reward row with an icon, a name and a yellow amount, prefixed with "x" when hasX is
 * true, so 5 shows "x5" or "5".
 */
using UnityEngine;

public class GiftCodeRewardScrollItem : MonoBehaviour
{
	public UISprite m_Icon;
	
	public UILabel m_LbAmount;
	
	public UILabel m_LbName;
	
	public void DisplayGiftcodeItem(string itemName, string spriteName, int amount, bool hasX = true)
	{
		m_Icon.spriteName = spriteName;
		m_LbName.text = itemName;
		if (hasX)
		{
			m_LbAmount.text = "[ffff00]x" + amount + "[-]";
		}
		else
		{
			m_LbAmount.text = "[ffff00]" + amount.ToString() + "[-]";
		}
	}
}
