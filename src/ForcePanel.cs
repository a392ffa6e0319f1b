/*
 * Runs an item-upgrade panel that has two modes. In fuse mode, a chosen tribute item is consumed
 * to add EXP to the selected item. In rank-up mode, used once the item's EXP reaches Star * 200, a
 * matching tribute plus soul stones raise its star. SetItemForce must run first: it stores the
 * item and the bag slot, caches child widgets and builds the tribute list. Tribute picks arrive
 * through a Messenger notification, and UpdateInfo turns the pair (m_Item, materialItem) into
 * preview labels, a cost and button states. The server-call methods then update gold or gems, bag
 * slots and quest progress when the server reports success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ForcePanel : MonoSingleton<ForcePanel> {

	public UILabel m_LbCost;

	public UILabel m_LbQuality;

	public UILabel m_LbLevel;

	public UILabel m_LbValue;

	public UILabel m_LbProperty;

	public UILabel m_LbEXP;

	public Transform m_OriginalItem;

	public Transform m_TributeItem;

	public UISprite m_SoulStoneSlot;

	public GameObject m_TributeParent;

	public GameObject m_TributeSlotPrefab;


	public TweenScale m_SuccessLb;

	public TweenScale m_FailLb;

	public ParticleSystem m_ItemEff1;

	/// <summary>
	/// The item being upgraded. SetItemForce sets it, and RankupItem replaces it with the item the
	/// server returns.
	/// </summary>
	private Item m_Item;

	/// <summary>
	/// The chosen tribute, or null when none is chosen. UpdateInfo selects its mode from this
	/// field, SetItemForce clears it, and RefreshPanel clears it after an upgrade or rank-up.
	/// </summary>
	private Item materialItem;

	/// <summary>
	/// Found once, under m_LbEXP, on the first SetItemForce call; the null check skips the search
	/// on later calls.
	/// </summary>
	private UISprite m_ExpProgressBar;

	private UISprite m_PreExpProgressBar;

	private UISprite m_BgOriginalItem;

	private UIButton m_BtnFuse;

	private UIButton m_BtnEvolve;
	
	private UIButton m_BtnRankup;

	private UILabel m_lbName;

	private UILabel m_lbForce1;
	
	private UILabel m_lbValue1;

	private UILabel m_LbAmountSoulStone;

	private GameObject m_BgSlot;

	/// <summary>
	/// The bag slot that opened the panel. ResetPanel and OnClickOut reuse it, so it must be set
	/// before either runs.
	/// </summary>
	private GameObject m_SelectedItem;

	/// <summary>
	/// Set by UpdateInfo only while a tribute is chosen. CheckEnoughMoney reads it, and the server
	/// callbacks subtract it from the balance.
	/// </summary>
	private int m_Cost;

	/// <summary>
	/// True while the tribute listener is registered.
	/// </summary>
	private bool isActive;
	
	public Item getItem
	{
		get{
			return m_Item;
		}
	}

	/// <summary>
	/// The listener must be added only when the panel opens and removed when it closes; otherwise a
	/// tribute pick from the bag would reach a hidden panel or be added twice. Reopening the open
	/// panel (a reset or another item) leaves it as it is.
	/// </summary>
	public void SetActive(bool active)
	{
		if(isActive != active)
		{
			isActive = active;
			if(isActive)
				Messenger.AddListener<Item>(Constants.NOTIFICATION_SET_FUSION_TRIBUTE, SetTributeItem);
			else
				Messenger.RemoveListener<Item>(Constants.NOTIFICATION_SET_FUSION_TRIBUTE, SetTributeItem);
		}

		// Children are toggled on every call, even when the state has not changed. The panel's own
		// GameObject stays active, so its coroutines can still run.
		foreach(Transform transform in this.transform)
			transform.gameObject.SetActive(active);
	}
	
	/// <summary>
	/// itemSelected must carry an ItemSlotView. Any tribute chosen earlier is dropped, so the panel
	/// always starts in its no-tribute state.
	/// </summary>
	public void SetItemForce(GameObject itemSelected)
	{
		SetActive(true);

		m_Item = itemSelected.GetComponent<ItemSlotView>().itemData;
		m_SelectedItem = itemSelected;

		if(materialItem != null)
			materialItem = null;

		// Buttons and the empty tribute slot are found by child name. UpdateInfo, RefreshPanel and
		// SetTributeItem need these references.
		foreach(Transform transform in this.transform)
		{
			switch(transform.name)
			{
				case "bg-material-item":
					m_BgSlot = transform.gameObject;
					break;
				case "btn-fuse":
					m_BtnFuse = transform.GetComponent<UIButton>();
					break;
				case "btn-evolve":
					m_BtnEvolve = transform.GetComponent<UIButton>();
					break;
				case "btn-rankup":
					m_BtnRankup = transform.GetComponent<UIButton>();
					break;
			}
		}

		m_TributeItem.gameObject.SetActive(false);
		m_LbAmountSoulStone = m_SoulStoneSlot.transform.FindChild("lb-material-amount").GetComponent<UILabel>();
		// Shows the soul stones held against the number a rank-up of this item needs, as
		// "have/need".
		m_LbAmountSoulStone.text = Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count + "/" + Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star);

		m_BgOriginalItem = m_OriginalItem.GetComponent<UISprite>();
		string rarityName = Extensions.ConvertName(Extensions.ConvertStarToRarityNoColor(m_Item.Star));
		// The "trash" rarity uses the plain background; any other rarity name is appended after a
		// dash.
		m_BgOriginalItem.spriteName = "Layout/bg-item" + (rarityName == "trash" ? string.Empty : "-" + rarityName);
		foreach(Transform transform in m_OriginalItem)
		{
			switch(transform.name)
			{
				case "sprite-item":
					transform.GetComponent<UISprite>().spriteName = "Equip/" + m_Item.data.Type + "/" + Extensions.ConvertName(m_Item.data.Name);
					break;
				case "icon-item-type":
					UISprite iconItemType = transform.GetComponent<UISprite>();
					// Weapons show the attack icon, amulets the HP icon, and every other type the
					// defense icon.
					switch(m_Item.data.Type)
					{
						case "weapon":
							iconItemType.spriteName = "Layout/icon-attack";
							break;
						case "amulet":
							iconItemType.spriteName = "Layout/icon-hp";
							break;
						default:
							iconItemType.spriteName = "Layout/icon-defense";
							break;
					}
					break;
				case "lb-item-value":
					m_lbValue1 = transform.GetComponent<UILabel>();
					// Adding 0.5 before the int cast rounds non-negative values to the nearest
					// whole number, e.g. 12.6 becomes 13.1, which truncates to 13.
					m_lbValue1.text = string.Empty + (int)(m_Item.GetItemValue() + 0.5f);
					break;
				case "lb-item-name":
					m_lbName = transform.GetComponent<UILabel>();
					m_lbName.text = m_Item.data.Name.DisplayNameWithRarity(m_Item.Star);
					break;
				case "lb-force":
					m_lbForce1 = transform.GetComponent<UILabel>();
					m_lbForce1.text = "+" + m_Item.Level;
					break;
			}
		}

		if(m_ExpProgressBar == null)
		{
			foreach(Transform transform in m_LbEXP.transform)
			{
				if(transform.name == "progress-bar")
					m_ExpProgressBar = transform.GetComponent<UISprite>();
				else if(transform.name == "pre-apply-progress-bar")
					m_PreExpProgressBar = transform.GetComponent<UISprite>();
			}
		}
		
		// UpdateInfo must run after the lookups above, because it writes to the cached labels,
		// bars and buttons.
		UpdateInfo();
		RefreshTributeList();
	}

	public void OnClickOut()
	{
		if(isActive)
		{
			// Reselects the original slot, restores the bag's stat preview and item list, then
			// hides the panel, which also unsubscribes the tribute listener.
			m_SelectedItem.GetComponent<UIToggle>().value = true;

			if(m_Item.IsEquipped)
				Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
			else
				Messenger.Broadcast<Item, AvatarItem>(Constants.NOTIFICATION_UPDATE_PLAYER_STAT, m_Item, null);

			Messenger.Broadcast<ItemSlotStage>(Constants.NOTIFICATION_POPULATE_ITEM_SLOT_DATA, ItemSlotStage.Bag);
			// The bag's "upgrade" button is disabled once Level reaches Star * 2, e.g. Level 6 on
			// a 3-star item.
			Messenger.Broadcast<bool, string>(Constants.NOTIFICATION_DISABLE_BAG_BUTTON, m_Item.Level >= m_Item.Star * 2, "upgrade");
			m_SelectedItem.GetComponent<ItemSlotView>().FakedClick();

			SetActive(false);
		}
	}

	public void ResetPanel()
	{
		// Rebuilds the panel for the same slot. This clears the tribute and refreshes every label.
		SetItemForce(m_SelectedItem);
	}

	/// <summary>
	/// Reached through the fusion-tribute notification while the panel is active. UpdateInfo runs
	/// first, so the preview and button states match the new tribute before its picture is drawn.
	/// </summary>
	void SetTributeItem(Item item)
	{
		m_BgSlot.SetActive(false);
		m_TributeItem.gameObject.SetActive(true);

		materialItem = item;

		UpdateInfo();

		string rarityName = Extensions.ConvertName(Extensions.ConvertStarToRarityNoColor(item.Star));
		m_TributeItem.GetComponent<UISprite>().spriteName = "Layout/bg-item" + (rarityName == "trash" ? string.Empty : "-" + rarityName);
		// Draws the tribute the same way SetItemForce draws the original item. Here the labels are
		// not cached, because RefreshPanel hides this view rather than updating it.
		foreach(Transform transform in m_TributeItem)
		{
			switch(transform.name)
			{
				case "sprite-item":
					UISprite spriteItem = transform.GetComponent<UISprite>();
					spriteItem.spriteName = "Equip/" + item.data.Type + "/" + Extensions.ConvertName(item.data.Name);
					break;
				case "icon-item-type":
					UISprite iconItemType = transform.GetComponent<UISprite>();
					switch(item.data.Type)
					{
						case "weapon":
							iconItemType.spriteName = "Layout/icon-attack";
							break;
						case "amulet":
							iconItemType.spriteName = "Layout/icon-hp";
							break;
						default:
							iconItemType.spriteName = "Layout/icon-defense";
							break;
					}
					break;
				case "lb-item-value":
					transform.GetComponent<UILabel>().text = string.Empty + (int)(item.GetItemValue() + 0.5f);
					break;
				case "lb-item-name":
					transform.GetComponent<UILabel>().text = item.data.Name.DisplayNameWithRarity(item.Star);
					break;
				case "lb-force":
					transform.GetComponent<UILabel>().text = "+" + item.Level;
					break;
			}
		}
	}

	public void BuySoulStone()
	{
		// The count is captured here and passed to the purchase, so the amount bought is the
		// shortfall at the moment of the click.
		int amount = Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count;
		if(amount >= Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star)) {
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Cannot buy more"));
			return;
		}

		// Asks the player to confirm buying the shortfall, need - have, at Price each. For
		// example, needing 5 while holding 2 offers 3 stones for 3 * Price.
		Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK,
	                                           Localization.Get("Are you sure to buy") + " [ffee99]"
	                                           + (Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star) - amount) + "[-]" + " [00e32b]" + ModelMiscItem.SoulStone.Name + "[-] " + Localization.Get("by")
	                                           + " [66f7e3]" + ModelMiscItem.SoulStone.Price * (Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star) - amount) + " " + Localization.Get("gems") + "[-]?",
	                                           () => {
												   BuySoulStoneRequest(amount);
											   });
	}

	public void BuySoulStoneRequest(int amount)
	{
		// Collects the HAS_GEM quests so the server can check them against the purchase. These
		// entries carry no progress, so 0 is passed when they are updated later.
		JSONObject questJSON = JSONObject.arr;
		ArrayList hasGem = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
		
		foreach(Quest quest in hasGem)
		{
			JSONObject questObj = new JSONObject();
			questObj.AddField("quest_id", quest.ID);
			questJSON.Add(questObj);
		}

		MonoSingleton<ServerHelper>.Instance.BuySoulStone(Account.Instance.CurrentCharacter.CharacterID, Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star) - amount, questJSON, (requestJSON, error) => 
		                                              {
			if(error != null)
			{
				// On a connection error, the retry reuses the same captured amount.
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {BuySoulStoneRequest(amount);});
				return;
			}
			
			if(requestJSON["status"].str != "success")
			{
				// A reply that is not "success" stops further requests and shows the server's
				// error text.
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}

			MiscItem soulStone = Account.Instance.CurrentCharacter.Misc.AddCharacterSoulStones(requestJSON["materials"][0]);
			MonoSingleton<BagSys>.Instance.AddMisc(soulStone);

			// The charge is Price times the number of stone IDs the server returned, not the
			// number requested. It comes from gold or gems according to the stone's currency.
			if(soulStone.Currency == "gold")
				Account.Instance.Gold -= soulStone.Price * requestJSON["materials"][0]["ids"].Count;
			else
				Account.Instance.Gem -= soulStone.Price * requestJSON["materials"][0]["ids"].Count;

			Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);

			Analytics.gua.sendItemHit("Hellgate", "Soul Stone", soulStone.Price, requestJSON["materials"][0]["ids"].Count, null, "soul_stone", soulStone.Currency);

			m_LbAmountSoulStone.text = Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count + "/" + Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star);

			foreach(JSONObject questObj in questJSON.list)
				MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(questObj["quest_id"].str, questObj.HasField("quest_progress") ? (int)questObj["quest_progress"].f : 0, null);
		});		
	}

	/// <summary>
	/// Fuses materialItem into m_Item. The fuse button is enabled only when a tribute is chosen and
	/// EXP is below the cap, so materialItem is set when this runs.
	/// </summary>
	public void UpgradeItem()
	{
		ArrayList upgradeItem = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.UPGRADE_ITEM, string.Empty);

		JSONObject questJSON = JSONObject.arr;
		
		foreach(Quest quest in upgradeItem)
		{
			// An UPGRADE_ITEM quest is reported only when the item's level has reached its current
			// progress, and it is sent with that progress plus one.
			if(m_Item.Level >= quest.Progress)
			{
				JSONObject questObj = new JSONObject();
				questObj.AddField("quest_id", quest.ID);
				questObj.AddField("quest_progress", quest.Progress + 1);
				questJSON.Add(questObj);
			}
		}

		ArrayList hasGold = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		foreach(Quest quest in hasGold)
		{
			JSONObject questObj = new JSONObject();
			questObj.AddField("quest_id", quest.ID);
			questJSON.Add(questObj);
		}
		
		// Daily quests tagged "item" are sent in a separate array. They are updated even when the
		// fusion fails.
		ArrayList dailyQuest = ModelDailyQuest.GameStatistic("item");
		JSONObject dailyQuestJSON = JSONObject.arr;
		foreach(DailyQuest quest in dailyQuest)
		{
			JSONObject questObj = new JSONObject();
			questObj.AddField("quest_id", quest.ID);
			questObj.AddField("quest_progress", quest.Progress + 1);
			dailyQuestJSON.Add(questObj);
		}

		MonoSingleton<ServerHelper>.Instance.UpgradeItem(Account.Instance.CurrentCharacter.CharacterID, m_Item.ID, materialItem.ID, questJSON, dailyQuestJSON, (requestJSON, error) => 
		                                                 {
			if(error != null)
			{
				// The retry calls UpgradeItem again, which rebuilds every quest list from the
				// current state.
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {UpgradeItem();});
				return;
			}
			
			if(requestJSON["status"].str != "success")
			{
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}

			// During the tutorial no money is taken, which matches the "Free" label that
			// UpdateInfo shows.
			if(!Global.tutorialIsDisplayed)
			{
				if(m_Item.data.CurrencyType == "gold")
					Account.Instance.Gold -= m_Cost;
				else
					Account.Instance.Gem -= m_Cost;
			}

			Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
			Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);

			foreach(JSONObject questObj in dailyQuestJSON.list)
				ModelDailyQuest.UpdateQuestProgress(questObj["quest_id"].str, (int)questObj["quest_progress"].f);

			// A "notice" field marks a failed fusion. RefreshPanel still runs, so the tribute is
			// removed from the inventory and the bag in this case too. Regular quest progress is
			// applied only on the success branch.
			if(requestJSON.HasField("notice"))
			{
				Success(false);
				RefreshPanel();
				Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_ITEM_FUSE + " - Fail", m_Item.data.Type + " " + m_Item.data.Name + " *" + m_Item.Star + " XP:" + m_Item.EXP, -1);
			}
			else 
			{
				// Only the EXP is taken from the reply. RefreshPanel then redraws the level, value
				// and preview from m_Item.
				m_Item.EXP = (int)requestJSON["item"]["exp"].f;
				Success(true);
				RefreshPanel();
				Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_ITEM_FUSE, m_Item.data.Type + " " + m_Item.data.Name + " *" + m_Item.Star + " XP:" + m_Item.EXP, -1);

				foreach(JSONObject questObj in questJSON.list)
					MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(questObj["quest_id"].str, questObj.HasField("quest_progress") ? (int)questObj["quest_progress"].f : 0, null);
			}
		});
	}

	/// <summary>
	/// Raises m_Item by one star, consuming materialItem and the required soul stones. This path is
	/// enabled only when EXP is capped and a tribute is chosen.
	/// </summary>
	public void RankupItem()
	{
		JSONObject questJSON = JSONObject.arr;

		ArrayList hasGold = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		foreach(Quest quest in hasGold)
		{
			JSONObject questObj = new JSONObject();
			questObj.AddField("quest_id", quest.ID);
			questJSON.Add(questObj);
		}

		// HAS_ITEM quests are looked up by the target star as a string; a 3-star item looks up
		// "4".
		ArrayList hasItem = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_ITEM, m_Item.Star + 1 + string.Empty);
		foreach(Quest quest in hasItem)
		{
			JSONObject questObj = new JSONObject();
			questObj.AddField("quest_id", quest.ID);
			questJSON.Add(questObj);
		}

		// The check comes before any stone IDs are copied, so the loop below never reads past the
		// stones the character owns.
		string[] soulList = new string[Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star)];
		if(Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count < Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star)) {
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Rankup not enough soulstone"));
			return;
		}

		for(int i = 0; i < Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star); i++)
			soulList[i] = Account.Instance.CurrentCharacter.Misc.CharacterSoulStone[i];

		// The first N stone IDs are sent as a comma-separated list, e.g. "a,b,c" for N = 3.
		string soulString = string.Join(",", soulList);

		MonoSingleton<ServerHelper>.Instance.RankupItem(Account.Instance.CurrentCharacter.CharacterID, m_Item.ID, materialItem.ID, soulString, questJSON,
		                                                (requestJSON, error) => {
			if(error != null)
			{
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {RankupItem();});
				return;
			}
			
			if(requestJSON["status"].str != "success")
			{
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}

			// The reply replaces m_Item, so the code below reads the new star and stats.
			m_Item = ModelItem.GetItemByJSON(requestJSON["item"], m_Item);

			// m_Cost is the rank-up cost that UpdateInfo computed for the next star. Unlike
			// fusion, it is charged even during the tutorial.
			if(m_Item.data.CurrencyType == "gold")
				Account.Instance.Gold -= m_Cost;
			else
				Account.Instance.Gem -= m_Cost;

			Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
			Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);

			Success(true);
			RefreshPanel();
			// The tribute list is rebuilt because the filter depends on the item's new EXP and
			// star.
			RefreshTributeList();

			// Removes the same stones that were sent, from the front of the list. Each pass
			// updates the bag slot named after the current first stone, keeping the slot while
			// stones remain and destroying it once none are left.
			for(int i=0; i<soulList.Length; i++) {
				string slotName = Constants.ITEM_PREFIX_SOUL_STONE + ModelMiscItem.SoulStone.Price.ToString("000000") + " " + Account.Instance.CurrentCharacter.Misc.CharacterSoulStone[0];

				Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.RemoveAt(0);

				for(int j=MonoSingleton<BagSys>.Instance.m_ScrollParent.transform.childCount-1; j >= 0; j--)
				{
					GameObject slot = MonoSingleton<BagSys>.Instance.m_ScrollParent.transform.GetChild(j).gameObject;
					if(slot.name == slotName)
					{
						if(Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count > 0)
							slot.GetComponent<ItemSlotView>().SetMiscData(ModelMiscItem.SoulStone, ItemSlotStage.Bag);
						else
							NGUITools.Destroy(slot);
						break;
					}
				}
			}

			MonoSingleton<BagSys>.Instance.UpdateItemSlotCap();
			MonoSingleton<BagSys>.Instance.m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;

			Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_ITEM_RANKUP, m_Item.data.Type + " " + m_Item.data.Name + " *" + m_Item.Star, -1);

			foreach(JSONObject questObj in questJSON.list)
				MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(questObj["quest_id"].str, questObj.HasField("quest_progress") ? (int)questObj["quest_progress"].f : 0, null);
		});
	}

	public bool CheckMaxEXP()
	{
		// The EXP cap is Star * 200, e.g. 600 for a 3-star item.
		return m_Item.EXP >= m_Item.Star * 200 ? true : false;
	}

	public bool CheckEnoughMoney()
	{
		// The cost is paid in the item's own currency.
		if(m_Item.data.CurrencyType == "gold")
			return Account.Instance.Gold >= m_Cost;
		else
			return Account.Instance.Gem >= m_Cost;
	}

	void RefreshTributeList()
	{
		// Children are destroyed from the last index down, so the remaining indices stay valid.
		for(int i=m_TributeParent.transform.childCount-1; i >= 0 ; i--)
			NGUITools.Destroy(m_TributeParent.transform.GetChild(i).gameObject);

		foreach(Item characterItem in Account.Instance.CurrentCharacter.Items.CharacterItems)
		{
			if(characterItem.data.Type == m_Item.data.Type && characterItem.ID != m_Item.ID && !characterItem.IsEquipped && // same type but not the same one
			   (!CheckMaxEXP() || (characterItem.EXP >= characterItem.Star * 200 && characterItem.data == m_Item.data && characterItem.Star == m_Item.Star))) // when max exp, showing the same item with same EXP reach maximum
			{
				// New slots are placed at zero and positioned by the UITable reposition below.
				Transform trans = NGUITools.AddChild(m_TributeParent, m_TributeSlotPrefab).transform;
				trans.GetComponent<ItemSlotView>().SetItemData(characterItem, ItemSlotStage.Force);
				trans.localPosition = Vector3.zero;
				trans.localScale = Vector3.one;
			}
		}
		
		// The scroll view is reset so a shorter list is not left scrolled out of view.
		m_TributeParent.GetComponent<UITable>().repositionNow = true;
		m_TributeParent.transform.parent.GetComponent<UIScrollView>().ResetPosition();
	}
	
	void RefreshPanel()
	{
		// Writes to the labels cached in SetItemForce, so that method must have run first.
		m_lbForce1.text = "+" + m_Item.Level;
		m_lbValue1.text = ((int)(m_Item.GetItemValue() + 0.5f)).ToString();
		m_lbName.text = m_Item.data.Name.DisplayNameWithRarity(m_Item.Star);
		
		string rarityName = Extensions.ConvertName(Extensions.ConvertStarToRarityNoColor(m_Item.Star));
		m_BgOriginalItem.spriteName = "Layout/bg-item" + (rarityName == "trash" ? string.Empty : "-" + rarityName);

		// After an upgrade or rank-up, the consumed tribute is removed from the character's items
		// and from the bag. The bag slot name is its price as six digits, a space and its ID, with
		// the equipped prefix added when the tribute is equipped.
		if(materialItem != null)
		{
			Account.Instance.CurrentCharacter.Items.CharacterItems.Remove(materialItem);
			string itemID = materialItem.data.Price.ToString("000000") + " " + materialItem.ID;
			if(materialItem.IsEquipped)
				itemID = Constants.GET_PREFIX_EUIPPED_BY_ITEM(materialItem.data.Type) + itemID;
			materialItem = null;
			
			m_TributeItem.gameObject.SetActive(false);
			m_BgSlot.SetActive(true);
			// The tribute chosen from the list is the active toggle of the item-slot group, so
			// that slot is destroyed.
			NGUITools.Destroy(UIToggle.GetActiveToggle(Constants.GROUP_ITEM_SLOT).gameObject);
			
			m_TributeParent.GetComponent<UITable>().repositionNow = true;
			
			for(int i=MonoSingleton<BagSys>.Instance.m_ScrollParent.transform.childCount-1; i >= 0; i--)
			{
				if(MonoSingleton<BagSys>.Instance.m_ScrollParent.transform.GetChild(i).name == itemID)
					NGUITools.Destroy(MonoSingleton<BagSys>.Instance.m_ScrollParent.transform.GetChild(i).gameObject);
			}
			
			MonoSingleton<BagSys>.Instance.UpdateItemSlotCap();
			MonoSingleton<BagSys>.Instance.m_ScrollParent.GetComponent<UIGrid>().repositionNow = true;
		}
		
		// Once the cap is reached, tributes that fail the max-EXP filter of RefreshTributeList are
		// pruned. These are tributes not at their own cap, or with different data or star.
		if(CheckMaxEXP())
		{
			for(int i=m_TributeParent.transform.childCount-1; i >= 0 ; i--)
			{
				GameObject tributeSlot = m_TributeParent.transform.GetChild(i).gameObject;
				Item materialItemData = tributeSlot.GetComponent<ItemSlotView>().itemData;
				if(materialItemData.EXP < materialItemData.Star * 200 || materialItemData.data != m_Item.data || materialItemData.Star != m_Item.Star)
					NGUITools.Destroy(m_TributeParent.transform.GetChild(i).gameObject);
			}
			
			m_TributeParent.GetComponent<UITable>().repositionNow = true;
		}
		
		// UpdateInfo runs after materialItem is cleared, so it shows the plain stats and disables
		// fuse and rank-up until a new tribute is picked.
		UpdateInfo();
		
		if(m_Item.IsEquipped)
			Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
		else
			Messenger.Broadcast<Item, AvatarItem>(Constants.NOTIFICATION_UPDATE_PLAYER_STAT, m_Item, null);
	}

	void UpdateInfo()
	{
		// With no tribute, current stats are shown, the preview bar is empty and the cost is
		// hidden. m_Cost keeps its previous value.
		if(materialItem == null)
		{
			m_LbQuality.text = Localization.Get("Rarity:") + " " + Extensions.ConvertStarToRarity(m_Item.Star);
			m_LbLevel.text = Localization.Get("Level") + ": " + m_Item.Level;
			if(m_Item.data.Type == "weapon")
				m_LbValue.text = Localization.Get("ATK") + ": ";
			else if(m_Item.data.Type == "amulet")
				m_LbValue.text = Localization.Get("HP") + ": ";
			else
				m_LbValue.text = Localization.Get("DEF") + ": ";
			m_LbValue.text += (int)(m_Item.GetItemValue() + 0.5f);
			m_LbProperty.text = string.Empty;
			m_LbEXP.text = m_Item.EXP + "/" + (m_Item.Star * 200);
			m_ExpProgressBar.fillAmount = m_Item.EXP * 1.0f / (m_Item.Star * 200.0f);
			m_PreExpProgressBar.fillAmount = 0;
			m_LbCost.gameObject.SetActive(false);
		}
		else
		{
			if(!CheckMaxEXP())
			{
				// EXP gain = (100 + tribute EXP * 0.65) * (1 - star gap * 0.15). A same-star
				// tribute with 200 EXP gives 230. With a tribute two stars lower, the factor is
				// 0.7 and the gain 161. A higher-star tribute makes the factor exceed 1.
				float exp = (100 + materialItem.EXP * 0.65f) * (1 - (m_Item.Star - materialItem.Star) * 0.15f);
				// The predicted level is the capped total EXP divided by 100, truncated. For
				// example, 350 + 230 = 580, which is below the 600 cap, gives level 5.
				int tempLevel = (int)((m_Item.EXP + exp > m_Item.Star * 200 ? m_Item.Star * 200 : m_Item.EXP + exp) / 100);
				m_LbQuality.text = Localization.Get("Rarity:") + " " + Extensions.ConvertStarToRarity(m_Item.Star);
				m_LbLevel.text = Localization.Get("Level") + ": " + m_Item.Level + " >> [ffee99]" + tempLevel + "[-]";
				if(m_Item.data.Type == "weapon")
					m_LbValue.text = Localization.Get("ATK") + ": ";
				else if(m_Item.data.Type == "amulet")
					m_LbValue.text = Localization.Get("HP") + ": ";
				else
					m_LbValue.text = Localization.Get("DEF") + ": ";
				m_LbValue.text += (int)(m_Item.GetItemValue() + 0.5f) + " >> [ffee99]" + (int)(m_Item.GetItemValueByForge(tempLevel) + 0.5f) + "[-]";
				m_LbEXP.text = m_Item.EXP + "/" + (m_Item.Star * 200) + " [ffee99](+" + (int)exp + ")[-]"; 
				m_LbProperty.text = string.Empty;
				m_ExpProgressBar.fillAmount = m_Item.EXP * 1.0f / (m_Item.Star * 200.0f);
				m_PreExpProgressBar.fillAmount = (m_Item.EXP + exp)/ (m_Item.Star * 200);
				// The fusion cost depends on the item's required level and its current level, not
				// the predicted one.
				m_Cost = Constants.UPGRADE_ITEM_COST(m_Item.data.LevelRequired, m_Item.Level);

				if(!Global.tutorialIsDisplayed)
				{
					// The cost is shown in red when it exceeds the balance of the item's currency.
					if(CheckEnoughMoney())
						m_LbCost.text = m_Cost.ToString();
					else
						m_LbCost.text = "[ff0000]" + m_Cost + "[-]";
				}
				else
					m_LbCost.text = Localization.Get("Free");
				m_LbCost.gameObject.SetActive(true);
			}
			else
			{
				// Builds a preview item one star higher, capped at 6, to show the rank-up result.
				Item tempItem = new Item(m_Item);
				tempItem.Star++;
				if(tempItem.Star > 6)
					tempItem.Star = 6;
				m_LbQuality.text = Localization.Get("Rarity:") + " " + Extensions.ConvertStarToRarity(m_Item.Star) + " >> [ffee99]" + Extensions.ConvertStarToRarity(tempItem.Star) + "[-]";
				m_LbLevel.text = Localization.Get("Level") + ": " + m_Item.Level + " >> [ffee99]" + tempItem.Level + "[-]";
				if(tempItem.data.Type == "weapon")
					m_LbValue.text = Localization.Get("ATK") + ": ";
				else if(tempItem.data.Type == "amulet")
					m_LbValue.text = Localization.Get("HP") + ": ";
				else
					m_LbValue.text = Localization.Get("DEF") + ": ";
				m_LbValue.text += (int)(m_Item.GetItemValue() + 0.5f) + " >> [ffee99]" + (int)(tempItem.GetItemValue() + 0.5f) + "[-]";
				m_LbEXP.text = tempItem.EXP + "/" + (tempItem.Star * 200);
				// The preview gains one property when its new star is below 6. Reaching 6 from a
				// lower star shows two properties. An item already at 6 shows none.
				if(tempItem.Star < 6)
					m_LbProperty.text = "[ffee99]+ 1 " + Localization.Get("property") + "[-]";
				else if(m_Item.Star < 6)
					m_LbProperty.text = "[ffee99]+ 2 " + Localization.Get("properties") + "[-]";
				else
					m_LbProperty.text = string.Empty;
				m_ExpProgressBar.fillAmount = tempItem.EXP * 1.0f / (tempItem.Star * 200.0f);
				m_PreExpProgressBar.fillAmount = 0;
				// The rank-up cost uses the preview's star, so RankupItem charges the price of the
				// target rank.
				m_Cost = Constants.RANKUP_ITEM_COST(tempItem.data.LevelRequired, tempItem.Star);
				m_LbAmountSoulStone.text = Account.Instance.CurrentCharacter.Misc.CharacterSoulStone.Count + "/" + Constants.RANKUP_SOUL_STONE_AMOUNT(m_Item.data.LevelRequired, m_Item.Star);

				if(CheckEnoughMoney())
					m_LbCost.text = m_Cost.ToString();
				else
					m_LbCost.text = "[ff0000]" + m_Cost + "[-]";
				m_LbCost.gameObject.SetActive(true);
			}

		}


		// deactivate when not possible
		if(CheckMaxEXP())
		{
			// Each button gets both a visual state and a collider state; the collider decides
			// whether clicks are received.
			m_BtnEvolve.collider.enabled = true;
			m_BtnEvolve.SetState(UIButtonColor.State.Normal, true);
			m_BtnFuse.collider.enabled = false;
			m_BtnFuse.SetState(UIButtonColor.State.Disabled, true);


			// At the cap, rank-up and the soul stone slot are offered only once a tribute is
			// chosen.
			if(materialItem != null)
			{
				m_BtnRankup.SetState(UIButtonColor.State.Normal, true);
				m_BtnRankup.GetComponent<UIButton>().collider.enabled = true;	
				m_SoulStoneSlot.gameObject.SetActive(true);
			}
			else
			{
				m_BtnRankup.SetState(UIButtonColor.State.Disabled, true);
				m_BtnRankup.GetComponent<UIButton>().collider.enabled = false;
				m_SoulStoneSlot.gameObject.SetActive(false);
			}
		}
		else
		{
			// Below the cap, only fuse can be used, and only with a tribute chosen.
			m_BtnEvolve.SetState(UIButtonColor.State.Disabled, true);
			m_BtnEvolve.collider.enabled = false;
			m_BtnRankup.SetState(UIButtonColor.State.Disabled, true);
			m_BtnRankup.GetComponent<UIButton>().collider.enabled = false;
			if(materialItem == null)
			{
				m_BtnFuse.SetState(UIButtonColor.State.Disabled, true);
				m_BtnFuse.collider.enabled = false;
			}
			else
			{
				m_BtnFuse.SetState(UIButtonColor.State.Normal, true);
				m_BtnFuse.collider.enabled = true;
			}
			m_SoulStoneSlot.gameObject.SetActive(false);
		}

	}
	/// <summary>
	/// Restarts the outcome label tween from the start, so repeated results replay it. The
	/// coroutine then hides the label.
	/// </summary>
	public void Success(bool value)
	{
		if(!value)
		{
			m_FailLb.gameObject.SetActive(true);
			m_FailLb.ResetToBeginning();
			m_FailLb.PlayForward();
		}
		else
		{
			m_SuccessLb.gameObject.SetActive(true);
			m_SuccessLb.ResetToBeginning();
			m_SuccessLb.PlayForward();
		}

		StartCoroutine(SuccessEffect(value));
	}

	IEnumerator SuccessEffect(bool value)
	{
		if(value)
		{
			// On success, the particle effect plays once the label tween ends, and the label is
			// hidden half a second later.
			yield return new WaitForSeconds(m_SuccessLb.duration);
			m_ItemEff1.Play();
			yield return new WaitForSeconds(0.5f);
			m_SuccessLb.gameObject.SetActive(false);
		}
		else
		{
			// On failure, the label is hidden half a second after its tween ends, without a
			// particle effect.
			yield return new WaitForSeconds(m_FailLb.duration+0.5f);
			m_FailLb.gameObject.SetActive(false);
		}
	}
}
