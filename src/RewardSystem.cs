using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("3War/Systems/RewardSystem")]
public class RewardSystem : MonoSingleton<RewardSystem> {
	
	public GameObject m_ReviveBtn;
	public UISprite m_MainLb;
	public UILabel m_SubLb;
	public UILabel m_CdLb;
	public UILabel m_GemLb;
	public UILabel m_GoldLb;
	public UILabel m_GoldComboLb;
	public UILabel m_GoldCollectedLb;
	public float m_CountdownDelay = .05f;

	public AudioSource m_ItemSound;

	/// <summary>
	/// Read from GameScene in Start. Used for the death animation length and for Revive.
	/// </summary>
	private Player m_Player;
	/// <summary>
	/// Slots shown in the reward panel, filled by RewardGame. Revive clears the list so the next
	/// panel does not show old entries.
	/// </summary>
	private List<ItemSlot> m_RewardList = new List<ItemSlot>();
	private List<Item> m_ItemRewardList = new List<Item>();
	private bool m_RunActionOneTime;
	/// <summary>
	/// Gold counted during play. After a successful story report, RewardGame replaces it with the
	/// server's requestGold value.
	/// </summary>
	private int m_Gold;
	private int m_Gem;
	private int m_Chest;
	/// <summary>
	/// Gold to credit and to count up to on the panel. In story mode it is combo plus gold plus the
	/// scene reward; in arena mode it is the server's reward_gold.
	/// </summary>
	private int m_TotalGold;
	/// <summary>
	/// Gem price of a revive. It comes from the server's revive_cost in RewardGame and stays 0
	/// until the first story report succeeds.
	/// </summary>
	private int m_ReviveGem;
	public int ReviveGem {
		get { return m_ReviveGem; }
	}
	private int m_GoldCombo;
	
	/// <summary>
	/// Set only by a successful Revive. It is reported to the server as 1 or 0.
	/// </summary>
	private bool m_IsRevived;
	
	/// <summary>
	/// Combo plus gold that the server already accepted in an earlier story report. The next report
	/// subtracts it, so gold is not sent twice. For example, combo 10 and gold 6 send 16 and set
	/// this to 16.
	/// </summary>
	private int receivedGold;
	
