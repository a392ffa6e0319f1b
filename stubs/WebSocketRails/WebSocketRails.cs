// Stands in for the WebSocketRails C# client: a websocket client (System.Net.WebSockets) for the chat server's JSON frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace WebSocketRails
{
	public class WebSocketRailsDataEventArgs : EventArgs
	{
		public JSONObject Data;
		public WebSocketRailsDataEventArgs(JSONObject data) { Data = data; }
	}

	public class WebSocketRailsChannel
	{
		readonly WebSocketRailsDispatcher m_Dispatcher;
		readonly Dictionary<string, EventHandler<WebSocketRailsDataEventArgs>> m_Handlers = new Dictionary<string, EventHandler<WebSocketRailsDataEventArgs>>();

		public readonly string name;
		// Set when the server answers "subscribed"; cleared by Disconnect.
		public bool isSubscribed;

		internal WebSocketRailsChannel(WebSocketRailsDispatcher dispatcher, string channelName)
		{
			m_Dispatcher = dispatcher;
			name = channelName;
		}

		public void Bind(string eventName, EventHandler<WebSocketRailsDataEventArgs> handler)
		{
			EventHandler<WebSocketRailsDataEventArgs> h;
			m_Handlers.TryGetValue(eventName, out h);
			m_Handlers[eventName] = h + handler;
		}

		public void Trigger(string eventName, JSONObject data)
		{
			m_Dispatcher.Trigger(eventName, data, name);
		}

		internal void Deliver(string eventName, JSONObject data)
		{
			EventHandler<WebSocketRailsDataEventArgs> h;
			if (m_Handlers.TryGetValue(eventName, out h)) h(this, new WebSocketRailsDataEventArgs(data));
		}
	}

	// Frames are sent and received on pool threads; received ones wait in a queue until the game calls
	// Dispatch() from its main loop, where channel handlers run.
	public class WebSocketRailsDispatcher
	{
		readonly Uri m_Url;
		readonly Dictionary<string, WebSocketRailsChannel> m_Channels = new Dictionary<string, WebSocketRailsChannel>();
		readonly Channel<string> m_Outgoing = Channel.CreateUnbounded<string>();
		readonly ConcurrentQueue<JSONObject> m_Incoming = new ConcurrentQueue<JSONObject>();
		readonly ConcurrentQueue<string> m_Errors = new ConcurrentQueue<string>();
		ClientWebSocket m_Socket;
		CancellationTokenSource m_Cancel;
		volatile bool m_Connected;

		public WebSocketRailsDispatcher(Uri url) { m_Url = url; }

		// True while the socket is open (between the handshake and a close or failure).
		public bool connected { get { return m_Connected; } }

		// Opens the socket in the background; channels subscribed so far are subscribed again.
		public void Connect()
		{
			Disconnect();
			m_Socket = new ClientWebSocket();
			m_Cancel = new CancellationTokenSource();
			foreach (WebSocketRailsChannel c in m_Channels.Values) Send("subscribe", c.name, null, null);
			Task.Run(() => Run(m_Socket, m_Cancel));
		}

		public void Disconnect()
		{
			ClientWebSocket s = m_Socket;
			if (s == null) return;
			m_Socket = null;
			m_Connected = false;
			foreach (WebSocketRailsChannel c in m_Channels.Values) c.isSubscribed = false;
			try { s.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000); }
			catch (Exception) { }
			m_Cancel.Cancel();
		}

		public WebSocketRailsChannel Subscribe(string channelName)
		{
			WebSocketRailsChannel c = GetChannel(channelName);
			if (c != null) return c;
			c = new WebSocketRailsChannel(this, channelName);
			m_Channels.Add(channelName, c);
			if (m_Socket != null) Send("subscribe", channelName, null, null);
			return c;
		}

		public WebSocketRailsChannel GetChannel(string channelName)
		{
			WebSocketRailsChannel c;
			return m_Channels.TryGetValue(channelName, out c) ? c : null;
		}

		public void Trigger(string eventName, JSONObject data, string channelName)
		{
			Send("trigger", channelName, eventName, data);
		}

		// Runs the handlers of every frame received since the last call; call it from the main thread.
		public void Dispatch()
		{
			string error;
			while (m_Errors.TryDequeue(out error)) UnityEngine.Debug.LogWarning("WebSocketRails: " + error);
			JSONObject msg;
			while (m_Incoming.TryDequeue(out msg))
			{
				WebSocketRailsChannel c = msg["channel"] ? GetChannel(msg["channel"].str) : null;
				string command = msg["command"] ? msg["command"].str : null;
				if (c == null) continue;
				if (command == "subscribed") c.isSubscribed = true;
				else if (command == "event" && msg["event"]) c.Deliver(msg["event"].str, msg["data"]);
			}
		}

		void Send(string command, string channelName, string eventName, JSONObject data)
		{
			JSONObject msg = new JSONObject();
			msg.AddField("command", command);
			msg.AddField("channel", channelName);
			if (eventName != null) msg.AddField("event", eventName);
			if (data != null) msg.AddField("data", data);
			m_Outgoing.Writer.TryWrite(msg.ToString());
		}

		async Task Run(ClientWebSocket socket, CancellationTokenSource cancel)
		{
			CancellationToken ct = cancel.Token;
			try
			{
				await socket.ConnectAsync(m_Url, ct);
				m_Connected = true;
				_ = SendLoop(socket, ct);
				byte[] buffer = new byte[8192];
				MemoryStream frame = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), ct);
					if (r.MessageType == WebSocketMessageType.Close) throw new WebSocketException("closed by the server");
					frame.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage) continue;
					string text = Encoding.UTF8.GetString(frame.ToArray());
					frame.SetLength(0);
					if (r.MessageType == WebSocketMessageType.Text) m_Incoming.Enqueue(new JSONObject(text));
				}
			}
			catch (Exception e)
			{
				if (!ct.IsCancellationRequested) m_Errors.Enqueue(e.Message);
			}
			finally
			{
				if (m_Socket == socket || m_Socket == null) m_Connected = false;
				cancel.Cancel();
				socket.Dispose();
			}
		}

		async Task SendLoop(ClientWebSocket socket, CancellationToken ct)
		{
			try
			{
				while (await m_Outgoing.Reader.WaitToReadAsync(ct))
				{
					string text;
					while (m_Outgoing.Reader.TryPeek(out text))
					{
						await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, ct);
						m_Outgoing.Reader.TryRead(out text);
					}
				}
			}
			catch (Exception e)
			{
				if (!ct.IsCancellationRequested) m_Errors.Enqueue(e.Message);
			}
		}
	}
}
