/*
 * Shows an item next to its next-grade version and lets the player buy evolution materials and
 * evolve the item through server requests. SetItemEvolve must run first: it stores the item,
 * derives the evolved preview and its cost, and fills m_Materials so that slot i matches icon i.
 * BuyMaterials and EvolveItem read that shared state and confirm with the server before changing
 * local materials, money, bag slots and quest progress. After a successful evolution the panel
 * rebuilds its preview from the upgraded item, so the player can evolve again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EvolutionPanel : MonoSingleton<EvolutionPanel> {

	public Transform m_OriginalObj, m_EvolvedObj;
	public UILabel m_LbCost;
	/// <summary>
	/// One icon per material slot; each icon needs a child named "lb-material-amount" for its
	/// owned/required count.
	/// </summary>
	public UISprite[] m_MaterialIcons;
	private Item m_Item, m_EvolvedItem;
	private MiscItem[] m_Materials;
	private UILabel[] m_LbAmountMaterials;
	/// <summary>
	/// Cost of evolving m_Item into m_EvolvedItem, set by GenerateNextGradeItem and charged after a
	/// successful evolve.
	/// </summary>
	private int m_Cost;
	/// <summary>
	/// Holds the value last passed to SetActive.
	/// </summary>
	bool isActive = false;

	/// <summary>
	/// Toggles the children rather than this object, so the singleton component itself stays active
	/// and reachable.
	/// </summary>
	public void SetActive(bool active) {
		isActive = active;
		foreach (Transform child in transform) {
			child.gameObject.SetActive(active);
		}
	}
	
	/// <summary>
	/// Order matters: m_Item has to be set before the preview and info calls, which all read it.
	/// </summary>
	public void SetItemEvolve(Item item) {
		SetActive(true);
		m_Item = item;
		GenerateNextGradeItem(item);
		SetOriginalItemInfo();
		SetEvolvedItemInfo();
		m_Materials = new MiscItem[m_MaterialIcons.Length];
		m_LbAmountMaterials = new UILabel[m_MaterialIcons.Length];
		int j = 0;
		// Matching materials fill slots in AllMaterials order, so slot j is the j-th material that
		// lists this item's type.
		for (int i=0; i<ModelMiscItem.AllMaterials.Count; i++) {
			if (ModelMiscItem.AllMaterials[i].ItemTypes.Contains(m_Item.data.Type)) {
				m_Materials[j] = ModelMiscItem.AllMaterials[i];
				j++;
			}
		}
		for (int i=0; i<m_MaterialIcons.Length; i++) {
			m_LbAmountMaterials[i] = m_MaterialIcons[i].transform.FindChild("lb-material-amount").GetComponent<UILabel>();
			m_MaterialIcons[i].spriteName = "Consume/Material/" + m_Materials[i].SpriteName.ConvertName();
			if (Account.Instance.CurrentCharacter.Misc.CharacterMaterials.ContainsKey(m_Materials[i])) {
				// Label shows owned/required, e.g. "2/5" when the character holds 2 of a material
				// and the item needs 5.
				m_LbAmountMaterials[i].text = Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]].Count + "/" + m_Item.data.AmountEvolutionMaterial;
			} else {
				m_LbAmountMaterials[i].text = "0/" + m_Item.data.AmountEvolutionMaterial;
			}
		}
	}
	
	/// <summary>
	/// Buys only the shortfall for one slot. For example, with 5 required, 2 owned and a price of
	/// 10, the prompt offers 3 for 30.
	/// </summary>
	public void BuyMaterials (int order) {
		int amount;
		if (Account.Instance.CurrentCharacter.Misc.CharacterMaterials.ContainsKey(m_Materials[order])) {
			amount = Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[order]].Count;
		} else {
			amount = 0;
		}
		// A slot that already holds the required amount is refused before any dialog appears.
		if (amount >= m_Item.data.AmountEvolutionMaterial) {
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Cannot buy more"));
			return;
		}
		Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, 
			 Localization.Get("Are you sure to buy") + " [ffee99]" + (m_Item.data.AmountEvolutionMaterial - amount) + "[-] [00e32b]" + 
			m_Materials[order].Name + "[-] " + Localization.Get("by") + " [66f7e3]" + (m_Materials[order].Price * (m_Item.data.AmountEvolutionMaterial - amount)) + " " + Localization.Get("gems") + "[-]?", 
			delegate() {
				// The captured amount fixes the bought quantity at the time the prompt was shown.
				BuyMaterialsRequest(order, amount);
			});
	}
	
	void BuyMaterialsRequest(int order, int amount) {
		// IDs of the HAS_GEM quests are sent with the purchase, and the same list is used
		// afterwards to update their progress.
		System.Collections.ArrayList templateQuest = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GEM);
		JSONObject questJSON = JSONObject.arr;
		foreach (Quest quest in templateQuest) {
			JSONObject tempQuestJSON = new JSONObject();
			tempQuestJSON.AddField("quest_id", quest.ID);
			questJSON.Add(tempQuestJSON);
		}
		MonoSingleton<ServerHelper>.Instance.BuyMaterial(Account.Instance.CurrentCharacter.CharacterID, 
			m_Materials[order].ID, 
			m_Item.data.AmountEvolutionMaterial - amount,  
			questJSON,
			(JSONObject requestJSON, string error) => {
				if (error != null) {
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate {
						// Retrying resends the same slot and quantity.
						BuyMaterialsRequest(order, amount);
					});
					return;
				}
				Debug.LogWarning(requestJSON);
				if (requestJSON["status"].str != "success") {
					// A rejected request sets ForceStopRequesting and shows the server's error
					// text, and nothing local changes.
					MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					return;
				}
				// Only the first entry of "materials" is applied. The charge is the price times
				// the number of ids the server returned in that entry.
				MiscItem item = Account.Instance.CurrentCharacter.Misc.AddCharacterMaterials(requestJSON["materials"][0]);
				MonoSingleton<BagSys>.Instance.AddMisc(item);
				if (item.Currency == "gold") {
					Account.Instance.Gold -= item.Price * requestJSON["materials"][0]["ids"].Count;
				} else {
					Account.Instance.Gem -= item.Price * requestJSON["materials"][0]["ids"].Count;
				}
				Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
				Analytics.gua.sendItemHit("Hellgate", item.SpriteName, item.Price, requestJSON["materials"][0]["ids"].list.Count, null, "material", item.Currency);
				m_LbAmountMaterials[order].text = Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[order]].Count + "/" + m_Item.data.AmountEvolutionMaterial;
				foreach (JSONObject questLocal in questJSON.list) {
					// Each listed quest is updated with its "quest_progress" value when present,
					// otherwise with 0.
					MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(questLocal["quest_id"].str, questLocal.HasField("quest_progress") ? (int)questLocal["quest_progress"].f : 0);
				}
			});
	}

	/// <summary>
	/// Sends the first AmountEvolutionMaterial ids of each slot's stack. The array is sized for
	/// three slots, so an amount of 5 gives 15 comma-joined ids.
	/// </summary>
	public void EvolveItem () {
		string[] materialIds = new string[m_Item.data.AmountEvolutionMaterial * 3];
		int j = 0;
		for (int i=0; i<m_Materials.Length; i++) {
			// Any slot that is missing or short aborts the evolve before a request is made.
			if (!Account.Instance.CurrentCharacter.Misc.CharacterMaterials.ContainsKey(m_Materials[i])) {
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Evolve not enough material"));
				return;
			}
			if (Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]].Count < m_Item.data.AmountEvolutionMaterial) {
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Evolve not enough material"));
				return;
			}
			for (int k=0; k<m_Item.data.AmountEvolutionMaterial; k++) {
				materialIds[j] = Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]][k];
				j++;
			}
		}
		// The level check applies only when the item open in ForcePanel is equipped; an unequipped
		// item can evolve beyond the character's level.
		if (MonoSingleton<ForcePanel>.Instance.getItem.IsEquipped && Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < m_EvolvedItem.data.LevelRequired) {
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Not enough level equip evolve"));
			return;
		}
		
		string materialSequence = string.Join(",", materialIds);
		
        JSONObject questJSON = JSONObject.arr;
		// HAS_GOLD quests travel with this request, unlike the HAS_GEM quests sent when buying
		// materials.
		System.Collections.ArrayList templateQuest = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD);
		foreach (Quest quest in templateQuest) {
			JSONObject tempQuestJSON = new JSONObject();
			tempQuestJSON.AddField("quest_id", quest.ID);
			questJSON.Add(tempQuestJSON);
		}				
		
		MonoSingleton<ServerHelper>.Instance.EvolveItem(Account.Instance.CurrentCharacter.CharacterID, m_Item.ID, materialSequence, questJSON, delegate(JSONObject requestJSON, string error) {
			if (error != null) {
				Messenger.Broadcast<string, System.Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("Connection to server failed"), delegate {
					// Retrying reruns the whole method, so the material and level checks are
					// repeated.
					EvolveItem ();
				});
				return;
			}
			if (requestJSON ["status"].str != "success") {
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON ["errors"].str);
				return;
			}
			
			//remove materials from bagsys - characterMaterial
			for (int i=0; i<m_Materials.Length; i++) {
				for (int n=0; n<m_Item.data.AmountEvolutionMaterial; n++) {
					// Consumed ids are removed from the front of each stack, the same ones that
					// were sent. The bag slot name is the prefix, the price padded to six digits,
					// a space and the stack's current first id.
					string slotName = Constants.ITEM_PREFIX_MATERIAL + m_Materials[i].Price.ToString("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]][0];
					Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]].RemoveAt(0);
					// Scans bag children from last to first. The first slot with a matching name
					// is refreshed if its stack still has ids, and destroyed otherwise.
					for (int k=MonoSingleton<BagSys>.Instance.m_ScrollParent.transform.childCount - 1; k>=0; k--) {
						var slot = MonoSingleton<BagSys>.Instance.m_ScrollParent.transform.GetChild(k).gameObject;
						if (slot.name == slotName) {
							if (Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]].Count > 0) {
								slot.GetComponent<ItemSlotView> ().SetMiscData (m_Materials[i], ItemSlotStage.Bag);
							} else {
								NGUITools.Destroy (slot);
							}
							break;
						}
					}
					// An emptied stack is dropped, as selling in BagSys does, so the bag stops counting it.
					if (Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]].Count == 0) {
						Account.Instance.CurrentCharacter.Misc.CharacterMaterials.Remove(m_Materials[i]);
					}
					MonoSingleton<BagSys>.Instance.UpdateItemSlotCap ();
					MonoSingleton<BagSys>.Instance.m_ScrollParent.GetComponent<UIGrid> ().repositionNow = true;
				}
			}
			Analytics.gua.sendEventHit (Account.Instance.ID, Constants.ANALYTICS_ACTION_ITEM_EVOLVE, m_Item.data.Type + " " + m_Item.data.Name + 
											" *" + m_Item.Star + " => " + m_EvolvedItem.data.Name + " *" + m_EvolvedItem.Star);

			// The item takes the type and EXP the server returns. The currency check below
			// therefore reads the new type's CurrencyType.
			m_Item.data = ModelItem.GetItemByID(requestJSON["item"]["item_type_id"].str);
			m_Item.EXP = (int)requestJSON["item"]["exp"].f;
			for (int i=0; i<m_Materials.Length; i++) {
				// Labels are recomputed against the new type's required amount, and a removed
				// stack shows 0.
				m_LbAmountMaterials[i].text = (Account.Instance.CurrentCharacter.Misc.CharacterMaterials.ContainsKey(m_Materials[i]) ? Account.Instance.CurrentCharacter.Misc.CharacterMaterials[m_Materials[i]].Count : 0) + "/" + m_Item.data.AmountEvolutionMaterial;
			}
			if (m_Item.data.CurrencyType == "gold") {
				// m_Cost must be charged before GenerateNextGradeItem below replaces it with the
				// next step's cost.
				Account.Instance.Gold -= m_Cost;
			} else {
				Account.Instance.Gem -= m_Cost;
			}
			Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
			Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
			// Rebuilds the preview from the upgraded item for the following grade.
			GenerateNextGradeItem(m_Item);
			SetOriginalItemInfo();
			SetEvolvedItemInfo();
			
			foreach (JSONObject questLocal in questJSON.list) {
				MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(questLocal["quest_id"].str, questLocal.HasField("quest_progress") ? (int)questLocal["quest_progress"].f : 0);
			}
		});
	}
	
	public void OnClickOut() {
		// Resets ForcePanel before hiding this panel's children.
		MonoSingleton<ForcePanel>.Instance.ResetPanel();
		SetActive(false);
	}

	/// <summary>
	/// Builds the preview as a copy of the item with half its EXP, using integer division (7
	/// becomes 3), and the next entry in the matching type list.
	/// </summary>
	void GenerateNextGradeItem(Item item) {
		m_EvolvedItem = new Item(item);
		m_EvolvedItem.EXP = item.EXP / 2;
		List<ItemType> itemTypes = new List<ItemType>();
		switch (m_EvolvedItem.data.Type) {
			case "weapon": itemTypes = ModelItem.WeaponType; break;
			case "armor": itemTypes = ModelItem.ArmorType; break;
			case "amulet": itemTypes = ModelItem.AmuletType; break;
			case "helmet": itemTypes = ModelItem.HelmetType; break;
			case "shoes": itemTypes = ModelItem.ShoesType; break;
			default: Debug.LogWarning("Invalid item Type: " + m_EvolvedItem.data.Type + " id: " + m_EvolvedItem.data.ID); break;
		}
		int i = itemTypes.IndexOf(item.data);
		// When the item is last in its list, or the next entry belongs to another character class,
		// i is stepped back so i+1 points at the item itself. The preview then shows the same
		// type. For example, index 4 of 5 entries gives itemTypes[4].
		if (i == itemTypes.Count - 1 || itemTypes[i].CharacterClass != itemTypes[i+1].CharacterClass) {
			i--;
		}
		m_EvolvedItem.data = itemTypes[i+1];
		// The cost comes from the evolved type's required level. It is shown in red when it
		// exceeds the account's gold.
		m_Cost = Constants.EVOLVE_ITEM_COST(m_EvolvedItem.data.LevelRequired);
		if (m_Cost <= Account.Instance.Gold) {
			m_LbCost.text = m_Cost.ToString();
		} else { 
			m_LbCost.text = "[ff0000]" + m_Cost + "[-]";
		}
	}
	
	void SetOriginalItemInfo() {
		string rarity = Extensions.ConvertStarToRarityNoColor(m_Item.Star).ConvertName();
		// Background sprite is "Layout/bg-item" plus "-" and the rarity, except that "trash" uses
		// the plain name.
		m_OriginalObj.GetComponent<UISprite>().spriteName = "Layout/bg-item" + ((rarity == "trash") ? String.Empty : "-" + rarity);
		foreach (Transform child in m_OriginalObj) {
			switch (child.name) {
				case "sprite-item": child.GetComponent<UISprite>().spriteName = "Equip/" + m_Item.data.Type + "/" + m_Item.data.Name.ConvertName(); break;
				case "icon-item-type":
					UISprite displayType = child.GetComponent<UISprite>();
					switch (m_Item.data.Type) {
					case "weapon": displayType.spriteName = "Layout/icon-attack"; break;
					case "amulet": displayType.spriteName = "Layout/icon-hp"; break;
					default: displayType.spriteName = "Layout/icon-defense"; break;
					};
					break;
				// Adding 0.5 before the int cast rounds non-negative values to the nearest whole,
				// e.g. 12.6 shows 13.
				case "lb-item-value": child.GetComponent<UILabel>().text = String.Empty + ((int)(m_Item.GetItemValue() + 0.5f)); break;
				case "lb-item-name": child.GetComponent<UILabel>().text = m_Item.data.Name.DisplayNameWithRarity(m_Item.Star); break;
				case "lb-force": child.GetComponent<UILabel>().text = "+" + m_Item.Level; break;
			}
		}
	}
	
	/// <summary>
	/// Fills the evolved-item card the same way as the original, and adds a level-requirement
	/// badge.
	/// </summary>
	void SetEvolvedItemInfo() {
		string rarity = Extensions.ConvertStarToRarityNoColor(m_EvolvedItem.Star).ConvertName();
		m_EvolvedObj.GetComponent<UISprite>().spriteName = "Layout/bg-item" + ((rarity == "trash") ? String.Empty : "-" + rarity);
		foreach (Transform child in m_EvolvedObj) {
			switch (child.name) {
				case "sprite-item": child.GetComponent<UISprite>().spriteName = "Equip/" + m_EvolvedItem.data.Type + "/" + m_EvolvedItem.data.Name.ConvertName(); break;
				case "icon-item-type":
					UISprite displayType = child.GetComponent<UISprite>();
					switch (m_EvolvedItem.data.Type) {
					case "weapon": displayType.spriteName = "Layout/icon-attack"; break;
					case "amulet": displayType.spriteName = "Layout/icon-hp"; break;
					default: displayType.spriteName = "Layout/icon-defense"; break;
					};
					break;
				case "lb-item-value": child.GetComponent<UILabel>().text = String.Empty + ((int)(m_EvolvedItem.GetItemValue() + 0.5f)); break;
				case "lb-item-name": child.GetComponent<UILabel>().text = m_EvolvedItem.data.Name.DisplayNameWithRarity(m_EvolvedItem.Star); break;
				case "lb-force": child.GetComponent<UILabel>().text = "+" + m_EvolvedItem.Level; break;
				case "bg-req-lv":
					// The badge and "REQ LV" text appear only while the evolved type needs a
					// higher level than the character has.
					if (m_EvolvedItem.data.LevelRequired > Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) {
						child.gameObject.SetActive(true);
					} else {
						child.gameObject.SetActive(false);
					}
					break;
				case "lb-req-lv":
					if (m_EvolvedItem.data.LevelRequired > Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) {
						child.GetComponent<UILabel>().text = "REQ LV" + m_EvolvedItem.data.LevelRequired;
					} else {
						child.GetComponent<UILabel>().text = String.Empty;
					}
					break;
			}
		}
	}
}
