/*
 * Fills one goods slot in the UI from a JSON description, choosing icon and background sprite
 * paths by its "type" field. For equipment it compares a star-scaled value with the current
 * character's equipped item in the same slot, then shows an up or down arrow and the signed
 * difference. Other types hide the arrow and clear the label.
 */
using UnityEngine;

public class BoxGoodView : MonoBehaviour
{
	public UISprite m_Bg;
	public UISprite m_Icon;
	public UISprite m_Arrow;
	public UILabel m_LbChange;

	public void SetGood(JSONObject goodJSON)
	{
		// A type not listed here changes nothing, so the slot keeps whatever sprites, arrow and
		// label it showed before.
		switch (goodJSON["type"].str)
		{
		case "gold":
		case "gem":
		case "honor":
			// The type name doubles as the sprite prefix, so "gem" gives "Consume/gempack".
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
			string itemType = goodJSON["item_type"].str;
			m_Icon.spriteName = "Equip/" + itemType + "/" + goodJSON["name"].str.ConvertName();
			int star = (int)goodJSON["star"].f;
			string spriteName = Extensions.ConvertStarToRarityNoColor(star).ConvertName();
			// The lowest rarity has no background of its own and borrows the common one.
			if (spriteName == "trash")
			{
				spriteName = "common";
			}
			m_Bg.spriteName = "Layout/bg-item-slot-" + spriteName;
			// Each star above one adds 10%: a main_indicator of 100 at star 3 gives 100 * 1.2 =
			// 120.
			float newValue = goodJSON["main_indicator"].f * (1f + (star - 1) * 0.1f);
			// Stays 0 for an item_type not listed below, so any positive value shows as an
			// upgrade.
			float equippedValue = 0f;
			switch (itemType)
			{
			case "weapon":
				equippedValue = Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped.GetItemValue();
				break;
			case "armor":
				equippedValue = Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped.GetItemValue();
				break;
			case "amulet":
				equippedValue = Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped.GetItemValue();
				break;
			case "helmet":
				equippedValue = Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped.GetItemValue();
				break;
			case "shoes":
				equippedValue = Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped.GetItemValue();
				break;
			}
			m_Arrow.gameObject.SetActive(true);
			// Equal values fall to the else branch and show as a downgrade, with the arrow flipped
			// and red.
			m_Arrow.flip = (newValue > equippedValue) ? UISprite.Flip.Nothing : UISprite.Flip.Vertically;
			m_Arrow.color = ((newValue > equippedValue) ? Color.cyan : Color.red);
			// The difference is cast to int, truncating toward zero: 120 against 95.5 shows 24 in
			// cyan, wrapped in NGUI colour tags.
			m_LbChange.text = (((newValue > equippedValue) ? "[01f0ff]" : "[ff0000]") + (int)(newValue - equippedValue) + "[-]");
			break;
		}
		case "avatar":
			// Avatar icons are grouped by the current character's class, not by any field in the
			// JSON.
			m_Icon.spriteName = "Equip/avatar/" + Account.Instance.CurrentCharacter.ClassType.ToString().ConvertName() + "/" + goodJSON["name"].str.ConvertName();
			m_Bg.spriteName = "Layout/bg-item-slot-legend";
			m_Arrow.gameObject.SetActive(false);
			m_LbChange.text = string.Empty;
			break;
		}
	}
}
