/*
 * Runs one action when selected, chosen by the m_Function string; unrecognized values do nothing.
 */
using UnityEngine;
using System;

public class RewardButton : MonoBehaviour {
	public string m_Function;

	public int m_FriendIndex;
	
	private void OnEnable () 
	{
		// Re-enables the collider that the "next" action turns off, so a reused button can be
		// clicked again.
		if (!collider.enabled) collider.enabled = true;
	}

	private void OnSelect()
	{
		if (m_Function == "retry") {
			Application.LoadLevelAsync("Loading");
		}
		// Go to corresponding map
		else if (m_Function == "map") {
			// Arena returns to Engagement, StoryTeller to Map, Coop to BossCave and any other mode
			// to MainMenu, each through the Loading scene.
			if (GameScene.Instance.Mode == GameMode.Arena) {
				Global.nextScene = "Engagement";
			} else if (GameScene.Instance.Mode == GameMode.StoryTeller) {
				Global.nextScene = "Map";
			} else if (GameScene.Instance.Mode == GameMode.Coop) {
				Global.nextScene = "BossCave";
			} else {
				Global.nextScene = "MainMenu";
			}
			Global.DestroyLoadingImmediate = false;
			Application.LoadLevelAsync("Loading");
		}

		else if (m_Function == "revive") {
			// The revive gem cost is formatted into the localized message, and Revive runs only if
			// the player accepts.
			Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CALLBACK, string.Format(Localization.Get("Revive message"), RewardSystem.Instance.ReviveGem), new Action(delegate() {
				RewardSystem.Instance.Revive();
			}));
		}

		else if (m_Function == "next") {
			collider.enabled = false;
			// Loads data for the boss stage whose order follows the current one, then switches to
			// the coop game.
			ModelBossStage.ReloadBossStageData(ModelBossStage.BossStage.Order + 1);
			Global.nextScene = "Game-Coop";
			Application.LoadLevelAsync("Loading");
		}

		else if (m_Function == "addfriend") {
			RequestFriend();
		}
	}

	private void RequestFriend()
	{
		// m_FriendIndex must be a valid index into ModelAlly's allies. On success the button hides
		// and the ally is marked as friend or requested; connection errors retry through the
		// alert.
		ServerHelper.Instance.SendFriendRequest(Account.Instance.CurrentCharacter.CharacterID, ModelAlly.Instance.Allies[m_FriendIndex].CharacterID, (requestJSON, error)=> {
			if (error != null) {
				Messenger.Broadcast(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), new System.Action(delegate() {
					RequestFriend();
				}));
			} else {
				if (requestJSON["status"].str != "success") {
					ServerHelper.Instance.ForceStopRequesting = true;
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				} else {
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Friend Request Sent"));
					gameObject.SetActive(false);
					ModelAlly.Instance.Allies[m_FriendIndex].isFriendOrRequested = true;
				}
			}
		});
	}
}
