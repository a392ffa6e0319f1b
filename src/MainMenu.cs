/*
 * Main menu controller. Awake refreshes the three character buttons and slot models and enables
 * sign-up only for guests. Start reloads player data and tries a Google Play sign-in until one
 * succeeds. It then fetches the mail notice and sets Global.DestroyLoadingImmediate, which
 * releases the waiting LoadingScene. The Google button signs out or signs in; after a successful
 * server login, a reported conflict opens the conflict popup. Scene changes set Global.nextScene
 * and load the "Loading" scene.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public GameObject m_ParentCharacterBtns;
    public GameObject[] m_CharacterSlot;
    public GameObject m_Logout;
	public GameObject m_SignIn;
    public GameObject m_SignUp;
	public GameObject m_LoginForm;
	public GameObject m_SignUpForm;
	public GameObject m_GiftCodeForm;
	public GameObject m_MailNotification;
	public UILabel m_lbGoogle;
	void Awake() {
		MapScene.needRequestNewData = true;
		ReloadCharacter();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// Registered accounts get the sign-up button drawn disabled with its collider off, so taps
		// on it are ignored.
		if (Account.Instance.isGuest) {
			m_SignUp.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, true);
			m_SignUp.collider.enabled = true;
		}
		else {
			m_SignUp.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
			m_SignUp.collider.enabled = false;
		}
	}

	void Start() {
		Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();
		Messenger.Broadcast (Constants.NOTIFICATION_UPDATE_PLAYER_STAT_RESET);
		// Other scripts can broadcast NOTIFICATION_RELOAD_CHARACTER_NAME to rebuild the buttons
		// and models.
		Messenger.AddListener (Constants.NOTIFICATION_RELOAD_CHARACTER_NAME, ReloadCharacter);
		// The automatic sign-in is tried only while the first-time flag is false; a success sets
		// it true, so later starts skip it.
		if (! PlayerPrefsX.GetBool (Constants.PLAYER_PREF_GOOGLE_LOGIN_FIRST_TIME, false)) {
			Social.localUser.Authenticate (delegate(bool success) {
				if (!success) {
					PlayerPrefsX.SetBool(Constants.PLAYER_PREF_GOOGLE_LOGINED, false);
					PlayerPrefsX.SetBool (Constants.PLAYER_PREF_GOOGLE_LOGIN_FIRST_TIME, false);
					m_lbGoogle.text = Localization.Get("Connect");
				} else {
					PlayerPrefsX.SetBool(Constants.PLAYER_PREF_GOOGLE_LOGINED, true);
					PlayerPrefsX.SetBool (Constants.PLAYER_PREF_GOOGLE_LOGIN_FIRST_TIME, true);
					m_lbGoogle.text = Localization.Get ("Disconnect");
				}
			});
		}
		MonoSingleton<ServerHelper>.Instance.GetNoticeNotication (delegate(JSONObject requestJSON, string error) {
			if (error != null) {
				// The alert's callback reloads the main menu through the loading scene.
				Messenger.Broadcast<string, System.Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("Connection to server failed"), delegate() {
					Global.nextScene = "MainMenu";
					Application.LoadLevelAsync("Loading");});
				return;
			}
			m_MailNotification.SetActive(requestJSON["mail_noti"].b);
			// On the error path this flag is not set, so the loading screen keeps waiting until
			// the retry reloads the main menu.
			Global.DestroyLoadingImmediate = true;
		});
	}
	
	public void OnClickBtnStory() {
		// A character with no scene modes goes to the Intro scene first, otherwise to the Map.
		if (Account.Instance.CurrentCharacter.CharacterSceneModes.Count == 0) {
			Global.nextScene = "Intro";
			Application.LoadLevelAsync("Loading");
		}
		else {
			Global.nextScene = "Map";
			Application.LoadLevelAsync("Loading");
		}
	}

	public void OnClickBtnGoogle(GameObject ggLabel, GameObject conflictAlert) {
		// When already authenticated, the click signs out, clears both flags and returns to the
		// Login scene.
		if (Social.localUser.authenticated) {
			PlayerPrefsX.SetBool(Constants.PLAYER_PREF_GOOGLE_LOGINED, false);
			PlayerPrefsX.SetBool(Constants.PLAYER_PREF_GOOGLE_LOGIN_FIRST_TIME, false);
			((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
			ggLabel.GetComponent<UILabel>().text = "Connect";
			Application.LoadLevel("Login");
			return;
		}
		else {
			Social.localUser.Authenticate (delegate(bool success) {
				Debug.LogWarning(Social.localUser.id);
				Debug.LogWarning(Social.localUser.userName);
				if (!success) {
					PlayerPrefsX.SetBool(Constants.PLAYER_PREF_GOOGLE_LOGINED, false);
					PlayerPrefsX.SetBool (Constants.PLAYER_PREF_GOOGLE_LOGIN_FIRST_TIME, false);
					Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Connect Google Failed"));
				} else {
					PlayerPrefsX.SetBool(Constants.PLAYER_PREF_GOOGLE_LOGINED, true);
					PlayerPrefsX.SetBool (Constants.PLAYER_PREF_GOOGLE_LOGIN_FIRST_TIME, true);
					// The server login runs only after a successful Google sign-in, because it
					// sends Social.localUser.id.
					RequestGoogleLogin(ggLabel, conflictAlert);
				}
			});
		}
	}
	private void RequestGoogleLogin(GameObject ggLabel, GameObject conflictAlert) {
		MonoSingleton<ServerHelper>.Instance.LoginGoogle(Social.localUser.id, delegate(JSONObject requestJSON, string error) {
			if (error != null) {
				Messenger.Broadcast<string, System.Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("Connection to server failed"), delegate() {RequestGoogleLogin(ggLabel, conflictAlert);});
				return;
			}
			if (requestJSON["status"].str != "success") {
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}
			Debug.LogWarning(requestJSON);
			// Without a conflict the label just switches to "Disconnect"; with one, the popup gets
			// old_user_id and the server's user data so the player can choose.
			if (!requestJSON["conflict"].b) {
				ggLabel.GetComponent<UILabel>().text = Localization.Get("Disconnect");
				return;
			}
			else {
				conflictAlert.SetActive(true);
				conflictAlert.GetComponent<MainMenuConflictPopulateData>().PopulateData(requestJSON["old_user_id"].str, requestJSON["user"]);
			}
		});
	}

	public void OnClickBtnSignIn() {
		m_LoginForm.SetActive (true);
	}

	public void OnClickBtnSignUp() {
		m_SignUpForm.SetActive (true);
	}

	public void OnClickBtnGiftCode() {
		m_GiftCodeForm.SetActive (true);
	}

	private void ReloadCharacter() {
		// There are always three buttons, named characterBtn1 to characterBtn3; positions past the
		// character count show the plus sign, and the current character's toggle is switched on.
		for (int i = 0; i < 3; i++) {
			GameObject characterBtn = m_ParentCharacterBtns.transform.FindChild("characterBtn" + (i+1)).gameObject;
			GameObject LabelName = characterBtn.transform.FindChild("Label").gameObject;
			GameObject plus = characterBtn.transform.FindChild("plus").gameObject;
			if (i >= Account.Instance.AllCharactersInfo.Count) {
				characterBtn.GetComponent<MainMenuToggleBtn>().hasCharater = false;
				LabelName.GetComponent<UILabel>().text = string.Empty;
				plus.SetActive(true);
			}
			else {
				CharacterStruct character = Account.Instance.AllCharactersInfo[i];
				LabelName.GetComponent<UILabel>().text = character.Name + " Lv" + ModelCharacter.CalculateLevelFromEXP(character.EXP);
				characterBtn.GetComponent<MainMenuToggleBtn>().hasCharater = true;
				plus.SetActive(false);
				if (Account.Instance.CurrentCharacterIndex == i) {
					characterBtn.GetComponent<UIToggle>().value = true;
				}
			}
		}
		for (int i = 0; i < m_CharacterSlot.Length; i++) {
			// Old models are removed before the class model is loaded again; an emptied slot keeps none.
			foreach(Transform child in m_CharacterSlot[i].transform) {
				Destroy(child.gameObject);
			}
			if (i >= Account.Instance.AllCharactersInfo.Count) {
				continue;
			}
			// The model prefab is loaded by the lowercased class name; if loading or instancing
			// throws, the empty catch leaves that slot empty and the loop goes on.
			try {
				Transform prefab = Resources.Load("Prefabs/CharacterMainMenu/" + Account.Instance.AllCharactersInfo[i].ClassType.ToString().ToLower(), typeof(Transform)) as Transform;
				Transform instance = Instantiate (prefab) as Transform;
				instance.parent =  m_CharacterSlot[i].transform;
				// The prefab's stored position and rotation become the instance's local transform
				// inside the slot.
				instance.localPosition = prefab.position;
				instance.localRotation = prefab.rotation;
				instance.localScale = prefab.localScale;
				instance.GetComponent<PlayerAvatarLoader>().LoadAvatar(Account.Instance.AllCharactersInfo[i].Items.CharacterAvatarEquipped);
			}
			catch {
			}
		}
	}
}
