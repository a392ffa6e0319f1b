/*
 * One cell of a bag or shop grid, bound to exactly one of an equipment item, a misc item or an
 * avatar item; each Set method clears the other two references. Each Set method renames the
 * GameObject to a key that starts with the price zero-padded to six digits, with a prefix added
 * for some categories, and then fills the children by name. While enabled, the slot listens for a
 * populate notification, which re-renders it for a new stage or despawns empty misc stacks, and
 * for an equip notification, which redraws item slots of the matching type. Clicking the slot
 * broadcasts notifications that set the bag buttons' disabled flags, update stats and mark the
 * selection.
 */
using System;
using UnityEngine;

public class ItemSlotView : MonoBehaviour {
	
	public GameObject m_bgSelected;
	
	/// <summary>
	/// At most one of these three references is non-null after any Set method, and OnClick and
	/// Reset branch on whichever one it is.
	/// </summary>
	[HideInInspector]
	public Item itemData;
	
	[HideInInspector]
	public MiscItem miscItemData;
	
	[HideInInspector]
	public AvatarItem avatarData;
	
	/// <summary>
	/// Stored by SetItemData and SetMiscData and reused by OnClick, Reset and ResetWithType.
	/// SetAvatarData leaves it unchanged.
	/// </summary>
	private ItemSlotStage stage;
	

	/// <summary>
	/// Listeners are added while the slot is enabled and removed in OnDisable, so disabled or
	/// despawned slots do not react to the broadcasts.
	/// </summary>
	void OnEnable () {
		Messenger.AddListener<ItemSlotStage>(Constants.NOTIFICATION_POPULATE_ITEM_SLOT_DATA, PopulateItemData);
		Messenger.AddListener<string>(Constants.NOTIFICATION_EQUIP_ITEM, ResetWithType);
	}
	
	void OnDisable () {
		Messenger.RemoveListener<ItemSlotStage>(Constants.NOTIFICATION_POPULATE_ITEM_SLOT_DATA, PopulateItemData);
		Messenger.RemoveListener<string>(Constants.NOTIFICATION_EQUIP_ITEM, ResetWithType);
	}
	
	void OnClick () {
		
		// The info button is enabled first for every click, whatever the slot holds.
		Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, false, "info");
		
		if(itemData != null) {
			
			// In the Force stage a click only offers the item as a fusion tribute; the selection,
			// stats and other buttons stay as they were.
			if(stage != ItemSlotStage.Force) {
				Messenger.Broadcast(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET);
				Messenger.Broadcast<Item, AvatarItem>(Constants.NOTIFICATION_UPDATE_PLAYER_STAT, itemData, null);
				Messenger.Broadcast<Item, AvatarItem>(Constants.NOTIFICATION_PLAYER_SLOT_ITEM, itemData, null);
				
				
				Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, false, "upgrade");
				// The sell button is disabled exactly when the item is equipped.
				Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, itemData.IsEquipped, "sell");
				
