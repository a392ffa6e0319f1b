/*
 * Handles the two buttons of the character creation screen, chosen by m_BtnName. "ok" checks the
 * name length and sends the name with the selected class's config id to the server. It then builds
 * a CharacterStruct from the returned character, appends it to the account, selects it and loads
 * the Loading scene bound for Intro. "back" returns to the main menu when the account already has
 * characters; otherwise it clears the email and token and returns to Login.
 */
using UnityEngine;
using Kernys.Bson;

public class CreateCharacterConfirmBtn : MonoBehaviour 
{
	public string m_BtnName;
    public UIInput m_CharacterName;
	
	void OnClick()
	{
		switch (m_BtnName)
		{
			case "ok":
            // Names shorter than 3 or longer than 12 characters are rejected, and both cases show
            // the same alert text.
            if ( m_CharacterName.value == null || m_CharacterName.value.Length < 3 || m_CharacterName.value.Length > 12 )
            {
                Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, Localization.Get("Username too short"));
                return;
            }

            // The class id comes from the config entry keyed by the lowercase enum name of the
            // class picked in CreateCharacterLogic, so ASSASSIN looks up "assassin".
            string tmpType = ModelCharacter.AllCharacterConfigs[CreateCharacterLogic.CurrentCharacterType.ToString().ToLower()]["id"].stringValue;
            MonoSingleton<ServerHelper>.Instance.CreateNewCharacter(m_CharacterName.value, tmpType, (requestJSON,error) =>
            {
                //error
                if ( error != null )
                {
                    Messenger.Broadcast<string,System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                    {
                        // Retry repeats the whole click, including the name validation.
                        OnClick();
                    });
                    return;
                }

                if ( requestJSON["status"].str != "success" )
                {
                    // A non-success status stops further requests and shows the server's error
                    // text.
                    MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
                    Messenger.Broadcast<string>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE, requestJSON["errors"].str);
                    return;
                }

                CharacterStruct characterData = new CharacterStruct();
                characterData.Name = requestJSON["character"]["name"].str;
                characterData.EXP = requestJSON["character"]["exp"].f;
                characterData.CharacterID = requestJSON["character"]["id"].str;
                // The English class name is uppercased to match the enum member, and Enum.Parse
                // throws if the server sends a name with no matching member.
                characterData.ClassType = (CharacterClassType)System.Enum.Parse(typeof(CharacterClassType), requestJSON["character"]["class_type"]["en"].str.ToUpper());
                characterData.Rank = (int)requestJSON["character"]["rank"].f;
                characterData.ArenaGamePlayed = (int)requestJSON["character"]["rank_game_played"].f;
                characterData.ArenaGameAvailable = (int)requestJSON["character"]["rank_game_available"].f;
                characterData.ItemSlotCap = (int)requestJSON["character"]["item_slots"].f;
                characterData.Skills.PopulateCharacterSkills(requestJSON["character"]["skills"]);
                characterData.Items.PopulateCharacterItems(requestJSON["character"]["items"]);
                characterData.Items.PopulateCharacterAvatars(requestJSON["character"]["avatars"]);
                characterData.Misc.PopulateMaterialData(requestJSON["character"]["materials"]);
                characterData.Misc.PopulateCharacterSoulStone(requestJSON["character"]["soul_stones"]);
                characterData.CharacterSceneModes = requestJSON["character"]["character_scene_modes"];
                Account.Instance.AllCharactersInfo.Add(characterData);
                // The new character is the last entry, so its index is Count - 1.
                Account.Instance.CurrentCharacterIndex = Account.Instance.AllCharactersInfo.Count - 1;
				
                Global.nextScene = "Intro";
                Application.LoadLevelAsync("Loading");
            });
			break;
			case "back":
			if (Account.Instance.AllCharactersInfo.Count > 0)
			{
                Global.DestroyLoadingImmediate = false;
                Global.nextScene = "MainMenu";
                Application.LoadLevel("Loading");
			}
			else
			{
				Account.Instance.email = Account.Instance.AuthenticationToken = string.Empty;
				Application.LoadLevel("Login");
			}
			break;
		}
	}
}
