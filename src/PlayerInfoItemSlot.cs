/*
 * Drives one equipment slot icon on the player info screen. All slots share one static character,
 * which any player-info broadcast sets and which is nulled when a slot is destroyed, so the next
 * Start falls back to the current character. Reset reads the equipped piece for m_SlotType and
 * hands it to UpdateItemSlot, which sets the icon and rarity background; a click opens the item or
 * avatar info.
 */
using System;
using UnityEngine;

public class PlayerInfoItemSlot : MonoBehaviour
{
	/// <summary>
	/// Expected to be "amulet", "armor", "weapon", "helmet", "shoes" or "avatar"; any other value
	/// leaves Reset and OnClick doing nothing.
	/// </summary>
	public string m_SlotType;

	public static CharacterStruct m_Character;

	private UISprite m_Bg;

	private UIToggle m_Toggle;

	private void Start()
	{
		Messenger.AddListener<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, SetCharacter);
		Messenger.AddListener<Item, AvatarItem>(Constants.NOTIFICATION_PLAYER_SLOT_ITEM, UpdateItemSlot);
		Messenger.AddListener(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET, Reset);
		Messenger.AddListener(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_UNSELECT, UnSelect);
		if (m_Character == null)
		{
			m_Character = Account.Instance.CurrentCharacter;
		}
		// Requires a child named "bg" holding a UISprite for the rarity background.
		m_Bg = transform.FindChild("bg").GetComponent<UISprite>();
		m_Toggle = base.GetComponent<UIToggle>();
		Reset();
	}

	private void OnDestroy()
	{
		m_Character = null;
	}

	private void SetCharacter(CharacterStruct character)
	{
		m_Character = character;
		Reset();
	}

	private void UpdateItemSlot(Item itemData, AvatarItem avatarData)
	{
		// Reset reaches this branch when the slot's equipment is empty, so the icon is cleared.
		if (itemData == null && avatarData == null)
		{
			GetComponent<UISprite>().spriteName = string.Empty;
		}
		else
		{
			if (itemData != null)
			{
				// Item broadcasts reach every slot, so only the slot whose type matches the item
				// changes.
				if (!itemData.data.Type.Equals(m_SlotType))
				{
					return;
				}
				GetComponent<UISprite>().spriteName = "Equip/" + m_SlotType + "/" + itemData.data.Name.ConvertName();
				string spriteName = itemData.Star.ConvertStarToRarityNoColor().ConvertName();
				// Trash rarity reuses the common background, giving "Layout/bg-item-slot-common".
				if (spriteName == "trash")
				{
					spriteName = "common";
				}
				m_Bg.spriteName = "Layout/bg-item-slot-" + spriteName;
			}
			else if (avatarData != null && m_SlotType.Equals("avatar"))
			{
				// Avatars change only the avatar slot and always use the legend background.
				GetComponent<UISprite>().spriteName = "Equip/avatar/" + avatarData.CharClass.ToString().ConvertName() + "/" + avatarData.SpriteName;
				m_Bg.spriteName = "Layout/bg-item-slot-legend";
			}
		}
	}

	private void Reset()
	{
		switch (m_SlotType)
		{
		case "amulet":
			UpdateItemSlot(m_Character.Items.CharacterAmuletEquipped, null);
			break;
		case "armor":
			UpdateItemSlot(m_Character.Items.CharacterArmorEquipped, null);
			break;
		case "weapon":
			UpdateItemSlot(m_Character.Items.CharacterWeaponEquipped, null);
			break;
		case "helmet":
			UpdateItemSlot(m_Character.Items.CharacterHelmetEquipped, null);
			break;
		case "shoes":
			UpdateItemSlot(m_Character.Items.CharacterShoesEquipped, null);
			break;
		case "avatar":
			UpdateItemSlot(null, m_Character.Items.CharacterAvatarEquipped);
			break;
		}
	}

	private void OnClick()
	{
		Item itemData = null;
		switch (m_SlotType)
		{
		case "amulet":
			itemData = m_Character.Items.CharacterAmuletEquipped;
			break;
		case "armor":
			itemData = m_Character.Items.CharacterArmorEquipped;
			break;
		case "weapon":
			itemData = m_Character.Items.CharacterWeaponEquipped;
			break;
		case "helmet":
			itemData = m_Character.Items.CharacterHelmetEquipped;
			break;
		case "shoes":
			itemData = m_Character.Items.CharacterShoesEquipped;
			break;
		case "avatar":
			ItemInfoView.Instance.SetAvatarInfo(m_Character.Items.CharacterAvatarEquipped);
			return;
		}
		if (itemData == null)
		{
			return;
		}
		ItemInfoView.Instance.SetItemInfo(itemData);
	}
	
	private void UnSelect()
	{
		m_Toggle.value = false;
	}
}
