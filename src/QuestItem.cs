/*
 * Fills one quest list row from either a Quest or a DailyQuest, and claims its reward. A populate
 * method stores the id and the kind of quest, so one of them must run before Claim, which then
 * picks the matching server call. After a successful reply, the reward is added to the account and
 * a claim notice carrying this GameObject is sent so the panel can show the reward and forget the
 * row. The row is then destroyed and its table re-laid out.
 */
using UnityEngine;
using System.Collections;
using System;

public class QuestItem : MonoBehaviour {

	public UILabel m_lbName;
	public UILabel m_lbRequire;
	public UILabel m_lbProgress;
	public UILabel m_lbRewardAmount;
	public UISprite m_RewardIcon;
	public UIButton m_btnClaim;
	/// <summary>
	/// Server id of the shown quest, set only by the populate methods and sent with the claim
	/// request.
	/// </summary>
	private string id;
	/// <summary>
	/// True after PopulateQuestItem and false after PopulateDailyQuestItem; Claim uses it to choose
	/// the server call.
	/// </summary>
	private bool isQuest;

	public void PopulateQuestItem(Quest q)
	{
		id = q.ID;
		isQuest = true;
		
		m_lbName.text = q.Name;
		m_lbRequire.text = q.Description;
		// Shows progress against the target, e.g. Progress 3 and Unit 10 give "3/10".
		m_lbProgress.text = q.Progress + "/" + q.Unit;
		m_lbRewardAmount.text = "x" + q.Reward;
		// gem and gold map straight to icon names; any other reward type loses its hyphens first,
		// e.g. "rare-box" becomes "icon-rarebox".
		if (q.RewardType == "gem" || q.RewardType == "gold") m_RewardIcon.spriteName = "icon-" + q.RewardType;
		else m_RewardIcon.spriteName = "icon-" + q.RewardType.Replace("-", string.Empty);
		// disable claimbutton initially to prevent clicking when in progress
		m_btnClaim.SetState(UIButtonColor.State.Disabled, true);
		// Turning off the collider as well stops the button from receiving clicks, not only from
		// looking disabled.
		m_btnClaim.collider.enabled = false;

		if (q.State == QuestState.Completed) {
			// Completed rows are tinted with NGUI color markup; [-] closes the color so following
			// text keeps its own.
			m_lbName.text = "[00ffcc]" + m_lbName.text + "[-]";	
			m_lbRequire.text = "[00ffcc]" + m_lbRequire.text + "[-]";
			m_lbProgress.text = "[00ffcc]" + m_lbProgress.text + "[-]";
			m_lbRewardAmount.text = "[00ffcc]" + m_lbRewardAmount.text + "[-]";
			name = "Completed";

			// enable claim button if completed
			m_btnClaim.SetState(UIButtonColor.State.Normal, true);
			m_btnClaim.collider.enabled = true;
		}
	}


	public void PopulateDailyQuestItem(DailyQuest dq)
	{
		id = dq.ID;
		isQuest = false;

		m_lbName.text = dq.Name;
		m_lbRequire.text = dq.Description;
		m_lbProgress.text = dq.Progress + "/" + dq.Unit;
		m_lbRewardAmount.text = "x" + dq.Reward;
		if (dq.RewardUnit == "gem" || dq.RewardUnit == "gold") m_RewardIcon.spriteName = "icon-" + dq.RewardUnit;
		else m_RewardIcon.spriteName = "icon-" + dq.RewardUnit.Replace("-", string.Empty);
		
		// disable claimbutton initially to prevent clicking when in progress
		m_btnClaim.SetState(UIButtonColor.State.Disabled, true);
		m_btnClaim.collider.enabled = false;
		
		if (dq.State == DailyQuestState.Completed) {
			m_lbName.text = "[00ffcc]" + m_lbName.text + "[-]";
			m_lbRequire.text = "[00ffcc]" + m_lbRequire.text + "[-]";
			m_lbProgress.text = "[00ffcc]" + m_lbProgress.text + "[-]";
			m_lbRewardAmount.text = "[00ffcc]" + m_lbRewardAmount.text + "[-]";
			name = "Completed";

			// enable claim button if completed
			m_btnClaim.SetState(UIButtonColor.State.Normal, true);
			m_btnClaim.collider.enabled = true;
		}
	}

	/// <summary>
	/// Entry point for the claim button; isQuest comes from whichever populate method ran last.
	/// </summary>
	public void Claim() {
		if (isQuest) ClaimQuest();
		else ClaimDailyQuest();
	}

