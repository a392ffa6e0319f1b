using UnityEngine;
using System.Collections.Generic;
using WebSocketRails;

/// <summary>
/// The game's chat socket: one WebSocketRails connection to SERVER_URL/websocket kept across scenes,
/// reconnected when it drops; received events are handed to channel handlers on the main thread.
/// </summary>
public class SocketHelper : MonoSingleton<SocketHelper> {
	private const float RECONNECT_DELAY = 5f;

	private WebSocketRailsDispatcher m_Dispatcher;
	private List<string> m_ChannelNames = new List<string>();
	private float m_RetryTime;

	private WebSocketRailsDispatcher Dispatcher {
		get {
			if (m_Dispatcher == null) {
				DontDestroyOnLoad(gameObject);
				string url = Constants.SERVER_URL;
				// http://host -> ws://host, https://host -> wss://host
				if (url.StartsWith("http")) {
					url = "ws" + url.Substring(4);
				}
				m_Dispatcher = new WebSocketRailsDispatcher(new System.Uri(url + "/websocket"));
				m_Dispatcher.Connect();
				m_RetryTime = Time.realtimeSinceStartup + RECONNECT_DELAY;
			}
			return m_Dispatcher;
		}
	}

	public WebSocketRailsChannel GetChannel(string name) {
		return Dispatcher.GetChannel(name);
	}

	public WebSocketRailsChannel Subscribe(string name) {
		if (!m_ChannelNames.Contains(name)) {
			m_ChannelNames.Add(name);
		}
		return Dispatcher.Subscribe(name);
	}

	/// <summary>
	/// Sends the event on the subscribed channels, signed with the current character so receivers can
	/// name the sender and skip their own messages.
	/// </summary>
	public void Trigger(string eventName, JSONObject data) {
		CharacterStruct character = Account.Instance.CurrentCharacter;
		data.AddField("character_id", character.CharacterID);
		data.AddField("character_name", character.Name);
		foreach (string name in m_ChannelNames) {
			Dispatcher.Trigger(eventName, data, name);
		}
	}

	void Update() {
		if (m_Dispatcher == null) {
			return;
		}
		if (m_Dispatcher.connected) {
			m_RetryTime = Time.realtimeSinceStartup + RECONNECT_DELAY;
		} else if (Time.realtimeSinceStartup >= m_RetryTime) {
			// Connect subscribes the known channels again.
			m_Dispatcher.Connect();
			m_RetryTime = Time.realtimeSinceStartup + RECONNECT_DELAY;
		}
		m_Dispatcher.Dispatch();
	}

	void OnDestroy() {
		if (m_Dispatcher != null) {
			m_Dispatcher.Disconnect();
		}
	}
}
