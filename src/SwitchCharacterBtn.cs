/*
 * Cycles the selected class on the creation screen forward or back with wraparound. It then
 * updates the class name label, broadcasts the stat refresh and shows only the avatar whose index
 * matches the class.
 */
using UnityEngine;

public class SwitchCharacterBtn : MonoBehaviour
{
	public string m_btnName;
	
	public UILabel m_CharacterNameLabel;
	public GameObject[] m_CharacterAvatar;

	void OnClick()
	{
		switch (m_btnName)
		{
			case "next":
			int next = (int)CreateCharacterLogic.CurrentCharacterType + 1;
			CreateCharacterLogic.CurrentCharacterType = (CharacterClassType)next;
			// The wraparound relies on enum values running from 0 to n-1: with four classes, next
			// from 3 gives 4, which is reset to the first value.
			if (next >= System.Enum.GetNames(typeof(CharacterClassType)).Length)
			{
                CreateCharacterLogic.CurrentCharacterType = (CharacterClassType)System.Enum.GetValues(typeof(CharacterClassType)).GetValue(0);
			}
			break;
			case "prev":
			int prev = (int)CreateCharacterLogic.CurrentCharacterType - 1;
			CreateCharacterLogic.CurrentCharacterType = (CharacterClassType)prev;
			if (prev < 0)
			{
                CreateCharacterLogic.CurrentCharacterType = (CharacterClassType)System.Enum.GetValues(typeof(CharacterClassType)).GetValue(System.Enum.GetNames(typeof(CharacterClassType)).Length - 1);
			}
			break;
		}

        m_CharacterNameLabel.text = Localization.Get(CreateCharacterLogic.CurrentCharacterType.ToString().ToLower());
        Messenger.Broadcast(Constants.NOTIFICATION_UPDATE_CREATE_CHARACTER_STAT);

		for (int i = 0; i < m_CharacterAvatar.Length; i++)
		{
			// Avatar order must follow the enum order.
			if (i == (int)CreateCharacterLogic.CurrentCharacterType)
			{
				m_CharacterAvatar[i].SetActive(true);
			}
			else
			{
				m_CharacterAvatar[i].SetActive(false);
			}
		}
	}
}
