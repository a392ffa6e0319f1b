/*
 * Login gift panel. Start adds one cell per configured gift to the grid. ClaimReward sends the
 * claim together with the IDs of the gold and gem quests, then adds the returned rewards to the
 * account. It also clears the current day's glow, advances the login day and reports each of those
 * quests' progress.
 */
using UnityEngine;
using System.Collections;

public class LoginGift : MonoBehaviour {

	public GameObject m_Grid;
	public GameObject m_LoginGiftItem;
	void Start () {
		// Each cell is named "Gift Day N", the name ClaimReward later uses to find the current
		// day's cell.
		foreach (LoginGiftStruct item in ModelLoginGift.LoginGifts) {
			Transform itemTransform = NGUITools.AddChild(m_Grid, m_LoginGiftItem).transform;
			itemTransform.GetComponent<LoginGiftItem>().PopulateLoginGift(item);
			itemTransform.localPosition = Vector3.zero;
			itemTransform.localScale = Vector3.one;
			itemTransform.name = "Gift Day " + item.Day;
		}
		m_Grid.GetComponent<UIGrid>().repositionNow = true;
	}
	public void OnClose() {
		gameObject.GetComponent<TweenAlpha>().PlayReverse();
		// The 0.3 second delay lets the reverse alpha tween play before the panel is destroyed.
		Destroy(gameObject, 0.3f);
	}

	public void ClaimReward() {
		// Builds an array of {quest_id} objects for the HAS_GOLD and HAS_GEM quests; after the
		// claim, each listed quest's progress is updated.
		ArrayList quests = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GOLD, string.Empty);
		JSONObject questJSON = JSONObject.arr;
		foreach(Quest q in quests) {
			JSONObject questRequestJSON = new JSONObject();
			questRequestJSON.AddField("quest_id", q.ID);
			questJSON.Add(questRequestJSON);
		}
		quests = MonoSingleton<QuestSystem>.Instance.GameStatistic(QuestType.HAS_GEM, string.Empty);
		foreach(Quest q in quests) {
			JSONObject questRequestJSON = new JSONObject();
			questRequestJSON.AddField("quest_id", q.ID);
			questJSON.Add(questRequestJSON);
		}
		MonoSingleton<ServerHelper>.Instance.ReceiveLoginGift (Account.Instance.CurrentCharacter.CharacterID, questJSON, delegate(JSONObject requestJSON, string error) {
			if (error != null) {
				// A retry calls ClaimReward again, so the quest list is rebuilt from scratch.
				Messenger.Broadcast<string, System.Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("Connection to server failed"), delegate() {ClaimReward();});
				return;
			}
			if (requestJSON["status"].str != "success") {
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}
			// Each reward field present overwrites rewardMessage, so with several fields only the
			// last one in the order gold, gem, honor, material, stone is named in the alert.
			string rewardMessage = string.Empty;
			if (requestJSON.HasField("gold")) {
				Account.Instance.Gold += (int)(requestJSON["gold"].f);
				rewardMessage = requestJSON["gold"].f + " " + Localization.Get ("Gold");
			}
			if (requestJSON.HasField("gem")) {
				Account.Instance.Gem += (int)(requestJSON["gem"].f);
				rewardMessage = requestJSON["gem"].f + " " + Localization.Get ("Gem");
			}
			if (requestJSON.HasField("honor")) {
				Account.Instance.Honor += (int)(requestJSON["honor"].f);
				rewardMessage = requestJSON["honor"].f + " " + Localization.Get ("Honor");
			}
			if (requestJSON.HasField("material")) {
				MiscItem material = Account.Instance.CurrentCharacter.Misc.AddCharacterMaterials(requestJSON["material"][0]);
				// The material count is the number of entries in its ids array.
				rewardMessage = material.Name + " x" + requestJSON["material"][0]["ids"].Count;
			}
			if (requestJSON.HasField("stone")) {
				Account.Instance.CurrentCharacter.Misc.AddCharacterSoulStones(requestJSON["stone"][0]);
				rewardMessage = requestJSON["stone"][0]["ids"].list.Count + " " + Localization.Get ("Soul Stone");
			}
			Messenger.Broadcast<string, System.Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("You've received") + " " + rewardMessage, delegate() {OnClose();});
			Messenger.Broadcast (Constants.NOTIFICATION_REFRESH_MONEY_STAT );
			// This lookup uses the current loginGiftDay, so it has to run before the day is
			// incremented.
			transform.FindChild("Grid/Gift Day " + Account.Instance.loginGiftDay).GetComponent<LoginGiftItem>().m_Grow.SetActive (false);
			Account.Instance.loginGiftDay++;
			Account.Instance.canReceiveLoginGift = false;
			foreach(JSONObject json in questJSON.list) {
				// Entries without a quest_progress field report 0.
				MonoSingleton<QuestSystem>.Instance.UpdateQuestProgress (json["quest_id"].str, json.HasField("quest_progress")?(int)json["quest_progress"].f:0);
			}
		});
	}
}
