/*
 * Shows the rewards granted by a redeemed gift code and applies them to the account. ReceiveReward
 * clears earlier rows, has AddReward build rows from the "goods" list, then lets the table lay
 * them out and copies the new gem and gold totals into the account. AddReward grants and displays
 * materials, soul stones and items through the current character, while gold and gem rows only
 * display.
 */
using System;
using UnityEngine;

public class GiftCodeForm : MonoSingleton<GiftCodeForm>
{
	public GameObject m_ObjRewardScroll;
	
	public GameObject m_ScrollParent;
	
	public void ReceiveReward(JSONObject codeJSON)
	{
		// Walks children from last to first so each index stays valid while rows are removed.
		for (int i = m_ScrollParent.transform.childCount - 1; i >= 0; i--)
		{
			NGUITools.Destroy(m_ScrollParent.transform.GetChild(i).gameObject);
		}
		AddReward(codeJSON["goods"]);
		// Asks the UITable to lay out the freshly added rows on its next update.
		m_ScrollParent.GetComponent<UITable>().repositionNow = true;
		
		// Sets the totals from the response rather than adding to them; the gold and gem rows
		// built in AddReward change no balance.
		Account.Instance.Gem = (int)codeJSON["gem"].f;
		Account.Instance.Gold = (int)codeJSON["gold"].f;
		PlayerPrefsX.SetBool("hasNewItem-" + Account.Instance.CurrentCharacter.CharacterID, true);
	}
	
	private void AddReward(JSONObject codeJSON)
	{
		foreach (JSONObject currJSON in codeJSON.list)
		{
			string key = currJSON["type"].str;
			switch (key) {
				case "gold":
					// Gold and gem rows pass false, so the amount appears without a leading "x".
					NGUITools.AddChild(m_ScrollParent, m_ObjRewardScroll).GetComponent<GiftCodeRewardScrollItem>().DisplayGiftcodeItem("[ff8a00]" + Localization.Get("gold bag") + "[-]", "Consume/goldpack", (int)currJSON["value"].f, false);
					continue;
				case "gem": 
					NGUITools.AddChild(m_ScrollParent, m_ObjRewardScroll).GetComponent<GiftCodeRewardScrollItem>().DisplayGiftcodeItem("[00ffff]" + Localization.Get("gem bag") + "[-]", "Consume/gempack", (int)currJSON["value"].f, false);
					continue;
				case "material": 
					// Every material in the list gets its own row, showing the number of its ids.
					for (int l = 0; l < currJSON["value"].list.Count; l++)
					{
						MiscItem material = new MiscItem();
						material = Account.Instance.CurrentCharacter.Misc.AddCharacterMaterials(currJSON["value"][l]);
						NGUITools.AddChild(m_ScrollParent, m_ObjRewardScroll).GetComponent<GiftCodeRewardScrollItem>().DisplayGiftcodeItem(material.Name.DisplayMiscName(), "Consume/Material/" + material.SpriteName.ConvertName(), currJSON["value"][l]["ids"].Count, true);
					}
					continue;
				case "soul_stone": 
					MiscItem stone = new MiscItem();
					// AddCharacterSoulStone runs once per unit: with "amount" 3 it is called three
					// times, and the row built from the last returned stone shows x3.
					for (int j = 0; j < currJSON["amount"].f; j++)
					{
						stone = Account.Instance.CurrentCharacter.Misc.AddCharacterSoulStone(currJSON["value"]);
					}
					// If "amount" is zero the loop never runs and stone stays a fresh MiscItem with
					// default fields.
					NGUITools.AddChild(m_ScrollParent, m_ObjRewardScroll).GetComponent<GiftCodeRewardScrollItem>().DisplayGiftcodeItem(stone.Name.DisplayMiscName(), "Consume/" + stone.SpriteName.ConvertName(), (int)currJSON["amount"].f, true);
					continue;
				case "item": 
					Item item = new Item();
					for (int m = 0; m < currJSON["amount"].f; m++)
					{
						item = Account.Instance.CurrentCharacter.Items.AddCharacterItem(currJSON["value"]);
					}
					NGUITools.AddChild(m_ScrollParent, m_ObjRewardScroll).GetComponent<GiftCodeRewardScrollItem>().DisplayGiftcodeItem(item.data.Name.DisplayNameWithRarity(item.Star), "Equip/" + item.data.Type + "/" + item.data.Name.ConvertName(), (int)currJSON["amount"].f, true);
					continue;
				default: break;
			}
		}
	}
}
