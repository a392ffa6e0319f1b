/*
 * Loads the boss cave screen from the server, shows its leaderboard and the player's counters, and
 * sends the chosen allies to the server to start a boss fight. Start requests the cave data, then
 * copies counts, boosts and the searched-ally list into Account, ModelAlly and ModelBossStage
 * before it redraws the labels. RefreshSearchedAllies works on the list that Start stored.
 * OnFightBtnClicked sends the current ally IDs, replaces ModelAlly's allies with the server's
 * party, and then loads the boss stage.
 */
using UnityEngine;
using System;

public class BossCaveScene : MonoSingleton<BossCaveScene> {
    public UILabel m_CharacterRank;
    public UILabel m_CharacterGamePlayed;
	public UILabel m_CharacterBP;
	public JSONObject SearchedAlliesJSON;

    public GameObject m_leaderboardItemPrefab;
    public GameObject m_leaderboardItemParent;

	public static string maxBossStage;

    void Start(){
        // The boosts are zeroed before the request, so stale values from an earlier visit are not
        // in ModelAlly while waiting; the server's values are written on success.
        Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData ();
		ModelAlly.Instance.BoostAttack = 0;
		ModelAlly.Instance.BoostHealth = 0;
		MonoSingleton<ServerHelper>.Instance.AllBossCaveInfo(Account.Instance.CurrentCharacter.CharacterID, 
            (JSONObject requestJSON, string error) => {
				// On a network error the player can retry, which reruns the whole of Start, or go
				// back to the Map scene.
				if (error != null){
					Messenger.Broadcast<string, System.Action, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK, Localization.Get("Connection to server failed"), () => {
						Start();
					}, () => {
						Application.LoadLevel("Map");
					} );
					return;
				}
				// A reply that arrives but is not "success" sets ForceStopRequesting, shows the
				// server's error text and returns to Map.
				if (requestJSON["status"].str != "success"){
					MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, requestJSON["errors"].str, () => {
						Application.LoadLevel("Map");
					} );
					return;
				}
				// Each leaderboard row gets its list index i, so the first server entry is passed
				// as 0.
				for (int i = 0; i < requestJSON["top_rank_characters"].Count; i++){
					var jsonChar = requestJSON["top_rank_characters"][i];
					var item = NGUITools.AddChild(m_leaderboardItemParent, m_leaderboardItemPrefab);
					item.GetComponent<EngagementLeaderBroadItem>().Populate(
						jsonChar["id"].str,
						jsonChar["name"].str,
						jsonChar["max_boss_stage"].f + string.Empty,
						jsonChar["class_type"]["en"].str,
						i);
				}
				m_leaderboardItemParent.GetComponent<UITable>().repositionNow = true;
				// This is the only place that assigns SearchedAlliesJSON, so RefreshSearchedAllies
				// depends on this reply having succeeded.
				SearchedAlliesJSON = requestJSON["searched_allies"];
				Account.Instance.CurrentCharacter.AvailableFreeRefreshBossCave = (int)requestJSON["available_refresh_time"].f;
				Account.Instance.CurrentCharacter.BossCaveGameAvailable = (int)requestJSON["boss_game_available"].f;
				Account.Instance.CurrentCharacter.BossCaveGamePlayed = (int)requestJSON["boss_game_played"].f;
				Account.Instance.CurrentCharacter.BP = (int)requestJSON["boss_point"].f;
				ModelAlly.Instance.BoostAttack = (int)requestJSON["boost_attack"].f;
				ModelAlly.Instance.BoostHealth = (int)requestJSON["boost_health"].f;
				ModelBossStage.MaxBossStage = requestJSON["max_boss_stage_id"].str;
				m_CharacterRank.text = Localization.Get("Your rank:") + " " + requestJSON["character_rank"].f;
				// This runs after the counts above are written, because it reads them back from
				// Account.
				RefreshAttackTurnAndBP();
				// The broadcast comes after ModelAlly's boosts are set, so listeners read the
				// server values.
				Messenger.Broadcast(Constants.NOTIFICATION_BOSS_CAVE_UPDATE_BOOST);

				Global.DestroyLoadingImmediate = true;
            });
    }

	public void RefreshAttackTurnAndBP () {
		m_CharacterBP.text = Localization.Get("BP:") + " " + Account.Instance.CurrentCharacter.BP;
		// Shows games played out of total games, where total is played plus available; 2 played
		// and 3 available shows "2/5".
		m_CharacterGamePlayed.text = Account.Instance.CurrentCharacter.BossCaveGamePlayed + "/" + (Account.Instance.CurrentCharacter.BossCaveGamePlayed + Account.Instance.CurrentCharacter.BossCaveGameAvailable);
	}

	public void RefreshSearchedAllies(){
		// Adds "selected": true to each searched entry whose id matches an ally already in
		// ModelAlly. Once an entry matches, break moves on to the next entry.
		for (int i = 0; i < SearchedAlliesJSON.Count; i++){
			foreach (CharacterStruct ally in ModelAlly.Instance.Allies){
				if (ally.CharacterID == SearchedAlliesJSON[i]["id"].str){
					SearchedAlliesJSON[i].AddField("selected", true);
					break;
				}
			}
		}
	}

	public void OnFightBtnClicked(){
		// Only an available count of exactly zero blocks the fight here.
		if (Account.Instance.CurrentCharacter.BossCaveGameAvailable == 0){
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Out of game"));
			return;
		}
		// The IDs are sent in ModelAlly's order; with no allies an empty array is sent.
		string[] allys = new string[ModelAlly.Instance.Allies.Count];
		for (int i = 0; i < allys.Length; i++){
			allys[i] = ModelAlly.Instance.Allies[i].CharacterID;
		}
		MonoSingleton<ServerHelper>.Instance.CreateParty(Account.Instance.CurrentCharacter.CharacterID, allys, 
			(JSONObject requestJSON, string error) => {
				if (error != null){
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {
						// Retry reruns the whole handler, including the availability check.
						OnFightBtnClicked();
					} );
					return;
				}
				if (requestJSON["status"].str != "success"){
					MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					return;
				}
				// On success the local ally list is replaced by the party the server returns,
				// before the boss stage loads.
				ModelAlly.Instance.PopulateAllies(requestJSON["party"]);
				Application.LoadLevelAsync("BossStage");
            });
	}
}
