/*
 * Runs the arena screen: it fetches the leaderboard and past fights from the server and starts an
 * arena match against a chosen opponent. Start first draws the rank and games labels from the
 * cached Account values, then requests the arena info. From the reply it builds leaderboard rows
 * and one report row per game, seen from the current character's side, and broadcasts the reward
 * data. StartArenaGame asks the server for a match, updates the local game counts and opponent
 * model, and loads the Loading scene with the arena as the next scene.
 */
using UnityEngine;
using System;

public class EngagementScene : MonoSingleton<EngagementScene> {
    public UILabel m_CharacterRank;
    public UILabel m_CharacterGamePlayed;

    public GameObject m_leaderboardItemPrefab;
    public GameObject m_leaderboardItemParent;

    public GameObject m_arenaReportItemPrefab;
    public GameObject m_arenaReportItemParent;

	public bool needRequestNewData = true;

    void Start(){
        Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData ();
        // The labels are filled from Account before the request; the reply handled below does not
        // update them again.
        RefreshAttackTurnAndRank();
        MonoSingleton<ServerHelper>.Instance.AllArenaInfo(Account.Instance.CurrentCharacter.CharacterID, 
            (JSONObject requestJSON, string error) => {
			if (error != null){
				// On a network error the player can retry, which reruns Start including the label
				// refresh, or go back to Map.
				Messenger.Broadcast<string, System.Action, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK, Localization.Get("Connection to server failed"), () => {
					Start();
				}, () => {
					Application.LoadLevel("Map");
				} );
				return;
			}
			// A reply that is not "success" sets ForceStopRequesting, shows the server's error
			// text and returns to Map.
			if (requestJSON["status"].str != "success"){
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, requestJSON["errors"].str, () => {
					Application.LoadLevel("Map");
				} );
				return;
			}
			// Leaderboard rows show each character's level and pass the list index i as the
			// position.
			for (int i = 0; i < requestJSON["top_rank"].Count; i++){
				var jsonChar = requestJSON["top_rank"][i];
				var item = NGUITools.AddChild(m_leaderboardItemParent, m_leaderboardItemPrefab);
				item.GetComponent<EngagementLeaderBroadItem>().Populate(
					jsonChar["id"].str,
					jsonChar["name"].str,
					jsonChar["level"].f + string.Empty,
					jsonChar["class_type"]["en"].str,
					i);
			}
			m_leaderboardItemParent.GetComponent<UITable>().repositionNow = true;

			foreach (JSONObject jsonGame in requestJSON["games"].list){
				EngagementArenaReportStruct jsonGameStrut = new EngagementArenaReportStruct();
				// Each game is turned into the current character's view. When this character
				// attacked, "win" means a win. When it defended, the result is flipped: a "win" by
				// the other attacker gives isWon false.
				if (jsonGame["attacker_id"].str == Account.Instance.CurrentCharacter.CharacterID){
					jsonGameStrut.isAttacked = false;
					jsonGameStrut.isWon = (jsonGame["status"].str == "win");
                    jsonGameStrut.OpponentID = jsonGame["defender_id"].str;
					jsonGameStrut.OpponentName = jsonGame["defender_name"].str;
					jsonGameStrut.PlayerRank = (int)jsonGame["attacker_rank"].f;
					jsonGameStrut.OpponentRank = (int)jsonGame["defender_rank"].f;
				} else {
					jsonGameStrut.isAttacked = true;
					jsonGameStrut.isWon = (jsonGame["status"].str != "win");
                    jsonGameStrut.OpponentID = jsonGame["attacker_id"].str;
					jsonGameStrut.OpponentName = jsonGame["attacker_name"].str;
					jsonGameStrut.PlayerRank = (int)jsonGame["defender_rank"].f;
					jsonGameStrut.OpponentRank = (int)jsonGame["attacker_rank"].f;
                    // canRevenge is read only for games where this character was attacked;
                    // otherwise it keeps the struct's default.
                    jsonGameStrut.canRevenge = jsonGame["can_revenge"].b;
				}
				var item = NGUITools.AddChild(m_arenaReportItemParent, m_arenaReportItemPrefab);
				item.GetComponent<EngagementArenaReportItem>().Populate(jsonGameStrut);
			}
			m_arenaReportItemParent.GetComponent<UITable>().repositionNow = true;
			// The reward object is passed on by broadcast; this class does not read it.
			Messenger.Broadcast<JSONObject>(Constants.NOTIFICATION_ENGAGEMENT_UPDATE_REWARD_LABEL, requestJSON["reward"]);
			Global.DestroyLoadingImmediate = true;
            });
    }

    public void StartArenaGame (string OpponentID){
        MonoSingleton<ServerHelper>.Instance.StartArenaGame(Account.Instance.CurrentCharacter.CharacterID, OpponentID,
            (JSONObject requestJSON, string error) => {
				if (error != null){
					// Retry calls StartArenaGame again with the same opponent.
					Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {
						StartArenaGame(OpponentID);
					} );
					return;
				}
				if (requestJSON["status"].str != "success"){
					MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
					return;
				}
				var character = Account.Instance.CurrentCharacter;
				// The counts change locally, without a new fetch. For example, 3 played and 2
				// available become 4 and 1, which RefreshAttackTurnAndRank would show as "4/5".
				character.ArenaGamePlayed ++;
				character.ArenaGameAvailable --;
				Account.Instance.CurrentCharacter = character;
				// The opponent data and the game ID are stored before any scene change, so they
				// are in place when the arena scene loads.
				ModelOpponent.Instance.PopulateOpponent(requestJSON["opponent"]);
				ArenaManager.GameID = requestJSON["game_id"].str;
				// nextScene is set before the Loading scene is requested, so it is already set
				// when that scene starts.
				Global.nextScene = "Game-Arena";
				Application.LoadLevelAsync("Loading");
            });
    }

    public void RefreshAttackTurnAndRank () {
        m_CharacterRank.text = Localization.Get("Your rank:") + " " + Account.Instance.CurrentCharacter.Rank;
        m_CharacterGamePlayed.text = Account.Instance.CurrentCharacter.ArenaGamePlayed + "/" + (Account.Instance.CurrentCharacter.ArenaGamePlayed + Account.Instance.CurrentCharacter.ArenaGameAvailable);
    }
}
