/*
 * Runs the bag (inventory) panel. It builds one ItemSlotView per item, avatar, non-empty material
 * kind and soul stone group under a scrolling grid, and keeps the current character's inventory
 * and the account gold in step with server replies. View, equip, sell, upgrade and capacity checks
 * read the selected slot back from the GROUP_ITEM_SLOT toggle group, so they act on whatever the
 * player last picked. Every server request here follows one pattern: a transport error shows an
 * alert whose callback reruns the same method, a non-success status sets ForceStopRequesting and
 * shows the server's errors, and success updates local state, then broadcasts Messenger
 * notifications so other panels refresh. Existing slots are found again by child name, built from
 * a type prefix, the price padded to six digits and an ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A single scene instance reached through the MonoSingleton base; slot building relies on
/// itemSlotPrefab being loaded, so Start must have run first.
/// </summary>
public class BagSys : MonoSingleton<BagSys> {

	/// <summary>
	/// Template for every bag slot, loaded in Start; null until then.
	/// </summary>
	private GameObject itemSlotPrefab;
	/// <summary>
	/// Shows used slots over capacity; written only by UpdateItemSlotCap.
	/// </summary>
	public UILabel m_ItemSlotCap;
	/// <summary>
	/// Parent of all slot objects; it carries the UIGrid, and its own parent carries the
	/// UIScrollView that is reset after layout changes.
	/// </summary>
	public GameObject m_ScrollParent;
	/// <summary>
	/// Box-opening panel, switched on when the AddItem coroutine starts.
	/// </summary>
	public GameObject m_OpenBox;
	
	/// <summary>
	/// Number of slots built by LoadBagItems and the AddMiscs helpers; slots added later by
	/// AddItem, AddMisc or box opening are not counted.
	/// </summary>
	private int numItem;

	/// <summary>
	/// Played by SellItem as soon as a sale is sent.
	/// </summary>
	public AudioClip m_AudioCash;

	void Start () {
		// Loaded by path from a Resources folder; the cast relies on the asset being a GameObject.
		itemSlotPrefab = (GameObject) Resources.Load("Prefabs/UI/ScrollItemSlot", typeof(GameObject));
		numItem =0;
	}
	
    /// <summary>
    /// Called to show or refresh the bag; the first call that finds anything to show builds the
    /// slots, later calls only re-select and re-layout.
    /// </summary>
    public void LoadBagItems()
    {
        // Selection refresh runs only when the grid is visible; a hidden bag skips straight to
        // slot building.
        if (m_ScrollParent.activeInHierarchy)
        {
            UpdateItemSlotCap();
            Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
            // Re-clicks the previously active slot so its buttons and info match the current data;
            // with nothing selected, every bag button is disabled instead.
            UIToggle toggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
            
            if (toggle != null)
            {
                toggle.GetComponent<ItemSlotView>().FakedClick();
            }
            else
            {
                Messenger.Broadcast(Constants.NOTIFICATION_DISABLE_ALL_BAG_BUTTON);
            }
        }
		
		// Slots are built only on the first load; later calls only re-select the active slot and
		// re-layout. numItem counts every slot built here.
		if (numItem <= 0) 
		{
			// Slot order in the grid follows build order: material kinds, then one soul stone
			// slot, then items, then avatars. If the character owns nothing, numItem stays 0 and
			// the next call tries building again.
			AddMiscs (Account.Instance.CurrentCharacter.Misc.CharacterMaterials);
			// Soul stones share a single slot keyed by ModelMiscItem.SoulStone, however many the
			// character holds.
			AddMiscs (ModelMiscItem.SoulStone, Account.Instance.CurrentCharacter.Misc.CharacterSoulStone);

			foreach (Item item in Account.Instance.CurrentCharacter.Items.CharacterItems)
			{
				Transform slot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
				slot.GetComponent<ItemSlotView>().SetItemData(item, ItemSlotStage.Bag);
				slot.localPosition = Vector3.zero;
				slot.localScale = Vector3.one;
				numItem++;
			}
            // Avatar slots are left out while the tutorial is displayed; since numItem is then
            // above zero, a later call will not add them either.
            if (!Global.tutorialIsDisplayed)
            {
                foreach (AvatarItem avatar in Account.Instance.CurrentCharacter.Items.CharacterAvatar)
                {
                    Transform slot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
                    slot.GetComponent<ItemSlotView>().SetAvatarData(avatar);
                    slot.localPosition = Vector3.zero;
                    slot.localScale = Vector3.one;
                    numItem++;
                }
            }
		}
		// Asks the grid to lay out its children again and scrolls back to the start, so new or
		// removed slots do not leave gaps.
		m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
		m_ScrollParent.transform.parent.GetComponent<UIScrollView>().ResetPosition ();
	}
	
	/// <summary>
	/// Counts used slots as items plus avatars plus material kinds (not quantities) plus one if any
	/// soul stone exists. Example: 10 items, 2 avatars, 3 material kinds and 5 soul stones give 16
	/// used; with a cap of 20 the label reads 16/20 after the colour tag.
	/// </summary>
	public void UpdateItemSlotCap()
	{
		// Must count the same way as CanAddItemsToBag so the label and the limit agree.
		m_ItemSlotCap.text = "[11e824]" + (Account.Instance.CurrentCharacter.Items.CharacterItems.Count +
		                                   Account.Instance.CurrentCharacter.Items.CharacterAvatar.Count +
		                                   Account.Instance.CurrentCharacter.Misc.CharacterMaterials.Count +
		                                   (Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count > 0 ? 1 : 0)) + "/" + Account.Instance.CurrentCharacter.ItemSlotCap;
	}

	/// <summary>
	/// Returns whether something more can go into the bag. Materials and soul stones stack, so when
	/// the selected slot shows a misc item already owned, no new slot is needed and the answer is
	/// true regardless of the cap.
	/// </summary>
	public bool CanAddItemsToBag()
	{
        UIToggle toggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
        if (toggle != null) {
            ItemSlotView currentSlot = toggle.GetComponent<ItemSlotView>();
            // Match is by SpriteName, not by object identity, since the selected slot may hold a
            // different MiscItem instance than the dictionary key.
            if (currentSlot.miscItemData != null) {
                foreach (MiscItem material in Account.Instance.CurrentCharacter.Misc.CharacterMaterials.Keys) {
                    if (material.SpriteName == currentSlot.miscItemData.SpriteName) {
                        return true;
                    }
                }
                if (ModelMiscItem.SoulStone.SpriteName == currentSlot.miscItemData.SpriteName) {
                    return true;
                }
            }
        }
        // Same count as UpdateItemSlotCap, compared with a strict less-than: 16 used against a cap
        // of 16 returns false, 15 used returns true.
        return Account.Instance.CurrentCharacter.Items.CharacterItems.Count +
				Account.Instance.CurrentCharacter.Items.CharacterAvatar.Count +
				Account.Instance.CurrentCharacter.Misc.CharacterMaterials.Count +
				(Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count > 0 ? 1 : 0)
				< Account.Instance.CurrentCharacter.ItemSlotCap;
	}

	/// <summary>
	/// Opens the info view for the selected slot, checking equipment first, then misc, then avatar;
	/// with no selection or an empty slot nothing happens.
	/// </summary>
	public void ViewItemInfo()
	{
		UIToggle toggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
		if (toggle != null)
		{
			ItemSlotView currentSlot = toggle.GetComponent<ItemSlotView>();
            if(currentSlot.itemData != null)
			    ItemInfoView.Instance.SetItemInfo(currentSlot.itemData);
			else if (currentSlot.miscItemData != null)
				ItemInfoView.Instance.SetMiscInfo(currentSlot.miscItemData);
			else if (currentSlot.avatarData != null)
				ItemInfoView.Instance.SetAvatarInfo(currentSlot.avatarData);	
		}
	}

	/// <summary>
	/// Equips the selected slot's item or avatar on the server, then mirrors the change locally.
	/// Equipment needs the character level to reach LevelRequired unless isNoReqLevel is set.
	/// </summary>
	public void EquipItem()
	{
		UIToggle currentToggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
		
		if (currentToggle != null)
		{			
			Item currentItem = currentToggle.GetComponent<ItemSlotView>().itemData;
            if (currentItem != null)
            {
                if (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= currentItem.data.LevelRequired || currentItem.isNoReqLevel)
                {
                    // Remembers what currently sits in the same equipment slot so the success
                    // callback can unmark it and reset its grid slot.
                    Item equippedIPV = null;

                    // Each known type returns early when the selected item is already the equipped
                    // one, so no request is sent; other type strings leave equippedIPV null.
                    switch (currentItem.data.Type)
                    {
                        case "weapon":
                            if (currentItem == Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped)
                            {
                                return;
                            }
                            else
                            {
                                equippedIPV = Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped;
                            }
                            break;
                        case "armor":
                            if (currentItem == Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped)
                            {
                                return;
                            }
                            else
                            {
                                equippedIPV = Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped;
                            }
                            break;
                        case "amulet":
                            if (currentItem == Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped)
                            {
                                return;
                            }
                            else
                            {
                                equippedIPV = Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped;
                            }
                            break;
                        case "helmet":
                            if (currentItem == Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped)
                            {
                                return;
                            }
                            else
                            {
                                equippedIPV = Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped;
                            }
                            break;
                        case "shoes":
                            if (currentItem == Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped)
                            {
                                return;
                            }
                            else
                            {
                                equippedIPV = Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped;
                            }
                            break;
                    }
                    // The callback runs later, so currentItem, equippedIPV and currentToggle are
                    // captured here; the retry on error calls EquipItem again, which reads the
                    // active toggle afresh.
                    ServerHelper.Instance.EquipItem(Account.Instance.CurrentCharacter.CharacterID, currentItem.ID, (requestJSON, error) =>
                    {
                        if (error != null)
                        {
                            Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                            {
                                EquipItem();
                            });
                        }
                        else
                        {
                            if (requestJSON["status"].str == "success")
                            {
                                // Local state changes only after the server confirms, so a failed
                                // request leaves the equipped pointers untouched.
                                currentItem.IsEquipped = true;
                                switch (currentItem.data.Type)
                                {
                                    case "weapon":
                                        Account.Instance.CurrentCharacter.Items.CharacterWeaponEquipped = currentItem;
                                        break;
                                    case "armor":
                                        Account.Instance.CurrentCharacter.Items.CharacterArmorEquipped = currentItem;
                                        break;
                                    case "amulet":
                                        Account.Instance.CurrentCharacter.Items.CharacterAmuletEquipped = currentItem;
                                        break;
                                    case "helmet":
                                        Account.Instance.CurrentCharacter.Items.CharacterHelmetEquipped = currentItem;
                                        break;
                                    case "shoes":
                                        Account.Instance.CurrentCharacter.Items.CharacterShoesEquipped = currentItem;
                                        break;
                                }
                                // With nothing previously equipped there is no old slot to reset
                                // and NOTIFICATION_EQUIP_ITEM is not broadcast.
                                if (equippedIPV != null)
                                {
                                    equippedIPV.IsEquipped = false;
                                    // Finds the old item's slot by name: equipped prefix for its
                                    // type, price padded to six digits, a space, and the ID.
                                    // Example: type weapon, price 250, ID "abc" gives the weapon
                                    // prefix followed by "000250 abc". A missing slot is simply
                                    // skipped.
                                    Transform preEquip = m_ScrollParent.transform.FindChild(Constants.GET_PREFIX_EUIPPED_BY_ITEM(equippedIPV.data.Type) + equippedIPV.data.Price.ToString("000000") + " " + equippedIPV.ID);
                                    if (preEquip != null)
                                    {
                                        preEquip.GetComponent<ItemSlotView>().Reset();
                                    }
                                    Messenger.Broadcast<string>(Constants.NOTIFICATION_EQUIP_ITEM, currentItem.data.Type);
                                }
                                currentToggle.GetComponent<ItemSlotView>().Reset();
                                Messenger.Broadcast(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET);
                                Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
                                // Turns off sell and equip for the selected slot, since it is now
                                // the equipped one.
                                Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "sell");
                                Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "equip");
                            }
                            else
                            {
                                // Set on a server-reported failure, before the error text is
                                // shown.
                                ServerHelper.Instance.ForceStopRequesting = true;
                                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                            }
                        }
                    });
                    // Ends the method once an equipment request is sent, so the avatar branch
                    // below runs only when no equipment request was made.
                    return;
                }
            }
            // Avatars have their own equipped pointer and endpoint and need no level check.
            AvatarItem currentAvatar = currentToggle.GetComponent<ItemSlotView>().avatarData;
            if (currentAvatar != null)
            {
                if (currentAvatar == Account.Instance.CurrentCharacter.Items.CharacterAvatarEquipped)
                {
                    return;
                }
                // Captured before the request so the callback can unmark the avatar that was
                // equipped when the player pressed equip.
                AvatarItem equippedAVT = Account.Instance.CurrentCharacter.Items.CharacterAvatarEquipped;
                ServerHelper.Instance.EquipAvatar(Account.Instance.CurrentCharacter.CharacterID, currentAvatar.ID, (requestJSON, error) =>
                {
                    if (error != null)
                    {
                        Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                        {
                            EquipItem();
                        });
                    }
                    else
                    {
                        if (requestJSON["status"].str == "success")
                        {
                            currentAvatar.IsEquipped = true;
                            Account.Instance.CurrentCharacter.Items.CharacterAvatarEquipped = currentAvatar;
                            if (equippedAVT != null)
                            {
                                equippedAVT.IsEquipped = false;
                                // Avatar slot names use SellPrice rather than a data price, with
                                // the prefix looked up for "avatar".
                                Transform preEquip = m_ScrollParent.transform.FindChild(Constants.GET_PREFIX_EUIPPED_BY_ITEM("avatar") + equippedAVT.SellPrice.ToString("000000") + " " + equippedAVT.ID);
                                if (preEquip != null)
                                {
                                    preEquip.GetComponent<ItemSlotView>().Reset();
                                }
                            }
                            currentToggle.GetComponent<ItemSlotView>().Reset();
                            Messenger.Broadcast(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET);
                            Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
                            Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "sell");
                            Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, true, "equip");
                        }
                        else
                        {
                            ServerHelper.Instance.ForceStopRequesting = true;
                            Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                        }
                    }
                });
            }
		}
	}

	/// <summary>
	/// Returns false with no selection or a non-equipment slot; otherwise reports whether the item
	/// has reached its level limit of twice its star count.
	/// </summary>
	public bool CheckMaxUpgrade()
	{
		UIToggle toggle = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT);
		
		if (toggle == null || toggle.GetComponent<ItemSlotView>().itemData == null)
		{
			return false;
		}
		else
		{
			ItemSlotView currentSlot = toggle.GetComponent<ItemSlotView>();
			// Example: Star 3 allows up to level 6, so Level 6 returns true and Level 5 returns
			// false.
			return currentSlot.itemData.Level >= currentSlot.itemData.Star * 2;
		}
	}

	/// <summary>
	/// Checks gold before asking; with enough gold a yes/no alert shows the price and only the yes
	/// callback sends the request.
	/// </summary>
	public void BuyItemSlot()
	{
		// Gold is only compared here; it is deducted in RequestBuyItemSlot after the server
		// confirms.
		if (Account.Instance.Gold < Constants.PRICE_BAG_BUY_ITEM_SLOT)
		{
			Constants.NOT_ENOUGH_MONEY_TO_PAYMENT("payment");
		}
		else
		{
			Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, string.Format(Localization.Get("Buy Item Slot"), Constants.PRICE_BAG_BUY_ITEM_SLOT), () =>
			{
				RequestBuyItemSlot();
			});
		}
	}

	/// <summary>
	/// Buys two more bag slots. Gold-related quests are collected first so the server can be told
	/// which quests the spending may advance.
	/// </summary>
	void RequestBuyItemSlot()
	{
		// Each quest becomes an entry holding only its quest_id, sent with the purchase.
		ArrayList quests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);

		JSONObject questJSON = JSONObject.arr;
		foreach (Quest item in quests)
		{
			JSONObject i = new JSONObject();
			i.AddField("quest_id", item.ID);
			questJSON.Add(i);
		}

		ServerHelper.Instance.BuyItemSlot(Account.Instance.CurrentCharacter.CharacterID, questJSON, (requestJSON, error) =>
		{
			if (error != null)
			{
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
				{
					RequestBuyItemSlot();
				});
			}
			else
			{
				if (requestJSON["status"].str == "success")
				{
					// Price is subtracted locally only on success, then the money display is told
					// to refresh.
					Account.Instance.Gold -= Constants.PRICE_BAG_BUY_ITEM_SLOT;
					Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);

					// The character is read into a local, its cap raised by 2, and assigned back
					// so the account holds the new cap before the label is redrawn.
					CharacterStruct charStruct = Account.Instance.CurrentCharacter;
					charStruct.ItemSlotCap += 2;
					Account.Instance.CurrentCharacter = charStruct;
					UpdateItemSlotCap();
					// Advances each listed quest, using the entry's quest_progress when it has one
					// and 0 otherwise.
					foreach (JSONObject item in questJSON.list)
					{
						QuestSystem.Instance.UpdateQuestProgress(item["quest_id"].str, item.HasField("quest_progress") ? (int)item["quest_progress"].f : 0, null);
					}
				}
				else
				{
					ServerHelper.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				}
			}
		});
	}

	/// <summary>
	/// Coroutine that plays a box opening: it must be started with StartCoroutine, and shows one
	/// reward every 1.2 seconds. Gold and gems are only displayed here; materials, soul stones,
	/// items and avatars are added to the character and to the bag grid.
	/// </summary>
	public IEnumerator AddItem(JSONObject openBoxJSON)
	{
		m_OpenBox.SetActive(true);
		// Tells the panel how many rewards to expect, matching the number of loop passes below.
		OpenBoxPanel.Instance.StartGenerator(openBoxJSON.Count);
		foreach (JSONObject boxJSON in openBoxJSON.list)
		{
			// Reward entries with any other type string are skipped, but the 1.2 second wait still
			// applies.
			switch (boxJSON["type"].str)
			{
				case "gold":
				OpenBoxPanel.Instance.DisplayTreasure("gold", (int)boxJSON["value"].f);
					break;
				case "gem":
				OpenBoxPanel.Instance.DisplayTreasure("gem", (int)boxJSON["value"].f);
					break;
				case "material":
					// Adds the material to the character first, so the list read for the slot name
					// below already contains it.
					MiscItem mid = Account.Instance.CurrentCharacter.Misc.AddCharacterMaterial(boxJSON["value"]);
					OpenBoxPanel.Instance.DisplayMaterial(mid);
					// A material kind owns one stacked slot; if a slot with that name exists it is
					// refreshed, otherwise a new one is created and the grid re-laid out.
					Transform existSlot = m_ScrollParent.transform.FindChild(Constants.ITEM_PREFIX_MATERIAL + mid.Price.ToString("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterMaterials[mid][0]);
					if (existSlot != null)
					{
						existSlot.GetComponent<ItemSlotView>().SetMiscData(mid, ItemSlotStage.Bag);
					}
					else
					{
						Transform itemSlot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
						itemSlot.GetComponent<ItemSlotView>().SetMiscData(mid, ItemSlotStage.Bag);
						itemSlot.localPosition = Vector3.zero;
						itemSlot.localScale = Vector3.one;
						m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
					}
					break;
				case "soul_stone":
					// Soul stones stack in one slot the same way, named from the first soul stone
					// ID.
					MiscItem misc = Account.Instance.CurrentCharacter.Misc.AddCharacterSoulStone(boxJSON["value"]);
					OpenBoxPanel.Instance.DisplaySoulStone(misc);
					Transform _existSlot = m_ScrollParent.transform.FindChild(Constants.ITEM_PREFIX_SOUL_STONE + misc.Price.ToString("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterSoulStone[0]);
					if (_existSlot != null)
					{
						_existSlot.GetComponent<ItemSlotView>().SetMiscData(misc, ItemSlotStage.Bag);
					}
					else
					{
						Transform itemSlot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
						itemSlot.GetComponent<ItemSlotView>().SetMiscData(misc, ItemSlotStage.Bag);
						itemSlot.localPosition = Vector3.zero;
						itemSlot.localScale = Vector3.one;
						m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
					}
					break;
				case "item":
					// Equipment never stacks, so each one gets a new slot, flagged as new before
					// it is shown.
					Item ipd = Account.Instance.CurrentCharacter.Items.AddCharacterItem(boxJSON["value"]);
					ipd.isNewItem = true;
					OpenBoxPanel.Instance.DisplayItem(ipd);
					Transform itemSlot2 = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
					itemSlot2.GetComponent<ItemSlotView>().SetItemData(ipd, ItemSlotStage.Bag);
					itemSlot2.localPosition = Vector3.zero;
					itemSlot2.localScale = Vector3.one;
					m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
					break;
				case "avatar":
					AvatarItem avt = Account.Instance.CurrentCharacter.Items.AddCharacterAvatar(boxJSON["value"]);
					avt.IsNew = true;
					OpenBoxPanel.Instance.DisplayAvatar(avt);
					Transform avatarSlot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
					avatarSlot.GetComponent<ItemSlotView>().SetAvatarData(avt);
					avatarSlot.localPosition = Vector3.zero;
					avatarSlot.localScale = Vector3.one;
					m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
					break;
			}
			// Pauses between rewards so each reveal can play before the next one.
			yield return new WaitForSeconds (1.2f);
		}
		// Capacity label is refreshed once after all rewards rather than per reward.
		OpenBoxPanel.Instance.DoneGenerator();
		UpdateItemSlotCap();
	}

	/// <summary>
	/// Adds one new equipment slot, re-lays out the grid and scrolls back to the start.
	/// </summary>
	public void AddItem(Item ipd)
	{
		Transform itemSlot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
		itemSlot.GetComponent<ItemSlotView>().SetItemData(ipd, ItemSlotStage.Bag);
		itemSlot.localPosition = Vector3.zero;
		itemSlot.localScale = Vector3.one;
		m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
		m_ScrollParent.transform.parent.GetComponent<UIScrollView>().ResetPosition ();
	}

	/// <summary>
	/// Shows a misc item in the bag, reusing its stacked slot when one is found by name and
	/// creating one otherwise.
	/// </summary>
	public void AddMisc(MiscItem mid)
	{
		Transform existSlot;
		string key;
		if(mid.MiscType == "box")
		{
			// Boxes, materials and soul stones are named from the first ID in their owned list, so
			// that list must already hold at least one entry.
			key = Constants.ITEM_PREFIX_BOX + mid.Price.ToString("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterBoxes[mid][0];
		}
		else if(mid.MiscType == "material")
		{
			key = Constants.ITEM_PREFIX_MATERIAL + mid.Price.ToString("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterMaterials[mid][0];
		}
		else if(mid.MiscType == "soulstone")
		{
			key = Constants.ITEM_PREFIX_SOUL_STONE + mid.Price.ToString("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterSoulStone[0];
		}
		else
		{
			// Other misc types have no prefix and use the item's own ID. Example: price 75 and ID
			// "x1" give "000075 x1".
			key = mid.Price.ToString("000000") + " " + mid.ID;
		}
		
		existSlot = m_ScrollParent.transform.FindChild(key);
		
		// Either way the slot then gets the latest data, so a reused slot shows the new quantity.
		if (existSlot == null)
		{
			existSlot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
		}
		existSlot.GetComponent<ItemSlotView>().SetMiscData(mid, ItemSlotStage.Bag);
		existSlot.localPosition = Vector3.zero;
		existSlot.localScale = Vector3.one;
		m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
		m_ScrollParent.transform.parent.GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Builds one slot per material kind whose ID list is non-empty; kinds with zero left get no
	/// slot.
	/// </summary>
	void AddMiscs(Dictionary<MiscItem, List<string>> listMisc)
	{
		foreach(MiscItem mid in listMisc.Keys)
		{
            // Empty lists are skipped so zero-count entries in the dictionary do not appear as
            // slots.
            if (listMisc[mid].Count > 0)
            {
                Transform slot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
                slot.GetComponent<ItemSlotView>().SetMiscData(mid, ItemSlotStage.Bag);
                slot.localPosition = Vector3.zero;
                slot.localScale = Vector3.one;
                numItem++;
            }
		}
	}

	/// <summary>
	/// Builds the single stacked slot for a misc group when the list holds at least one entry.
	/// </summary>
	void AddMiscs(MiscItem misc, List<string> listMisc)
	{
		if (listMisc.Count > 0)
		{
			Transform slot = NGUITools.AddChild(m_ScrollParent, itemSlotPrefab).transform;
			slot.GetComponent<ItemSlotView>().SetMiscData(misc, ItemSlotStage.Bag);
			slot.localPosition = Vector3.zero;
			slot.localScale = Vector3.one;
			numItem++;
		}
	}

	/// <summary>
	/// Sells the selected slot: equipment and avatars go one way, stacked misc items another. It
	/// expects a slot to be selected.
	/// </summary>
	public void SellItem()
	{
		ItemSlotView currentSlot = UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT).GetComponent<ItemSlotView>();
        if (currentSlot.itemData != null || currentSlot.avatarData != null)
		{
			SellEquipableItem(currentSlot);
		}
		else if (currentSlot.miscItemData != null)
		{
			SellMiscItem(currentSlot);
		}
        // The cash sound plays when the request is sent, before any server reply.
        audio.PlayOneShot(m_AudioCash);
	}

	/// <summary>
	/// Sells one equipment item or avatar; equipment takes precedence when a slot holds both.
	/// </summary>
	void SellEquipableItem(ItemSlotView currentSlot)
	{
		ArrayList quests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		
		JSONObject questJSON = JSONObject.arr;
		foreach (Quest item in quests)
		{
			JSONObject i = new JSONObject();
			i.AddField("quest_id", item.ID);
			questJSON.Add(i);
		}
		
		// Stays empty only if the slot holds neither; the callers check for one of the two first.
		string itemID = string.Empty;
		if (currentSlot.itemData != null)
		{
			itemID = currentSlot.itemData.ID;
		}
		else if (currentSlot.avatarData != null)
		{
			itemID = currentSlot.avatarData.ID;
		}
		ServerHelper.Instance.SellItem(Account.Instance.CurrentCharacter.CharacterID, itemID, questJSON, (requestJSON, error) =>
		{
			if (error != null)
			{
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
				{
					SellEquipableItem(currentSlot);
				});
			}
			else
			{
				if (requestJSON["status"].str == "success")
				{
                    if (currentSlot.itemData != null)
                    {
                        Account.Instance.CurrentCharacter.Items.CharacterItems.Remove(currentSlot.itemData);
                        // Equipment pays its price times SELL_ITEM_FACTOR, truncated to int; for
                        // example a price of 1000 with a factor of 0.5 would give 500. Avatars pay
                        // their SellPrice as is.
                        Account.Instance.Gold += (int)(currentSlot.itemData.data.Price * Constants.SELL_ITEM_FACTOR);
                    }
                    else if (currentSlot.avatarData != null)
                    {
                        Account.Instance.CurrentCharacter.Items.CharacterAvatar.Remove(currentSlot.avatarData);
                        Account.Instance.Gold += currentSlot.avatarData.SellPrice;
                    }
					// The slot is deactivated before Destroy because Destroy only takes effect at
					// the end of the frame; the grid re-layout and disabled buttons then reflect
					// the removal at once.
					GameObject refreshSlot = currentSlot.gameObject;
					refreshSlot.SetActive(false);
					Destroy(refreshSlot);
					m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
					Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
					Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
					Messenger.Broadcast(Constants.NOTIFICATION_DISABLE_ALL_BAG_BUTTON);

					UpdateItemSlotCap();
					foreach (JSONObject item in questJSON.list)
					{
						QuestSystem.Instance.UpdateQuestProgress(item["quest_id"].str, item.HasField("quest_progress") ? (int)item["quest_progress"].f : 0, null);
					}
				}
				else
				{
					ServerHelper.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				}
			}
		});
	}

	/// <summary>
	/// Sells one unit from a stacked misc slot; only material and soulstone types send a request,
	/// other types do nothing here.
	/// </summary>
	void SellMiscItem(ItemSlotView currentSlot)
	{
		ArrayList quests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		
		JSONObject questJSON = JSONObject.arr;
		foreach (Quest item in quests)
		{
			JSONObject i = new JSONObject();
			i.AddField("quest_id", item.ID);
			questJSON.Add(i);
		}

		// Sends the first ID in the material's list; on success that first entry is the one
		// removed.
		if (currentSlot.miscItemData.MiscType == "material")
		{
			ServerHelper.Instance.SellMaterial(Account.Instance.CurrentCharacter.CharacterID, Account.Instance.CurrentCharacter.Misc.CharacterMaterials[currentSlot.miscItemData][0], questJSON, (requestJSON, error) =>
		    {
				if (error != null)
				{
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
					{
						SellMiscItem(currentSlot);
					});
				}
				else
				{
					if (requestJSON["status"].str == "success")
					{
						Account.Instance.Gold += currentSlot.miscItemData.SellPrice;
						Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
						
						GameObject refreshSlot = currentSlot.gameObject;

						// Removes the sold unit locally. Example: a list of 3 IDs drops to 2, so
						// the slot stays and is refreshed to show 2.
						Account.Instance.CurrentCharacter.Misc.CharacterMaterials[currentSlot.miscItemData].RemoveAt(0);

						// When the last unit is sold the dictionary key is removed too, so
						// capacity counts and CanAddItemsToBag no longer see the kind, and the
						// slot is destroyed.
						if (Account.Instance.CurrentCharacter.Misc.CharacterMaterials[currentSlot.miscItemData].Count > 0)
						{
							currentSlot.SetMiscData(currentSlot.miscItemData, ItemSlotStage.Bag);
						}
						else
						{
							Account.Instance.CurrentCharacter.Misc.CharacterMaterials.Remove(currentSlot.miscItemData);
							refreshSlot.SetActive(false);
							Destroy(refreshSlot);
							
							m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
							Messenger.Broadcast(Constants.NOTIFICATION_DISABLE_ALL_BAG_BUTTON);
						}
						
						UpdateItemSlotCap();
						foreach (JSONObject item in questJSON.list)
						{
							QuestSystem.Instance.UpdateQuestProgress(item["quest_id"].str, item.HasField("quest_progress") ? (int)item["quest_progress"].f : 0, null);
						}
					}
					else
					{
						ServerHelper.Instance.ForceStopRequesting = true;
						Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					}
				}
		    });
		}
		else if (currentSlot.miscItemData.MiscType == "soulstone")
		{
			// Soul stones sell the first ID in their shared list; the slot is refreshed while any
			// remain and destroyed when the list empties.
			ServerHelper.Instance.SellSoulStone(Account.Instance.CurrentCharacter.CharacterID, Account.Instance.CurrentCharacter.Misc.CharacterSoulStone[0], questJSON, (requestJSON, error) =>
			{
				if (error != null)
				{
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
					{
						SellMiscItem(currentSlot);
					});
				}
				else
				{
					if (requestJSON["status"].str == "success")
					{
						Account.Instance.Gold += currentSlot.miscItemData.SellPrice;
						Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
						
						GameObject refreshSlot = currentSlot.gameObject;
						
						// The soul stone list is not a dictionary, so there is no key to remove;
						// an empty list already drops out of the capacity count.
						Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.RemoveAt(0);
						if (Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count > 0)
						{
							currentSlot.SetMiscData(currentSlot.miscItemData, ItemSlotStage.Bag);
						}
						else
						{
							refreshSlot.SetActive(false);
							Destroy(refreshSlot);
							
							m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
							Messenger.Broadcast(Constants.NOTIFICATION_DISABLE_ALL_BAG_BUTTON);
						}

						UpdateItemSlotCap();
						foreach (JSONObject item in questJSON.list)
						{
							QuestSystem.Instance.UpdateQuestProgress(item["quest_id"].str, item.HasField("quest_progress") ? (int)item["quest_progress"].f : 0, null);
						}
					}
					else
					{
						ServerHelper.Instance.ForceStopRequesting = true;
						Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					}
				}
			});
		}
	}
}
