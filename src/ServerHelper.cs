/*
 * Every public method is a thin wrapper that names a server method and passes its arguments to
 * Send as alternating name and value items. Send starts a Post coroutine stamped with the current
 * m_StopCount. Post waits its turn on m_IsRequesting, turns each value into form text with
 * FieldText and posts the form. Once the answer is back, it syncs Account.TimeDiff from any
 * server_time before calling back. m_StopCount acts as a generation number shared by all
 * coroutines, so a stop cancels only the requests stamped before it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// HTTP client of the game server: each call posts its arguments, with the account's email and token,
/// to SERVER_URL/MethodName and calls back with the parsed answer or the connection error.
/// Requests run one at a time (m_IsRequesting, also held by ConfigLoader); setting ForceStopRequesting
/// drops every request still waiting and releases m_IsRequesting.
/// </summary>
public class ServerHelper : MonoSingleton<ServerHelper> {
	/// <summary>
	/// Busy flag: Post sets it just before posting and clears it when the answer arrives, on the
	/// error path as well as on success, before the callback runs. Every waiting Post polls it once
	/// a frame.
	/// </summary>
	public bool m_IsRequesting;

	/// <summary>
	/// Generation counter that each Post captures when Send runs. For example, requests sent at 0
	/// keep waiting while it stays 0; after a stop it becomes 1, they all quit, and a request sent
	/// afterwards captures 1 and goes ahead.
	/// </summary>
	private int m_StopCount;
	/// <summary>
	/// Captures the raw number text after the first "server_time" key, with or without quotes, so
	/// for "server_time":"123.5" group 1 is 123.5.
	/// </summary>
	private static readonly Regex m_ServerTime = new Regex("\"server_time\"\\s*:\\s*\"?(-?[0-9.eE+]+)");

	/// <summary>
	/// Write-only: false is ignored, and each true starts a new generation even when nothing is
	/// pending.
	/// </summary>
	public bool ForceStopRequesting {
		set {
			if (value) {
				m_StopCount++;
				// Clearing the flag here lets a request sent after the stop start at once, even
				// while a dropped request is still waiting for its answer.
				m_IsRequesting = false;
			}
		}
	}

	void Awake() {
		// Answers often arrive after a scene change that the request itself started.
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// A null string argument makes FieldText return null, so that field is left out of the form
	/// rather than sent empty.
	/// </summary>
	public void Login(string email, string password, Action<JSONObject, string> callback) { Send("Login", callback, "email", email, "password", password); }
	public void SignUp(string email, string password, string passwordConfirm, Action<JSONObject, string> callback) { Send("SignUp", callback, "email", email, "password", password, "passwordConfirm", passwordConfirm); }
	public void UpdateAccountInfo(string email, string password, Action<JSONObject, string> callback) { Send("UpdateAccountInfo", callback, "email", email, "password", password); }
	public void LoginGoogle(string googleUserId, Action<JSONObject, string> callback) { Send("LoginGoogle", callback, "googleUserId", googleUserId); }
	public void ChooseDataIfConflict(string useData, string googleUserId, string oldUserId, Action<JSONObject, string> callback) { Send("ChooseDataIfConflict", callback, "useData", useData, "googleUserId", googleUserId, "oldUserId", oldUserId); }
	public void GetUserProfile(Action<JSONObject, string> callback) { Send("GetUserProfile", callback); }
	public void GetNoticeNotication(Action<JSONObject, string> callback) { Send("GetNoticeNotication", callback); }
	public void CreateNewCharacter(string name, string classConfigId, Action<JSONObject, string> callback) { Send("CreateNewCharacter", callback, "name", name, "classConfigId", classConfigId); }
	public void DeleteCharacter(string characterId, string password, Action<JSONObject, string> callback) { Send("DeleteCharacter", callback, "characterId", characterId, "password", password); }
	public void ErrorReport(string deviceModel, string deviceName, string deviceId, string operatingSystem, string condition, string stackTrace, string logType, Action<JSONObject, string> callback) {
		Send("ErrorReport", callback, "deviceModel", deviceModel, "deviceName", deviceName, "deviceId", deviceId, "operatingSystem", operatingSystem, "condition", condition, "stackTrace", stackTrace, "logType", logType);
	}
	public void StartScene(string sceneId, string characterId, Action<JSONObject, string> callback) { Send("StartScene", callback, "sceneId", sceneId, "characterId", characterId); }
	// The stage's max combo goes as its own field: the server answers requestGold without it.
	public void FinishSceneAndReward(string sceneId, string characterId, int chest, int maxComboPlusGold, string result, float exp, int playedMode, int revived, JSONObject quests, JSONObject dailyQuests, Action<JSONObject, string> callback) {
		// maxCombo is not a parameter: it is read from ComboSystem when this call is made, not
		// when the post goes out.
		Send("FinishSceneAndReward", callback, "sceneId", sceneId, "characterId", characterId, "chest", chest, "maxComboPlusGold", maxComboPlusGold, "maxCombo", MonoSingleton<ComboSystem>.Instance.MaxCombo, "result", result,
			"exp", exp, "playedMode", playedMode, "revived", revived, "quests", quests, "dailyQuests", dailyQuests);
	}
	public void Revive(string sceneId, string characterId, JSONObject quests, Action<JSONObject, string> callback) { Send("Revive", callback, "sceneId", sceneId, "characterId", characterId, "quests", quests); }
	public void MapNotification(string characterId, Action<JSONObject, string> callback) { Send("MapNotification", callback, "characterId", characterId); }
	public void RateReward(Action<JSONObject, string> callback) { Send("RateReward", callback); }
	public void ReceiveLoginGift(string characterId, JSONObject quests, Action<JSONObject, string> callback) { Send("ReceiveLoginGift", callback, "characterId", characterId, "quests", quests); }
	public void InputGiftCode(string characterId, string code, JSONObject quests, Action<JSONObject, string> callback) { Send("InputGiftCode", callback, "characterId", characterId, "code", code, "quests", quests); }
	public void Exchange(string exchangeId, Action<JSONObject, string> callback) { Send("Exchange", callback, "exchangeId", exchangeId); }
	public void GetPaymentItems(Action<JSONObject, string> callback) { Send("GetPaymentItems", callback); }
	public void BuyPaymentItem(string sku, Action<JSONObject, string> callback) { Send("BuyPaymentItem", callback, "sku", sku); }
	public void StartQuests(string characterId, string questIdsCsv, Action<JSONObject, string> callback) { Send("StartQuests", callback, "characterId", characterId, "questIdsCsv", questIdsCsv); }
	public void ClaimQuest(string questId, string characterId, JSONObject quests, Action<JSONObject, string> callback) { Send("ClaimQuest", callback, "questId", questId, "characterId", characterId, "quests", quests); }
	public void ClaimDailyQuest(string dailyQuestId, string characterId, Action<JSONObject, string> callback) { Send("ClaimDailyQuest", callback, "dailyQuestId", dailyQuestId, "characterId", characterId); }
	public void EquipItem(string characterId, string itemId, Action<JSONObject, string> callback) { Send("EquipItem", callback, "characterId", characterId, "itemId", itemId); }
	public void EquipAvatar(string characterId, string avatarId, Action<JSONObject, string> callback) { Send("EquipAvatar", callback, "characterId", characterId, "avatarId", avatarId); }
	/// <summary>
	/// The list becomes one field holding a JSON array of the skill ids, built by FieldText.
	/// </summary>
	public void EquipSkills(string characterId, List<string> skillIds, Action<JSONObject, string> callback) { Send("EquipSkills", callback, "characterId", characterId, "skillIds", skillIds); }
	public void UpgradeSkill(string characterId, string skillId, JSONObject quests, JSONObject dailyQuests, Action<JSONObject, string> callback) { Send("UpgradeSkill", callback, "characterId", characterId, "skillId", skillId, "quests", quests, "dailyQuests", dailyQuests); }
	public void BuyItemSlot(string characterId, JSONObject quests, Action<JSONObject, string> callback) { Send("BuyItemSlot", callback, "characterId", characterId, "quests", quests); }
	public void SellItem(string characterId, string itemId, JSONObject quests, Action<JSONObject, string> callback) { Send("SellItem", callback, "characterId", characterId, "itemId", itemId, "quests", quests); }
	public void SellMaterial(string characterId, string materialId, JSONObject quests, Action<JSONObject, string> callback) { Send("SellMaterial", callback, "characterId", characterId, "materialId", materialId, "quests", quests); }
	public void SellSoulStone(string characterId, string soulStoneId, JSONObject quests, Action<JSONObject, string> callback) { Send("SellSoulStone", callback, "characterId", characterId, "soulStoneId", soulStoneId, "quests", quests); }
	public void BuyLuckyBox(string characterId, string boxId, int amount, JSONObject quests, JSONObject dailyQuests, Action<JSONObject, string> callback) {
		Send("BuyLuckyBox", callback, "characterId", characterId, "boxId", boxId, "amount", amount, "quests", quests, "dailyQuests", dailyQuests);
	}
	public void PreviewBox(string characterId, Action<JSONObject, string> callback) { Send("PreviewBox", callback, "characterId", characterId); }
	public void BuyMaterial(string characterId, string materialId, int amount, JSONObject quests, Action<JSONObject, string> callback) { Send("BuyMaterial", callback, "characterId", characterId, "materialId", materialId, "amount", amount, "quests", quests); }
	public void BuySoulStone(string characterId, int amount, JSONObject quests, Action<JSONObject, string> callback) { Send("BuySoulStone", callback, "characterId", characterId, "amount", amount, "quests", quests); }
	public void UpgradeItem(string characterId, string itemId, string materialItemId, JSONObject quests, JSONObject dailyQuests, Action<JSONObject, string> callback) {
		Send("UpgradeItem", callback, "characterId", characterId, "itemId", itemId, "materialItemId", materialItemId, "quests", quests, "dailyQuests", dailyQuests);
	}
	public void RankupItem(string characterId, string itemId, string materialItemId, string soulStoneIdsCsv, JSONObject quests, Action<JSONObject, string> callback) {
		Send("RankupItem", callback, "characterId", characterId, "itemId", itemId, "materialItemId", materialItemId, "soulStoneIdsCsv", soulStoneIdsCsv, "quests", quests);
	}
	public void EvolveItem(string characterId, string itemId, string materialIdsCsv, JSONObject quests, Action<JSONObject, string> callback) {
		Send("EvolveItem", callback, "characterId", characterId, "itemId", itemId, "materialIdsCsv", materialIdsCsv, "quests", quests);
	}
	public void AllArenaInfo(string characterId, Action<JSONObject, string> callback) { Send("AllArenaInfo", callback, "characterId", characterId); }
	public void FindOpponent(string characterId, Action<JSONObject, string> callback) { Send("FindOpponent", callback, "characterId", characterId); }
	public void StartArenaGame(string characterId, string opponentId, Action<JSONObject, string> callback) { Send("StartArenaGame", callback, "characterId", characterId, "opponentId", opponentId); }
	public void FinishArenaGame(string gameId, string result, JSONObject quests, JSONObject dailyQuests, Action<JSONObject, string> callback) { Send("FinishArenaGame", callback, "gameId", gameId, "result", result, "quests", quests, "dailyQuests", dailyQuests); }
	public void BuyAttackTurn(string characterId, JSONObject quests, Action<JSONObject, string> callback) { Send("BuyAttackTurn", callback, "characterId", characterId, "quests", quests); }
	public void GetArenaLeaderbroadReward(Action<JSONObject, string> callback) { Send("GetArenaLeaderbroadReward", callback); }
	public void GetOtherPlayerInfo(string characterId, Action<JSONObject, string> callback) { Send("GetOtherPlayerInfo", callback, "characterId", characterId); }
	public void AllBossCaveInfo(string characterId, Action<JSONObject, string> callback) { Send("AllBossCaveInfo", callback, "characterId", characterId); }
	/// <summary>
	/// A string array is also an IEnumerable&lt;string&gt;, so the ids go as one JSON array field,
	/// the same as EquipSkills.
	/// </summary>
	public void CreateParty(string characterId, string[] allyCharacterIds, Action<JSONObject, string> callback) { Send("CreateParty", callback, "characterId", characterId, "allyCharacterIds", allyCharacterIds); }
	public void FindAllies(string characterId, string type, JSONObject quests, Action<JSONObject, string> callback) { Send("FindAllies", callback, "characterId", characterId, "type", type, "quests", quests); }
	public void BuyBoost(string characterId, string type, JSONObject quests, Action<JSONObject, string> callback) { Send("BuyBoost", callback, "characterId", characterId, "type", type, "quests", quests); }
	public void BuyBossStageTurn(string characterId, JSONObject quests, Action<JSONObject, string> callback) { Send("BuyBossStageTurn", callback, "characterId", characterId, "quests", quests); }
	public void ExchangeBossPointToHonor(string characterId, int amount, JSONObject quests, Action<JSONObject, string> callback) { Send("ExchangeBossPointToHonor", callback, "characterId", characterId, "amount", amount, "quests", quests); }
	public void FinishBossStage(string characterId, string bossStageId, string result, JSONObject damageDealt, JSONObject quests, JSONObject dailyQuests, Action<JSONObject, string> callback) {
		Send("FinishBossStage", callback, "characterId", characterId, "bossStageId", bossStageId, "result", result, "damageDealt", damageDealt, "quests", quests, "dailyQuests", dailyQuests);
	}
	public void SendFriendRequest(string characterId, string friendCharacterId, Action<JSONObject, string> callback) { Send("SendFriendRequest", callback, "characterId", characterId, "friendCharacterId", friendCharacterId); }
	public void GetChatLog(Action<JSONObject, string> callback) { Send("GetChatLog", callback); }

	// fields: name, value, name, value, ...
	private void Send(string method, Action<JSONObject, string> callback, params object[] fields) {
		// The stamp is taken now, so a stop set between this call and the coroutine's first wait
		// still cancels it.
		StartCoroutine(Post(method, callback, fields, m_StopCount));
	}

	private IEnumerator Post(string method, Action<JSONObject, string> callback, object[] fields, int stopCount) {
		// Waits while another request is busy, but leaves the loop as soon as a stop changes the
		// generation.
		while (m_IsRequesting && stopCount == m_StopCount) {
			yield return null;
		}
		// The loop ends either because the flag was cleared or because of a stop; only a stop ends
		// the request here, before anything is sent.
		if (stopCount != m_StopCount) {
			yield break;
		}
		// Set before the form is built and the post is sent, so other waiting coroutines see the
		// flag from now on.
		m_IsRequesting = true;

		WWWForm form = new WWWForm();
		// The auth fields are added only when the account has them, so calls made before login go
		// without them.
		if (Account.Instance.email != null) {
			form.AddField("auth_email", Account.Instance.email);
		}
		if (Account.Instance.AuthenticationToken != null) {
			form.AddField("auth_token", Account.Instance.AuthenticationToken);
		}
		// Steps through name and value pairs; an odd last item has no value and is ignored. With
		// five items, pairs 0-1 and 2-3 are sent and item 4 is dropped.
		for (int i = 0; i + 1 < fields.Length; i += 2) {
			string value = FieldText(fields[i + 1]);
			if (value != null) {
				// Names must be strings: the cast throws on anything else.
				form.AddField((string)fields[i], value);
			}
		}
		// Giving WWW a form makes it a POST to the server URL plus the method name.
		WWW www = new WWW(Constants.SERVER_URL + "/" + method, form);
		yield return www;
		// Stopped while in flight: the answer is dropped.
		if (stopCount != m_StopCount) {
			// The flag is left alone here: the stop already released it, and a newer request may
			// own it now, so clearing it could let a third request overlap.
			yield break;
		}
		m_IsRequesting = false;

		if (www.error != null) {
			// On a connection or HTTP error, the callback gets no answer and the error text.
			callback(null, www.error);
			yield break;
		}
		JSONObject json = new JSONObject(www.text);
		if (json.IsNull) {
			// An answer whose text parses to a null JSONObject is reported as an error that names
			// the method.
			callback(null, "Invalid answer from " + method);
			yield break;
		}
		// Read from the text: the parsed number is a float, too coarse for seconds since 1970.
		Match serverTime = m_ServerTime.Match(www.text);
		// Needs both conditions: the parsed answer must have the field, and the regex must have
		// found a number in the raw text.
		if (json.HasField("server_time") && serverTime.Success) {
			// Local clock as seconds since the Unix epoch, the same scale as server_time.
			double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			// The offset is server time minus local time: with server 1000.0 and local 990.5 it is
			// 9.5, and UtcNow plus TimeDiff then gives server time. Invariant culture keeps the
			// dot as the decimal separator on any device locale.
			Account.TimeDiff = double.Parse(serverTime.Groups[1].Value, CultureInfo.InvariantCulture) - now;
		}
		// The callback runs after TimeDiff is updated, so handlers that use server time already
		// see the new offset.
		callback(json, null);
	}

	/// <summary>
	/// Turns one argument into form text; a null result means the field is omitted.
	/// </summary>
	private static string FieldText(object value) {
		if (value == null || value is string) {
			// Null and strings are returned unchanged; the cast of null to string stays null.
			return (string)value;
		}
		JSONObject json = value as JSONObject;
		if (json != null) {
			// A JSON null is left out instead of being sent as text.
			return json.IsNull ? null : json.ToString();
		}
		IEnumerable<string> strings = value as IEnumerable<string>;
		if (strings != null) {
			// Any string sequence, such as a list or an array, becomes one JSON array of string
			// items.
			JSONObject jsonArray = JSONObject.arr;
			foreach (string s in strings) {
				JSONObject item = new JSONObject(JSONObject.Type.STRING);
				item.str = s;
				jsonArray.Add(item);
			}
			return jsonArray.ToString();
		}
		// Other values use invariant formatting: 2.5f gives "2.5" on any locale, 3 gives "3", and
		// true gives "True".
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}
}
