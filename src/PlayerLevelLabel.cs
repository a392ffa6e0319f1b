/*
 * Shows the shared character's name or level in a UILabel, chosen by m_levelName, and updates it
 * when a player-info broadcast changes the character.
 */
using UnityEngine;

public class PlayerLevelLabel : MonoBehaviour
{
	public string m_levelName;

	/// <summary>
	/// Shared by every instance and cleared in OnDestroy, so the next Start falls back to the
	/// account's current character.
	/// </summary>
	public static CharacterStruct m_Character;

	private void Start()
	{
		Messenger.AddListener<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, new Callback<CharacterStruct>(this.SetCharacter));
		if (PlayerLevelLabel.m_Character == null)
		{
			PlayerLevelLabel.m_Character = Account.Instance.CurrentCharacter;
		}
		this.Reset();
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, new Callback<CharacterStruct>(this.SetCharacter));
		PlayerLevelLabel.m_Character = null;
	}

	private void SetCharacter(CharacterStruct character)
	{
		PlayerLevelLabel.m_Character = character;
		this.Reset();
	}

	private void Reset()
	{
		UILabel label = base.GetComponent<UILabel>();
		// "Name" shows the name and "Level" shows "Lv" plus the level, such as "Lv12"; any other
		// value leaves the label untouched.
		if (this.m_levelName != null)
		{
			if (this.m_levelName == "Name")
			{
				label.text = PlayerLevelLabel.m_Character.Name;
				return;
			}
			if (this.m_levelName == "Level")
			{
				label.text = "Lv" + PlayerLevelLabel.m_Character.Character.CurrentConfig.Level;
				return;
			}
		}
	}
}
