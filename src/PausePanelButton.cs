/*
 * Handles the pause panel's buttons by m_btnName. "exit" restores time scale, leaves the current
 * game, resets temporary EXP, reloads player data, reactivates the quest system and loads the
 * Loading scene toward Map for solo or BossCave for coop. "resume" restores time scale and hides
 * the panel.
 */
using UnityEngine;

public class PausePanelButton : MonoBehaviour 
{
	public string m_btnName;

	void OnClick()
	{
		switch (m_btnName)
		{
			case "exit":
				Time.timeScale = 1f;
				ChaosSystem.Instance.Exit();
                Account.Instance.tmpEXP = 0;
                Account.Instance.CurrentCharacter.Character.ReloadCurrentPlayerData();
				QuestSystem.Instance.gameObject.SetActive(true);

                if ( GameScene.Instance.Mode == GameMode.Solo )
                {
                    Global.nextScene = "Map";
                }
                else if ( GameScene.Instance.Mode == GameMode.Coop )
                {
                    Global.nextScene = "BossCave";
                }

                Global.DestroyLoadingImmediate = false;
				Application.LoadLevelAsync("Loading");
			break;
			case "resume":
				Time.timeScale = 1f;
				transform.parent.gameObject.SetActive(false);
			break;
		}
	}
}
