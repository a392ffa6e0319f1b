/*
 * Handles quest bookkeeping and the "Quest Completed" banner. Completed quest names wait in a
 * queue and are shown one at a time by a coroutine that replays the banner's tweeners. Quest state
 * lives in the shared ModelQuest.Quests list. Kill counts build up in tempProgress, which
 * PopulateKillQuestProgress folds into Progress or takes back out. RefeshQuestState asks the
 * server to start locked quests once the character's level is high enough.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestSystem : MonoSingleton<QuestSystem> {

	public GameObject m_Quest;
	public UILabel m_Label;
	/// <summary>
	/// Read from m_Quest in Start, so every tweener on the banner object restarts together.
	/// </summary>
	UITweener[] tweeners;

	List<string> QuestCompleted = new List<string>();

	bool recentDisable = false;
	/// <summary>
	/// Set by StartDisplayQuest and cleared only there, so NewQuestAchieve starts no new coroutine
	/// until StartDisplayQuest is called again.
	/// </summary>
	bool isDisplaying = false;

	void Start () {
		DontDestroyOnLoad(this.gameObject);
		tweeners = m_Quest.GetComponents<UITweener>();
	}

	void OnLevelWasLoaded() {
		// Scene names starting with "Game-" or "Environment-" hide this persistent object.
		if (Application.loadedLevelName.StartsWith("Game-") || Application.loadedLevelName.StartsWith("Environment-")) {
			this.gameObject.SetActive(false);
		}
	}

	public void NewQuestAchieve(string name) {
		QuestCompleted.Add(name);

		if (!isDisplaying) {
			StartDisplayQuest();
		}
	}
	/// <summary>
	/// Calling this again after a banner shows the next queued name. With an empty queue the flag
	/// stays false, so the next NewQuestAchieve starts the display at once.
	/// </summary>
	public void StartDisplayQuest() {
		isDisplaying = false;

		if (QuestCompleted.Count == 0) {
			return;
		}

		isDisplaying = true;
		StartCoroutine(DisplayQuest());
	}

	IEnumerator DisplayQuest() {
		yield return new WaitForSeconds(0.5f);

		// Shows the oldest name first. The bracketed codes are NGUI label colour tags.
		m_Label.text = "[ffff00]Quest Completed:[-] [44b4d5]" + QuestCompleted[0] + "[-]";
		QuestCompleted.RemoveAt(0);

		foreach(UITweener tw in tweeners) {
			tw.ResetToBeginning();
			tw.PlayForward();
		}
	}

	public void RefeshQuestState() {
		int playerLevel = ModelCharacter.CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP);
		string quests = string.Empty;
		foreach (Quest q in ModelQuest.Quests) {
			if (q.State == QuestState.Locked && playerLevel >= q.LevelRequired) {
				// With IDs 3 and 7 unlocked this builds "3,7,", and the Remove below trims it to
				// "3,7".
				quests += q.ID + ",";
			}
		}
		if (quests == string.Empty)
			return;
		ServerHelper.Instance.StartQuests(
			Account.Instance.CurrentCharacter.CharacterID,
			quests.Remove(quests.Length - 1),
			(requestJSON, error) => {
				if (error != null) {
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {
						// Retrying from the alert callback repeats the whole scan with fresh
						// levels.
						RefeshQuestState();
					});
					return;
				}

				// error
				if (requestJSON["status"].str != "success") {
					// A server-side refusal halts further requests instead of retrying.
					ServerHelper.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					return;
				}
				ModelQuest.PopulateSomeQuests(requestJSON["quests"]);
			});
	}

	public ArrayList GameStatistic(QuestType statType, string target = "") {
		ArrayList stat = new ArrayList();

		// Kill quests get an empty list here. GetKillerQuest covers them instead.
		if (statType == QuestType.KILL_BOSS || statType == QuestType.KILL_ENEMY) {
			return stat;
		}
		foreach (Quest q in ModelQuest.Quests) {
			if (q.State != QuestState.Inprogress) {
				continue;
			}

			if (q.Type == statType) {
				// Arena-rank quests match whatever the target. Others match an empty target or an
				// exact one.
				if ((string.IsNullOrEmpty(q.Target) || q.Target == target) || statType == QuestType.ARENA_RANK)
					stat.Add(q);
			}
		}
		return stat;
	}

	public void UpdateQuestProgress(string questID, int value, JSONObject hash = null) {
		for (int i = 0; i < ModelQuest.Quests.Count; ++i) {
			var q = ModelQuest.Quests[i];
			if (q.ID == questID && q.State == QuestState.Inprogress) {
				// Gold, gem and arena-rank quests take their value from the account and ignore
				// value. Other types only move upward, so a lower value is dropped.
				if (q.Type == QuestType.HAS_GOLD) {
					q.Progress = Account.Instance.Gold;
				}
				else if (q.Type == QuestType.HAS_GEM) {
					q.Progress = Account.Instance.Gem;
				}
				else if (q.Type == QuestType.ARENA_RANK) {
					q.Progress = Account.Instance.CurrentCharacter.Rank;
				}
				else if (q.Progress < value) {
					q.Progress = value;
				}

				if (hash != null) {
					q.Hash = hash;
				}
			}
			// Writing the element back keeps edits when Quest is a value type.
			ModelQuest.Quests[i] = q;
		}
	}

	public void ResetKillQuest() {
		for (int i = 0; i < ModelQuest.Quests.Count; ++i) {
			var q = ModelQuest.Quests[i];
			if (q.Type == QuestType.KILL_ENEMY || q.Type == QuestType.KILL_BOSS) {
				if (q.State == QuestState.Inprogress) {
					q.tempProgress = 0;
				}
			}
			ModelQuest.Quests[i] = q;
		}
	}

	public void UpdateKillQuestProgress(QuestType type, string target = "") {
		if (type != QuestType.KILL_ENEMY && type != QuestType.KILL_BOSS) {
			return;
		}

		for (int i = 0; i < ModelQuest.Quests.Count; ++i) {
			var q = ModelQuest.Quests[i];
			if (q.Type == type && q.State == QuestState.Inprogress) {
				if (q.Target == target) {
					q.tempProgress++;
				}

				if (q.Target == "enemy") {
					q.tempProgress++;	
				}
				
			}
			ModelQuest.Quests[i] = q;
		}
	}

	public void PopulateKillQuestProgress(bool revert = false) {
		for (int i = 0; i < ModelQuest.Quests.Count; ++i) {
			var q = ModelQuest.Quests[i];
			if (q.Type == QuestType.KILL_ENEMY || q.Type == QuestType.KILL_BOSS) {
				if (q.State == QuestState.Inprogress) {
					if (!revert) {
						// Progress 5 with tempProgress 3 becomes 8. Reverting with the same
						// tempProgress brings it back to 5.
						q.Progress += q.tempProgress;
					} else {
						q.Progress -= q.tempProgress;
					}
				}
			}
			ModelQuest.Quests[i] = q;
		}
	}

	public ArrayList GetKillerQuest() {
		ArrayList quests = new ArrayList();
		foreach (var q in ModelQuest.Quests) {
			// Completed quests are listed as well as those still running.
			if (q.State != QuestState.Inprogress && q.State != QuestState.Completed) {
				continue;
			}
			if (q.Type == QuestType.KILL_ENEMY || q.Type == QuestType.KILL_BOSS)
				quests.Add(q);
		}
		return quests;
	}


}
