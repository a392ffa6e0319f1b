/*
 * Sets up the map screen on load: reloads the player's data, asks the server for map notifications
 * and rebroadcasts them, and may prompt for a store rating that grants gems. Login gifts appear on
 * demand as a panel prefab added under a parent.
 */
using UnityEngine;
using System;

public class MapScene : MonoSingleton<MapScene> {

	public static bool needRequestNewData = true;
	public GameObject m_LoginGiftPanel;
	public GameObject m_LoginGiftParent;
		
	/// <summary>
	/// Both server error callbacks retry by calling Awake again, which re-runs the whole setup,
	/// including the data reload and the rating check.
	/// </summary>
	void Awake(){
		Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();

		MonoSingleton<ServerHelper>.Instance.MapNotification(Account.Instance.CurrentCharacter.CharacterID,
			(JSONObject requestJSON, string error) =>
			{	
        		if(error != null)
        		{
        			Messenger.Broadcast<string, Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("Connection to server failed"),() =>
						{
        					Awake ();
						});
        			return;
        		}
		 		if (requestJSON["arena_notification"].b)
        			Messenger.Broadcast(Constants.NOTIFICATION_HAS_ARENA_NOTI);

        		if (requestJSON["box_free"].b)
            		Messenger.Broadcast(Constants.NOTIFICATION_HAS_FREE_BOX);

			MonoSingleton<QuestSystem>.Instance.RefeshQuestState();
			// Set only on success, so the loading image stays while a failed request is retried.
			Global.DestroyLoadingImmediate = true;
			});
	
		if (!Global.tutorialIsDisplayed && !Account.Instance.rated) {
			// Day is day-of-month: declining on the 14th hides the prompt for that day and on any
			// later 14th; the app must also have run 15 minutes (900 s).
			if (DateTime.Now.Day != PlayerPrefsX.GetInt("Rate", 0) && Time.realtimeSinceStartup>15.0f*60.0f) {
				Messenger.Broadcast<string, System.Action, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_YESNO_CANCEL_CALLBACK, Localization.Get("rate string"),
					() => {
						Application.OpenURL("https://play.google.com/store/apps/details?id=com.elrelio.game.hellgate");// const link
						MonoSingleton<ServerHelper>.Instance.RateReward (
							(JSONObject responseJSON, string error) =>
							{	
								if (error != null) {
									Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), 	
										() => {
											Awake();
										});
									return;
								}
								if (responseJSON ["status"].str != "success")
									Messenger.Broadcast ((Constants.NOTIFICATION_SHOW_ALERT_NOTICE), responseJSON ["errors"].str);
								else {
									// Overwrites the gem count with the server's value.
									Account.Instance.Gem = (int)responseJSON["gem"].f;
       								Messenger.Broadcast(Constants.NOTIFICATION_REFRESH_MONEY_STAT);
									Account.Instance.rated = true;
								}
							});
					},
					() => {
						PlayerPrefsX.SetInt("Rate", DateTime.Now.Day);
					});
			}
		}
    }

	public void DisplayLoginGift() {
		GameObject loginGiftPanelObject = NGUITools.AddChild (m_LoginGiftParent, m_LoginGiftPanel);

		// Points the blur background's stretch at the parent's camera so it sizes to that view.
		loginGiftPanelObject.transform.FindChild ("bg-blur").GetComponent<UIStretch> ().uiCamera = m_LoginGiftParent.camera;
	}
}