	void Start() {
		m_Player = GameScene.Instance.getPlayer;
		m_IsRevived = false;
		
		// Level at scene start. WinLose compares it with the level after the report and sends one
		// analytics event for each level gained.
		oldLevel = ModelCharacter.CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP);
	}
	
	void Update() {
		// Polls the game state each frame, and the flag makes the end-of-game coroutine start only
		// once. Revive clears the flag, so a later win or loss starts it again.
		if(!m_RunActionOneTime) {
			if(GameScene.Instance.State == GameState.Win) {
				m_RunActionOneTime = true;
				StartCoroutine(WinLose(true));
			}else if(GameScene.Instance.State == GameState.Lose){
				m_RunActionOneTime = true;	
				StartCoroutine(WinLose(false));
			}
		}
	}
	
	public void PickGold() {
		// Each pick adds twice the scene order to m_Gold. For example, order 3 gives 6. m_Gold
		// goes into the gold sent with the story report.
		m_Gold += ModelScene.Scene.Order * 2;
	}
	
	public void PickGem(int value) {
		m_Gem += value;
	}
	
	/// <summary>
	/// Chests add up here and are sent as the chest count in the story report.
	/// </summary>
	public void PickChest(int value) {
		m_Chest += value;
	}
	
	private int oldLevel;
	/// <summary>
	/// Runs once per game end. It records a per-account flag, sends skill-use analytics, waits, and
	/// hands off to the handler for the current game mode. It then sends one level-up event for
	/// each level gained. For example, oldLevel 4 and current level 6 send "5" and then "6".
	/// </summary>
	IEnumerator WinLose(bool isWon) {
		PlayerPrefsX.SetBool(Account.Instance.ID + "story", true);
		
		MonoSingleton<QuestSystem>.Instance.gameObject.SetActive(true);
		
		foreach(KeyValuePair<string, int> skill in PlayerSkillSystem.SkillUsed) {
			Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_SKILL_USE, skill.Key, skill.Value);
		}
		
		// Clears the counts after sending them, so a later game end does not send them again.
		PlayerSkillSystem.SkillUsed.Clear();
		
		// A win waits for the five-second countdown. A loss waits for the length of the player's
		// "die" animation clip.
		if(isWon)
			yield return StartCoroutine(WinCountdown());
		else 
			yield return new WaitForSeconds(m_Player.m_Animation["die"].length);
		
		switch(GameScene.Instance.Mode) {
		case GameMode.Story:
			WinLoseGame(isWon);
			break;
		case GameMode.Arena:
			WinLoseArena(isWon);
			break;
		case GameMode.Coop:
			WinLoseCoop(isWon);
			break;
		}
		
		int currentLevel = ModelCharacter.CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP);
		for(int i = 0; i < currentLevel - oldLevel; i++) {
			Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_CHARACTER_LEVEL, (oldLevel + i + 1) + string.Empty);
		}
	}
	
	/// <summary>
	/// Builds the story quest and daily quest updates and sends them with the scene result. The
	/// server response drives rewards, scene mode progress and local quest progress. On a
	/// connection error, the player can retry, which calls this method again and rebuilds both
	/// lists.
	/// </summary>
	void WinLoseGame(bool isWon) {
		if(isWon) {
			// The key combines account, class and scene order minus one. For example, scene order
			// 3 gives "…Tut2-passAllSavingPoint".
			PlayerPrefsX.SetBool(Account.Instance.ID + Account.Instance.CurrentCharacter.ClassType.ToString() + "Tut" + (ModelScene.Scene.Order - 1) + "-passAllSavingPoint", true);
		}
		// Called with false before the kill quests are read. The failure paths below call it with
		// true.
		MonoSingleton<QuestSystem>.Instance.PopulateKillQuestProgress(false);
		
		ArrayList questList = MonoSingleton<QuestSystem>.Instance.GetKillerQuest();
		JSONObject questJSON = new JSONObject(JSONObject.Type.ARRAY);
		
		foreach(Quest quest in questList) {				
			JSONObject json = new JSONObject();
			json.AddField("quest_id", quest.ID);
			json.AddField("quest_progress", quest.Progress);
			
			questJSON.Add(json);
		}
		
		// Gold quests carry only an id. When they are applied locally after success, the progress
		// value sent is 0 because the field is missing.
		questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		foreach(Quest quest in questList) {				
			JSONObject json = new JSONObject();
			json.AddField("quest_id", quest.ID);
			
			questJSON.Add(json);
		}
		
		if(isWon) {
			questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.PASS_STATE, string.Empty);
			foreach(Quest quest in questList) {
				//catch quest if scene is changed not with level selection
				if(ModelScene.Scene.Order > quest.Progress) {
					JSONObject json = new JSONObject();
					json.AddField("quest_id", quest.ID);
					json.AddField("quest_progress", ModelScene.Scene.Order);
					
					questJSON.Add(json);
				}
			}
			
			// Counted only when PlayedMode is 2. Each entry adds one to the stored progress.
			questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.FINISH_ALL_MODES, string.Empty);
			foreach(Quest quest in questList) {
				if(ModelScene.Scene.PlayedMode == 2) {
					JSONObject json = new JSONObject();
					json.AddField("quest_id", quest.ID);
					json.AddField("quest_progress", quest.Progress + 1);
					
					questJSON.Add(json);
				}
			}
			
			// PlayedMode 1 maps to the target "Time" and 2 to "Hardcore". Any other mode keeps an
			// empty target.
			string target = string.Empty;
			if(ModelScene.Scene.PlayedMode == 1)
				target = "Time";
			else if(ModelScene.Scene.PlayedMode == 2)
				target = "Hardcore";
			questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.FINISH_ONE_MODE, target);
			foreach(Quest quest in questList) {
				
				// The quest's state is an array of three per-character arrays of finished scene
				// orders. It is created if missing and padded to three entries, so the character
				// index below can be used.
				if((quest.Hash["state"] == null || quest.Hash["state"].IsNull))
					quest.Hash.AddField("state", new JSONObject(JSONObject.Type.ARRAY));
				if(quest.Hash["state"].list.Count < 3) {
					// Adds as many empty arrays as needed to make three. For example, a count of 1
					// adds two.
					for(int i = 3 - quest.Hash["state"].Count, j = 0; j < i; j++) {
						quest.Hash["state"].Add(new JSONObject(JSONObject.Type.ARRAY));
					}
				}
				
				// A scene order already listed for this character adds no progress, so the quest
				// is skipped.
				bool isStateRegistered = false;
				foreach (JSONObject js in quest.Hash["state"][Account.Instance.CurrentCharacterIndex].list) {
					if((int)js.f == ModelScene.Scene.Order)	{
						isStateRegistered = true;
						break;
					}
				}
				
				if(isStateRegistered) {
					continue;
				}
				
				// The hash changes in place here, before the server replies. The whole hash is
				// sent with the entry.
				quest.Hash["state"][Account.Instance.CurrentCharacterIndex].Add(ModelScene.Scene.Order);
			
				// Progress is the number of distinct scenes finished, but never less than the
				// stored progress. For example, state [2,3] plus scene 5 gives 3, and with a
				// stored progress of 2 the result is 3.
				int progress = quest.Hash["state"][Account.Instance.CurrentCharacterIndex].Count;
				
				progress = progress > quest.Progress ? progress : quest.Progress;
				
				JSONObject json = new JSONObject();
				json.AddField("quest_id", quest.ID);
				json.AddField("quest_progress", progress);
				json.AddField("hash", quest.Hash);
				
				questJSON.Add(json);
			}
			
			questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.REACH_LEVEL, string.Empty);
			foreach(Quest quest in questList) {				
				JSONObject json = new JSONObject();
				json.AddField("quest_id", quest.ID);
				json.AddField("quest_progress", ModelCharacter.CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP));
				
				questJSON.Add(json);
			}
			
			// The same condition as PlayedMode 2. The quest is looked up by the scene order as a
			// string target.
			if(ModelScene.Scene.PlayedMode + 1 == 3) {
				questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.FINISH_SPECIFIC_HARDCORE, ModelScene.Scene.Order + string.Empty);
				foreach(Quest quest in questList) {				
					JSONObject json = new JSONObject();
					json.AddField("quest_id", quest.ID);
					json.AddField("quest_progress", quest.Progress + 1);
					
					questJSON.Add(json);
				}
			}
		}
		
		// The "game" daily quests count every story finish. The "hardcore" ones below count only
		// when PlayedMode is 2.
		ArrayList dailyQuestList = ModelDailyQuest.GameStatistic("game");
		JSONObject dailyQuestJSON = new JSONObject(JSONObject.Type.ARRAY);
		foreach(DailyQuest quest in dailyQuestList) {				
			JSONObject json = new JSONObject();
			json.AddField("quest_id", quest.ID);
			json.AddField("quest_progress", quest.Progress + 1);
			
			dailyQuestJSON.Add(json);
		}
		
		if(ModelScene.Scene.PlayedMode == 2) {
			dailyQuestList = ModelDailyQuest.GameStatistic("hardcore");
			foreach(DailyQuest quest in dailyQuestList) {				
				JSONObject json = new JSONObject();
				json.AddField("quest_id", quest.ID);
				json.AddField("quest_progress", quest.Progress + 1);
				
				dailyQuestJSON.Add(json);
			}
		}
		
		MonoSingleton<ServerHelper>.Instance.FinishSceneAndReward(
			Account.Instance.CurrentCharacter.Character.CurrentConfig.PlayedSceneID,
			Account.Instance.CurrentCharacter.CharacterID,
			m_Chest,
			MonoSingleton<ComboSystem>.Instance.MaxCombo + this.m_Gold - receivedGold,
			isWon ? "win" : "lose",
			Account.Instance.tmpEXP,
			ModelScene.Scene.PlayedMode + 1,
			m_IsRevived ? 1 : 0,
			questJSON,
			dailyQuestJSON,
			(requestJSON, error) => {
				// On a connection failure the player chooses between a retry and leaving. Leaving
				// clears tmpEXP, reloads character data and loads the Map scene.
				if(error != null) {
					MonoSingleton<QuestSystem>.Instance.PopulateKillQuestProgress(true);
					
					Messenger.Broadcast<string, System.Action, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK,
						Localization.Get("Connection to server failed"),
						delegate() {
							this.WinLoseGame(isWon);
						},
						delegate() {
							Account.Instance.tmpEXP = 0;
							Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();
							Application.LoadLevel("Map");
						});
				} else {
					// If the server rejects the report, requests stop, its error text is shown,
					// and closing the notice returns to Map.
					if(requestJSON["status"].str != "success") {
						ServerHelper.Instance.ForceStopRequesting = true;
						
						MonoSingleton<QuestSystem>.Instance.PopulateKillQuestProgress(true);
						
						Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK,
							requestJSON["errors"].str,
							delegate() {
								Account.Instance.tmpEXP = 0;
								Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();
								Application.LoadLevel("Map");
							});
					} else {
						// Recorded before RewardGame replaces m_Gold with the server value, so it
						// holds the gold that was actually sent.
						receivedGold = MonoSingleton<ComboSystem>.Instance.MaxCombo + this.m_Gold;
						RewardGame(isWon, requestJSON);
						
						if(isWon) {
							// Each scene's mode record sits at index Order minus 1. A new scene
							// gets an entry with mode_played 1; for an existing one, mode_played
							// is only ever raised to PlayedMode plus 1. For example, order 3 with
							// two entries appends a third.
							if(Account.Instance.CurrentCharacter.CharacterSceneModes.Count < ModelScene.Scene.Order) {
								JSONObject json = new JSONObject();
								json.AddField("scene_order", ModelScene.Scene.Order);
								json.AddField("mode_played", 1);
							
								Account.Instance.CurrentCharacter.CharacterSceneModes.Add(json);
							}else if(Account.Instance.CurrentCharacter.CharacterSceneModes[ModelScene.Scene.Order - 1]["mode_played"].f < ModelScene.Scene.PlayedMode + 1) {
								Account.Instance.CurrentCharacter.CharacterSceneModes[ModelScene.Scene.Order - 1].SetField("mode_played", ModelScene.Scene.PlayedMode + 1);
							}
						}
						
						// Applies the progress that was sent to the local quests. Entries without
						// quest_progress apply 0, and only FINISH_ONE_MODE entries pass their
						// hash.
						foreach(JSONObject json in questJSON.list) {
							MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(
								json["quest_id"].str,
								json.HasField("quest_progress") ? (int)json["quest_progress"].f : 0,
								json.HasField("hash") ? json["hash"] : null);
						}
						
						foreach(JSONObject json in dailyQuestJSON.list) {
							ModelDailyQuest.UpdateQuestProgress(
								json["quest_id"].str,
								(int)json["quest_progress"].f);
						}
					}
				}
			});
	}
	
	/// <summary>
	/// Reports an arena result with gold quests, arena daily quests and, on a win, win-count and
	/// rank quests. Failures return to the Loading scene with "Engagement" as the next scene.
	/// </summary>
	void WinLoseArena(bool isWon) {
		ArrayList questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		JSONObject questJSON = new JSONObject(JSONObject.Type.ARRAY);
		
		foreach(Quest quest in questList) {				
			JSONObject json = new JSONObject();
			json.AddField("quest_id", quest.ID);
			
			questJSON.Add(json);
		}
		
		ArrayList dailyQuestList = ModelDailyQuest.GameStatistic("arena");
		JSONObject dailyQuestJSON = new JSONObject(JSONObject.Type.ARRAY);
		foreach(DailyQuest quest in dailyQuestList) {				
			JSONObject json = new JSONObject();
			json.AddField("quest_id", quest.ID);
			json.AddField("quest_progress", quest.Progress + 1);
			
			dailyQuestJSON.Add(json);
		}
		
		if(isWon) {
			questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.WIN_ARENA, string.Empty);
			foreach(Quest quest in questList) {				
				JSONObject json = new JSONObject();
				json.AddField("quest_id", quest.ID);
				json.AddField("quest_progress", quest.Progress + 1);
				
				questJSON.Add(json);
			}
			
			questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.ARENA_RANK, string.Empty);
			foreach(Quest quest in questList) {				
				// Counts only when the beaten opponent's rank number is below the quest target.
				// For example, target "100" and opponent rank 42 counts. int.Parse throws if the
				// Target text is not a number.
				if(Global.OpponentRank < int.Parse(quest.Target)) {
					JSONObject json = new JSONObject();
					json.AddField("quest_id", quest.ID);
					json.AddField("quest_progress", quest.Progress + 1);
					
					questJSON.Add(json);
				}
			}
		}
		
		MonoSingleton<ServerHelper>.Instance.FinishArenaGame(
			ArenaManager.GameID,
			isWon ? "win" : "lose",
			questJSON,
			dailyQuestJSON,
			(requestJSON, error) => {
				if(error != null) {
					Messenger.Broadcast<string, System.Action, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK,
						Localization.Get("Connection to server failed"),
						delegate() {
							WinLoseArena(isWon);
						},
						delegate() {
							Global.nextScene = "Engagement";
							Global.DestroyLoadingImmediate = false;
							Application.LoadLevelAsync("Loading");
						});
				} else {
					if(requestJSON["status"].str != "success") {
						ServerHelper.Instance.ForceStopRequesting = true;
						
						Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK,
							requestJSON["errors"].str,
							delegate() {
								Global.nextScene = "Engagement";
								Global.DestroyLoadingImmediate = false;
								Application.LoadLevelAsync("Loading");
							});
					} else {
						// Reads the current character, changes the rank, and assigns it back. The
						// stored value holds the new rank whether the property returns a copy or a
						// shared object.
						CharacterStruct currentCharacter = Account.Instance.CurrentCharacter;
						currentCharacter.Rank = (int)requestJSON["rank"].f;
						Account.Instance.CurrentCharacter = currentCharacter;
						
						RewardArena(isWon, requestJSON);
						
						foreach(JSONObject json in questJSON.list) {
							MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(
							json["quest_id"].str,
							json.HasField("quest_progress") ? (int)json["quest_progress"].f : 0, null);
						}
						
						foreach(JSONObject json in dailyQuestJSON.list) {
							ModelDailyQuest.UpdateQuestProgress(
								json["quest_id"].str,
								(int)json["quest_progress"].f);
						}
					}
				}	
			});
	}
	
	/// <summary>
	/// Reports a boss stage result with the damage dealt, gold quests and, on a won raid, boss
	/// daily quests. Failures return to the Loading scene with "BossCave" as the next scene.
	/// </summary>
	void WinLoseCoop(bool isWon) {		
		ArrayList questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		JSONObject questJSON = new JSONObject(JSONObject.Type.ARRAY);
		
		foreach(Quest quest in questList) {				
			JSONObject json = new JSONObject();
			json.AddField("quest_id", quest.ID);
			
			questJSON.Add(json);
		}
		
		JSONObject dailyQuestJSON = new JSONObject(JSONObject.Type.ARRAY);
		// The boss daily quests count only on a win after a raid start. The flag is cleared before
		// the request is sent.
		if(isWon && ModelDailyQuest.isBossRaidStarted) {
			ModelDailyQuest.isBossRaidStarted = false;
			ArrayList dailyQuestList = ModelDailyQuest.GameStatistic("boss");
			
			
			foreach(DailyQuest quest in dailyQuestList) {				
				JSONObject json = new JSONObject();
				json.AddField("quest_id", quest.ID);
				json.AddField("quest_progress", quest.Progress + 1);
				
				dailyQuestJSON.Add(json);
			}
		}

		MonoSingleton<ServerHelper>.Instance.FinishBossStage(
			Account.Instance.CurrentCharacter.CharacterID,
			ModelBossStage.BossStage.ID,
			isWon ? "win" : "lose",
			MonoSingleton<CoopManager>.Instance.GetDamageDealed(),
			questJSON,
			dailyQuestJSON,
			(requestJSON, error) => {
				if(error != null) {
					Messenger.Broadcast<string, System.Action, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK,
						Localization.Get("Connection to server failed"),
						delegate() {
							WinLoseCoop(isWon);
						},
						delegate() {
							Global.nextScene = "BossCave";
							Global.DestroyLoadingImmediate = false;
							Application.LoadLevelAsync("Loading");
						});
				} else {
					if(requestJSON["status"].str != "success") {
						ServerHelper.Instance.ForceStopRequesting = true;
						
						Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK,
							requestJSON["errors"].str,
							delegate() {
								Global.nextScene = "BossCave";
								Global.DestroyLoadingImmediate = false;
								Application.LoadLevelAsync("Loading");
							});
					} else {
						// Coop gold is credited here, because RewardCoop only sends analytics and
						// builds the panel.
						Account.Instance.Gold += (int)requestJSON["reward_gold"].f;
						
						RewardCoop(isWon, requestJSON);
						
						foreach(JSONObject json in questJSON.list) {
							MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(
							json["quest_id"].str,
							json.HasField("quest_progress") ? (int)json["quest_progress"].f : 0, null);
						}
						
						foreach(JSONObject json in dailyQuestJSON.list) {
							ModelDailyQuest.UpdateQuestProgress(
							json["quest_id"].str,
							(int)json["quest_progress"].f);
						}
					}
				}	
			});
	}
	
	/// <summary>
	/// Fills the story reward panel and starts the gold count animation. It shows at most six
	/// slots, using children named ItemSlot1 to ItemSlot6.
	/// </summary>
	private void GenerateRewardPanel(bool isWon, int honor = 0) {
		foreach(Transform child in transform) {
			// Shows every child except the countdown label.
			if(child.name != m_CdLb.name) {
				child.gameObject.SetActive(true);	
			}
		}
		
		m_GoldLb.text = "[ffde00]0[-]";
		for(int i = 0; i < m_RewardList.Count; i++) {
			if(i >= 6) {
				break;
			}
			
			Transform itemSlot = transform.FindChild("ItemSlot" + (i + 1));
			foreach(Transform child in itemSlot) {				
				child.gameObject.SetActive(true);
				switch(child.name) {
				case "item":
					child.GetComponent<UISprite>().spriteName = m_RewardList[i].path;
					break;
				case "amount":
					// Equipment and misc slots are built with a number of 0, so their amount label
					// is hidden. Gold and gem slots show "x" plus their value.
					if(m_RewardList[i].number != 0) {
						child.GetComponent<UILabel>().text = "x" + m_RewardList[i].number;
					}else {
						child.gameObject.SetActive(false);
					}
					break;
				case "rarity":
					// The type is a rarity name, such as "common", appended to "bg-item-".
					child.GetComponent<UISprite>().spriteName = "bg-item-" + m_RewardList[i].type;
					break;
				}
			}
		}
		
		if(isWon) {
			m_MainLb.spriteName = "victory";
			if(honor > 0) {
				m_SubLb.text = "[ff8f38]+" + honor + " " + Localization.Get("Honor") + "[-]";
			}else {
				m_SubLb.text = string.Empty;
			}
			
			m_ReviveBtn.SetActive(false);
		}else {
			m_MainLb.spriteName = "lose";
			// A revive is offered only in a non-Escort scene with a positive TimeMode when the
			// account has enough gems. Otherwise the button is hidden and the subtitle stays the
			// same.
			if(ModelScene.Scene.Type != "Escort" && Account.Instance.Gem >= m_ReviveGem && ModelScene.Scene.TimeMode > 0) {
				m_SubLb.text = Localization.Get("Items will be lost") + ":";
				m_GemLb.text = "[00deff]" + m_ReviveGem + "[-]";
			}else {
				m_SubLb.text = Localization.Get("Items will be lost") + ":";
				m_ReviveBtn.SetActive(false);
			}
		}
		
		m_GoldComboLb.GetComponent<TweenPosition>().ResetToBeginning();
		m_GoldComboLb.GetComponent<TweenPosition>().PlayForward();
		m_GoldCollectedLb.GetComponent<TweenPosition>().ResetToBeginning();
		m_GoldCollectedLb.GetComponent<TweenPosition>().PlayForward();
		m_GoldLb.GetComponent<TweenPosition>().ResetToBeginning();
		m_GoldLb.GetComponent<TweenPosition>().PlayForward();
		
		// Only story mode keeps the revive button.
		if(GameScene.Instance.Mode != GameMode.Story) {
			m_ReviveBtn.SetActive(false);
		}
		StartCoroutine(CountReward(0));
	}
	
	/// <summary>
	/// Shows the arena result, waits for the label tween to end, then counts up three labels. The
	/// gold label counts to total gold, the combo label to honor, and the collected label to gems.
	/// </summary>
	IEnumerator GenerateArenaReward(bool isWon, int honor, int gem, int rank) {
		foreach(Transform child in transform) {
			if(child.name != m_CdLb.name) {
				child.gameObject.SetActive(true);	
			}
		}
		
		m_SubLb.gameObject.SetActive(isWon);
		
		m_GoldLb.text = "0";
		m_GoldComboLb.text = "0";
		m_GoldCollectedLb.text = "0";
		
		if(isWon) {
			m_MainLb.spriteName = "victory";
			// The "new record" note appears only when the server awarded gems.
			m_SubLb.text = "[00ff30]" + Localization.Get("new rank") + ": " + rank + (gem > 0 ? " [-][ffe400](" + Localization.Get("new record") + ")" : string.Empty) + "[-]";
		}else {
			m_MainLb.spriteName = "lose";
		}
		
		m_GoldComboLb.GetComponent<TweenPosition>().ResetToBeginning();
		m_GoldComboLb.GetComponent<TweenPosition>().PlayForward();
		m_GoldCollectedLb.GetComponent<TweenPosition>().ResetToBeginning();
		m_GoldCollectedLb.GetComponent<TweenPosition>().PlayForward();
		m_GoldLb.GetComponent<TweenPosition>().ResetToBeginning();
		m_GoldLb.GetComponent<TweenPosition>().PlayForward();
		
		// RewardArena sets the tween delay to 0, so this waits only for the tween's duration.
		yield return new WaitForSeconds(m_GoldLb.GetComponent<TweenPosition>().delay + m_GoldLb.GetComponent<TweenPosition>().duration);
		
		StartCoroutine(CountLabel(m_GoldLb, m_TotalGold, .25f));
		StartCoroutine(CountLabel(m_GoldComboLb, honor, .25f));
		StartCoroutine(CountLabel(m_GoldCollectedLb, gem, .25f));
	}
	
	/// <summary>
	/// Shows the boss stage result. There are up to three rows named player-1 to player-3, and rows
	/// past the server's party_bp count are hidden.
	/// </summary>
	void GenerateCoopRewardPanel (bool isWon, JSONObject partyJSON) {
		foreach(Transform child in transform) {
			if(child.name != m_CdLb.name) {
				child.gameObject.SetActive(true);	
			}
		}
		
		// The revive button stays only on a win while ModelBossStage.IsMaxBossState() is false.
		if(!isWon || ModelBossStage.IsMaxBossState()) {
			m_ReviveBtn.SetActive(false);
		}
		
		m_MainLb.spriteName = isWon ? "victory" : "lose";
		
		for(int i = 0; i < 3; i++) {
			Transform playerStatistic = transform.FindChild("player-" + (i + 1));
			
			if(i >= partyJSON["party_bp"].list.Count) {
				playerStatistic.gameObject.SetActive(false);
			} else {
				// Row 0 is the current character. Row i shows the ally at index i minus 1.
				playerStatistic.FindChild("lb-name").GetComponent<UILabel>().text = i == 0 ? Account.Instance.CurrentCharacter.Name : ModelAlly.Instance.Allies[i-1].Name;
				
				StartCoroutine(CountLabel(playerStatistic.FindChild("lb-damage").GetComponent<UILabel>(), MonoSingleton<CoopManager>.Instance.m_DamageDealt[i], .25f));
				StartCoroutine(CountLabel(playerStatistic.FindChild("lb-bp").GetComponent<UILabel>(), (int)partyJSON["party_bp"][i].f, .25f));
				// Only the local player's row shows reward_gold. The other rows count to 0.
				StartCoroutine(CountLabel(playerStatistic.FindChild("lb-gold").GetComponent<UILabel>(), (int)(i == 0 ? partyJSON["reward_gold"].f : 0), .25f));
				
				if(i > 0) {
					Transform addFriend = playerStatistic.FindChild("lb-add_friend");
					// The add-friend button shows only for allies who are not already a friend or
					// requested. It is given the ally index.
					if(ModelAlly.Instance.Allies[i-1].isFriendOrRequested) {
						addFriend.gameObject.SetActive(false);
					}else {
						addFriend.gameObject.SetActive(true);
						addFriend.GetComponent<RewardButton>().m_FriendIndex = i-1;
					}
				}
				
			}
		}
	}
	
	/// <summary>
	/// Turns the story response into panel slots and account changes. A win shows chest_rewarded
	/// and adds it to the character; a loss shows locked_items without adding anything. It then
	/// sets the gold totals and revive price and builds the panel.
	/// </summary>
	void RewardGame(bool isWon, JSONObject requestJSON) {

		JSONObject itemList = null;
		if(isWon) {
			itemList = requestJSON["rewarded"]["chest_rewarded"];
		} else {
			itemList = requestJSON["rewarded"]["locked_items"];
		}
		
		foreach(JSONObject reward in itemList.list) {
			// Equipment entries carry item_type_id, misc entries carry id, and anything else is
			// read by its "type" as gold or gem.
			if(reward.HasField("item_type_id")) {
				Item item;
				if(isWon) {
					item = Account.Instance.CurrentCharacter.Items.AddCharacterItem(reward);
					
					PlayerPrefsX.SetBool("hasNewItem-"+Account.Instance.CurrentCharacter.CharacterID, true);
				} else {
					item = ModelItem.GetItemByJSON(reward);
				}
				
				item.isNewItem = true;
					
				string path = "Equip/" + item.data.Type.ToLower() + "/" + item.data.Name.ConvertName();
				string type = Extensions.ConvertName(item.Star.ConvertStarToRarityNoColor());
				// Items of "trash" rarity use the "common" background.
				if(type == "trash") {
					type = "common";
				}
			
				m_RewardList.Add(new ItemSlot(item.data.Type, path, type, 0));
			} else if(reward.HasField("id")) {
				MiscItem item = null;
				string path = string.Empty;
				
				// Material and soul stone sprites come from different folders. Spaces are removed
				// from the lowercased sprite name.
				switch(reward["misc_type"].str) {
				case "material":
					if(isWon) {
						item = Account.Instance.CurrentCharacter.Misc.AddCharacterMaterial(reward);
					} else {
						item = Account.Instance.CurrentCharacter.Misc.GetMaterialByJSON(reward);
					}
					
					path = "Consume/Material/" + item.SpriteName.ToLower().Replace(" ", string.Empty);
					break;
				case "soul_stone":
					if(isWon) {
						item = Account.Instance.CurrentCharacter.Misc.AddCharacterSoulStone(reward);
					} else {
						item = Account.Instance.CurrentCharacter.Misc.GetSoulStoneByJSON(reward);
					}
					
					path = "Consume/" + item.SpriteName.ToLower().Replace(" ", string.Empty);
					break;
				}
				
				m_RewardList.Add(new ItemSlot(item.Name, path, "uncommon", 0));
			} else {			
				switch(reward["type"].str) {
				case "gold":
					int gold = (int)reward["value"].f;
					// Gold and gem amounts are credited only on a win, but the slot is shown
					// either way.
					if(isWon) {
						Account.Instance.Gold += gold;
					}
					
					m_RewardList.Add(new ItemSlot("Gold", "Consume/goldpack", "uncommon", gold));
					break;
				case "gem":
					int gem = (int)reward["value"].f;
					if(isWon) {
						Account.Instance.Gem += gem;
					}
					
					m_RewardList.Add(new ItemSlot("Gem", "Consume/gempack", "uncommon", gem));
					break;
				}
			}
		}
		
		MapScene.needRequestNewData = true;
		
		// Replaces the locally counted gold with the server's figure before the total is derived.
		m_Gold = (int)requestJSON["requestGold"].f;
		
		// For example, combo 10, requestGold 30 and scene_reward 50 give 90 on a win and 40 on a
		// loss.
		m_TotalGold = MonoSingleton<ComboSystem>.Instance.MaxCombo + m_Gold + (isWon ? (int)requestJSON["rewarded"]["scene_reward"].f : 0);
		m_ReviveGem = (int)requestJSON["revive_cost"].f;
		
		Account.Instance.SaveEXP();
		
		// The whole total is added to the account here. CountReward only animates it.
		Account.Instance.Gold += this.m_TotalGold;
		Account.Instance.Honor += (int)requestJSON["rewarded"]["honor_rewarded"].f;
		
		Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_FINISH_SCENE, "Scene " + ModelScene.Scene.Order + " " + ModelScene.Scene.Name + " - Mode: " + ModelScene.Scene.PlayedMode, isWon ? 1 : 0);
		
		// Kept for CountReward, which shows the combo part separately.
		m_GoldCombo = MonoSingleton<ComboSystem>.Instance.MaxCombo;
		GenerateRewardPanel(isWon, (int)requestJSON["rewarded"]["honor_rewarded"].f);
	}
	
	/// <summary>
	/// Credits arena gold, honor and gems from the response and starts the arena panel.
	/// </summary>
	void RewardArena(bool isWon, JSONObject requestJSON) {
		m_TotalGold = (int)requestJSON["reward_gold"].f;
		Account.Instance.Gold += m_TotalGold;
		Account.Instance.Honor += (int)requestJSON["reward_honor"].f;
		Account.Instance.Gem += (int)requestJSON["reward_gem"].f;
		
		// Removes the tween delay so GenerateArenaReward waits only for the tween duration.
		m_GoldLb.GetComponent<TweenPosition>().delay = 0;
		
		Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_FINISH_ARENA, Account.Instance.CurrentCharacter.CharacterID, isWon ? 1 : 0);
		
		StartCoroutine(GenerateArenaReward(isWon, (int)requestJSON["reward_honor"].f, (int)requestJSON["reward_gem"].f, (int)requestJSON["rank"].f));
	}
	
	void RewardCoop(bool isWon, JSONObject requestJSON) {
		Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_FINISH_BOSS, "Stage " + ModelBossStage.BossStage.Order, isWon ? 1 : 0);
		GenerateCoopRewardPanel(isWon, requestJSON);
	}
	
	/// <summary>
	/// One reward panel entry. The path is the item's sprite name, the type is the rarity suffix
	/// for "bg-item-", and a number of 0 hides the amount label.
	/// </summary>
	public class ItemSlot {
		public string name;
		public string path;
		public string type;
		public int number;
		
		public ItemSlot(string pName, string pPath, string pType, int pNumber) {
			name = pName;
			path = pPath;
			type = pType;
			number = pNumber;
		}
	}
	
	/// <summary>
	/// Shows the localized "Finish in" format with 5, 4, 3, 2 and 1, one second apart, then hides
	/// the label.
	/// </summary>
	IEnumerator WinCountdown() {
		int _time = 5;
		m_CdLb.gameObject.SetActive(true);
		while(_time > 0) {
			m_CdLb.text = string.Format(Localization.Get("Finish in"), _time);
			yield return new WaitForSeconds(1f);
			_time--;
		}
		
		m_CdLb.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Does nothing unless the account has at least m_ReviveGem gems. A connection failure shows a
	/// notice that retries on close, and a rejection shows the server error.
	/// </summary>
	public void Revive() {
		if(m_ReviveGem <= Account.Instance.Gem) {
			
			ArrayList questList = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
			JSONObject questJSON = new JSONObject(JSONObject.Type.ARRAY);
			
			foreach(Quest quest in questList) {				
				JSONObject json = new JSONObject();
				json.AddField("quest_id", quest.ID);
				
				questJSON.Add(json);
			}
			
			MonoSingleton<ServerHelper>.Instance.Revive(
				Account.Instance.CurrentCharacter.Character.CurrentConfig.PlayedSceneID,
				Account.Instance.CurrentCharacter.CharacterID,
				questJSON,
				(requestJSON, error) => {
					if(error != null) {
						Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK,
							Localization.Get("Connection to server failed"),
							delegate() {
								Revive();
							});
					} else {
						if(requestJSON["status"].str != "success") {
							ServerHelper.Instance.ForceStopRequesting = true;
							
							Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE,
								requestJSON["errors"].str);
						} else {
							// Sent as the revived flag in the next story report.
							m_IsRevived = true;
							
							// Puts back the previous scene music and loops it.
							MonoSingleton<SceneAudio>.Instance.Source.Stop();
							MonoSingleton<SceneAudio>.Instance.Source.clip = MonoSingleton<SceneAudio>.Instance.audioPrevious;
							MonoSingleton<SceneAudio>.Instance.Source.loop = true;
							MonoSingleton<SceneAudio>.Instance.Source.Play();
							
							// Both end-of-game flags are reset, so the next win or loss runs the
							// reward flow again.
							MonoSingleton<GameScene>.Instance.m_RunActionOneTime = false;
							
							m_RewardList.Clear();
							m_RunActionOneTime = false;
							Account.Instance.Gem -= m_ReviveGem;
							
							m_Player.Revive();
							
							Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_REVIVE, "Scene " + ModelScene.Scene.Order + " " + ModelScene.Scene.Name, -1);
							
							// Stops this component's countdown and count coroutines before the
							// panel is hidden.
							StopAllCoroutines();
							MonoSingleton<GameScene>.Instance.ResumeTimer();
							
							foreach (Transform child in transform) {
								child.gameObject.SetActive(false);
							}
							
							foreach(JSONObject json in questJSON.list) {
								MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress(
								json["quest_id"].str,
								json.HasField("quest_progress") ? (int)json["quest_progress"].f : 0, null);
							}
						}
					}	
				});
		}
	}
	
	/// <summary>
	/// The goldCount argument is replaced before use. The collected and combo labels count down to
	/// 0 while the total label counts up to their sum. The total then climbs the rest of the way to
	/// m_TotalGold.
	/// </summary>
	IEnumerator CountReward(int goldCount) {
		m_GoldCollectedLb.text = "[ffde00]" + this.m_Gold + "[-]";
		m_GoldComboLb.text = "[ffde00]" + m_GoldCombo + "[-]";
		m_GoldLb.text = "[ffde00]0[-]";
		
		yield return new WaitForSeconds(m_GoldLb.GetComponent<TweenPosition>().delay + m_GoldLb.GetComponent<TweenPosition>().duration);
		
		StartCoroutine(CountdownLabel(m_GoldCollectedLb, this.m_Gold, .25f));
		StartCoroutine(CountdownLabel(m_GoldComboLb, m_GoldCombo, .25f));
		StartCoroutine(CountLabel(m_GoldLb, m_Gold + m_GoldCombo, .25f));
		
		int delta;
		if(m_GoldCombo + this.m_Gold > 0) {
			// With the default 0.05 s step, this covers the 0.25 s start delay plus about 20 steps
			// of the counts above, roughly 1.25 s.
			yield return new WaitForSeconds(1.25f);
			// The step is one twentieth of what remains, and at least 1. For example, total 90,
			// gold 30 and combo 10 leave 50, so it counts from 40 by 2.
			delta = (m_TotalGold - m_Gold - m_GoldCombo) / 20 == 0 ? 1 : (m_TotalGold - m_Gold - m_GoldCombo) / 20;
		}else{
			yield return new WaitForSeconds(.25f);
			delta = m_TotalGold / 20 == 0 ? 1 : m_TotalGold / 20;
		}
		
		goldCount = m_Gold + m_GoldCombo;
		while(goldCount < m_TotalGold) {
			goldCount += delta;
			m_GoldLb.text = "[ffde00]" + goldCount + "[-]";
			yield return new WaitForSeconds(m_CountdownDelay);
		}
		
		// Sets the exact total, because the last step can overshoot.
		m_GoldLb.text = "[ffde00]" + m_TotalGold + "[-]";
	}
	
	/// <summary>
	/// Counts a label down from totalValue in about 20 steps, then shows 0. For example, 45 steps
	/// by 2: 45, 43, and so on down to 1, then 0. A value of 0 or less shows 0 at once.
	/// </summary>
	private IEnumerator CountdownLabel(UILabel label, int totalValue, float delay) {
		yield return new WaitForSeconds(delay);
		
		int delta = totalValue / 20 == 0 ? 1 : totalValue / 20;
		
		int countValue = totalValue;
		
		while(countValue > 0) {
			label.text = "[ffde00]" + countValue + "[-]";
			countValue -= delta;
			yield return new WaitForSeconds(m_CountdownDelay);
		}
		
		label.text = "[ffde00]0[-]";
	}
	
	/// <summary>
	/// Counts a label up from 0 in steps of one twentieth, at least 1, without colour tags. It ends
	/// on the exact value. For example, 45 goes 2, 4 and so on to 46, then shows 45.
	/// </summary>
	private IEnumerator CountLabel(UILabel label, int totalValue, float delay) {
		yield return new WaitForSeconds(delay);
		
		int delta = totalValue / 20 == 0 ? 1 : totalValue / 20;
		int countValue = 0;
		
		while(countValue < totalValue) {
			countValue += delta;
			label.text = countValue.ToString();
			yield return new WaitForSeconds(m_CountdownDelay);
		}
		
		label.text = totalValue.ToString();
	}
}
