/*
 * Runs email login and account sign-up against the server through ServerHelper and fills Account,
 * ModelQuest and ModelDailyQuest from the returned user JSON; Login also reads the chaos settings.
 * A connection error shows an alert whose callback retries the same call. A non-success status
 * shows the server's errors and sets ForceStopRequesting. On success the email and token go into
 * PlayerPrefsX, and the next scene is MainMenu if the account has characters, otherwise
 * CreateCharacter.
 */
using UnityEngine;
using System.IO;

public class AuthenticationSys : MonoSingleton<AuthenticationSys> {
	public AuthenticationSys() {

	}

	public void Login(string email, string password) {
        // The retry delegate captures email and password, so it sends the same credentials again
        // when the alert's callback runs.
        MonoSingleton<ServerHelper>.Instance.Login(email, password, delegate (JSONObject requestJSON, string error) {
			if (error != null) {
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate () {
					Login(email, password);
				});
		    } else {

                if (requestJSON["status"].str != "success") {
                    Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                    MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                    return;
                }

                Account.Instance.ID = requestJSON["user"]["id"].str;
                Account.Instance.email = requestJSON["user"]["email"].str;
                Account.Instance.AuthenticationToken = requestJSON["user"]["authentication_token"].str;

                // Numbers arrive as JSON floats (.f) and are truncated to int, so 120.0 becomes
                // 120.
                Account.Instance.Gold = (int)requestJSON["user"]["gold"].f;
                Account.Instance.Gem = (int)requestJSON["user"]["gem"].f;
                Account.Instance.Honor = (int)requestJSON["user"]["honor"].f;
                Account.Instance.canReceiveLoginGift = requestJSON["user"]["can_receive_login_gift"].b;
                Account.Instance.loginGiftDay = (int)requestJSON["user"]["login_gift_day"].f;

                // Resets the selected character to the first entry before the character list is
                // rebuilt.
                Account.Instance.CurrentCharacterIndex = 0;
                Account.Instance.isGuest = requestJSON["user"]["is_guest"].b;
                Account.Instance.rated = requestJSON["user"]["rated"].b;

                // These are the same keys that LoginLogic reads at startup to restore the session
                // without asking for credentials.
                PlayerPrefsX.SetString("email", Account.Instance.email);
                PlayerPrefsX.SetString("token", Account.Instance.AuthenticationToken);

                Account.Instance.PopulateCharacterList(requestJSON["user"]["characters"]);
                // The chaos form parameters are refreshed on each login, and AIChaos reads them
                // whenever a form turns on or off.
                ModelChaos.Duration = requestJSON["user"]["chaos"]["duration"].f;
                ModelChaos.SpeedMovementMult = requestJSON["user"]["chaos"]["movement_speed_factor"].f;
                ModelChaos.SpeedAttackMult = requestJSON["user"]["chaos"]["attack_speed_mult"].f;
                ModelChaos.DamageMult = requestJSON["user"]["chaos"]["damage_mult"].f;
                ModelQuest.PopulateQuests(requestJSON["user"]["quests"]);
                ModelDailyQuest.PopulateDailyQuests(requestJSON["user"]["daily_quests"]);

                SaveAuthenticationToken();

                Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_USER_LOGIN, null, -1);
                
                if (Account.Instance.AllCharactersInfo.Count > 0) {
                    Application.LoadLevel("MainMenu");
                } else {
                    Application.LoadLevel("CreateCharacter");
                }
            }
        });
    }

    /// <summary>
    /// Only email and password go to the server; passwordConfirm is carried along only for the
    /// retry.
    /// </summary>
    public void SignUp(string email, string password, string passwordConfirm) {
        MonoSingleton<ServerHelper>.Instance.UpdateAccountInfo(email, password, delegate(JSONObject requestJSON, string error) {
            if (error != null) {
                Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), delegate () {
                    SignUp(email, password, passwordConfirm);
                });
            } else {
                if (requestJSON["status"].str != "success") {
                    Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                    MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                    return;
                }

                // Unlike Login, this path reads neither the account ID nor the chaos settings, so
                // the values already in Account.Instance.ID and ModelChaos stay in use.
                Account.Instance.email = requestJSON["user"]["email"].str;
                Account.Instance.AuthenticationToken = requestJSON["user"]["authentication_token"].str;

                Account.Instance.Gold = (int)requestJSON["user"]["gold"].f;
                Account.Instance.Gem = (int)requestJSON["user"]["gem"].f;
                Account.Instance.Honor = (int)requestJSON["user"]["honor"].f;

                Account.Instance.CurrentCharacterIndex = 0;
                Account.Instance.isGuest = requestJSON["user"]["is_guest"].b;
                Account.Instance.rated = requestJSON["user"]["rated"].b;

                Account.Instance.PopulateCharacterList(requestJSON["user"]["characters"]);
                ModelQuest.PopulateQuests(requestJSON["user"]["quests"]);
                ModelDailyQuest.PopulateDailyQuests(requestJSON["user"]["daily_quests"]);

                SaveAuthenticationToken();
                
                Analytics.gua.sendEventHit(Account.Instance.ID, Constants.ANALYTICS_ACTION_USER_SIGNUP, null, -1);
                
                if (Account.Instance.AllCharactersInfo.Count > 0) {
                    Application.LoadLevel("MainMenu");
                } else {
                    Application.LoadLevel("CreateCharacter");
                }
            }
        });
    }

    /// <summary>
    /// Deletes a "token" file under persistentDataPath if it exists; the PlayerPrefsX keys written
    /// above are left alone.
    /// </summary>
    public void DeleteToken() {
        string path = Path.Combine(Application.persistentDataPath, "token");

        if (File.Exists(path)) {
            File.Delete(path);
        }
    }

    private void SaveAuthenticationToken() {
        PlayerPrefsX.SetString("token", Account.Instance.AuthenticationToken);
        PlayerPrefsX.SetString("email", Account.Instance.email);
    }
}
