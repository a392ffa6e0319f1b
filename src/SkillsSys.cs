/*
 * Drives the skill screen: it fills a scroll grid with one plate per active or passive skill of
 * the current character, shows the selected skill's stats and price, sends upgrades and slot
 * changes to the server, and applies the results to the account. Tab buttons call LoadSkils, which
 * makes the first plate m_SIV and clicks it a fixed update later. GetSkillInfo, UpgradeSkill and
 * EquipSkill then read m_CurSkillIndex together with isActiveTab, so the index is meaningful only
 * for the list of the tab last loaded. Equipping edits each skill's Order and the five slot
 * widgets, and SaveSkillOrder compacts those orders before sending them.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillsSys : MonoSingleton<SkillsSys>
{
	public GameObject m_ActiveTab;

	public GameObject m_PassiveTab;

	public GameObject m_SlotParent;

	public GameObject m_BackBtn;

	public UILabel m_CurrentLv;

	public UILabel m_NextLv;

	public UILabel m_Description;

	public UILabel m_Price;

	public UILabel m_UpgradeBtn;

	public GameObject m_EquipBtn;

	public UISprite m_CurrencyIcon;

	public Transform m_SlotBG;

	public SkillSlot[] m_Slots;

	public GameObject m_ScrollParent;

	public AudioClip m_AudioUpgradeSkill;
	
	/// <summary>
	/// Chooses which list m_CurSkillIndex points into: CharacterActiveSkills when true,
	/// CharacterPassiveSkills when false; LoadSkils sets it.
	/// </summary>
	[HideInInspector]
	public bool isActiveTab = true;

	/// <summary>
	/// Set by EquipSkill and cleared only when SaveSkillOrder gets a success reply, so it marks
	/// slot changes not yet stored on the server.
	/// </summary>
	[HideInInspector]
	public bool newSkillEquipped;
	
	/// <summary>
	/// Copied from the selected plate in GetSkillInfo; the upgrade, equip and max-level code use it
	/// as an index into the list chosen by isActiveTab.
	/// </summary>
	[HideInInspector]
	public int m_CurSkillIndex;

	/// <summary>
	/// Index into m_Slots of the slot under the highlight; EquipSkill puts the skill there and
	/// stores the slot as a 1-based Order.
	/// </summary>
	[HideInInspector]
	public int m_SelectedSlot;

	[HideInInspector]
	public SkillInfoView m_SIV;

	private GameObject m_SkillPlatePrefab;

	/// <summary>
	/// Upgrade button position while a price is shown; at max level the button moves to the origin
	/// instead.
	/// </summary>
	private Vector3 m_DefaultUpgPos = new Vector3(0f, -11f, 0f);

	private Vector2 m_PricePos;

	/// <summary>
	/// True while the equip button reads Unequip, so the next EquipSkill call empties the selected
	/// slot instead of filling it.
	/// </summary>
	private bool isUnequip;

	/// <summary>
	/// Rebuilds the five slot widgets from EquippedSkillOrder each time the screen is enabled;
	/// slots past the end of that list get -1, the empty value. m_Slots needs at least five
	/// entries.
	/// </summary>
	private void OnEnable()
	{
		for (int i = 0; i < 5; i++)
		{
			m_Slots[i].m_Order = i;
			if (i < Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Count)
			{
				m_Slots[i].SetSkill(Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder[i]);
			}
			else
			{
				m_Slots[i].SetSkill(-1);
			}
		}
	}

	private void Start()
	{
        // Loaded once here; LoadSkils instantiates plates from it, so LoadSkils must not run
        // before Start.
        m_SkillPlatePrefab = (GameObject)Resources.Load("Prefabs/UI/ScrollSkillPlate", typeof(GameObject));
	}

	/// <summary>
	/// tabSkills is the caller's cache of plates for one tab. When it is empty it is filled from
	/// the account's skill list; otherwise its plates are only reactivated, without reading skill
	/// data again.
	/// </summary>
	public void LoadSkils(bool pIsActiveTab, List<GameObject> tabSkills)
	{
		isActiveTab = pIsActiveTab;
		// Hides every plate under the grid, including the other tab's, before the chosen tab's
		// plates are shown again.
		for (int childIndex = m_ScrollParent.transform.childCount - 1; childIndex >= 0; childIndex--)
		{
			m_ScrollParent.transform.GetChild(childIndex).gameObject.SetActive(false);
		}
		if (isActiveTab)
		{
			if (tabSkills.Count <= 0)
			{
				for (int i = 0; i < Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills.Count; i++)
				{
					GameObject plate = NGUITools.AddChild(m_ScrollParent, m_SkillPlatePrefab);
					plate.GetComponent<SkillInfoView>().SetSkillInfo(i, Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[i]);
					plate.transform.localPosition = Vector3.zero;
					plate.transform.localScale = Vector3.one;
                    tabSkills.Add(plate);
					// The first plate becomes the selection and is clicked one fixed update later
					// through skillPlateClick, not inline.
					if (i == 0)
					{
						m_SIV = plate.GetComponent<SkillInfoView>();
						StartCoroutine(skillPlateClick());
					}
				}
			}
			else
			{
				for (int j = 0; j < tabSkills.Count; j++)
				{
					tabSkills[j].SetActive(true);
					if (j == 0)
					{
						m_SIV = tabSkills[j].GetComponent<SkillInfoView>();
						StartCoroutine(skillPlateClick());
					}
				}
			}
			// The equip button and the slot row are shown only on the active tab.
			m_EquipBtn.gameObject.SetActive(value: true);
			m_SlotParent.SetActive(value: true);
		}
		else
		{
			if (tabSkills.Count <= 0)
			{
				for (int k = 0; k < Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills.Count; k++)
				{
					GameObject plate = NGUITools.AddChild(m_ScrollParent, m_SkillPlatePrefab);
					plate.GetComponent<SkillInfoView>().SetPassiveInfo(k, Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[k]);
					plate.transform.localPosition = Vector3.zero;
					plate.transform.localScale = Vector3.one;
                    tabSkills.Add(plate);
					if (k == 0)
					{
						m_SIV = plate.GetComponent<SkillInfoView>();
						StartCoroutine(skillPlateClick());
					}
				}
			}
			else
			{
				for (int l = 0; l < tabSkills.Count; l++)
				{
					tabSkills[l].SetActive(true);
					if (l == 0)
					{
						m_SIV = tabSkills[l].GetComponent<SkillInfoView>();
						StartCoroutine(skillPlateClick());
					}
				}
			}
			m_EquipBtn.gameObject.SetActive(value: false);
			m_SlotParent.SetActive(value: false);
		}
		// Lays the shown plates out again and resets the scroll view's offset.
		UIGrid grid = m_ScrollParent.GetComponent<UIGrid>();
		grid.repositionNow = true;
		m_ScrollParent.transform.parent.GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Fills the detail labels and the upgrade button for m_SIV's skill. The price is the gold
	/// UpgradeCost when the character level reaches NextUnlockLevel, otherwise gems for the missing
	/// levels; max-level skills hide the price.
	/// </summary>
	public void GetSkillInfo()
	{
		m_CurSkillIndex = m_SIV.m_SkillIndex;
		if (isActiveTab)
		{
			PlayerSkillData playerSkillData = Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex];
			string statName = Localization.Get("Damage");
			string statValue = playerSkillData.DamageMult * 100f + "%";
			string nextStatValue = playerSkillData.NextDamageMult * 100f + "%";
			// Two skills display differently: Stone Armor reports defense multipliers, and Diablo
			// a flat value growing by 50 per level, so Level 3 shows 150 and next 200.
			if (playerSkillData.SpriteName == "Stone Armor")
			{
				statName = Localization.Get("Defense");
				statValue = playerSkillData.DefMult * 100f + "%";
				nextStatValue = playerSkillData.NextDefMult * 100f + "%";
			}
			else if (playerSkillData.SpriteName == "Diablo")
			{
				statValue = (50 + 50 * (playerSkillData.Level - 1)) + "";
				nextStatValue = (50 + 50 * playerSkillData.Level) + "";
			}
			m_EquipBtn.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, immediate: true);
			m_EquipBtn.collider.enabled = true;
			// For an IsLevelMin skill, the first line previews the Level+1 stats with their
			// required level, the button reads Learn and equipping is disabled.
			if (playerSkillData.IsLevelMin)
			{
				m_CurrentLv.text = string.Concat("[00ffff]Lv", playerSkillData.Level + 1, "[-] - ", statName, ": [ff6600]", nextStatValue, "[-], ", Localization.Get("Cooldown"), ": [0099ff]", playerSkillData.NextSkillColldown, "[-] s, ", Localization.Get("Mana"), ": [ffcc00]", playerSkillData.NextMPCost, "[-]   ", (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < playerSkillData.NextUnlockLevel) ? "[ff0000]" : "[00ffff]", Localization.Get("Req") + " Lv: ", playerSkillData.NextUnlockLevel, "[-]");
				m_UpgradeBtn.text = Localization.Get("Learn");
				m_EquipBtn.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, immediate: true);
				m_EquipBtn.collider.enabled = false;
			}
			else
			{
				m_CurrentLv.text = string.Concat("[00ffff]Lv", playerSkillData.Level, "[-] - ", statName, ": [ff6600]", statValue, "[-], ", Localization.Get("Cooldown"), ": [0099ff]", playerSkillData.SkillCooldown, "[-] s, ", Localization.Get("Mana"), ": [ffcc00]", playerSkillData.MPCost, "[-]");
				m_UpgradeBtn.text = Localization.Get("Upgrade");
			}
			// The separate next-level line appears only when the skill is neither at min nor at
			// max level, because a min-level skill's preview is already in the first line.
			if (!playerSkillData.IsLevelMax && !playerSkillData.IsLevelMin)
			{
				m_NextLv.text = string.Concat("[00ffff]", Localization.Get("Next Lv"), "[-] - ", statName, ": [ff6600]", nextStatValue, "[-], ", Localization.Get("Cooldown"), ": [0099ff]", playerSkillData.NextSkillColldown, "[-] s, ", Localization.Get("Mana"), ": [ffcc00]", playerSkillData.NextMPCost, "[-]   ", (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < playerSkillData.NextUnlockLevel) ? "[ff0000]" : "[00ffff]", Localization.Get("Req") + " Lv: ", playerSkillData.NextUnlockLevel, "[-]");
			}
			else
			{
				m_NextLv.text = string.Empty;
			}
			m_Description.text = playerSkillData.Description;
			if (playerSkillData.IsLevelMax)
			{
				m_Price.enabled = false;
				m_UpgradeBtn.text = Localization.Get("Max");
				m_UpgradeBtn.transform.localPosition = Vector3.zero;
				m_CurrencyIcon.enabled = false;
				m_UpgradeBtn.collider.enabled = false;
			}
			else if (playerSkillData.NextUnlockLevel > Account.Instance.CurrentCharacter.Character.CurrentConfig.Level)
			{
				// Gems pay for the missing character levels at 15 each: NextUnlockLevel 12 with
				// character level 9 costs (12 - 9) * 15 = 45.
				int gemCost = (playerSkillData.NextUnlockLevel - Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) * 15;
				// During the tutorial the price reads Free and affordability is not checked.
				if (!Global.tutorialIsDisplayed)
				{
					if (CheckUpgradeGem(gemCost))
					{
						m_Price.text = "[66f7e3]" + gemCost + "[-]";
					}
					else
					{
						m_Price.text = "[ff0000]" + gemCost + "[-]";
					}
				}
				else
				{
					m_Price.text = "[ffcc00]" + Localization.Get("Free") + "[-]";
				}
				m_CurrencyIcon.spriteName = "Layout/gem";
				m_Price.enabled = true;
				m_CurrencyIcon.enabled = true;
				m_UpgradeBtn.collider.enabled = true;
				m_UpgradeBtn.transform.localPosition = m_DefaultUpgPos;
				if (playerSkillData.IsLevelMin)
				{
					m_UpgradeBtn.text = Localization.Get("Learn");
				}
				else
				{
					m_UpgradeBtn.text = Localization.Get("Upgrade");
				}
			}
			else
			{
				if (!Global.tutorialIsDisplayed)
				{
					if (CheckUpgradeGold(playerSkillData.UpgradeCost))
					{
						m_Price.text = "[ffcc00]" + playerSkillData.UpgradeCost + "[-]";
					}
					else
					{
						m_Price.text = "[ff0000]" + playerSkillData.UpgradeCost + "[-]";
					}
				}
				else
				{
					m_Price.text = "[ffcc00]" + Localization.Get("Free") + "[-]";
				}
				m_CurrencyIcon.spriteName = "Layout/gold";
				m_Price.enabled = true;
				m_CurrencyIcon.enabled = true;
				m_UpgradeBtn.collider.enabled = true;
				m_UpgradeBtn.transform.localPosition = m_DefaultUpgPos;
			}
		}
		else
		{
			// Passive skills show only the current or the upcoming bonus; the next-level and
			// description labels are cleared at the end.
			PassiveData passiveData = Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex];
			if (CheckMaxLv())
			{
				m_CurrentLv.text = string.Concat("[00ffff]", Localization.Get("Level"), " ", passiveData.Level, "[-] - ", Localization.Get("Increase"), " ", passiveData.Effect, " ", Localization.Get("bonus"), " [ff6600]", passiveData.value * 100f, "%[-]");
				m_UpgradeBtn.text = Localization.Get("Max");
				m_UpgradeBtn.transform.localPosition = Vector3.zero;
				m_CurrencyIcon.enabled = false;
				m_Price.enabled = false;
				m_UpgradeBtn.collider.enabled = false;
			}
			else
			{
				// The "bonus from" format string receives the current and next values as
				// percentages, so value 0.1 and nextValue 0.15 give 10 and 15.
				m_CurrentLv.text = string.Concat("[00ffff]", Localization.Get("Level"), " ", passiveData.Level + 1, "[-] - ", Localization.Get("Increase"), " ", passiveData.Effect, " ", string.Format(Localization.Get("bonus from"), passiveData.value * 100f, passiveData.nextValue * 100f), "   ", (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level < passiveData.NextUnlockLevel) ? "[ff0000]" : "[00ffff]", Localization.Get("Req") + " Lv: ", passiveData.NextUnlockLevel, "[-]");
				if (!Global.tutorialIsDisplayed)
				{
					if (CheckUpgradeGold(passiveData.cost))
					{
						m_Price.text = "[ffcc00]" + passiveData.cost + "[-]";
					}
					else
					{
						m_Price.text = "[ff0000]" + passiveData.cost + "[-]";
					}
				}
				else
				{
					m_Price.text = "[ffcc00]" + Localization.Get("Free") + "[-]";
				}
				// When the required level is not reached, the gold price text set above is
				// replaced by a gem price computed as in the active branch.
				if (passiveData.NextUnlockLevel > Account.Instance.CurrentCharacter.Character.CurrentConfig.Level)
				{
					int gemCost = (passiveData.NextUnlockLevel - Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) * 15;
					if (!Global.tutorialIsDisplayed)
					{
						if (CheckUpgradeGem(gemCost))
						{
							m_Price.text = "[66f7e3]" + gemCost + "[-]";
						}
						else
						{
							m_Price.text = "[ff0000]" + gemCost + "[-]";
						}
					}
					else
					{
						m_Price.text = "[ffcc00]" + Localization.Get("Free") + "[-]";
					}
					m_CurrencyIcon.spriteName = "Layout/gem";
					m_Price.enabled = true;
					m_CurrencyIcon.enabled = true;
					m_UpgradeBtn.collider.enabled = true;
				}
				else
				{
					m_CurrencyIcon.spriteName = "Layout/gold";
					m_Price.enabled = true;
					m_CurrencyIcon.enabled = true;
					m_UpgradeBtn.collider.enabled = true;
				}
				m_UpgradeBtn.text = Localization.Get("Upgrade");
				m_UpgradeBtn.transform.localPosition = m_DefaultUpgPos;
			}
			m_NextLv.text = string.Empty;
			m_Description.text = string.Empty;
		}
	}

	/// <summary>
	/// Checks affordability and max level locally, then sends the upgrade with quest progress to
	/// the server. Only on a success reply does it charge the currency, raise the level and refresh
	/// the panel; the tutorial skips both the currency checks and the charge.
	/// </summary>
	public void UpgradeSkill()
	{
		string skillID = string.Empty;
		int skillLV;
		if (isActiveTab)
		{
			if (!Global.tutorialIsDisplayed)
			{
				if (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].NextUnlockLevel)
				{
					if (!CheckUpgradeGold(Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].UpgradeCost))
					{
						Constants.NOT_ENOUGH_MONEY_TO_PAYMENT("payment");
						return;
					}
				}
				else if (!CheckUpgradeGem((Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].NextUnlockLevel - Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) * 15))
				{
					Constants.NOT_ENOUGH_MONEY_TO_PAYMENT("payment");
					return;
				}
			}
			// The max-level check runs after the currency checks, so a maxed skill that is also
			// unaffordable shows the payment message.
			if (CheckMaxLv())
			{
                Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Skill max level"));
				return;
			}
			skillID = Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].ID;
			skillLV = Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].Level;
		}
		else
		{
			if (!Global.tutorialIsDisplayed)
			{
				if (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].NextUnlockLevel)
				{
					if (!CheckUpgradeGold(Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].cost))
					{
						Constants.NOT_ENOUGH_MONEY_TO_PAYMENT("payment");
						return;
					}
				}
				else if (!CheckUpgradeGem((Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].NextUnlockLevel - Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) * 15))
				{
					Constants.NOT_ENOUGH_MONEY_TO_PAYMENT("payment");
					return;
				}
			}
			if (CheckMaxLv())
			{
                Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Skill max level"));
				return;
			}
			skillID = Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].ID;
			skillLV = Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].Level;
		}
        // Quest payloads are built before the request and reused after success: each UPGRADE_SKILL
        // quest whose Progress is at most the current level is sent with progress Level+1, so
        // Level 2 against Progress 2 sends 3.
        var questGame = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.UPGRADE_SKILL, string.Empty);
		JSONObject questJSON = JSONObject.arr;
		foreach (Quest quest in questGame)
		{
			if (skillLV >= quest.Progress)
			{
				JSONObject questEntry = new JSONObject();
				questEntry.AddField("quest_id", quest.ID);
                questEntry.AddField("quest_progress", skillLV + 1);
				questJSON.Add(questEntry);
			}
		}
        // HAS_GOLD quests are sent with an ID only; after success they are updated with progress
        // 0.
        var questGem = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		foreach (Quest quest in questGem)
		{
			JSONObject questEntry = new JSONObject();
			questEntry.AddField("quest_id", quest.ID);
			questJSON.Add(questEntry);
		}
        // Each daily skill quest advances by one.
        var dailyQuestGame = ModelDailyQuest.GameStatistic("skill");
		JSONObject dailyQuestJSON = JSONObject.arr;
		foreach (DailyQuest dailyQuest in dailyQuestGame)
		{
			JSONObject dailyQuestEntry = new JSONObject();
			dailyQuestEntry.AddField("quest_id", dailyQuest.ID);
			dailyQuestEntry.AddField("quest_progress", dailyQuest.Progress + 1);
			dailyQuestJSON.Add(dailyQuestEntry);
		}
		// The callback reads isActiveTab and m_CurSkillIndex when the reply arrives, not when the
		// request was sent.
		MonoSingleton<ServerHelper>.Instance.UpgradeSkill(Account.Instance.CurrentCharacter.CharacterID, skillID, questJSON, dailyQuestJSON, delegate (JSONObject requestJSON, string error)
		{
			if (error != null)
			{
                // The retry runs UpgradeSkill from the start, so the checks and quest payloads are
                // built again.
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate
				{
					UpgradeSkill();
				});
			}
			else if (requestJSON["status"].str != "success")
			{
				// A failure status stops further requests and shows the server's error text.
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
			}
			else
			{
				if (isActiveTab)
				{
					// The charge repeats the request-time rule: gold when the unlock level is
					// reached, otherwise 15 gems per missing level.
					if (!Global.tutorialIsDisplayed)
					{
						if (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].NextUnlockLevel)
						{
							Account.Instance.Gold -= Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].UpgradeCost;
						}
						else
						{
							Account.Instance.Gem -= (Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].NextUnlockLevel - Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) * 15;
						}
					}
					Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].Level++;
					// After any upgrade the skill is no longer at minimum level, which lets
					// GetSkillInfo enable equipping.
					Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].IsLevelMin = false;
					m_SIV.Level.text = Localization.Get("Level") + " " + Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].Level;
					// A locked plate gets its real icon on its first upgrade; the path joins
					// Active/, the lowercased class name and the converted sprite name.
					if (m_SIV.m_Lock)
					{
						m_SIV.Icon.spriteName = "Active/" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower() + "/" + Extensions.ConvertName(Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].SpriteName);
						m_SIV.m_Lock = false;
					}
                    Account.Instance.CurrentCharacter.Skills.ReloadSkillData("active", m_CurSkillIndex);
                    Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_SKILL_UPGRADE, Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].SpriteName + " - " + Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].Level, -1);
				}
				else
				{
					if (!Global.tutorialIsDisplayed)
					{
						if (Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].NextUnlockLevel)
						{
							Account.Instance.Gold -= Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].cost;
						}
						else
						{
							Account.Instance.Gem -= (Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].NextUnlockLevel - Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) * 15;
						}
					}
					Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].Level++;
					m_SIV.Level.text = Localization.Get("Level") + " " + Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].Level;
					if (m_SIV.m_Lock)
					{
						m_SIV.Icon.spriteName = "Passive/" + Extensions.ConvertName(Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].SpriteName);
						m_SIV.m_Lock = false;
					}
                    Account.Instance.CurrentCharacter.Skills.ReloadSkillData("passive", m_CurSkillIndex);
                    Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_SKILL_UPGRADE, Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].SpriteName + " - " + Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].Level, -1);
				}
				m_SIV.LvUp.Play();
				GetComponent<AudioSource>().PlayOneShot(m_AudioUpgradeSkill);
                Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
                // Refreshes the labels and price for the new level before the quest progress is
                // applied.
                GetSkillInfo();

                foreach (JSONObject quest in questJSON.list)
				{
					MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(quest["quest_id"].str, quest.HasField("quest_progress") ? ((int)quest["quest_progress"].f) : 0, null);
				}
				foreach (JSONObject dailyQuest in dailyQuestJSON.list)
				{
					ModelDailyQuest.UpdateQuestProgress(dailyQuest["quest_id"].str, (int)dailyQuest["quest_progress"].f);
				}
			}
		});
	}

	/// <summary>
	/// Toggles the current active skill in the selected slot. Each skill's Order holds its 1-based
	/// slot, with 0 meaning unequipped; a skill with Level 0 or less cannot be equipped.
	/// </summary>
	public void EquipSkill()
	{
		if (Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].Level <= 0)
		{
			return;
		}
		newSkillEquipped = true;
		if (isUnequip)
		{
			m_Slots[m_SelectedSlot].SetSkill(-1);
			Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].Order = 0;
			isUnequip = false;
			m_EquipBtn.GetComponentInChildren<UILabel>().text = Localization.Get("Equip");
			return;
		}
		// A skill may sit in one slot only, so it is first removed from whichever slot held it;
		// the first match ends the search.
		for (int i = 0; i < 5; i++)
		{
			if (m_Slots[i].SkillIndex == m_CurSkillIndex)
			{
				m_Slots[i].SetSkill(-1);
				break;
			}
		}
		// A skill displaced from the target slot gets Order 0, so it no longer counts as equipped.
		if (m_Slots[m_SelectedSlot].SkillIndex != -1)
		{
			Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_Slots[m_SelectedSlot].SkillIndex].Order = 0;
		}
		m_Slots[m_SelectedSlot].SetSkill(m_CurSkillIndex);
		Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].Order = m_SelectedSlot + 1;
		isUnequip = true;
		m_EquipBtn.GetComponentInChildren<UILabel>().text = Localization.Get("Unequip");
	}

	/// <summary>
	/// Moves the highlight under the selected slot. The equip button reads Unequip when that slot
	/// already holds the current skill, otherwise Equip.
	/// </summary>
	public void CheckEquip()
	{
		m_SlotBG.parent = m_Slots[m_SelectedSlot].transform;
		m_SlotBG.localPosition = Vector2.zero;
		if (m_Slots[m_SelectedSlot].SkillIndex == m_CurSkillIndex)
		{
			isUnequip = true;
			UILabel equipLabel = m_EquipBtn.GetComponentInChildren<UILabel>();
			if (equipLabel != null)
			{
				equipLabel.text = Localization.Get("Unequip");
			}
		}
		else
		{
			isUnequip = false;
			UILabel equipLabel = m_EquipBtn.GetComponentInChildren<UILabel>();
			if (equipLabel != null)
			{
				equipLabel.text = Localization.Get("Equip");
			}
		}
	}

	/// <summary>
	/// Sends the equipped skill IDs in slot order. The callback runs only after a success reply,
	/// and a connection failure offers a retry with the same callback.
	/// </summary>
	public void SaveSkillOrder(System.Action callback)
	{
		NormalizeSkillOrder();
		List<string> skillIDs = new List<string>();
		foreach (int equippedIndex in Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder)
		{
			skillIDs.Add(Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[equippedIndex].ID);
		}
		MonoSingleton<ServerHelper>.Instance.EquipSkills(Account.Instance.CurrentCharacter.CharacterID, skillIDs, delegate (JSONObject resultJSON, string error)
		{
			if (error != null)
			{
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate
				{
					SaveSkillOrder(callback);
				});
			}
			else if (resultJSON["status"].str != "success")
			{
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, resultJSON["errors"].str);
			}
			else
			{
				newSkillEquipped = false;
				callback();
			}
		});
	}

	/// <summary>
	/// Rebuilds EquippedSkillOrder from each skill's Order and renumbers the orders without gaps.
	/// For Orders 0, 3, 0, 1 on skills 0 to 3, skillBySlot becomes [3, -1, 1, -1, -1], the list
	/// becomes [3, 1], and skills 3 and 1 get Orders 1 and 2. Order must be at most 5, and when two
	/// skills share an Order the higher index takes the slot.
	/// </summary>
	private void NormalizeSkillOrder()
	{
		Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Clear();
		int[] skillBySlot = new int[5] { -1, -1, -1, -1, -1 };
		for (int i = 0; i < Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills.Count; i++)
		{
			PlayerSkillData playerSkillData = Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[i];
			if (playerSkillData.Order > 0)
			{
				skillBySlot[playerSkillData.Order - 1] = i;
			}
		}
		int order = 0;
		foreach (int skillIndex in skillBySlot)
		{
			if (skillIndex != -1)
			{
				Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Add(skillIndex);
				Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[skillIndex].Order = ++order;
			}
		}
	}

	/// <summary>
	/// Returns true when the cost is at most the balance, so an exact balance is enough.
	/// </summary>
	private bool CheckUpgradeGold(int upgradeCost)
	{
		if (upgradeCost > Account.Instance.Gold)
		{
			return false;
		}
		return true;
	}

	private bool CheckUpgradeGem(int upgradeCost)
	{
		if (upgradeCost > Account.Instance.Gem)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reads IsLevelMax at m_CurSkillIndex from the list chosen by isActiveTab.
	/// </summary>
	private bool CheckMaxLv()
	{
		if (isActiveTab)
		{
			return Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[m_CurSkillIndex].IsLevelMax;
		}
		return Account.Instance.CurrentCharacter.Skills.CharacterPassiveSkills[m_CurSkillIndex].IsLevelMax;
	}

	/// <summary>
	/// Clicks the plate held by the singleton's m_SIV after a fixed update; if m_SIV changes in the
	/// meantime, the newer plate gets the click.
	/// </summary>
	private System.Collections.IEnumerator skillPlateClick()
	{
		yield return new WaitForFixedUpdate();
        MonoSingleton<SkillsSys>.Instance.m_SIV.OnClick();
	}
}
