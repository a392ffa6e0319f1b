/*
 * Singleton stage info panel. DisplayStageInfo shows it for a picked stage, maps the stage type to
 * a level name, and stores the scene ID and environment globally. It also fills the labels and
 * enables the mode toggles that the star count allows. SetStageMode writes mode and reward text
 * from ModelScene.Scene.PlayedMode, which the mode buttons also change. The fight button checks
 * bag space and level, asks the server to start the scene, then loads the stored level through the
 * Loading scene.
 */
using UnityEngine;

public class MapStageInfoView : MonoSingleton<MapStageInfoView> {

	public UILabel m_StageMode;
	public UILabel m_StageReward;

	/// <summary>
	/// Used as a level threshold: a stage can be fought once the character's level is at least the
	/// order minus 10.
	/// </summary>
	int m_SceneOrder;

	/// <summary>
	/// Set from the stage type in DisplayStageInfo. An unlisted type keeps the previous value.
	/// </summary>
	string m_levelName;

	bool isActive = false;

	/// <summary>
	/// Toggles each direct child rather than this object, so the singleton itself stays active.
	/// </summary>
	public void SetActive(bool active) {
		isActive = active;
		foreach(Transform child in transform) {
			child.gameObject.SetActive(active);
		}
	}

	public void DisplayStageInfo(SceneSummaryData ssd) {
		m_SceneOrder = ssd.Order;
		SetActive(true);

		switch(ssd.Type) {
		case "Survival":
			m_levelName = "Game-Survival";
			break;
		case "Escort":
			m_levelName = "Game-Escort";
			break;
		case "Test":
			m_levelName = "Game-Survival";
			break;
		case "Arena":
			m_levelName = "Game-Arena";
			break;

		}

		// Saved here for StartStage, which sends this ID to the server.
		Account.Instance.CurrentCharacter.Character.CurrentConfig.PlayedSceneID = ssd.ID;

		Global.sceneEnvironment = "Environment-" + ssd.Environment + "-" + ssd.Type;

		// Children are matched by name; anything not named here is left untouched.
		foreach(Transform child in transform) {
			switch(child.name) {
			case "lb-stage-id":
				child.GetComponent<UILabel>().text = Localization.Get("Stage") + " " + ssd.Order;
				break;
			case "lb-stage-name":
				child.GetComponent<UILabel>().text = ssd.Name;
				break;
			case "btn-mode-normal":								
				// ModePlayed is the star count. A count of 0 selects normal, and 1 enables and
				// selects time. A count of 2 or more enables time and enables and selects
				// hardcore.
				if(ssd.ModePlayed == 0) {
					ModelScene.Scene.PlayedMode = 0;
					child.GetComponent<UIToggle>().value = true;
				}
				break;
			case "btn-mode-time":								
				if(ssd.ModePlayed > 1) {
					child.GetComponent<UIButton>().isEnabled = true;
				}
				else if(ssd.ModePlayed == 1) {
					ModelScene.Scene.PlayedMode = 1;
					child.GetComponent<UIButton>().isEnabled = true;
					child.GetComponent<UIToggle>().value = true;
				}
				else {
					child.GetComponent<UIButton>().isEnabled = false;
				}
				break;
			case "btn-mode-hardcore":	
				if(ssd.ModePlayed >= 2) {
					ModelScene.Scene.PlayedMode = 2;
					child.GetComponent<UIButton>().isEnabled = true;
					child.GetComponent<UIToggle>().value = true;

				}
				else {
					child.GetComponent<UIButton>().isEnabled = false;
				}
				break;
			}
		}
		
		SetStageMode();
	}

	public void SetStageMode() {
		switch(ModelScene.Scene.PlayedMode) {
		case 0:
			m_StageMode.text = Localization.Get("Normal");
			// Each mode uses the same rule: once the level exceeds stage order + 10, only gold is
			// listed. Example: stage 5 at level 16 lists gold only, while at level 15 it lists the
			// full set.
			if(m_SceneOrder + 10 < Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) {
				m_StageReward.text = "[ffff00]" + Localization.Get("Gold") + "[-]";
			}
			else {
				m_StageReward.text = Extensions.DisplayMiscName(Localization.Get("Items")) +
					", [ffff00]" + Localization.Get("Gold") + "[-], [00ffff]" + Localization.Get("Gem") + "[-]";
			}
			break;
		case 1:
			m_StageMode.text = Localization.Get("Time");
			if(m_SceneOrder + 10 < Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) {
				m_StageReward.text = "[ffff00]" + Localization.Get("Gold") + "[-]";
			}
			else {
				m_StageReward.text = Extensions.DisplayMiscName(Localization.Get("Items")) +
					", [ffff00]" + Localization.Get("Gold") + "[-], [00ffff]" + Localization.Get("Gem") + "[-], " + Extensions.DisplayMiscName(Localization.Get("Materials"));
			}
			break;
		case 2:
			m_StageMode.text = Localization.Get("Hardcore");
			if(m_SceneOrder + 10 < Account.Instance.CurrentCharacter.Character.CurrentConfig.Level) {
				m_StageReward.text = "[ffff00]" + Localization.Get("Gold") + "[-]";
			}
			else {
				m_StageReward.text = Extensions.DisplayMiscName(Localization.Get("Items")) +
					", " + Extensions.DisplayMiscName(Localization.Get("Soul Stone")) + ", [00ffff]" + Localization.Get("Gem") + "[-], [ff8f38]" + Localization.Get("Honor") + "[-]";
			}
			break;
		}
	}

	public void OnClickOut() {
		// Hides the panel's children only if they are currently shown.
		if(isActive) {
			SetActive(false);
			isActive = false;
		}
	}

	public void OnFightBtnClicked() {
		if(MonoSingleton<BagSys>.Instance.CanAddItemsToBag()) {
			
			// Example: stage 25 needs level 15, which the alert shows as order − 10.
			if(m_SceneOrder - Account.Instance.CurrentCharacter.Character.CurrentConfig.Level <= 10) {
				StartStage();
				return;
			}
			else {
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("required level") + " " + (m_SceneOrder-10));
			}
		}
		else {
			Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Full Bag"));
		}
	}

	/// <summary>
	/// Starts the stage
	/// </summary>
	void StartStage() {
		ServerHelper.Instance.StartScene(Account.Instance.CurrentCharacter.Character.CurrentConfig.PlayedSceneID, Account.Instance.CurrentCharacter.CharacterID, (requestJSON, error) => {
			if(error != null)
			{
				// On a network failure, retrying reruns StartStage with the same stored scene ID.
				Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () => {
					StartStage();
				});
				return;
			}
			
			if(requestJSON["status"].str != "success") {
				// A server refusal sets ForceStopRequesting and shows the server's error text.
				ServerHelper.Instance.ForceStopRequesting = true;
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
				return;
			}
			
			// Stamina is updated from the response before the level loads.
			MonoSingleton<StaminaSystem>.Instance.UpdateStamina(requestJSON);
			
			Global.nextScene = m_levelName;
			Application.LoadLevelAsync("Loading");
		});
	}
}
