/*
 * Map top buttons. On start, the bag and skill buttons show an "exclamation" child when saved
 * per-character flags report something new. On select, arena and boss open their scenes only past
 * a level computed from EXP. Any other name stores itself in PersonalTopBtn, pushes the current
 * scene on PrevScene, and opens Personal through Loading.
 */
using UnityEngine;

public class MapTopBtn : MonoBehaviour {

	public string m_btnName;

	void Start() {
		Transform exclamation = transform.FindChild("exclamation");
		if(exclamation != null && m_btnName == "bag") {
			if(PlayerPrefsX.GetBool("hasNewItem-" + Account.Instance.CurrentCharacter.CharacterID, false) == true)  {
				exclamation.gameObject.SetActive(true);
			}
		}
		if(exclamation != null && m_btnName == "skill") {
			// The skill flag is rechecked. The mark shows only if some active skill's
			// NextUnlockLevel is at or below the character's level. Otherwise the flag is cleared,
			// so later starts skip this loop.
			if(PlayerPrefsX.GetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, false) == true) {
				bool foundNewSkill = false;
				for(int i = 0; i < Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills.Count; i++) {
					if(Account.Instance.CurrentCharacter.Character.CurrentConfig.Level >= Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[i].NextUnlockLevel) {
						exclamation.gameObject.SetActive(true);
						foundNewSkill = true;
						break;
					}
				}
				if(!foundNewSkill) {
					PlayerPrefsX.SetBool("hasNewSkill-" + Account.Instance.CurrentCharacter.CharacterID, false);
				}
			}
		}
	}
	
	void OnSelect() {
		if(m_btnName == "arena") {
			// The arena needs a level from EXP of at least 5, and the boss cave at least 7.
			if(ModelCharacter.CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP) >= 5) {
				Global.nextScene = "Engagement";
				Global.DestroyLoadingImmediate = false;
				Application.LoadLevelAsync("Loading");
			}
			else {
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Arena Lock"));
			}
		}
		else if(m_btnName == "boss") {
			if(ModelCharacter.CalculateLevelFromEXP(Account.Instance.CurrentCharacter.EXP) >= 7) {
				Global.nextScene = "BossCave";
				Global.DestroyLoadingImmediate = false;
				Application.LoadLevelAsync("Loading");
			}
			else {
				Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Boss Area Lock"));
			}
		}
		else {
			PersonalTopBtn.SelectedBtnName = m_btnName;
			PersonalBackButton.PrevScene.Add(Application.loadedLevelName);
			Global.DestroyLoadingImmediate = false;
			Global.nextScene = "Personal";
			
			
			Application.LoadLevelAsync("Loading");
		}
	}
}
