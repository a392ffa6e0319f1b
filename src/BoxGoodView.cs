using UnityEngine;

public class BoxGoodView : MonoBehaviour
{
	public UISprite m_Bg;
	public UISprite m_Icon;
	public UISprite m_Arrow;
	public UILabel m_LbChange;

	public void SetGood(JSONObject goodJSON)
	{
		switch (goodJSON["type"].str)
		{
		case "gold":
		case "gem":
		case "honor":
			m_Icon.spriteName = "Consume/" + goodJSON["type"].str + "pack";
			m_Bg.spriteName = "Layout/bg-item-slot-uncommon";
			m_Arrow.gameObject.SetActive(false);
			m_LbChange.text = string.Empty;
			break;
		case "material":
			m_Icon.spriteName = "Consume/Material/" + goodJSON["name"].str.ConvertName();
			m_Bg.spriteName = "Layout/bg-item-slot-uncommon";
			m_Arrow.gameObject.SetActive(false);
			m_LbChange.text = string.Empty;
			break;
		case "soul_stone":
			m_Icon.spriteName = "Consume/soulstone";
			m_Bg.spriteName = "Layout/bg-item-slot-uncommon";
			m_Arrow.gameObject.SetActive(false);
			m_LbChange.text = string.Empty;
			break;
		case "item":
		{
			string value2 = goodJSON["item_type"].str;
			m_Icon.spriteName = "Equip/" + value2 + "/" + goodJSON["name"].str.ConvertName();
			int num = (int)goodJSON["star"].f;
			string spriteName = Extensions.ConvertStarToRarityNoColor(num).ConvertName();
			// Trash rarity uses the common frame.
			if (spriteName == "trash")
			{
				spriteName = "common";
			}
			m_Bg.spriteName = "Layout/bg-item-slot-" + spriteName;
			// Main stat grows 10% per star above one, so 100 at 4 stars gives 130; 1 star leaves
			// it unchanged.
			float num2 = goodJSON["main_indicator"].f * (1f + (float)(num - 1) * 0.1f);
			// An item_type outside the five cases compares against 0.
			float num3 = 0f;
			switch (value2)
			{
			case "weapon":
				num3 = Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped.GetItemValue();
				break;
			case "armor":
				num3 = Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped.GetItemValue();
				break;
			case "amulet":
				num3 = Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped.GetItemValue();
				break;
			case "helmet":
				num3 = Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped.GetItemValue();
				break;
			case "shoes":
				num3 = Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped.GetItemValue();
				break;
			}
			m_Arrow.gameObject.SetActive(true);
			// A tie counts as a loss: equal values flip the arrow down and colour it red.
			m_Arrow.flip = (num2 > num3) ? UISprite.Flip.Nothing : UISprite.Flip.Vertically;
			m_Arrow.color = ((num2 > num3) ? Color.cyan : Color.red);
			// NGUI colour tags; the int cast truncates toward zero, so a loss of 0.7 shows as red
			// 0.
			m_LbChange.text = (((num2 > num3) ? "[01f0ff]" : "[ff0000]") + (int)(num2 - num3) + "[-]");
			break;
		}
		case "avatar":
			// Avatar icons sit under the current character's class folder.
			m_Icon.spriteName = "Equip/avatar/" + Account.Instance.CurrentCharacter.ClassType.ToString().ConvertName() + "/" + goodJSON["name"].str.ConvertName();
			m_Bg.spriteName = "Layout/bg-item-slot-legend";
			m_Arrow.gameObject.SetActive(false);
			m_LbChange.text = string.Empty;
			break;
		}
	}
}
