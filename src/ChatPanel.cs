/*
 * Fills the chat list with the server's chat log whenever the panel is enabled, and sets the chat
 * system's canChat flag so that chatting is allowed only while the panel is active.
 */
using UnityEngine;

public class ChatPanel : MonoBehaviour 
{
    public UITextList textList;
	
	void OnEnable () 
	{
        MonoSingleton<ChatSystem>.Instance.canChat = true;
        MonoSingleton<ChatSystem>.Instance.exclamation.SetActive(false);
        // Clearing first keeps repeated enables from stacking duplicate lines.
        textList.Clear();
        MonoSingleton<ServerHelper>.Instance.GetChatLog((responseJSON, error) =>
        {
            //error
            if ( error != null )
            {
                Messenger.Broadcast<string,System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get("Connection to server failed"), () =>
                {
                    // Retry reruns the full enable routine.
                    OnEnable();
                });
                return;
            }

            foreach ( JSONObject log in responseJSON.list )
            {
                // The current character's own lines use a fixed name color, and other lines use
                // the color sent with each entry.
                if ( Account.Instance.CurrentCharacter.CharacterID == log["character_id"].str )
                {
                    textList.Add("[b][0fb601]" + log["character_name"].str + "[-][/b]: " + log["message"].str);
                }
                else
                {
                    textList.Add("[b][" + log["color"].str + "]" + log["character_name"].str + "[-][/b]: " + log["message"].str);
                }
            }
        });
	}

    void OnDisable()
    {
        MonoSingleton<ChatSystem>.Instance.canChat = false;
    }
}