				// Because && binds tighter than ||, equip is disabled when the item is equipped,
				// or when the character's level is below the requirement and the item is not
				// exempt. For example, level 10 against a requirement of 15 with isNoReqLevel
				// false disables it.
				if(itemData.IsEquipped || Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < itemData.data.LevelRequired && itemData.isNoReqLevel == false) {
					Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "equip");
				} else {
					Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, false, "equip");
				}
			} else {
				Messenger.Broadcast<Item>(Constants.NOTIFICATION_SET_FUSION_TRIBUTE, itemData);
			}
			
			// Clears the new flag so that later redraws leave lb-new hidden; the click hides
			// lb-new right away below.
			itemData.isNewItem = false;
		} else if(miscItemData != null) {
			
			// In the Shop stage a misc click broadcasts nothing beyond the info button call above.
			if(stage != ItemSlotStage.Shop) {
				Messenger.Broadcast(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET);
				Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
				Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "upgrade");
				Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "equip");
				Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, false, "sell");
			}
		} else if(avatarData != null) {
			
			Messenger.Broadcast(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET);
			Messenger.Broadcast<Item, AvatarItem>(Constants.NOTIFICATION_UPDATE_PLAYER_STAT, null, avatarData);
			Messenger.Broadcast<Item, AvatarItem>(Constants.NOTIFICATION_PLAYER_SLOT_ITEM, null, avatarData);
			
			Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "upgrade");
			Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, avatarData.IsEquipped, "sell");
			
			if(avatarData.IsEquipped) {
				Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "equip");
			} else {
				Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, false, "equip");
			}
			
			avatarData.IsNew = false;
			
			// Selecting an avatar also reloads it on the player model.
			MonoSingleton<PlayerModelLoader>.Instance.ReloadAvatar(avatarData);
		}
		
		// FindChild returns null when no child is named "lb-new", so every slot prefab needs one.
		transform.FindChild("lb-new").gameObject.SetActive(false);
		
	}
	
	public void SetItemData (Item ipd, ItemSlotStage pStage) {	
		itemData = ipd;
		miscItemData = null;
		avatarData = null;
		stage = pStage;
		
		// With Price 1500 and ID 42 the name is "001500 42". The zero padding makes the string
		// order of names match numeric price order for prices up to 999999.
		name = ipd.data.Price.ToString("000000") + " " + ipd.ID;
		
		if(ipd.IsEquipped) {
			name = Constants.GET_PREFIX_EUIPPED_BY_ITEM(ipd.data.Type) + name;
		}

		UIToggle activeToggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
		
		// The rarity tag picks the background: "trash" uses plain "Layout/bg-item", and any other
		// tag t uses "Layout/bg-item-t".
		string colorTag = itemData.Star.ConvertStarToRarityNoColor().ConvertName();
		GetComponent<UISprite>().spriteName = "Layout/bg-item" + (colorTag == "trash" ? string.Empty : "-" + colorTag);
		
		foreach(Transform child in transform) {
			switch(child.name) {
				
				
				// The currency icon depends on the stage: the shop currency in Shop, the item's
				// own currency in Bag, and no sprite in any other stage.
				case "icon-currency": { 
					UISprite child_currency = child.GetComponent<UISprite>();
					if(stage == ItemSlotStage.Shop) {
						child_currency.spriteName = "Layout/" + ipd.shopCurrency;
					} else if(stage == ItemSlotStage.Bag) {
						child_currency.spriteName = "Layout/" + ipd.data.CurrencyType; 
					} else {
						child_currency.spriteName = string.Empty; 
					}
					break; 
				}
				
				case "icon-item-type": 
				{
					UISprite child_itemType = child.GetComponent<UISprite>();
					switch(ipd.data.Type) {
						
						case "weapon": child_itemType.spriteName = "Layout/icon-attack"; break;
						case "amulet": child_itemType.spriteName = "Layout/icon-hp"; break;
						// Every type other than weapon and amulet gets the defense icon.
						default: child_itemType.spriteName = "Layout/icon-defense"; break;
						
					}
					break; 
				}
				
				case "lb-force": { 
					if(stage == ItemSlotStage.Shop) {
						child.GetComponent<UILabel>().text = string.Empty; 
					} else {
						child.GetComponent<UILabel>().text = "+" + ipd.Level; 
					}
					break; 
				}

			
			case "lb-currency": { 
				UILabel child_currency = child.GetComponent<UILabel>();
				if(stage == ItemSlotStage.Shop) {
					child_currency.text = "[ffff00]" + ipd.shopPrice + "[-]"; 
				} else if(stage == ItemSlotStage.Bag){
					// The bag label shows the sell value, which is the base price multiplied by
					// SELL_ITEM_FACTOR.
					child_currency.text = "[ffff00]" + ipd.data.Price * Constants.SELL_ITEM_FACTOR + "[-]"; 
				} else {
					child_currency.text = string.Empty;
				}
				break; 
			}
				
			case "lb-item-name": { 
				child.GetComponent<UILabel>().text = ipd.data.Name.DisplayNameWithRarity(ipd.Star); 
				break; 
			}
				
			case "lb-item-value": { 
				child.GetComponent<UILabel>().text = (int)(ipd.GetItemValue() + 0.5f) + string.Empty; 
				break; 
			}
				
			case "sprite-item": {
				child.GetComponent<UISprite>().spriteName = "Equip/" + ipd.data.Type + "/" + (ipd.data.Name.ConvertName());
				break; 
			}
				
			case "bg-required": {
				// Uses the same level rule as OnClick's equip check, so the warning background and
				// the disabled equip button agree.
				if(Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < ipd.data.LevelRequired && ipd.isNoReqLevel == false) {
					child.gameObject.SetActive(true);
				} else {
					child.gameObject.SetActive(false);
				}
				break; 
			}
				
			case "lb-required": {
				if(Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < ipd.data.LevelRequired && ipd.isNoReqLevel == false) {
					child.gameObject.SetActive(true);
					child.GetComponent<UILabel>().text = "REQ LV" + ipd.data.LevelRequired;
				} else {
					child.gameObject.SetActive(false);
				}
				break; 
			}
				
			case "equipped": {
				child.gameObject.SetActive(ipd.IsEquipped);
				break; 
			}
				
			case "lb-new": {
				child.gameObject.SetActive(ipd.isNewItem);
				break; 
			}

			// Compares this item's value with the equipped item of the same type to show an up or
			// down arrow.
			case "icon-change": {
				float itemValue = ipd.GetItemValue();
				float equippedValue = 0f;
				// For any type not listed here, equippedValue stays 0.
				switch(ipd.data.Type) {
				
					case "weapon" : { 
						equippedValue = Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped.GetItemValue(); 
						break; 
					}
						
					case "armor" : { 
						equippedValue = Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped.GetItemValue(); 
						break; 
					}

					case "amulet" : { 
						equippedValue = Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped.GetItemValue(); 
						break; 
					}

					case "helmet" : { 
						equippedValue = Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped.GetItemValue(); 
						break; 
					}

					case "shoes" : { 
						equippedValue = Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped.GetItemValue(); 
						break; 
					}
				
				}

				// The arrow is hidden for the equipped item itself and whenever the two values are
				// equal.
				if(ipd.IsEquipped || itemValue == equippedValue) {
					child.gameObject.SetActive(false);
				} else {
					child.gameObject.SetActive(true);
					UISprite icon_change = child.GetComponent<UISprite>();
					// A better item gets an unflipped cyan arrow, and a worse one gets a
					// vertically flipped red arrow.
					icon_change.flip = itemValue > equippedValue ? UISprite.Flip.Nothing : UISprite.Flip.Vertically;
					icon_change.color = itemValue > equippedValue ? Color.cyan : Color.red;
					// The arrow's x position moves right as the value gains digits: 85 puts it at
					// 58, 450 at 66 and 1200 at 74.
					if(itemValue < 100) {

						child.localPosition = new Vector2(58f, child.localPosition.y);

					} else if(itemValue < 1000) {

						child.localPosition = new Vector2(66f, child.localPosition.y);

					} else {

						child.localPosition = new Vector2(74f, child.localPosition.y);

					}

				}
				break; 
			}
			}
		}
	}
	
	/// <summary>
	/// Does not take or change the stage. The background is always the legend one, and the name key
	/// uses the sell price.
	/// </summary>
	public void SetAvatarData (AvatarItem avt) {
		avatarData = avt;
		itemData = null;
		miscItemData = null;
		
		name = avatarData.SellPrice.ToString("000000") + " " + avatarData.ID;
		
		if(avatarData.IsEquipped) {
			name = Constants.GET_PREFIX_EUIPPED_BY_ITEM("avatar") + name;
		}
		
		UIToggle activeToggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
		
		GetComponent<UISprite>().spriteName = "Layout/bg-item-legend";
		
		foreach(Transform child in transform) {
			switch(child.name) {
				
			case "icon-currency": { child.GetComponent<UISprite>().spriteName = "Layout/" + avatarData.SellCurrency; break; }
				
			case "icon-item-type": { child.GetComponent<UISprite>().spriteName = string.Empty; break; }
				
			case "lb-force": { child.GetComponent<UILabel>().text = string.Empty; break; }
				
			case "lb-currency": { child.GetComponent<UILabel>().text = "[ffff00]" + avatarData.SellPrice + "[-]"; break; }
				
			case "lb-item-name": { child.GetComponent<UILabel>().text = avatarData.Name.DisplayNameWithColor(6); break; }
				
			case "lb-item-value": { child.GetComponent<UILabel>().text = string.Empty; break; }
				
			case "sprite-item": {
				child.GetComponent<UISprite>().spriteName = "Equip/avatar/" + (avatarData.CharClass.ToString().ConvertName()) + "/" + avatarData.SpriteName;
				break; 
			}
				
			case "bg-required": { child.gameObject.SetActive(false); break; }
				
			case "lb-required": { child.gameObject.SetActive(false); break; }
				
			case "equipped": { child.gameObject.SetActive(avatarData.IsEquipped); break; }
				
			case "lb-new": { child.gameObject.SetActive(avatarData.IsNew); break; }

			case "icon-change": { child.gameObject.SetActive(false); break; }
			}
		}
	}
	
	/// <summary>
	/// Sets the name key and labels for a misc item; the result depends on both the stage and
	/// MiscType.
	/// </summary>
	public void SetMiscData (MiscItem mid, ItemSlotStage pStage) {
		miscItemData = mid;
		itemData = null;
		avatarData = null;
		stage = pStage;

		// In the Bag stage, box and material names end with the first element of the owned
		// collection for that item, and soulstone names end with the first owned soulstone,
		// instead of with the ID.
		if(stage == ItemSlotStage.Bag) {
			
			if(mid.MiscType == "box") {
				name = Constants.ITEM_PREFIX_BOX + mid.Price.ToString ("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterBoxes[mid][0];
			} else if(mid.MiscType == "material") {
				name = Constants.ITEM_PREFIX_MATERIAL + mid.Price.ToString ("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterMaterials[mid][0];
			} else if(mid.MiscType == "soulstone") {
				name = Constants.ITEM_PREFIX_SOUL_STONE + mid.Price.ToString ("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterSoulStone[0];
			} else {
				name = mid.Price.ToString ("000000") + " " + mid.ID;
			}

		} else if(mid.MiscType == "stone") {
			name = Constants.ITEM_PREFIX_STONE + mid.Price.ToString ("000000") + " " + mid.ID;
		} else if(mid.MiscType == "box") {
			name = Constants.ITEM_PREFIX_BOX + mid.Price.ToString ("000000") + " " + mid.ID;
		} else {
			name = mid.Price.ToString ("000000") + " " + mid.ID;
		}



		foreach(Transform child in transform) {
			switch(child.name) {
				
			case "icon-currency": { 
					UISprite icon_Currency = child.GetComponent<UISprite>();
					if(stage == ItemSlotStage.Shop) {
						icon_Currency.spriteName = "Layout/" + mid.Currency; 
					} else {
						icon_Currency.spriteName = "Layout/" + mid.SellCurrency; 
					} 
					break; 
				}
				
			case "icon-item-type": { child.GetComponent<UISprite>().spriteName = string.Empty; break; }
				
			case "lb-force": { 
					// Outside the shop, boxes, materials and soulstones show the owned count. Any
					// other misc type leaves the label text as it was.
					if(stage != ItemSlotStage.Shop) {						
						if(mid.MiscType == "box") {
							child.GetComponent<UILabel>().text = "[00e32b]x " + Account.Instance.CurrentCharacter.Misc.CharacterBoxes[mid].Count + "[-]" ;
						} else if(mid.MiscType == "material") {
							child.GetComponent<UILabel>().text = "[00e32b]x " + Account.Instance.CurrentCharacter.Misc.CharacterMaterials[mid].Count + "[-]";
						} else if(mid.MiscType == "soulstone") {
							child.GetComponent<UILabel>().text = "[00e32b]x " + Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count + "[-]";
						}
					} else {
						child.GetComponent<UILabel>().text = string.Empty;
					}
					break; 
				}
				
			case "lb-currency": { 
				UILabel child_currency = child.GetComponent<UILabel>();
				if(stage == ItemSlotStage.Shop) {
					child_currency.text = "[ffff00]" + mid.Price + "[-]"; 
				} else {
					// Outside the shop, boxes show no price, while every other misc type shows its
					// sell price.
					if(mid.MiscType == "box") {
						child_currency.text = string.Empty;
					} else {
						child_currency.text = "[ffff00]" + mid.SellPrice + "[-]"; 
					}

				}
				break; 
			}
				
			case "lb-item-name": { 
				child.GetComponent<UILabel>().text = mid.Name.DisplayMiscName(); 
				break; 
			}
				
			case "lb-item-value": { 
				// Only stones show a value, which is their Value followed by a percent sign.
				if(mid.MiscType == "stone") {
					child.GetComponent<UILabel>().text = mid.Value + "%"; 
				} else {
					child.GetComponent<UILabel>().text = string.Empty; 
				}
				break; 
			}
				
			case "sprite-item": {
				// Follows the same lowercase, no-spaces path rule as ItemInfoView, with an extra
				// Box folder. Other types keep their current sprite.
				if(mid.MiscType == "soulstone") {
					child.GetComponent<UISprite>().spriteName = "Consume/" + mid.SpriteName.ToLower().Replace(" ", string.Empty);
				} else if(mid.MiscType == "box") {
					child.GetComponent<UISprite>().spriteName = "Consume/Box/" + mid.SpriteName.ToLower().Replace(" ", string.Empty);
				} else if(mid.MiscType == "material") {
					child.GetComponent<UISprite>().spriteName = "Consume/Material/" + mid.SpriteName.ToLower().Replace(" ", string.Empty);
				}
				break; 
			}
				
			case "bg-required": { child.gameObject.SetActive(false); break; }
				
			case "lb-required": { child.gameObject.SetActive(false); break; }
				
			case "equipped": { child.gameObject.SetActive(false); break; }
				
			case "lb-new": { child.gameObject.SetActive(false); break; }

			case "icon-change": { child.gameObject.SetActive(false); break; }
			}
		}
	}
	
	/// <summary>
	/// Redraws from the stored references using the stored stage.
	/// </summary>
	public void Reset () {
		if(itemData != null) {
			SetItemData(itemData, stage);
		}
		
		if(avatarData != null) {
			SetAvatarData(avatarData);
		} else if(miscItemData != null) {
			SetMiscData(miscItemData, stage);
		}
	}
	
	/// <summary>
	/// Runs on the equip notification and redraws only item slots whose type matches, so their
	/// equipped marks, sort names and change arrows are recomputed.
	/// </summary>
	private void ResetWithType (string itemType) {
		
		if(itemData != null && itemData.data.Type == itemType) {
			SetItemData(itemData, stage);
		}	
	}
	
	/// <summary>
	/// Re-renders the slot for the broadcast stage, and SetItemData and SetMiscData store that
	/// stage for later clicks.
	/// </summary>
	private void PopulateItemData (ItemSlotStage pStage) {
		
		if(itemData != null) {
			SetItemData(itemData, pStage);
		} else if(avatarData != null) {
			SetAvatarData(avatarData);
		} else if(miscItemData != null) {
			
			// A bag stack whose owned count has dropped to zero is returned to the pool, and the
			// grid is told to close the gap; shop slots are for sale, whatever is owned.
			if(pStage == ItemSlotStage.Shop ||
			   (miscItemData.MiscType == "box" && Account.Instance.CurrentCharacter.Misc.CharacterBoxes[miscItemData].Count > 0) ||
			   (miscItemData.MiscType == "material" && Account.Instance.CurrentCharacter.Misc.CharacterMaterials[miscItemData].Count > 0) ||
			   (miscItemData.MiscType == "soulstone" && Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count > 0 )) {
				
				SetMiscData(miscItemData, pStage);
				
			} else {
				PoolManager.Despawn(gameObject);
				MonoSingleton<BagSys>.Instance.m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
			}
		}
	}
	
	/// <summary>
	/// Lets other code run the same click handling as a real tap.
	/// </summary>
	public void FakedClick () {
		OnClick();
	}
}
