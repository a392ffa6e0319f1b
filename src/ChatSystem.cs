/*
 * Feeds the global socket channel into a chat list and sends the player's own messages. Start gets
 * or subscribes the channel and waits for the subscription before binding messageReceived.
 * Incoming lines are queued until Update moves them into textList, and while chat is closed only
 * an exclamation marker is raised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatSystem : MonoSingleton<ChatSystem>
{
	void Start ()
	{
        channel = SocketHelper.Instance.GetChannel("global");
        if (channel == null)
            channel = SocketHelper.Instance.Subscribe("global");
        StartCoroutine(SubscribeChannel());
	}

    void Update()
    {
        if (!subscribedChannel)
            return;
        // Socket callbacks only queue lines; they are moved into the UI list here on the main
        // thread, under the queue's lock.
        lock(queueChatLogs)
        {
            while(queueChatLogs.Count > 0)
            {
                textList.Add(queueChatLogs[0]);
                queueChatLogs.RemoveAt(0);
            }
        }
        if(activeExclamation)
        {
            activeExclamation = false;
            exclamation.SetActive(true);
        }
    }

    void OnDisable()
    {
    }

    IEnumerator SubscribeChannel()
    {
        // Binding waits until the channel reports it is subscribed, checked once per frame.
        while(!channel.isSubscribed)
        {
            yield return new WaitForEndOfFrame();
        }
        subscribedChannel = true;
        channel.Bind(Constants.SOCKET_EVENT_MESSAGE, messageReceived);
    }

    void messageReceived(object sender, WebSocketRails.WebSocketRailsDataEventArgs e)
    {
        // Messages from the current character are skipped.
        if (e.Data["character_id"].str == Account.Instance.CurrentCharacter.CharacterID)
            return;
        if(canChat)
        {
            // The sender name is wrapped in NGUI bold and colour markup.
            lock(queueChatLogs)
                queueChatLogs.Add("[b][d45137]"+ e.Data["character_name"].str + "[-][/b]: " + e.Data["message"].str);
        }
        else
        {
            // With chat closed the message itself is not kept; the flag only lets Update show the
            // exclamation.
            activeExclamation = true;
        }
    }

    public void TriggerMessage(GameObject inputObj)
    {
        UIInput input = inputObj.GetComponent<UIInput>();
        // Symbols are stripped from the typed text before it is sent under the message event key.
        string inputMSG = NGUIText.StripSymbols(input.value);
        JSONObject data = new JSONObject();
        data.AddField(Constants.SOCKET_EVENT_MESSAGE, inputMSG);
        SocketHelper.Instance.Trigger("message",data);
    }

    public UITextList textList;
    private WebSocketRails.WebSocketRailsChannel channel;

    public GameObject exclamation;
    private bool activeExclamation = false;

    public bool canChat = false;

    List<string> queueChatLogs = new List<string>();

    private bool subscribedChannel = false;
}