	private void ClaimQuest()
	{
		// Collects the ids of the gold and gem statistic quests into one array. The array is sent
		// with the claim and walked again after success to update their progress.
		ArrayList g_quests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GOLD);
		JSONObject questJSON = new JSONObject(JSONObject.Type.ARRAY);
		foreach (Quest q in g_quests) {
			JSONObject qJSON = new JSONObject();
			qJSON.AddField("quest_id", q.ID);
			questJSON.Add(qJSON);
		}
		
		g_quests = QuestSystem.Instance.GameStatistic(QuestType.HAS_GEM);
		foreach (Quest q in g_quests) {
			JSONObject qJSON = new JSONObject();
			qJSON.AddField("quest_id", q.ID);
			questJSON.Add(qJSON);
		}

		// On a connection error, the alert's callback calls ClaimQuest again, which rebuilds the
		// array from current data. A reply whose status is not success stops further requests,
		// shows the server's errors and leaves the row in place.
		ServerHelper.Instance.ClaimQuest(id, Account.Instance.CurrentCharacter.CharacterID, questJSON, (requestJSON, error)=> {
			if (error != null) {
				Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), new System.Action(delegate() {
					ClaimQuest();
				}));
			} else {
				if (requestJSON["status"].str != "success") {
					ServerHelper.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					return;
				}
				
				switch (requestJSON["type"].str) {
				case "gem":
					// The amount is read as a float and truncated by the int cast, e.g. 12.0
					// becomes 12.
					Account.Instance.Gem += (int)requestJSON["amount"].f;
					Messenger.Broadcast(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, "gem", (int)requestJSON["amount"].f, gameObject);
					break;
				case "gold":
					Account.Instance.Gold += (int)requestJSON["amount"].f;
					Messenger.Broadcast(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, "gold", (int)requestJSON["amount"].f, gameObject);
					break;
				case "honor":
					Account.Instance.Honor += (int)requestJSON["amount"].f;
					Messenger.Broadcast(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, "honor", (int)requestJSON["amount"].f, gameObject);
					break;
				// Any other type changes no balance and sends no claim notice, but the row is
				// still removed below.
				default:
					break;
				}
				Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
				
				// Remove quest from my Quests list
				ModelQuest.RewardedQuest(id);
				
				// Destroy item itself
				gameObject.SetActive(false);
				// Destroy takes effect after the current frame, so transform.parent is still
				// reachable on the next line; SetActive(false) hides the row at once.
				UnityEngine.Object.Destroy(gameObject);
				transform.parent.GetComponent<UITable>().repositionNow = true;

				foreach (JSONObject q in questJSON.list) {
					// Each collected quest takes its progress from a quest_progress field if its
					// entry has one, otherwise 0.
					QuestSystem.Instance.UpdateQuestProgress(q["quest_id"].str, q.HasField("quest_progress") ? (int)q["quest_progress"].f : 0);
				}
			}
		});
	}
	
	private void ClaimDailyQuest()
	{
		// Same flow as ClaimQuest but without the statistic quest array: retry on connection
		// error, stop and alert on a failed status, otherwise credit the reward, notify, drop the
		// daily quest from the model and destroy the row.
		ServerHelper.Instance.ClaimDailyQuest(id, Account.Instance.CurrentCharacter.CharacterID, (requestJSON, error)=> {
			if (error != null) {
				Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), new System.Action(delegate() {
					ClaimDailyQuest();
				}));
			} else {
				if (requestJSON["status"].str != "success") {
					ServerHelper.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					return;
				}
				
				switch (requestJSON["type"].str) {
				case "gem":
					Account.Instance.Gem += (int)requestJSON["amount"].f;
					Messenger.Broadcast(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, "gem", (int)requestJSON["amount"].f, gameObject);
					break;
				case "gold":
					Account.Instance.Gold += (int)requestJSON["amount"].f;
					Messenger.Broadcast(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, "gold", (int)requestJSON["amount"].f, gameObject);
					break;
				case "honor":
					Account.Instance.Honor += (int)requestJSON["amount"].f;
					Messenger.Broadcast(Constants.NOTIFICATION_QUEST_CLAIM_TREASURE, "honor", (int)requestJSON["amount"].f, gameObject);
					break;
				default:
					break;
				}
				Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
				
				// Remove quest from my Quests list
				ModelDailyQuest.RewardedQuest(id);
				
				// Destroy item itself
				gameObject.SetActive(false);
				UnityEngine.Object.Destroy(gameObject);
				transform.parent.GetComponent<UITable>().repositionNow = true;
			}
		});
	}
}
