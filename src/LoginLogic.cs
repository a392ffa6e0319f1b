/*
 * Drives the login screen. Awake creates the quest root if no QuestSystem exists and activates
 * Google Play Games once per run. One frame later, LateStart checks for a saved email and token.
 * With saved credentials the profile is fetched and loaded into Account and the models. Without
 * them, or after the server rejects them, SkipLogin requests a guest account instead. Either
 * successful path enables m_TouchObj, and Next loads the Loading scene with MainMenu or
 * CreateCharacter as the target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoginLogic : MonoBehaviour {
    public GameObject m_TouchObj;
    public GameObject m_QuestRoot;
    /// <summary>
    /// Static, so the flag outlives scene reloads and new LoginLogic instances; only the first
    /// Awake activates Play Games.
    /// </summary>
    private static bool m_PlayGamesCall = false;

	void Awake(){
        // The quest root prefab is created only when no QuestSystem singleton exists, so coming
        // back to this scene does not make a second one.
        if (!MonoSingleton<QuestSystem>.isInstanced) {
            Instantiate(m_QuestRoot);
        }

		if (!m_PlayGamesCall) {
			m_PlayGamesCall = true;
			GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
			GooglePlayGames.PlayGamesPlatform.Activate();
		}
	}
    
    void Start() {
        StartCoroutine(LateStart());
    }

    IEnumerator LateStart() {
        yield return new WaitForEndOfFrame();

        // The null default makes a missing key return null; if either key is missing, the player
        // gets a guest account instead.
        string email = PlayerPrefsX.GetString("email", null);
        string token = PlayerPrefsX.GetString("token", null);


        if (email == null || token == null) {
           SkipLogin();
        } else {
            // GetUserProfile is given no credentials directly, so they are placed on Account
            // before the request.
            Account.Instance.email = email;
            Account.Instance.AuthenticationToken = token;

            MonoSingleton<ServerHelper>.Instance.GetUserProfile(delegate(JSONObject requestJSON, string error) {
                if (error != null) {
                    Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate () {
                        Debug.LogWarning("Login Logic error");
                        // The retry calls Start again, which restarts LateStart and reads the
                        // saved keys afresh.
                        Start();
                    });
                } else {
                    if (requestJSON["status"].str != "success") {
                        // For rejected credentials, requests stop. When the alert's callback runs,
                        // the saved keys are deleted and a guest account is requested.
                        MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                        Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, requestJSON["errors"].str, delegate () {
                            PlayerPrefsX.DeleteKey("email");
                            PlayerPrefsX.DeleteKey("token");
                            SkipLogin();
                        });
                    } else {
                        Account.Instance.ID = requestJSON["user"]["id"].str;
                        Account.Instance.Gold = (int)requestJSON["user"]["gold"].f;
                        Account.Instance.Gem = (int)requestJSON["user"]["gem"].f;
                        Account.Instance.Honor = (int)requestJSON["user"]["honor"].f;
                        Account.Instance.canReceiveLoginGift = requestJSON["user"]["can_receive_login_gift"].b;
                        Account.Instance.loginGiftDay = (int)requestJSON["user"]["login_gift_day"].f;
                        Account.Instance.isGuest = requestJSON["user"]["is_guest"].b;
                        Account.Instance.rated = requestJSON["user"]["rated"].b;

                        // The saved credentials may belong to another account than the last one.
                        Account.Instance.CurrentCharacterIndex = 0;
                        Account.Instance.PopulateCharacterList(requestJSON["user"]["characters"]);

                        ModelChaos.Duration = requestJSON["user"]["chaos"]["duration"].f;
                        ModelChaos.SpeedMovementMult = requestJSON["user"]["chaos"]["movement_speed_factor"].f;
                        ModelChaos.SpeedAttackMult = requestJSON["user"]["chaos"]["attack_speed_mult"].f;
                        ModelChaos.DamageMult = requestJSON["user"]["chaos"]["damage_mult"].f;
                    
                    
                        ModelQuest.PopulateQuests(requestJSON["user"]["quests"]);
                        ModelDailyQuest.PopulateDailyQuests(requestJSON["user"]["daily_quests"]);

                        Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_USER_LOGIN, null, -1);

                        // Enabled only after the account data has been filled in.
                        m_TouchObj.SetActive(true);
                    }
                }
            });
        }
    }
    
    public void SkipLogin() {
        // Null email and password ask the server for a guest account; a refusal shows its errors.
        MonoSingleton<ServerHelper>.Instance.SignUp(null, null, null, delegate(JSONObject requestJSON, string error) {
            if (error != null) {
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate () {
                    SkipLogin();
                });
            } else if (requestJSON["status"].str != "success") {
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
            } else {
                Account.Instance.ID = requestJSON["user"]["id"].str;
                Account.Instance.email = requestJSON["user"]["email"].str;
                Account.Instance.AuthenticationToken = requestJSON["user"]["authentication_token"].str;

                Account.Instance.Gold = (int)requestJSON["user"]["gold"].f;
                Account.Instance.Gem = (int)requestJSON["user"]["gem"].f;
                Account.Instance.Honor = (int)requestJSON["user"]["honor"].f;
                Account.Instance.canReceiveLoginGift = requestJSON["user"]["can_receive_login_gift"].b;
                Account.Instance.loginGiftDay = (int)requestJSON["user"]["login_gift_day"].f;
                Account.Instance.isGuest = requestJSON["user"]["is_guest"].b;
                Account.Instance.rated = requestJSON["user"]["rated"].b;

                // With the guest's credentials saved, the next launch takes the saved-credentials
                // path in LateStart and does not create another guest.
                PlayerPrefsX.SetString("email", Account.Instance.email);
                PlayerPrefsX.SetString("token", Account.Instance.AuthenticationToken);

                Account.Instance.PopulateCharacterList(requestJSON["user"]["characters"]);
              
                ModelChaos.Duration = requestJSON["user"]["chaos"]["duration"].f;
                ModelChaos.SpeedMovementMult = requestJSON["user"]["chaos"]["movement_speed_factor"].f;
                ModelChaos.SpeedAttackMult = requestJSON["user"]["chaos"]["attack_speed_mult"].f;
                ModelChaos.DamageMult = requestJSON["user"]["chaos"]["damage_mult"].f;
                
                ModelQuest.PopulateQuests(requestJSON["user"]["quests"]);
                ModelDailyQuest.PopulateDailyQuests(requestJSON["user"]["daily_quests"]);
                
                Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_USER_SIGNUP, null, -1);

                m_TouchObj.SetActive(true);
            }
        });
    }
    
    /// <summary>
    /// With characters, this clears DestroyLoadingImmediate and targets MainMenu. Without
    /// characters it targets CreateCharacter and leaves that flag as it was. Both go through the
    /// Loading scene, which reads Global.nextScene.
    /// </summary>
    public void Next() {
        if (Account.Instance.AllCharactersInfo.Count > 0) {
            Global.DestroyLoadingImmediate = false;
            Global.nextScene = "MainMenu";
            Application.LoadLevelAsync("Loading");
        } else {
            Global.nextScene = "CreateCharacter";
            Application.LoadLevelAsync("Loading");
        }
    }
}
